/*
 * Shows a message over the page and hides it four seconds after the latest showPopUp call. Its
 * only content is one TextBlock: showPopUp fills it, makes the control visible and restarts the
 * timer, and the timer's Tick collapses the control again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace cc.jmap.utils
{
    /// <summary>
    /// A message shown over the page for a short time, then hidden.
    /// </summary>
    public class Toast : UserControl
    {
        private TextBlock messageTextBlock = new TextBlock();
        private DispatcherTimer hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };

        public Toast()
        {
            this.Content = this.messageTextBlock;
            this.Visibility = Visibility.Collapsed;
            this.hideTimer.Tick += this.hideTimer_Tick;
        }

        public void showPopUp(string message)
        {
            this.messageTextBlock.Text = message;
            this.Visibility = Visibility.Visible;
            // 新訊息重新計時
            this.hideTimer.Stop();
            this.hideTimer.Start();
        }

        private void hideTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire once per message instead of collapsing the
            // control again every four seconds.
            this.hideTimer.Stop();
            this.Visibility = Visibility.Collapsed;
        }
    }
}
