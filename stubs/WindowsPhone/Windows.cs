// Stand-in for the phone's Silverlight runtime (System.Windows): only what XBMC Remote7 uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    /// <summary>
    /// Lacks the None value of Silverlight's MessageBoxResult, so OK is 0 here rather than 1.
    /// </summary>
    public enum MessageBoxResult
    {
        OK,
        Cancel
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;

        internal bool HandlesMouseLeftButtonDown
        {
            get { return MouseLeftButtonDown != null; }
        }

        internal void RaiseMouseLeftButtonDown()
        {
            MouseLeftButtonDown(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        private bool _hasDataContext;
        private readonly List<Data.Binding> _bindings = new List<Data.Binding>();

        // names of the XAML that this element is the root of
        internal Dictionary<string, object> NameScope;

        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public FrameworkElement Parent { get; internal set; }
        public string Name { get; set; }
        /// <summary>
        /// Width and Height start at 0 here, while Silverlight's start at double.NaN, which means
        /// automatic size.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        public ResourceDictionary Resources { get; set; }

        public object DataContext
        {
            get { return _hasDataContext ? _dataContext : Parent == null ? null : Parent.DataContext; }
            set
            {
                _dataContext = value;
                _hasDataContext = true;
                RefreshBindings();
            }
        }

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found))
                {
                    return found;
                }
            }
            return null;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal void AddBinding(Data.Binding binding)
        {
            _bindings.Add(binding);
            binding.Update(this);
        }

        // re-evaluates the bindings of this element and of those that inherit its DataContext
        internal void RefreshBindings()
        {
            foreach (var binding in _bindings)
            {
                binding.Update(this);
            }
            foreach (var child in LogicalChildren.Where(child => !child._hasDataContext))
            {
                child.RefreshBindings();
            }
        }

        internal void Adopt(FrameworkElement child)
        {
            if (child != null)
            {
                child.Parent = this;
                if (!child._hasDataContext)
                {
                    child.RefreshBindings();
                }
            }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        private readonly Settings _settings = new Settings();

        public Settings Settings
        {
            get { return _settings; }
        }
    }

    public class Application
    {
        private static readonly SilverlightHost SharedHost = new SilverlightHost();

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();

            // theme resources that the phone supplies: dark theme
            Resources["PhoneDarkThemeVisibility"] = Visibility.Visible;
            // Only these three of the phone's theme resources exist. A {StaticResource} to any
            // other, such as PhoneForegroundBrush, finds nothing, and the property stays unset.
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
            Resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }

        public SilverlightHost Host
        {
            get { return SharedHost; }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        // loads the XAML at /Assembly;component/path into the component
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var address = resourceLocator.OriginalString;
            var index = address.IndexOf(";component/", StringComparison.Ordinal);
            var assemblyName = address.Substring(1, index - 1);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            XamlLoader.Load(component, XamlLoader.ReadResource(assembly, address.Substring(index + 11)));
        }

        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null)
            {
                UnhandledException(this, args);
            }
            return args.Handled;
        }
    }

    public class Deployment
    {
        private static readonly Deployment Shared = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return Shared; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    public static class MessageBox
    {
        // the device answers each message box (set by the phone host)
        internal static Func<string, string, MessageBoxButton, MessageBoxResult> Answer =
            (text, caption, button) => MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Answer(messageBoxText, caption, button);
        }
    }
}
