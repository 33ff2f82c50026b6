// Stand-in for the phone itself: it starts the app, takes typed gestures and prints the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhonePlatform
{
    public class Device
    {
        private readonly PhoneApplicationFrame frame;
        private static System.Windows.Threading.Dispatcher dispatcher { get { return Deployment.Current.Dispatcher; } }
        private PhoneApplicationPage page { get { return (PhoneApplicationPage)frame.Content; } }

        public Device(PhoneApplicationFrame frame) { this.frame = frame; }

        // Launching, then the first page, shown as soon as it has loaded.
        public void launch(Uri firstPage)
        {
            PhoneApplicationService.Current.launch();
            frame.Navigate(firstPage);
            while (frame.Content == null && dispatcher.runOne()) { }
        }

        // One gesture, then the queued UI work; false once the app has closed.
        public bool gesture(string line)
        {
            string[] w = line.Trim().Split(' ', 4);
            switch (w[0])
            {
                case "show": case "": break;
                case "tap":
                    var element = (FrameworkElement)page.FindName(w[1]);
                    if (w.Length > 2)
                    {
                        var list = (Selector)element;
                        int i = int.Parse(w[2]);
                        list.SelectedIndex = i;
                        if (i < list.containers.Count) list.containers[i].raiseTap();
                    }
                    else element.raiseTap();
                    break;
                case "type":
                    var box = (TextBox)page.FindName(w[1]);
                    box.Focus();
                    foreach (char c in line.Trim().Split(' ', 3)[2]) box.Text += c;
                    break;
                case "blur": TextBox.focused?.blur(); break;
                case "drag":
                    FrameworkElement item = ((ItemsControl)page.FindName(w[1])).containers[int.Parse(w[2])];
                    var drop = new ManipulationCompletedEventArgs();
                    drop.TotalManipulation.Translation = new Point(0, (int.Parse(w[3]) - int.Parse(w[2])) * item.ActualHeight);
                    item.raiseManipulationCompleted(drop);
                    break;
                case "appbar": (page.ApplicationBar?.Buttons[int.Parse(w[1])] as ApplicationBarIconButton)?.click(); break;
                case "pivot": all(page).OfType<Pivot>().First().SelectedIndex = int.Parse(w[1]); break;
                case "back":
                    if (!frame.CanGoBack) return false;
                    frame.GoBack();
                    break;
                case "leave": PhoneApplicationService.Current.deactivate(); break;
                case "return": PhoneApplicationService.Current.activate(); break;
                case "wait": dispatcher.run(int.Parse(w[1])); break;
                case "quit": return false;
                default: Console.WriteLine("unknown gesture: " + line); break;
            }
            dispatcher.run(0);
            return true;
        }

        // Closing, as when the user leaves with Back.
        public void close() { PhoneApplicationService.Current.close(); }

        // The page, its popups, its visible texts in tree order and its app bar.
        public string screen()
        {
            var s = new StringBuilder("== " + page.GetType().Name + "\n");
            foreach (Popup p in Popup.open) s.Append(("popup: " + p.Child?.GetType().Name + " " + line(p.Child)).TrimEnd() + "\n");
            print(page, s);
            if (page.ApplicationBar != null)
                s.Append("appbar: " + string.Join(" | ", page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select((b, i) => i + " " + b.Text)) + "\n");
            return s.ToString();
        }

        private static IEnumerable<FrameworkElement> all(FrameworkElement e)
        {
            return new[] { e }.Concat(e.children().SelectMany(all));
        }

        private static string line(FrameworkElement e)
        {
            var s = new StringBuilder();
            print(e, s);
            return s.ToString().Replace('\n', ' ').Trim();
        }

        private static void print(FrameworkElement e, StringBuilder s)
        {
            if (e == null || e.Visibility == Visibility.Collapsed) return;
            switch (e)
            {
                case TextBlock t:
                    if (!string.IsNullOrEmpty(t.Text)) s.Append(t.Text + "\n");
                    return;
                case TextBox b:
                    s.Append(b.Name + ": [" + b.Text + "]\n");
                    return;
                case Image i:
                    if (i.Source != null) s.Append("image: " + i.Source + "\n");
                    return;
                case PerformanceProgressBar p:
                    if (p.IsIndeterminate) s.Append("progress: running\n");
                    return;
                case Pivot p:
                    s.Append("pivot: " + string.Join(" ", p.Items.Select((item, i) => i == p.SelectedIndex ? "[" + ((PivotItem)item).Header + "]" : ((PivotItem)item).Header)) + "\n");
                    print(p.Items[p.SelectedIndex], s);
                    return;
                case ItemsControl l when l.ItemsSource != null:
                    for (int i = 0; i < l.containers.Count; i++) s.Append(l.Name + " " + i + ": " + line(l.containers[i]) + "\n");
                    return;
            }
            foreach (FrameworkElement c in e.children()) print(c, s);
        }
    }
}
