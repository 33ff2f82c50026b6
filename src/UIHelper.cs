/*
 * Runs an action once after a delay on the dispatcher thread. A DispatcherTimer subclass carries
 * the action so that the shared tick handler can find it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Google.AdMob;
using Google.AdMob.Ads.WindowsPhone7;


using System.Windows.Threading;
using System.Runtime.CompilerServices;



namespace CurrencyNow
{
    public static class UIHelper
    {
        public static void SetTimeout(int milliseconds, Action func)
        {
            DispatcherTimerContainingAction dt = new DispatcherTimerContainingAction()
            {
                Interval = new TimeSpan(0, 0, 0, 0, milliseconds),
                Action = func
            };
            dt.Tick += new EventHandler(_onTimeout);
            dt.Start();
        }
        /// <summary>
        /// Stops the timer before invoking the action so it fires only once; the handler is
        /// detached afterwards.
        /// </summary>
        private static void _onTimeout(object sender, EventArgs arg)
        {
            DispatcherTimerContainingAction dt = sender as DispatcherTimerContainingAction;
            dt.Stop();
            dt.Action.Invoke();
            dt.Tick -= new EventHandler(_onTimeout);
        }
    }
    /// <summary>
    /// Adds an Action property so the tick handler can read the callback from the sender.
    /// </summary>
    public class DispatcherTimerContainingAction : DispatcherTimer
    {
        public System.Action Action { get; set; }
    }
}
