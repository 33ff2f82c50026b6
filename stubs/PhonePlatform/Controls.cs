// Stand-in for the phone's System.Windows.Controls, Primitives and Input: the controls that the app's pages
// hold, with their data and events but no drawing. Lists lay their items out in rows of a fixed height.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace System.Windows.Controls
{
    // Elements added here go under the owner.
    public class ElementCollection : Collection<FrameworkElement>
    {
        private readonly FrameworkElement owner;
        internal ElementCollection(FrameworkElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, FrameworkElement item)
        {
            base.InsertItem(index, item);
            item.attach(owner);
        }
    }

    public class Panel : FrameworkElement
    {
        public ElementCollection Children { get; }
        public Panel() { Children = new ElementCollection(this); }
        internal override IEnumerable<FrameworkElement> children() { return Children; }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class ContentControl : FrameworkElement
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = value; (value as FrameworkElement)?.attach(this); }
        }

        internal override IEnumerable<FrameworkElement> children() { return content is FrameworkElement e ? new[] { e } : base.children(); }
    }

    public class UserControl : ContentControl { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : FrameworkElement
    {
        internal static TextBox focused;
        private string text = "";

        public int SelectionStart { get; private set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event RoutedEventHandler LostFocus;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        /// <summary>
        /// Only the start is kept and the length argument is ignored, whereas the platform's
        /// TextBox.Select also sets SelectionLength and selects that many characters.
        /// </summary>
        public void Select(int start, int length) { SelectionStart = start; }

        public bool Focus()
        {
            focused = this;
            return true;
        }

        internal void blur()
        {
            focused = null;
            LostFocus?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Image : FrameworkElement
    {
        public object Source { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class ItemsControl : FrameworkElement
    {
        internal const double rowHeight = 80;
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        internal readonly List<FrameworkElement> containers = new List<FrameworkElement>();

        public ElementCollection Items { get; }
        public ItemsControl() { Items = new ElementCollection(this); }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; makeContainers(); }
        }

        // Follows the collection's changes.
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= collectionChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += collectionChanged;
                makeContainers();
            }
        }

        private void collectionChanged(object sender, NotifyCollectionChangedEventArgs e) { makeContainers(); }

        // One copy of the template per item, with the item as its DataContext.
        private void makeContainers()
        {
            foreach (FrameworkElement old in containers) old.release();
            containers.Clear();
            if (itemsSource != null && itemTemplate != null)
            {
                foreach (object item in itemsSource)
                {
                    var container = (FrameworkElement)itemTemplate.LoadContent();
                    // Every row gets a fixed ActualHeight of 80 here, whereas on the phone
                    // ActualHeight comes from layout and is 0 until the element has been measured.
                    container.ActualHeight = rowHeight;
                    container.DataContext = item;
                    container.attach(this);
                    PrepareContainerForItemOverride(container, item);
                    containers.Add(container);
                }
            }
            itemsChanged();
        }

        internal virtual void itemsChanged() { }
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item) { }
        internal override IEnumerable<FrameworkElement> children() { return Items.Concat(containers); }
    }

    public class Selector : ItemsControl
    {
        internal int selectedIndex = -1;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get
            {
                if (selectedIndex < 0) return null;
                return ItemsSource != null ? ItemsSource.Cast<object>().ElementAt(selectedIndex) : Items[selectedIndex];
            }
        }

        /// <summary>
        /// Any change to the items clears the selection here without raising SelectionChanged, even
        /// when the selected item is still in the collection; the platform's Selector keeps a
        /// selected item that remains when others are added or removed.
        /// </summary>
        internal override void itemsChanged() { selectedIndex = -1; }
    }

    public class ListBox : Selector { }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup
    {
        internal static readonly List<Popup> open = new List<Popup>();
        private bool isOpen;

        public FrameworkElement Child { get; set; }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                open.Remove(this);
                if (value) open.Add(this);
            }
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }

    public class ManipulationDelta
    {
        public Point Translation { get; internal set; }
    }

    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationDelta TotalManipulation { get; } = new ManipulationDelta();
    }
}
