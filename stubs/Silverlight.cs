// Stand-in for the Silverlight runtime of Windows Phone 7.1 (System.Windows and its namespaces), with only the
// members that the app's files use, and its XAML reader. There is no renderer: Phone.cs prints the screen.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        internal void OnTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        // The name scope of the XAML that this element is the root of.
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        public event EventHandler<RoutedEventArgs> Loaded;

        /// <summary>
        /// Only the name scope of the XAML this element is the root of is searched, so on any other
        /// element this gives null. Silverlight searches the name scope the element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            return Names.GetValueOrDefault(name);
        }

        internal void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public List<object> ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Read(Xaml.Resource(resourceLocator), component, component);
        }

        // An exception that escaped the app's code: the app's handler sees it, and unless it marks it handled,
        // the phone ends the app.
        internal void OnUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            UnhandledException?.Invoke(this, e);
            if (!e.Handled)
            {
                Console.WriteLine("unhandled exception, the app ends: " + exception.GetBaseException().Message);
                Environment.Exit(1);
            }
        }
    }

    public static class MessageBox
    {
        // An OKCancel box takes the next input line as its answer.
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message box " + caption.Trim() + ": " + messageBoxText.Trim());
            if (button == MessageBoxButton.OK || Console.ReadLine() == "ok")
            {
                return MessageBoxResult.OK;
            }
            return MessageBoxResult.Cancel;
        }
    }

    // Reads a page's XAML into its objects: each element is the stand-in type of its local name.
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // The XAML embedded under the path that the URI names, or null.
        internal static XElement Resource(Uri uri)
        {
            string name = uri.OriginalString.Split("component/").Last().TrimStart('/');
            Stream stream = typeof(Xaml).Assembly.GetManifestResourceStream(name);
            return stream == null ? null : XElement.Load(stream);
        }

        internal static object Read(XElement element, object item, object root)
        {
            if (item == null)
            {
                Type found = typeof(Xaml).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName);
                item = Activator.CreateInstance(found ?? throw new InvalidDataException("No element " + element.Name.LocalName));
            }
            Type type = item.GetType();
            // Here an attribute naming neither an event nor a writable property is skipped, where
            // Silverlight's parser raises an error. Dotted names such as attached properties are
            // skipped too, as are x: attributes other than x:Name. Values are converted from plain
            // text, so markup extensions are not resolved.
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)root).Names.Add(attribute.Value, item);
                    if (item is FrameworkElement named)
                    {
                        named.Name = attribute.Value;
                    }
                }
                else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || name.Contains('.'))
                {
                    continue;
                }
                else if (type.GetEvent(name) is EventInfo handled)
                {
                    handled.AddEventHandler(item, Delegate.CreateDelegate(handled.EventHandlerType, root, attribute.Value));
                }
                else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite)
                {
                    property.SetValue(item, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] owner = child.Name.LocalName.Split('.');
                if (owner.Length == 1)
                {
                    // The content property is the first of these four that the type has.
                    // Silverlight takes it from each type's ContentProperty attribute instead.
                    string content = new[] { "Children", "Items", "Buttons", "Content" }.First(n => type.GetProperty(n) != null);
                    Fill(item, type.GetProperty(content), child, root);
                }
                else if (type.GetProperty(owner[1]) is PropertyInfo property)
                {
                    foreach (XElement value in child.Elements())
                    {
                        Fill(item, property, value, root);
                    }
                }
            }
            return item;
        }

        // Puts what the element makes into the property: a dictionary by its key or name, a list, or the value.
        static void Fill(object item, PropertyInfo property, XElement element, object root)
        {
            object value = Read(element, null, root);
            object current = property.GetValue(item);
            if (current is IDictionary dictionary)
            {
                dictionary.Add((string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name"), value);
            }
            else if (current is IList list)
            {
                list.Add(value);
            }
            else
            {
                property.SetValue(item, value);
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
    }

    public class Image : FrameworkElement
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public IList AddedItems { get; set; }
    }

    public class ListBox : FrameworkElement
    {
        object selectedItem;

        public List<object> Items { get; } = new List<object>();

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value != selectedItem)
                {
                    selectedItem = value;
                    // These args carry AddedItems only, while Silverlight's also list the
                    // RemovedItems.
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { AddedItems = value == null ? new object[0] : new[] { value } });
                }
            }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class Slider : FrameworkElement
    {
        double value;

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public double Value
        {
            get { return value; }
            set
            {
                value = Math.Clamp(value, Minimum, Maximum);
                if (value != this.value)
                {
                    this.value = value;
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>());
                }
            }
        }

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior
    {
        public static RepeatBehavior Forever
        {
            // Forever is just the default value here, equal to an unset RepeatBehavior. In
            // Silverlight it is a distinct value.
            get { return new RepeatBehavior(); }
        }
    }

    public class DoubleAnimation
    {
    }

    // Nothing is animated here: a storyboard only knows whether it runs.
    public class Storyboard
    {
        public List<object> Children { get; } = new List<object>();
        public RepeatBehavior RepeatBehavior { get; set; }
        internal bool Running { get; private set; }

        public void Begin()
        {
            Running = true;
        }

        public void Stop()
        {
            Running = false;
        }
    }
}

namespace System.Windows.Threading
{
    // The UI thread's queue. Its SynchronizationContext lets WebClient and the service proxies call back on it.
    public class Dispatcher : SynchronizationContext
    {
        internal static readonly Dispatcher UI = new Dispatcher();

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            BeginInvoke(() => callback(state));
        }

        // Runs the action on the UI thread and waits for it to end.
        internal void Invoke(Action action)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            BeginInvoke(() =>
            {
                action();
                done.Set();
            });
            done.Wait();
        }

        internal void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Application.Current.OnUnhandledException(e);
                }
            }
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        /// <summary>
        /// Each Start launches another endless tick loop and there is no Stop, so ticks never end
        /// and a second Start doubles them. Silverlight's timer has Stop and runs a single tick
        /// sequence.
        /// </summary>
        public void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(Interval);
                    Dispatcher.UI.BeginInvoke(() => Tick?.Invoke(this, EventArgs.Empty));
                }
            }) { IsBackground = true }.Start();
        }
    }
}
