/*
 * Each test gets a new storage folder, because xUnit builds the class anew for every test and the
 * constructor points ISOSTORE_DIR at that folder. The first test checks that seeding happens once
 * and that keyed loads follow the key list. The second checks that one DataStore hands out the
 * same object per row, and that its submitted and updated rows reach a new DataStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CurrencyNow;
using Xunit;

// DataStore on the LINQ to SQL stand-in, in this process with its own isolated storage.
public class DataStoreTests
{
    public DataStoreTests()
    {
        Environment.SetEnvironmentVariable("ISOSTORE_DIR", Start.freshStorage());
    }

    [Fact]
    public void seedsOnceAndLoadsInTheOrderOfTheKeys()
    {
        new DataStore(true).CreateIfNeed();
        var store = new DataStore(true);
        store.CreateIfNeed();
        Assert.Equal(29, store.LoadCurrency().Count);
        // XXX is not a seeded key, so it is left out; JPY coming before TWD shows the result
        // follows the list's order.
        List<string> names = store.LoadCurrency(new List<string> { "JPY", "XXX", "TWD" }).Select(c => c.name).ToList();
        Assert.Equal(new[] { "JPY", "TWD" }, names);
    }

    [Fact]
    public void oneContextGivesOneObjectPerRowAndSavesItsChanges()
    {
        var store = new DataStore(true);
        store.CreateIfNeed();
        Dictionary<string, Currency> all = store.LoadCurrencyDict();
        Assert.Same(all["USD"], store.LoadCurrency(new List<string> { "USD" })[0]);

        all["USD"].m_ratio = 2;
        store.SubmitChanges();
        store.Update(new Currency { name = "XAU", str = "金", sign = "oz", m_ratio = 0.0005 });
        store.Update(all);

        Dictionary<string, Currency> again = new DataStore(true).LoadCurrencyDict();
        Assert.Equal(2, again["USD"].m_ratio);
        Assert.Equal(30.45, again["TWD"].m_ratio);
        Assert.Equal("金", again["XAU"].str);
        Assert.Equal(30, again.Count);
    }
}
