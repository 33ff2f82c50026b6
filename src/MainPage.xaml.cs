/*
 * Runs the converter's main page. It shows a splash popup while local data loads, binds the
 * currency list and history grids to models held on App, and fetches fresh ratios from App.baseurl
 * over HTTP. The first Loaded event creates and reads the database once, recomputes every
 * displayed value, and starts a network request unless one has already finished. The response
 * arrives off the UI thread and is passed to the dispatcher, where ratios are parsed into
 * App.allCurrencyDict, saved, reloaded and re-rendered. Taps and app bar buttons either navigate
 * to other pages with a query string or swap and refresh the history pair.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net;
using JMapLibrary;

namespace CurrencyNow
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// A single popup serves the page's lifetime. The splash is opened from the constructor and
        /// closed either after loading or by the 15 second timeout.
        /// </summary>
        private Popup popup = new Popup();
        /// <summary>
        /// Captured on the first setAppBar call, so the first pivot item can get its own bar back
        /// after the history bar has replaced it.
        /// </summary>
        private ApplicationBar mainAppBar;

        // 建構函式
        public MainPage()
        {
            InitializeComponent();
            // Opened before Loaded, so the splash covers the time spent creating and reading the
            // database.
            this.showPopup();
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        private void showPopup()
        {
            popup.Child = new PopupSplash();
            popup.IsOpen = true;
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded fires again each time the page returns to view after navigation, so this flag
            // limits database setup and loading to once per app run.
            if (!App.localLoaded)
            {
                // 確保 database 及資料已經存在
                App.datastore.CreateIfNeed();
                App.loadSettings();
                // Runs after CreateIfNeed, so reading the datastore always finds existing, seeded
                // tables.
                App.loadDataFromDatastore();
                App.localLoaded = true;
            }

            // Queued on the dispatcher, so the popup closes and the app bar is set only after the
            // rest of this handler has run.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                popup.IsOpen = false;
                setAppBar();
            });

            this.ExchangeListbox.DataContext = App.displayCurrencyModel; // 放在 MainPage_Loaded 裡，不要放在 MainPage()
            // Recomputes with the current App.m_from and App.m_num, so the list shows amounts from
            // stored ratios before any network data arrives.
            this.updateAllValue();

            // Both the success and failure toasts set networkLoaded. After one attempt, failed or
            // not, returning to the page does not fetch again; only the reload button forces a new
            // request.
            if (!App.networkLoaded)
            {
                this.loadCurrencyData();
            }

            this.updateHistoryGrid();

            if (App._isTrial)
            {
                this.addAdBanner();
            }

            this.versionTextBlock.Text = App.getVersion();

            // A second close of the same splash after 15 seconds, independent of the dispatcher
            // call above.
            UIHelper.SetTimeout(15 * 1000, () =>
            {
                popup.IsOpen = false;
            });

        }

        // 加入廣告版面
        private void addAdBanner()
        {            
            Google.AdMob.Ads.WindowsPhone7.WPF.BannerAd adView = new Google.AdMob.Ads.WindowsPhone7.WPF.BannerAd
            {
                AdUnitID = "YOUR_ADMOB_AD_UNIT_ID"
            };
            adView.AdFailed += MyAdFailedHandler;

            // The text is added first, and the ad is added after it to the same grid, so the ad is
            // drawn on top of the text.
            this.bannerGrid.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Center, 
                HorizontalAlignment = HorizontalAlignment.Center, FontSize = 24, Text = "如果您喜歡我們的軟體，請購買完整版" });
            this.bannerGrid.Children.Add(adView);
        }

        // 更新所有幣別資料
        private void updateAllValue()
        {
            // Only the currencies in the display list are recomputed here.
            foreach (Currency c in App.displayCurrencyModel)
            {
                c.updateValue();
            }
        }

        // 顯示趨勢
        private void updateHistoryGrid()
        {
            this.updateHistoryGrid(false);
        }

        /// <summary>
        /// showToast is true only from the history reload button, which confirms the refresh; the
        /// Loaded path updates silently.
        /// </summary>
        private void updateHistoryGrid(bool showToast)
        {
            // App.setHistoryGrids fills the models and texts read below, so it must run first.
            App.setHistoryGrids();
            this.HistoryFromGrid.DataContext = App.HistoryFromModel;
            this.HistoryFromTextBlock.Text = App.HistoryFromTxt;

            this.HistoryToGrid.DataContext = App.HistoryToModel;
            this.HistoryToTextBlock.Text = App.HistoryToTxt;

            this.HistoryGraph.DataContext = App.HistoryGraphUri;
            if (showToast)
            {
                this.toast.showPopUp("更新成功");
            }
        }

        // 當按下匯率列表一個 item
        private void ExchangeListbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex below raises SelectionChanged again with no selected item.
            // This check makes that second call do nothing, and the reset lets the same row be
            // tapped again.
            if ((sender as ListBox).SelectedItem != null)
            {
                int index = (sender as ListBox).SelectedIndex;
                // The dialog receives the row's position in the displayed list, so the third row
                // gives /CurrencyDialog.xaml?index=2.
                String navByIndex = "/CurrencyDialog.xaml?index=" + index;
                NavigationService.Navigate(new Uri(navByIndex, UriKind.Relative));
                (sender as ListBox).SelectedIndex = -1;
            }
        }

        // 讀取匯率網路資料
        private void loadCurrencyData()
        {
            loadCurrencyData(false);
        }

        /// <summary>
        /// force appends a random query value such as &amp;r=0.5731…, so each URL differs and a
        /// cached response is not reused. The automatic first load leaves it out.
        /// </summary>
        private void loadCurrencyData(Boolean force)
        {

            // currency URI API 
            String currencyURI = App.baseurl + "?format=xml";
            if (force)
            {
                currencyURI += "&r=" + new Random().NextDouble();
            }


            // Keeps spinning until network_ok_toast or network_fail_toast stops it.
            performanceProgressBar.IsIndeterminate = true;

            WebRequest webRequest = WebRequest.Create(new Uri(currencyURI, UriKind.Absolute));
            // ResponseCallback runs off the UI thread. Any work on controls or the datastore must go
            // through the dispatcher.
            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), webRequest);
            
        }

        // 讀取網路回傳資料
        void ResponseCallback(IAsyncResult result)
        {
            // Network errors, XML parse errors and missing attributes all land in a catch and
            // show the failure toast.
            try
            {
                // AsyncState is the request object passed to BeginGetResponse, which is how the
                // callback gets it back.
                var httpReq = (HttpWebRequest)result.AsyncState;
                var httpRes = httpReq.EndGetResponse(result);
                using (var stream = httpRes.GetResponseStream())
                using (var reader = new System.IO.StreamReader(stream))
                {
                    // The body is read here on the background thread; only parsing and applying it
                    // run on the dispatcher.
                    string contents = reader.ReadToEnd();
                    // The datastore and the models belong to the UI thread, so the data is applied there.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        try
                        {
                            // Any exception from parsing or saving jumps to the failure toast, so
                            // the success toast is shown only after a complete update.
                            this.updateNetworkData(contents);
                            network_ok_toast();
                        }
                        catch (Exception)
                        {
                            network_fail_toast();
                        }
                    });
                }
            }
            catch (Exception)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => network_fail_toast());
            }
        }

        // 更新網路匯率資料
        private void updateNetworkData(String contents)
        {

            // Expects a root element with a date attribute and money children that carry name and
            // to attributes. If any of these attributes is missing, reading Value throws and the
            // caller shows the failure toast.
            XElement xelem = XElement.Parse(contents);
            App.datadate = xelem.Attribute("date").Value;
            var newlyCurrency = from el in xelem.Elements("money")
                                   select el;

            String name, ratio;
            foreach (var el in newlyCurrency)
            {
                name = el.Attribute("name").Value;
                ratio = el.Attribute("to").Value;

                // Currencies the app does not already hold are ignored; the feed never adds new
                // ones.
                if (App.allCurrencyDict.ContainsKey(name))
                {
                    // Invariant culture makes a dot decimal such as 30.45 parse the same way on
                    // devices whose locale uses a comma.
                    App.allCurrencyDict[name].m_ratio = Double.Parse(ratio, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // Writes the m_ratio edits to the database for those dictionary objects the datastore
            // context tracks.
            App.datastore.SubmitChanges();
            
            // Queued on the dispatcher, so the bound models reload after this update.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // 重新讀取 DataStore，確保 allCurrencyDict 及 displayCurrencyModel connected by reference
                App.loadDataFromDatastore();
                // Recomputes the displayed amounts from the reloaded ratios before the history
                // grids are rebuilt.
                this.updateAllValue();
                // 更新趨勢圖表
                App.setHistoryGrids();
            });
 
        }

        /// <summary>
        /// Shows the date taken from the feed's root attribute in updateNetworkData.
        /// </summary>
        public void network_ok_toast()
        {
            performanceProgressBar.IsIndeterminate = false;
            toast.showPopUp("資料更新時間: " + App.datadate);
            App.networkLoaded = true;
        }

        public void network_fail_toast()
        {
            performanceProgressBar.IsIndeterminate = false;
            toast.showPopUp("資料更新失敗");
            App.networkLoaded = true;
        }

        #region AppBar Event

        /// <summary>
        /// Swaps the app bar each time the pivot moves to another item.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setAppBar();
        }

        /// <summary>
        /// The page's own app bar on the first pivot item, the HistoryAppBar resource on the second.
        /// </summary>
        private void setAppBar()
        {
            // 第一次呼叫時記下頁面自己的 app bar
            if (this.mainAppBar == null)
            {
                this.mainAppBar = this.ApplicationBar;
            }

            if (this.Pivot.SelectedIndex == 0)
            {
                this.ApplicationBar = this.mainAppBar;
            }
            else
            {
                // The cast expects the page resource under this key to be an ApplicationBar.
                this.ApplicationBar = (ApplicationBar)this.Resources["HistoryAppBar"];
            }
        }

        private void appbar_edit_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/EditPage.xaml", UriKind.Relative));
        }

        private void appbar_add_Click(object sender, EventArgs e)
        {
            // The add, from and to routes open the same selection page and differ only in the
            // callback value of the query string.
            NavigationService.Navigate(new Uri("/SelectCurrencyDialog.xaml?callback=add", UriKind.Relative));
        }

        private void HistoryFromGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SelectCurrencyDialog.xaml?callback=from", UriKind.Relative));
        }

        private void HistoryToGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SelectCurrencyDialog.xaml?callback=to", UriKind.Relative));
        }
        #endregion

        #region Second AppBar Event
        private void appbar_reload_Click(object sender, EventArgs e)
        {
            this.loadCurrencyData(true);
        }

        /// <summary>
        /// Exchanges the history pair, redraws both grids and persists the new order through
        /// App.saveSettings.
        /// </summary>
        private void appbar2_swap_Click(object sender, EventArgs e)
        {
            String tmp = App.HistoryFrom;
            App.HistoryFrom = App.HistoryTo;
            App.HistoryTo = tmp;

            this.updateHistoryGrid();
            App.saveSettings();
        }

        private void appbar2_reload_Click(object sender, EventArgs e)
        {
            this.updateHistoryGrid(true);
        }

        #endregion

        #region AdBanner related

        /// <summary>
        /// This method will handle AdFailed events from the ad.        
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="exception">An exception object that contains more information about the error that occurred.</param>
        private void MyAdFailedHandler(object sender, Google.AdMob.Ads.WindowsPhone7.AdException exception)
        {
        }

        private void bannerGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The banner only exists in trial mode, so this tap is reachable only there.
            App.showMarketPlace();
        }

        #endregion
    }
}
