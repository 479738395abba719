// Stand-in for Windows Phone 7.1's Microsoft.Phone (frame, page, application service, app bar, tile, tasks,
// marketplace) with only the members that the app's files use, and for the phone itself: Main launches the
// app and reads the user's input, a command a line, printing the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : FrameworkElement
    {
        public object Content { get; set; }
        public ApplicationBar ApplicationBar { get; set; }

        /// <summary>
        /// The frame itself is returned here. In Silverlight this property is a NavigationService
        /// object, not the frame.
        /// </summary>
        public PhoneApplicationFrame NavigationService
        {
            get { return PhoneApplicationFrame.Made; }
        }
    }

    public class PhoneApplicationFrame : FrameworkElement
    {
        // The frame that the app made, which the phone navigates.
        internal static PhoneApplicationFrame Made;

        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Made = this;
        }

        internal PhoneApplicationPage Content { get; private set; }

        internal bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // Makes the x:Class of the page's XAML and shows it.
        public bool Navigate(Uri source)
        {
            // Here navigation completes within the call, including Navigated and the page's
            // Loaded. Silverlight's frame navigates asynchronously and raises Navigated later.
            XElement xaml = Xaml.Resource(source);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(GetType().Assembly.GetType((string)xaml.Attribute(Xaml.X + "Class")));
            if (Content != null)
            {
                backStack.Push(Content);
            }
            Show(page);
            return true;
        }

        internal void GoBack()
        {
            Show(backStack.Pop());
        }

        void Show(PhoneApplicationPage page)
        {
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.OnLoaded();
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    // The phone neither puts the app in the background nor brings it back here, so it is only launched and closed.
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        /// <summary>
        /// The mode is only stored here, because nothing locks. On the phone, Disabled keeps the
        /// screen from locking while the user is idle.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void OnClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class ApplicationBar
    {
        public List<object> Buttons { get; } = new List<object>();
        public List<object> MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler Click;

        internal void OnClick()
        {
            if (IsEnabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }

    public class ShellTile
    {
        // The app's one tile on the start screen.
        public static IEnumerable<ShellTile> ActiveTiles { get; } = new[] { new ShellTile() };
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        // There is no store here: nothing is bought or rated.
        public void Show()
        {
            Console.WriteLine("the store's review page opened");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // Only constructed: it answers nothing, least of all that the app was bought.
    public class LicenseInformation
    {
    }
}

namespace Microsoft.Phone
{
    internal static class Phone
    {
        static void Main()
        {
            new Thread(Dispatcher.UI.Run) { IsBackground = true }.Start();
            string manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml");
            string page = (string)XDocument.Load(manifest).Descendants("DefaultTask").Single().Attribute("NavigationPage");
            Dispatcher.UI.Invoke(() =>
            {
                Activator.CreateInstance(typeof(Phone).Assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.OnLaunching();
                PhoneApplicationFrame.Made.Navigate(new Uri("/" + page, UriKind.Relative));
            });
            string line;
            while ((line = Console.ReadLine()) != null && !(line == "back" && !PhoneApplicationFrame.Made.CanGoBack))
            {
                string[] words = line.Split(' ', 3);
                if (words[0] == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                }
                else if (words[0] != "show")
                {
                    Dispatcher.UI.Invoke(() => Command(words));
                }
                Print();
            }
            // The Back key on the first page, or the end of input: the app closes.
            Dispatcher.UI.Invoke(() => PhoneApplicationService.Current.OnClosing());
            Console.WriteLine("the app closed");
            Environment.Exit(0);
        }

        static void Command(string[] words)
        {
            PhoneApplicationFrame frame = PhoneApplicationFrame.Made;
            PhoneApplicationPage page = frame.Content;
            object named = words.Length > 1 ? page.FindName(words[1]) : null;
            switch (words[0])
            {
                case "tap":
                    if (named is UIElement element)
                    {
                        element.OnTap();
                    }
                    else
                    {
                        IEnumerable<ApplicationBarMenuItem> items = page.ApplicationBar.Buttons.Concat(page.ApplicationBar.MenuItems).Cast<ApplicationBarMenuItem>();
                        (named as ApplicationBarMenuItem ?? items.First(i => i.Text == words[1])).OnClick();
                    }
                    break;
                case "select":
                    ListBox list = (ListBox)named;
                    list.SelectedItem = list.Items[int.Parse(words[2])];
                    break;
                case "slide":
                    ((Slider)named).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
                    break;
                case "type":
                    ((TextBox)named).Text = words.Length > 2 ? words[2] : "";
                    break;
                case "back":
                    frame.GoBack();
                    break;
            }
        }

        // The screen: nothing shows before the app sets its RootVisual.
        static void Print()
        {
            if (!(Application.Current.RootVisual is PhoneApplicationFrame frame))
            {
                return;
            }
            PhoneApplicationPage page = frame.Content;
            Console.WriteLine("== " + page.GetType().Name);
            Print(page.Content);
            foreach (KeyValuePair<object, object> resource in page.Resources.ToArray())
            {
                if (resource.Value is Storyboard storyboard && storyboard.Running)
                {
                    Console.WriteLine(resource.Key + " running");
                }
            }
            if (page.ApplicationBar != null)
            {
                Console.WriteLine("buttons: " + string.Join(" ", page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.IsEnabled ? b.Text : "(" + b.Text + ")")));
                Console.WriteLine("menu: " + string.Join(" ", page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
            }
        }

        static void Print(object item)
        {
            if (item is UIElement element && element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            if (item is FrameworkElement named && named.Name != null)
            {
                string shown = item switch
                {
                    TextBlock text => text.Text,
                    TextBox text => text.Text,
                    ListBox list => string.Join(" | ", list.Items.ToArray().Select(i => i.ToString().Trim())),
                    Slider slider => slider.Value.ToString(CultureInfo.InvariantCulture),
                    _ => ""
                };
                Console.WriteLine((string.IsNullOrEmpty(shown) ? named.Name : named.Name + ": " + shown).TrimEnd());
            }
            if (item is Panel panel)
            {
                foreach (UIElement child in panel.Children)
                {
                    Print(child);
                }
            }
        }
    }
}
