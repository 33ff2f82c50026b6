/*
 * Drives the app end to end with Start.run and asserts on the printed screens. Index 0 is the
 * screen after start, and each later index follows one gesture line, so screens[3] is the state
 * after the third gesture. A second run on the same storage shows what the first run saved. Only
 * the feed test starts a server; the other runs keep the default port, so the start's fetch fails
 * and the seeded ratios stay.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

// One test a job, through the start program with a fresh isolated storage.
public class JobTests
{
    // the list's items as printed, without the flag image
    private static string[] rows(string screen)
    {
        // For example, "ExchangeListbox 1: image: a.png USD 美元 $ 32.84" becomes "USD 美元 $ 32.84";
        // lines of other elements are dropped.
        return screen.Split('\n').Where(l => l.StartsWith("ExchangeListbox ")).Select(l => Regex.Replace(l, @"^\S+ \d+: (image: \S+ )?", "")).ToArray();
    }

    [Fact]
    public void startShowsTheListTheTrendAndTheAppBarThatFollowsThePivot()
    {
        string storage = Start.freshStorage();
        // Three gestures give four screens: the start with its splash popup, after show, after
        // moving to the trend pivot, and after coming back.
        string[] screens = Start.run(storage, "show\npivot 1\npivot 0\n");
        Assert.StartsWith("MainPage", screens[0]);
        Assert.Contains("popup: PopupSplash", screens[0]);
        Assert.DoesNotContain("popup:", screens[1]);
        Assert.Contains("pivot: [匯率] 趨勢", screens[1]);
        // TWD leads at 1,000 and each other row converts that amount, so USD is 1000 / 30.45 =
        // 32.84.
        Assert.Equal(new[] { "TWD 新台幣 NT$ 1,000.00", "USD 美元 $ 32.84", "EUR 歐元 € 24.29", "CNY 人民幣 ¥ 210.15", "JPY 日幣 ¥ 2,510.18" }, rows(screens[1]));
        Assert.Contains("appbar: 0 新增 | 1 編輯 | 2 更新", screens[1]);
        Assert.Contains("pivot: 匯率 [趨勢]", screens[2]);
        // Rounded to four places: 1 / 30.45 = 0.0328 one way, 30.4500 the other.
        Assert.Contains("NT$ 1 = $ 0.0328\n", screens[2]);
        Assert.Contains("$ 1 = NT$ 30.4500\n", screens[2]);
        Assert.Contains("image: http://rates.example/currency/chart/?from=TWD&to=USD&w=480", screens[2]);
        Assert.Contains("版本編號 1.0.3(n)", screens[2]);
        Assert.Contains("appbar: 0 交換 | 1 更新", screens[2]);
        Assert.Contains("appbar: 0 新增 | 1 編輯 | 2 更新", screens[3]);
        // The shown list is saved in its order as JSON in the storage folder.
        Assert.Contains("\"displayCurrency\":[\"TWD\",\"USD\",\"EUR\",\"CNY\",\"JPY\"]", File.ReadAllText(Path.Combine(storage, "ApplicationSettings.json")));

        // a second start seeds nothing more
        Start.run(storage, "");
        using var db = new SqliteConnection("Data Source=" + Path.Combine(storage, "CurrencyNow3.sdf"));
        db.Open();
        using SqliteCommand count = db.CreateCommand();
        count.CommandText = "SELECT COUNT(*) FROM Currency";
        Assert.Equal(29L, count.ExecuteScalar());
    }

    [Fact]
    public void convertOkOrLeavingTheBoxSetsTheAmountAndCancelChangesNothing()
    {
        string storage = Start.freshStorage();
        // The sequence opens USD, types 500 and presses appbar 0, then opens TWD, types 7 and
        // presses appbar 1. Screens 3 and 6 both show the list in 500 USD, e.g. TWD 500 × 30.45 =
        // 15,225.
        string[] screens = Start.run(storage, "tap ExchangeListbox 1\ntype TextBox1 500\nappbar 0\ntap ExchangeListbox 0\ntype TextBox1 7\nappbar 1\n");
        Assert.StartsWith("CurrencyDialog", screens[1]);
        Assert.Contains("USD\nTextBox1: []", screens[1]);
        string[] in500Usd = { "TWD 新台幣 NT$ 15,225.00", "USD 美元 $ 500.00", "EUR 歐元 € 369.85", "CNY 人民幣 ¥ 3,199.55", "JPY 日幣 ¥ 38,217.50" };
        Assert.Equal(in500Usd, rows(screens[3]));
        Assert.Equal(in500Usd, rows(screens[6]));

        // after a restart at once; then leaving the box converts too
        screens = Start.run(storage, "tap ExchangeListbox 2\ntype TextBox1 10\nblur\n");
        // Screen 0 of the new run already shows 500 USD, so the amount was saved. Typing 10 into
        // EUR and blurring gives USD 10 × 500 / 369.85 = 13.52.
        Assert.Equal(in500Usd, rows(screens[0]));
        Assert.StartsWith("MainPage", screens[3]);
        Assert.Equal("USD 美元 $ 13.52", rows(screens[3])[1]);
        Assert.Equal("EUR 歐元 € 10.00", rows(screens[3])[2]);
    }

    [Fact]
    public void amountInputKeepsTwelveDigitsTwoDecimalsAndOnePoint()
    {
        // The thirteenth digit is dropped (screen 2). After appbar 1, a lone point shows as 0.
        // (screen 5). Typing 5.678 onto it leaves 0.56, since the second point and any digit past
        // the second decimal are refused.
        string[] screens = Start.run(Start.freshStorage(), "tap ExchangeListbox 0\ntype TextBox1 1234567890123\nappbar 1\ntap ExchangeListbox 0\ntype TextBox1 .\ntype TextBox1 5.678\n");
        Assert.Contains("TextBox1: [123456789012]", screens[2]);
        Assert.Contains("TextBox1: [0.]", screens[5]);
        Assert.Contains("TextBox1: [0.56]", screens[6]);
    }

    [Fact]
    public void addOffersOnlyTheCurrenciesNotShownAndAppendsThePick()
    {
        string storage = Start.freshStorage();
        string[] screens = Start.run(storage, "appbar 0\ntap ExchangeListbox 0\n");
        Assert.StartsWith("SelectCurrencyDialog", screens[1]);
        // 24 is the 29 seeded currencies less the five already shown.
        Assert.Equal(24, rows(screens[1]).Length);
        Assert.Equal("HKD HK$", rows(screens[1])[0]);
        Assert.DoesNotContain(" TWD ", screens[1]);
        // The pick is appended as the sixth row (index 5), and the next run still shows it there.
        Assert.Equal("HKD 港幣 HK$ 255.97", rows(screens[2])[5]);
        Assert.Equal("HKD 港幣 HK$ 255.97", rows(Start.run(storage, "")[0])[5]);
    }

    [Fact]
    public void editDeletesReordersAddsAndSavesTheList()
    {
        string storage = Start.freshStorage();
        // The sequence is: edit, tap USD away, drag row 3 (JPY) to 0, drag row 1 (TWD) to 9, which
        // is past the end so it goes last, add, pick USD, then appbar 1. The restart reads back
        // the saved order.
        string[] screens = Start.run(storage, "appbar 1\ntap ExchangeListbox 1\ndrag ExchangeListbox 3 0\ndrag ExchangeListbox 1 9\nappbar 0\ntap ExchangeListbox 0\nappbar 1\n");
        Assert.StartsWith("EditPage", screens[1]);
        Assert.Equal(new[] { "X TWD", "X EUR", "X CNY", "X JPY" }, rows(screens[2]));
        Assert.Equal(new[] { "X JPY", "X TWD", "X EUR", "X CNY" }, rows(screens[3]));
        Assert.Equal(new[] { "X JPY", "X EUR", "X CNY", "X TWD" }, rows(screens[4]));
        Assert.Equal("USD $", rows(screens[5])[0]);
        Assert.Equal(new[] { "X JPY", "X EUR", "X CNY", "X TWD", "X USD" }, rows(screens[6]));
        string[] order = rows(Start.run(storage, "")[0]).Select(r => r.Split(' ')[0]).ToArray();
        Assert.Equal(new[] { "JPY", "EUR", "CNY", "TWD", "USD" }, order);
    }

    [Fact]
    public void ratesAreFetchedAtStartAndOnReloadAndSaved()
    {
        string storage = Start.freshStorage();
        string feed = Path.Combine(storage, "feed.xml");
        // With USD at 1 and TWD at 32, 1,000 TWD is 1000 / 32 = 31.25 USD; the later rewrite to 30
        // gives 33.33.
        File.WriteAllText(feed, "<currency date=\"2026-12-01\"><money name=\"USD\" to=\"1\"/><money name=\"TWD\" to=\"32\"/></currency>");
        using (var server = Start.feedServer(feed, out int port))
        {
            try
            {
                string[] screens = Start.run(storage, "wait 3000\n", port);
                Assert.Contains("資料更新時間: 2026-12-01", screens[1]);
                Assert.Equal("USD 美元 $ 31.25", rows(screens[1])[1]);
                File.WriteAllText(feed, File.ReadAllText(feed).Replace("to=\"32\"", "to=\"30\""));
                // Screen 2 is printed right after appbar 2, while the reload is still running.
                screens = Start.run(storage, "wait 3000\nappbar 2\nwait 3000\n", port);
                Assert.Contains("progress: running", screens[2]);
                Assert.Equal("USD 美元 $ 33.33", rows(screens[3])[1]);
            }
            finally
            {
                server.Kill();
            }
        }
        // This run uses the default port and cannot fetch, so the 33.33 saved by the reload is
        // what remains.
        string[] offline = Start.run(storage, "wait 3000\n");
        Assert.Equal("USD 美元 $ 33.33", rows(offline[1])[1]);
    }

    [Fact]
    public void ratesThatCannotBeFetchedShowTheFailureAndKeepTheOldRatios()
    {
        string[] screens = Start.run(Start.freshStorage(), "wait 3000\n");
        Assert.Contains("資料更新失敗", screens[1]);
        Assert.DoesNotContain("progress: running", screens[1]);
        Assert.Equal("USD 美元 $ 32.84", rows(screens[1])[1]);
    }

    [Fact]
    public void trendPicksFromAndToSwapsAndReloads()
    {
        string storage = Start.freshStorage();
        // the start's failed fetch is over before the toast is read
        string[] screens = Start.run(storage, "wait 3000\npivot 1\ntap HistoryFromGrid\ntap ExchangeListbox 2\ntap HistoryToGrid\nback\nappbar 0\nappbar 1\nwait 4500\n");
        // The From picker lists 28 of the 29 currencies, leaving out USD, the pair's other end.
        Assert.Equal(28, rows(screens[3]).Length);
        Assert.DoesNotContain(" USD ", screens[3]);
        Assert.Contains("¥ 1 = $ 0.0131", screens[4]);
        Assert.DoesNotContain(" JPY ", screens[5]);
        // Only the text before the JPY flag image is searched, so the rate must be printed ahead
        // of that image.
        Assert.Contains("$ 1 = ¥ 76.4350\n", screens[7].Split("image: flags/jpy.png")[0]);
        Assert.Contains("chart/?from=USD&to=JPY&w=480", screens[7]);
        Assert.Contains("更新成功", screens[8]);
        // The success toast shows after the reload (screen 8) and is gone after the 4.5 s wait.
        Assert.DoesNotContain("更新成功", screens[9]);
        // A restart keeps the swapped USD to JPY pair.
        Assert.Contains("chart/?from=USD&to=JPY&w=480", Start.run(storage, "pivot 1\n")[1]);
    }

    [Fact]
    public void leavingAndReturningChecksTheLicenceAgainAndGoesOn()
    {
        string[] screens = Start.run(Start.freshStorage(), "leave\nreturn\npivot 1\n");
        Assert.StartsWith("MainPage", screens[2]);
        Assert.Contains("版本編號 1.0.3(n)", screens[3]);
    }
}
