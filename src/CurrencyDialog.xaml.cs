/*
 * Lets the user type an amount for one currency, picked by an index in the navigation query, then
 * stores that amount and the currency's name in shared App state and navigates back. OnNavigatedTo
 * reads the index before the Loaded handler binds the title to that entry. OK, cancel and focus
 * loss all leave through browserBack. TextChanged limits entry to 12 integer digits, 2 decimals
 * and one point.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;

namespace CurrencyNow
{
    public partial class CurrencyDialog : PhoneApplicationPage
    {
        private int index; //index pointing to displayCurrencyModel

        public CurrencyDialog()
        {
            InitializeComponent();

            Loaded += CurrencyDialog_Loaded;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            IDictionary<string, string> parameters = NavigationContext.QueryString;
            if (parameters.ContainsKey("index"))
            {
                // Without an "index" key the field keeps its default 0; non-numeric text makes
                // int.Parse throw.
                index = int.Parse(parameters["index"]);
            }
        }

        private void CurrencyDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogTitleGrid.DataContext = App.displayCurrencyModel[index];
            TextBox1.Focus();
        }

        private void browserBack(string sender)
        {
            if (TextBox1.Text != "")                                    //only convert with a valid value in TextBox1
            {
                // double.Parse relies on TextChanged having kept the text to one point and few
                // digits.
                App.m_num = double.Parse(TextBox1.Text);              //update amount for convert
                App.m_from = App.displayCurrencyModel[index].name;    //update currency info from this dialog for convert
            }

            if (NavigationService.CanGoBack)
            {
                // Settings are saved only when a back step exists, so nothing is saved otherwise.
                App.saveSettings();         //retain these settings when return from this dialog
                NavigationService.GoBack();
            }
        }

        private void appbar_ok_Click(object sender, System.EventArgs e)
        {
            browserBack("appbar_ok");
        }

        private void appbar_cancel_Click(object sender, System.EventArgs e)
        {
            // Emptying the box first makes browserBack skip updating the amount and currency.
            TextBox1.Text = "";
            browserBack("appbar_cancel");
        }

        private void TextBox1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            browserBack("textbox_lostfocus");
        }

        private void TextBox1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (TextBox1.Text == ".")                             //force a zero before the decimal point at the Textbox
            {
                TextBox1.Text = "0.";
                TextBox1.Select(2, 0);
                return;
            }

            string s = TextBox1.Text;
            string userEntry = "";
            string decimalPlaces = "";
            int trim;

            if (s.IndexOf(".") != -1)
            {
                userEntry = s.Split('.')[0];
                decimalPlaces = s.Split('.')[1];
            }
            else
            {
                userEntry = s;
                // Treating "0" as the decimal part lets the length check below pass for whole
                // numbers.
                decimalPlaces = "0";
            }
            // For example "12.345" gives decimals "345" (3 > 2), so the last character is removed,
            // leaving "12.34"; a second point is dropped the same way.
            if (userEntry.Count() > 12 || decimalPlaces.Count() > 2 || s.IndexOf(".") != s.LastIndexOf("."))
            {
                trim = s.Count() - 1;
                TextBox1.Text = s.Remove(trim);
                TextBox1.Select(trim, 0);
            }
        }
    }
}
