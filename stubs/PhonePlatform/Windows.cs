// Stand-in for the phone's System.Windows (Silverlight): the element tree, the application and the
// dispatcher's home. Only what the app and its XAML use; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    public struct Point
    {
        /// <summary>
        /// X and Y are public fields here, while Silverlight's Point exposes them as properties.
        /// </summary>
        public double X, Y;
        public Point(double x, double y) { X = x; Y = y; }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class DependencyObject { }

    public class FrameworkElement : DependencyObject
    {
        private object dataContext;
        private bool hasDataContext;
        internal readonly List<Binding> bindings = new List<Binding>();
        // the name scope of a XAML root
        internal Dictionary<string, object> names;

        public string Name { get; set; }
        public FrameworkElement Parent { get; private set; }
        public Visibility Visibility { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// No layout runs in this stub, so ActualHeight holds only what internal code assigns, 0
        /// otherwise, whereas Silverlight fills it in after each layout pass.
        /// </summary>
        public double ActualHeight { get; internal set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;

        // Inherited from the parent unless set here; bindings below read it again when it changes.
        public object DataContext
        {
            get { return hasDataContext ? dataContext : Parent?.DataContext; }
            set { dataContext = value; hasDataContext = true; refresh(); }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                if (e.names != null)
                    return e.names.TryGetValue(name, out object found) ? found : null;
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> children() { return Enumerable.Empty<FrameworkElement>(); }

        internal void attach(FrameworkElement parent)
        {
            Parent = parent;
            refresh();
        }

        internal void refresh()
        {
            foreach (Binding b in bindings) b.update();
            foreach (FrameworkElement c in children().ToList())
            {
                if (!c.hasDataContext) c.refresh();
            }
        }

        // Taken out of the tree for good: its bindings stop listening to their sources.
        internal void release()
        {
            foreach (Binding b in bindings) b.release();
            foreach (FrameworkElement c in children()) c.release();
        }

        internal void raiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
        internal void raiseTap() { Tap?.Invoke(this, new GestureEventArgs()); }
        internal void raiseManipulationCompleted(ManipulationCompletedEventArgs e) { ManipulationCompleted?.Invoke(this, e); }
    }

    public class DataTemplate
    {
        internal XElement content;
        internal object component;

        public DependencyObject LoadContent() { return (DependencyObject)XamlLoader.create(content, component); }
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public FrameworkElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application() { Current = this; }

        public static void LoadComponent(object component, Uri resourceLocator) { XamlLoader.load(component, resourceLocator); }

        // An exception on the UI thread goes to UnhandledException; unhandled, it ends the app.
        internal bool handled(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }
    /// <summary>
    /// Setting EnableFrameRateCounter only stores the value here; on the phone it shows the
    /// frame-rate counter over the app.
    /// </summary>
    public class Settings { public bool EnableFrameRateCounter { get; set; } }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}
