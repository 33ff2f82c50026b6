/*
 * Lets the user edit the list of displayed currencies. The list box is bound to the shared
 * App.displayCurrencyModel, so removals made here change that shared list directly. The add button
 * opens the selection dialog with callback=add, which appends the chosen currency. OK persists the
 * list through App.saveSettings and then goes back.
 */
using Microsoft.Phone.Shell;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace CurrencyNow
{
    public partial class EditPage : PhoneApplicationPage
    {
        public EditPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(EditPage_Loaded);
        }
        
        void EditPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.ExchangeListbox.DataContext = App.displayCurrencyModel;
        }

        private void appbar_ok_Click(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                // Settings are saved only when there is a page to return to; otherwise OK does
                // nothing.
                App.saveSettings();
                this.NavigationService.GoBack();
            }
        }



        private void appbar_add_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/SelectCurrencyDialog.xaml?callback=add", UriKind.Relative));
        }

        private void DeleteButtonGrid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Assumes the tapped Grid's second child is a TextBlock that shows the currency name.
            string currencyName = ((sender as Grid).Children[1] as TextBlock).Text;
            int deleteIndex = -1;
            // Scans the whole list, so if a name occurs twice the last match is removed; no match
            // leaves -1 and nothing is removed.
            for (int i = 0; i < App.displayCurrencyModel.Count(); i++)
            {
                if (App.displayCurrencyModel[i].name == currencyName)
                {
                    deleteIndex = i;
                }

            }
            if (deleteIndex != -1)
            {
                App.displayCurrencyModel.RemoveAt(deleteIndex);
            }
        }
    }
}
