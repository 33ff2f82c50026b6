/*
 * Shows currencies from App.allCurrencyDict for picking and writes the choice back into shared App
 * state. The callback query value picks the filter. "add" hides currencies already in
 * App.displayCurrencyModel, "from" hides App.HistoryTo, "to" hides App.HistoryFrom, and any other
 * value lists everything. Picking an item applies it for the same callback, calls
 * App.saveSettings, clears the selection and navigates back.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace CurrencyNow
{
    public partial class SelectCurrencyDialog : PhoneApplicationPage
    {
        /// <summary>
        /// Kept on the instance, so a navigation without a callback parameter reuses the earlier
        /// value; null falls through to the default case.
        /// </summary>
        private string callback;
        /// <summary>
        /// Static, so every instance shares one collection; it is refilled on each navigation to
        /// the page.
        /// </summary>
        public static ObservableCollection<Currency> dialogCurrencyModel = new ObservableCollection<Currency>();

        public SelectCurrencyDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SelectCurrencyDialog_Loaded);
        }

        void SelectCurrencyDialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            IDictionary<string, string> queryString = NavigationContext.QueryString;
            bool isExist = false;
            if (queryString.ContainsKey("callback"))
            {
                this.callback = queryString["callback"];
            }
            // Cleared before refilling so that entries from an earlier visit don't pile up.
            dialogCurrencyModel.Clear();
            switch (this.callback)
            {
                case "add":
                    // Matches by name against each displayed currency. Example: with TWD and USD
                    // displayed and TWD, USD, EUR known, only EUR is offered.
                    foreach (Currency currency in App.allCurrencyDict.Values)
                    {
                        isExist = false;
                        foreach (Currency item in App.displayCurrencyModel)
                        {
                            if (currency.name == item.name)
                            {
                                isExist = true;
                            }
                        }
                        if (!isExist)
                        {
                            dialogCurrencyModel.Add(currency);
                        }
                    }
                    break;
                case "from":
                    foreach (Currency currency in App.allCurrencyDict.Values)
                    {
                        isExist = false;

                        // Leaves out the other end of the history pair, so "from" and "to" can't
                        // both be set to the same currency here.
                        if (currency.name == App.HistoryTo)
                        {
                            isExist = true;
                        }
                        if (!isExist)
                        {
                            dialogCurrencyModel.Add(currency);
                        }
                    }
                    break;
                case "to":
                    foreach (Currency currency in App.allCurrencyDict.Values)
                    {
                        isExist = false;

                        if (currency.name == App.HistoryFrom)
                        {
                            isExist = true;
                        }
                        if (!isExist)
                        {
                            dialogCurrencyModel.Add(currency);
                        }
                    }
                    break;

                default:
                    foreach (Currency currency in App.allCurrencyDict.Values)
                    {
                        dialogCurrencyModel.Add(currency);
                    }
                    break;
            }

            
            // Bound only after the collection is filled for this callback.
            this.ExchangeListbox.DataContext = dialogCurrencyModel;

            base.OnNavigatedTo(e);
        }

        private void appbar_ok_Click(object sender, EventArgs e)
        {
        }

        private void appbar_cancel_Click(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        private void ExchangeListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            // Resetting SelectedIndex below raises SelectionChanged again with no selection; this
            // check ignores that second call.
            if (listbox.SelectedItem != null)
            {
                Currency selectedCurrency = listbox.SelectedItem as Currency;
                switch (this.callback)
                {
                    case "add":
                        // App.saveSettings below copies the names in displayCurrencyModel into
                        // displayCurrency, so the added currency is persisted.
                        App.displayCurrencyModel.Add(selectedCurrency);
                        break;
                    case "from":
                        App.HistoryFrom = selectedCurrency.name;
                        break;
                    case "to":
                        App.HistoryTo = selectedCurrency.name;
                        break;
                    default:
                        break;
                }
                // Runs for every callback, including the default case where nothing was changed.
                App.saveSettings();
                // Clears the selection so the same item can fire SelectionChanged again on a later
                // visit.
                listbox.SelectedIndex = -1;
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
            }
        }
        
    }
}
