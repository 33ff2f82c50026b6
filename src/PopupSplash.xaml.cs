/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;

namespace CurrencyNow
{
    public partial class PopupSplash : UserControl
    {
        public PopupSplash()
        {
            InitializeComponent();
        }
    }
}
