using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CurrencyNow
{
    /// <summary>
    /// A ListBox whose item the user drags to a new place. The drop moves the item within the bound
    /// collection, so whoever holds the collection sees the new order.
    /// </summary>
    public class ReorderListBox : ListBox
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as FrameworkElement).ManipulationCompleted += this.item_ManipulationCompleted;
        }

        // 放開時依拖曳的距離換算新的位置
        private void item_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            FrameworkElement container = sender as FrameworkElement;
            IList items = this.ItemsSource as IList;
            int from = items.IndexOf(container.DataContext);
            int to = from + (int)Math.Round(e.TotalManipulation.Translation.Y / container.ActualHeight);
            to = Math.Max(0, Math.Min(items.Count - 1, to));
            if (from != -1 && to != from)
            {
                object item = items[from];
                items.RemoveAt(from);
                items.Insert(to, item);
            }
        }
    }
}
