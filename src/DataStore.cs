/*
 * Keeps the currency list in a LINQ to SQL database in isolated storage and hands it to the app as
 * Currency objects. A DataStore wraps one DatastoreContext. CreateIfNeed must run before the load
 * methods so that the database exists and holds its seed rows. The load methods return the
 * context's own entities, so when tracking is enabled, later edits to them are written by
 * SubmitChanges or the Update overloads. Currency is both the mapped row and the display model:
 * its ratio is stored, while the flag path and computed value strings live only in memory and feed
 * data binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace CurrencyNow
{

    public class DataStore
    {
        /// <summary>
        /// The isostore:/ prefix puts the .sdf file in the application's isolated storage, and
        /// every DataStore instance opens this same file.
        /// </summary>
        private static string dbname = "isostore:/CurrencyNow3.sdf";
        
        /// <summary>
        /// Public so callers can query the tables directly; the context stays open until Dispose is
        /// called.
        /// </summary>
        public DatastoreContext db;

        public DataStore(bool trackingEnabled)
        {
            db = new DatastoreContext(dbname);
            // This must be set before the context runs its first query. With false, loaded objects
            // are not tracked, so such an instance suits reads only and cannot submit changes.
            db.ObjectTrackingEnabled = trackingEnabled;
        }

        /// <summary>
        /// Creates the schema and seeds it only on first run. If the file already exists nothing is
        /// touched, so changed seed values never reach an existing database.
        /// </summary>
        public void CreateIfNeed() 
        {
            if(!db.DatabaseExists()) 
            {
                db.CreateDatabase();
                // In each seed row, name is the primary key, str the display name and sign the
                // symbol. m_ratio is relative to USD, which is seeded at 1.0. updateValue divides
                // one ratio by another, so only their proportions matter.
                db.Currencies.InsertOnSubmit(new Currency { name = "TWD", str = "新台幣", sign = "NT$",  m_ratio = 30.4500 } );
                db.Currencies.InsertOnSubmit(new Currency { name = "USD", str = "美元", sign = "$",  m_ratio = 1.0000 } );
                db.Currencies.InsertOnSubmit(new Currency { name = "EUR", str = "歐元", sign = "€",  m_ratio = 0.7396997 } ); 
                db.Currencies.InsertOnSubmit(new Currency { name = "JPY", str = "日幣", sign = "¥",  m_ratio = 76.4350 } );
                db.Currencies.InsertOnSubmit(new Currency { name = "HKD", str = "港幣", sign = "HK$",  m_ratio = 7.7942323 } ); 
                db.Currencies.InsertOnSubmit(new Currency { name = "CNY", str = "人民幣", sign = "¥",  m_ratio = 6.3991 } ); 
                db.Currencies.InsertOnSubmit(new Currency { name = "GBP", str = "英鎊", sign = "£",  m_ratio = 0.6435421 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "KRW", str = "南韓圜", sign = "Won",  m_ratio = 1181.80 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "SGD", str = "新加坡幣", sign = "S$",  m_ratio = 1.2877 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "CAD", str = "加拿大幣", sign = "$",  m_ratio = 1.0256 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "AUD", str = "澳幣", sign = "A$",  m_ratio = 1.0127 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "NZD", str = "紐西蘭幣", sign = "NZ$",  m_ratio = 1.2723 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "IDR", str = "印尼盾", sign = "Rp",  m_ratio = 9005.00 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "MYR", str = "馬來西亞幣", sign = "RM",  m_ratio = 3.1515 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "THB", str = "泰銖", sign = "฿",  m_ratio = 30.9200 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "PHP", str = "菲律賓披索", sign = "PhP",  m_ratio = 43.3800 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "VND", str = "越南盾", sign = "₫",  m_ratio = 20835.00 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "INR", str = "印度盧比", sign = "र",  m_ratio = 49.0850 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "AED", str = "阿聯迪拉姆", sign = "Dhs",  m_ratio = 3.6728 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "CHF", str = "瑞士法郎", sign = "₣",  m_ratio = 0.9029345 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "RUB", str = "俄羅斯盧布", sign = "R",  m_ratio = 32.1595 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "SEK", str = "瑞典克朗", sign = "kr",  m_ratio = 6.8054 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "DKK", str = "丹麥克朗", sign = "kr",  m_ratio = 5.5066 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "NOK", str = "挪威克朗", sign = "kr",  m_ratio = 5.7717 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "MXN", str = "墨西哥幣", sign = "Mex$",  m_ratio = 13.451 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "BRL", str = "巴西雷亞爾", sign = "R$",  m_ratio = 1.8475 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "CLP", str = "智利披索", sign = "$",  m_ratio = 512.55 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "ARS", str = "阿根廷披索", sign = "$",  m_ratio = 4.2016807 } );    
                db.Currencies.InsertOnSubmit(new Currency { name = "ZAR", str = "南非蘭特", sign = "R",  m_ratio = 7.9209 } );

                // The inserts above are only queued; this call writes them all in one submit.
                db.SubmitChanges();
            }
        }

        public void SubmitChanges()
        {
            this.db.SubmitChanges();
        }

        public void Dispose() 
        {
            this.db.Dispose();
        }

        /// <summary>
        /// Enumerating the query fetches every row. The collection holds the context's own objects,
        /// so with tracking enabled, later edits to them are saved by SubmitChanges.
        /// </summary>
        public ObservableCollection<Currency> LoadCurrency()
        {
            ObservableCollection<Currency> currencyModelC = new ObservableCollection<Currency>();
            var records = from b in this.db.Currencies
                            select b;
            foreach (var c in records)
            {
                currencyModelC.Add(c);
            }
            return currencyModelC;
        }

        /// <summary>
        /// Runs one query per key and appends the matches, so the result follows the order of keys.
        /// A key with no row adds nothing, and a key listed twice adds the same object twice. For
        /// example, keys TWD, XXX, USD give two items, with TWD first.
        /// </summary>
        public ObservableCollection<Currency> LoadCurrency(List<String> keys)
        {
            ObservableCollection<Currency> currencyModelC = new ObservableCollection<Currency>();
            IQueryable<Currency> records;
            foreach (String k in keys)
            {
                records = from b in this.db.Currencies
                          where b.name==k
                          select b;
                foreach (var c in records)
                {
                    currencyModelC.Add(c);
                }
            }
            return currencyModelC;
        }

        /// <summary>
        /// Keyed by name. Since name is the primary key, no two rows share a key, so Add never
        /// meets a duplicate here.
        /// </summary>
        public Dictionary<String, Currency> LoadCurrencyDict()
        {
            Dictionary<String, Currency> currencyDict = new Dictionary<String, Currency>();
            var records = from b in this.db.Currencies
                            select b;
            foreach (var c in records)
            {
                currencyDict.Add(c.name, c);
            }
            return currencyDict;
        }

        /// <summary>
        /// Inserts the currency only when no row has its name; an existing row is not overwritten
        /// from the argument. SubmitChanges then commits that insert plus any pending changes the
        /// context tracks, such as edited m_ratio values on objects it loaded earlier.
        /// </summary>
        public void Update(Currency currency)
        {
            //-- workaround
            var records = from c in this.db.Currencies
                          where c.name == currency.name
                          select c;
            if (records.Count() == 0)
            {
                this.db.Currencies.InsertOnSubmit(currency);
            }
            this.db.SubmitChanges();
        }

        /// <summary>
        /// Does the same existence check for each dictionary value, then calls SubmitChanges once,
        /// so all inserts and tracked edits are committed in a single submit.
        /// </summary>
        public void Update(Dictionary<String, Currency> dict)
        {
            foreach (Currency currency in dict.Values)
            {
                //-- workaround
                var records = from c in this.db.Currencies
                              where c.name == currency.name
                              select c;
                if (records.Count() == 0)
                {
                    this.db.Currencies.InsertOnSubmit(currency);
                }
            }
            this.db.SubmitChanges();
        }

        /// <summary>
        /// LINQ to SQL fills public Table&lt;Currency&gt; fields when the context is constructed,
        /// so Currencies can be queried as soon as the base constructor returns.
        /// </summary>
        public class DatastoreContext : DataContext
        {
            public Table<Currency> Currencies;
            public DatastoreContext(string connection) : base(connection) { }
        }
    }

    /// <summary>
    /// With no Name given, the table takes the class name. Only members marked Column are stored:
    /// name, str, sign and m_ratio.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute]    
    public class Currency : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Setting name also derives the flag image path, so TWD gives flags/twd.png. When the
        /// value is unchanged, both the notification and the path update are skipped.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(IsPrimaryKey = true)]
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                if ((this._name != value))
                {
                    this._name = value;
                    this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("name"));
                    this.flag = "flags/" + value.ToLower() + ".png";
                }
            }
        }

        private string _name { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute]
        public string str { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute]
        public string sign { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute]
        public double m_ratio { get; set; }

        /// <summary>
        /// The private setter means flag changes only through the name setter; it raises no change
        /// notification of its own.
        /// </summary>
        public string flag { get; private set; }

        /// <summary>
        /// Not stored. This is the converted amount, filled by updateValue; unlike m_value_str,
        /// assigning it notifies no one.
        /// </summary>
        public double m_value { get; set; }
        public string m_value_str
        {
            get
            {
                return this._m_value_str;
            }
            set
            {
                if ((this._m_value_str != value))
                {
                    this._m_value_str = value;
                    this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("m_value_str"));
                }
            }
        }

        /// <summary>
        /// Backing store for m_value_str. Assigning it directly bypasses the change notification,
        /// so bound views would not refresh.
        /// </summary>
        public string _m_value_str { get; set; }

        /// <summary>
        /// Converts App.m_num units of the App.m_from currency into this currency through the ratio
        /// of the two m_ratio values. For example, from TWD (30.45) with m_num 100, USD (1.0) gets
        /// 1.0 / 30.45 * 100 = 3.284…, shown as 3.28, and JPY (76.435) gets 251.02. The format adds
        /// group separators and two decimals, so 1234.5 shows as 1,234.50.
        /// </summary>
        public void updateValue()
        {
            this.m_value = this.m_ratio / App.allCurrencyDict[App.m_from].m_ratio * App.m_num;
            this.m_value_str = this.m_value.ToString("#,##0.00");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so objects with no bound view
        /// skip it.
        /// </summary>
        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        public override string ToString()
        {
            return "Currency " + this.name + ": " + this.str + " " + this.sign;
        }
    }
}
