// Stand-in for the phone's System.Windows.Navigation and System.Windows.Threading: page navigation as the
// frame does it, and the one UI thread's queue and timers.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public Uri Uri { get; internal set; }
        public object Content { get; internal set; }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack { get { return frame.CanGoBack; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();

        // From any thread: the UI thread runs it later.
        public void BeginInvoke(Action action)
        {
            // Returns nothing, whereas the platform's Dispatcher.BeginInvoke returns a
            // DispatcherOperation for the queued call.
            lock (queue) queue.Enqueue(action);
        }

        // Runs one queued action or one due timer; false when there is none.
        internal bool runOne()
        {
            Action next = null;
            lock (queue)
            {
                if (queue.Count > 0) next = queue.Dequeue();
            }
            DispatcherTimer due = next == null ? timers.FirstOrDefault(t => t.due <= DateTime.Now) : null;
            if (due != null)
            {
                due.due = DateTime.Now + due.Interval;
                next = due.tick;
            }
            if (next == null) return false;
            try
            {
                next();
            }
            catch (Exception e) when (Application.Current?.handled(e) == true)
            {
            }
            return true;
        }

        // Runs the UI thread for some milliseconds, and at least until nothing is queued or due.
        internal void run(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (true)
            {
                if (runOne()) continue;
                if (DateTime.Now >= end) return;
                Thread.Sleep(5);
            }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        private static List<DispatcherTimer> timers { get { return Deployment.Current.Dispatcher.timers; } }

        public void Start()
        {
            due = DateTime.Now + Interval;
            if (!IsEnabled) timers.Add(this);
            IsEnabled = true;
        }

        public void Stop()
        {
            timers.Remove(this);
            IsEnabled = false;
        }

        internal void tick() { Tick?.Invoke(this, EventArgs.Empty); }
    }
}
