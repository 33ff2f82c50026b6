// Stand-in for the phone's SDK (Microsoft.Phone: pages, frame, pivot, shell, tasks, store licence, device
// info) and for the ad SDK, which shows no ad. The store answers trial (unpaid); the maker is not Nokia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        internal Uri uri;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public Shell.ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        internal void navigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        /// <summary>
        /// Never raised in this stub: a XAML or class that cannot be found throws from the queued
        /// action instead, whereas the platform's frame raises NavigationFailed for a navigation
        /// that fails.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public bool CanGoBack { get { return backStack.Count > 0; } }

        // Finishes on the dispatcher: a new page of the XAML's x:Class with the query string.
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string[] parts = source.OriginalString.Split('?');
                Assembly app = Application.Current.GetType().Assembly;
                var xaml = new Uri("/" + app.GetName().Name + ";component" + parts[0], UriKind.Relative);
                string type = XamlLoader.read(xaml).Attribute(System.Xml.Linq.XName.Get("Class", XamlLoader.X)).Value;
                var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type));
                page.uri = source;
                page.NavigationService = new NavigationService(this);
                foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
                {
                    string[] kv = pair.Split('=');
                    page.NavigationContext.QueryString[kv[0]] = Uri.UnescapeDataString(kv[1]);
                }
                if (Content != null) backStack.Push((PhoneApplicationPage)Content);
                show(page);
            });
            return true;
        }

        // Back to the same earlier page object.
        public void GoBack()
        {
            // With an empty back stack, Pop throws later on the dispatcher here, whereas the
            // platform's GoBack throws at once when CanGoBack is false.
            Deployment.Current.Dispatcher.BeginInvoke(() => show(backStack.Pop()));
        }

        private void show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs { Uri = page.uri, Content = page };
            page.navigatedTo(e);
            Navigated?.Invoke(this, e);
            page.raiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public class Pivot : Selector
    {
        public object Title { get; set; }
        public Pivot() { selectedIndex = 0; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class PerformanceProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService() { Current = this; }

        internal void launch() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void activate() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void deactivate() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void close() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public Uri IconUri { get; set; }
        public event EventHandler Click;
        internal void click() { Click?.Invoke(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        public void Show() { Console.WriteLine("(the store page of this app would open)"); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        public bool IsTrial() { return true; }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        public static string DeviceManufacturer { get { return "Stand-in"; } }
    }
}

namespace Google.AdMob.Ads.WindowsPhone7
{
    public class AdException : Exception { }
}

namespace Google.AdMob.Ads.WindowsPhone7.WPF
{
    public class BannerAd : FrameworkElement
    {
        public string AdUnitID { get; set; }
        public event EventHandler<AdException> AdFailed;
    }
}
