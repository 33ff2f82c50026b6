using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using JMapLibrary.cc.jmap.utils;
using Microsoft.Phone.Tasks;
using System.Collections.ObjectModel;

namespace CurrencyNow
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Chart URLs are built by appending a path to this, so it must end with a slash.
        /// </summary>
        public static string baseurl = "http://rates.example/currency/";
        public static string datadate;
        /// <summary>
        /// Ordered list shown to the user. saveSettings rebuilds displayCurrency from it.
        /// </summary>
        public static ObservableCollection<Currency> displayCurrencyModel = new ObservableCollection<Currency>();
        
        public static Dictionary<string, Currency> allCurrencyDict = new Dictionary<string, Currency>();
        /// <summary>
        /// First-run defaults. loadSettings replaces them with the saved list.
        /// </summary>
        public static List<string> displayCurrency = new List<string>() { "TWD", "USD", "EUR", "CNY", "JPY" };
        public static DataStore datastore = new DataStore(true);
        public static IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;

        public static string versionNo = "1.0.3";
        public static string versionStr = "";

        public static bool localLoaded = false;
        public static bool networkLoaded = false;

        public static double m_num = 1000;
        public static string m_from = "TWD";
        public static string HistoryFrom = "TWD";
        public static Currency HistoryFromModel = new Currency();
        public static string HistoryFromTxt = "";
        public static string HistoryTo = "USD";
        public static Currency HistoryToModel = new Currency();
        public static string HistoryToTxt = "";
        public static string HistoryGraphUri;

        public static License license = new License();
        public static bool _isTrial = true;

        /// <summary>
        /// versionStr is empty until CheckLicense has run.
        /// </summary>
        public static string getVersion()
        {
            return "版本編號 " + versionNo + "(" + versionStr + ")";
        }

        private static MarketplaceDetailTask _marketPlaceDetailTask = new MarketplaceDetailTask();

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        public void prepareData()
        {
        }
        /// <summary>
        /// The presence of "displayCurrency" is taken to mean all five keys exist. A missing one
        /// makes the indexer throw.
        /// </summary>
        public static void loadSettings()
        {
            if (userSettings.Contains("displayCurrency"))
            {
                displayCurrency = userSettings["displayCurrency"] as List<string>;
                // Falls back to 1000 only when the stored value is null or not a double.
                m_num = (userSettings["m_num"] as Double?) ?? 1000d;
                m_from = userSettings["m_from"] as string;
                HistoryFrom = userSettings["HistoryFrom"] as string;
                HistoryTo = userSettings["HistoryTo"] as string;
            }
            else
            {
                // First run: writes the defaults, so the next start takes the branch above.
                saveSettings();
            }
        }
        public static void saveSettings()
        {
            // An empty model leaves displayCurrency as it was. So removing every currency saves
            // the previous list again rather than an empty one.
            if (displayCurrencyModel.Count != 0)
            {
                // Rebuilt in display order so reordering is saved.
                displayCurrency.Clear();
                foreach (Currency currency in displayCurrencyModel)
                {
                    displayCurrency.Add(currency.name);
                }
            }


            setSetting("displayCurrency", displayCurrency);
            setSetting("m_num", m_num);
            setSetting("m_from", m_from);
            setSetting("HistoryFrom", HistoryFrom);
            setSetting("HistoryTo", HistoryTo);



        }
        /// <summary>
        /// Saves to storage on every call, so saveSettings writes storage five times.
        /// </summary>
        private static void setSetting(string key, object value)
        {
            if (userSettings.Contains(key))
                userSettings[key] = value;
            else
                userSettings.Add(key, value);
            userSettings.Save();
        }

        public static void loadDataFromDatastore()
        {
            // Must run before setHistoryGrids, which looks up this dictionary.
            allCurrencyDict = datastore.LoadCurrencyDict();
            // Reads displayCurrency, so loadSettings must run first. This replaces the collection
            // object; anything still bound to the old instance keeps the old list.
            displayCurrencyModel = datastore.LoadCurrency(displayCurrency);

        }


        /// <summary>
        /// Throws KeyNotFoundException if HistoryFrom or HistoryTo is null or not in
        /// allCurrencyDict.
        /// </summary>
        public static void setHistoryGrids()
        {
            HistoryFromModel = allCurrencyDict[HistoryFrom];
            HistoryToModel = allCurrencyDict[HistoryTo];

            // Example: m_ratio 30 for From and 1 for To gives 1/30 = 0.0333 here and 30 below. A
            // zero m_ratio gives Infinity, because double division does not throw.
            double ratioToHistoryTo = HistoryToModel.m_ratio / HistoryFromModel.m_ratio;
            double ratioToHistoryFrom = HistoryFromModel.m_ratio / HistoryToModel.m_ratio;
            // "#,##0.0000" groups thousands and keeps four decimals: 1234.5 becomes "1,234.5000".
            HistoryFromTxt = HistoryFromModel.sign + " 1 = " + HistoryToModel.sign + " " + ratioToHistoryTo.ToString("#,##0.0000");
            HistoryToTxt = HistoryToModel.sign + " 1 = " + HistoryFromModel.sign + " " + ratioToHistoryFrom.ToString("#,##0.0000");

            // The codes are inserted as they are, without URL escaping.
            HistoryGraphUri = baseurl + "chart/?from=" + HistoryFrom + "&to=" + HistoryTo + "&w=480";
        }
        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Current.Host.Settings.EnableFrameRateCounter = true;
                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Launching is raised only on a fresh start, so the license is checked before data
            // preparation.
            CheckLicense();
            prepareData();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Activated is raised on return from the background, where Launching is not, so the
            // license is checked again.
            CheckLicense();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                System.Diagnostics.Debugger.Break();
            }
        }

        private void CheckLicense()
        {
            if (!license.CheckNokia())
            {
                _isTrial = license.IsTrial();
                if (_isTrial)
                {
                    versionStr = "t";
                }
                else
                {
                    versionStr = "p";
                }
            }
            else
            {
                _isTrial = false;
                versionStr = "n";
            }
            _isTrial = false;
            versionStr = "n";
        }
        public static void showMarketPlace()
        {
            _marketPlaceDetailTask.Show();
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
