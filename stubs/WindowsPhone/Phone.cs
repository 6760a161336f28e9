// Stand-in for Microsoft.Phone (pages, frame, shell, tasks, marketplace) and the WP7 toolkit: only what XBMC Remote7 uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls.Primitives;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls.Primitives
{
    /// <summary>
    /// Keeps XAML children in a private list reached only through LogicalChildren, with no Items or
    /// ItemsSource. The toolkit's TemplatedItemsControl is an ItemsControl.
    /// </summary>
    public class TemplatedItemsControl<T> : Control, IAddChild
    {
        private readonly List<object> _items = new List<object>();

        void IAddChild.AddChild(object child)
        {
            _items.Add(child);
            Adopt(child as FrameworkElement);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return _items.OfType<FrameworkElement>(); }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, PhoneApplicationPage>> _backStack = new Stack<KeyValuePair<Uri, PhoneApplicationPage>>();
        private readonly NavigationService _navigationService;

        public PhoneApplicationFrame()
        {
            _navigationService = new NavigationService(this);
        }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public Uri CurrentSource { get; private set; }

        public bool CanGoBack
        {
            get { return _backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            return _navigationService.Navigate(source);
        }

        public void GoBack()
        {
            _navigationService.GoBack();
        }

        // creates the page that the address names and shows it
        internal void Load(Uri source)
        {
            var parts = source.OriginalString.Split(new[] { '?' }, 2);
            Type pageType;
            try
            {
                var assembly = Application.Current.GetType().Assembly;
                pageType = assembly.GetType(XamlLoader.ClassOf(XamlLoader.ReadResource(assembly, parts[0].TrimStart('/'))), true);
            }
            catch (Exception exception)
            {
                if (NavigationFailed != null)
                {
                    NavigationFailed(this, new NavigationFailedEventArgs(source, exception));
                }
                return;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(pageType);
            var query = new Dictionary<string, string>();
            if (parts.Length > 1)
            {
                foreach (var pair in parts[1].Split('&').Select(pair => pair.Split(new[] { '=' }, 2)))
                {
                    query[Uri.UnescapeDataString(pair[0])] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "";
                }
            }
            page.NavigationContext = new NavigationContext(query);
            var current = Content as PhoneApplicationPage;
            if (current != null)
            {
                current.RaiseNavigatedFrom(new NavigationEventArgs(source));
                _backStack.Push(new KeyValuePair<Uri, PhoneApplicationPage>(CurrentSource, current));
            }
            Show(source, page);
        }

        // returns to the kept instance of the page before
        internal void Return()
        {
            var previous = _backStack.Pop();
            ((PhoneApplicationPage)Content).RaiseNavigatedFrom(new NavigationEventArgs(previous.Key));
            Show(previous.Key, previous.Value);
        }

        private void Show(Uri source, PhoneApplicationPage page)
        {
            CurrentSource = source;
            Content = page;
            page.NavigationService = _navigationService;
            var args = new NavigationEventArgs(source);
            if (Navigated != null)
            {
                Navigated(this, args);
            }
            page.RaiseNavigatedTo(args);
        }
    }

    /// <summary>
    /// Adds nothing to PhoneApplicationFrame, so no page transition plays, unlike the toolkit's
    /// TransitionFrame.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    public class Panorama : TemplatedItemsControl<PanoramaItem>
    {
        public object Title { get; set; }
        public Brush Background { get; set; }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>
    /// Has no SelectedIndex or SelectedItem, unlike the phone's Pivot.
    /// </summary>
    public class Pivot : TemplatedItemsControl<PivotItem>
    {
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    // its source is a list of groups; a group with no items is not shown
    public class LongListSelector : Selector
    {
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate GroupItemTemplate { get; set; }

        internal override void Realise(IEnumerable groups)
        {
            foreach (IEnumerable group in groups)
            {
                var items = group.Cast<object>().ToList();
                if (items.Count > 0 && GroupHeaderTemplate != null)
                {
                    AddRealised(group, GroupHeaderTemplate, true);
                }
                foreach (var item in items)
                {
                    AddRealised(item, ItemTemplate, false);
                }
            }
        }
    }
}

namespace Microsoft.Phone.Shell
{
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

    public class PhoneApplicationService
    {
        private readonly Dictionary<string, object> _state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        // the transient state: kept while the app is left, gone when it closes
        public IDictionary<string, object> State
        {
            get { return _state; }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }

        internal void RaiseActivated()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        internal void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class ApplicationBar : IAddChild
    {
        private readonly List<object> _buttons = new List<object>();
        private readonly List<object> _menuItems = new List<object>();

        /// <summary>
        /// IsVisible and IsMenuEnabled start false here, while the phone's ApplicationBar starts
        /// with both true, so a bar declared in XAML without them reads as hidden.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }

        public IList Buttons
        {
            get { return _buttons; }
        }

        public IList MenuItems
        {
            get { return _menuItems; }
        }

        void IAddChild.AddChild(object child)
        {
            (child is ApplicationBarIconButton ? _buttons : _menuItems).Add(child);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceDetailTask
    {
        // told when the marketplace opens (set by the phone host)
        internal static Action Opened = () => { };

        // the marketplace shows the app's page; nothing is bought here
        public void Show()
        {
            Opened();
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // the app store's licence: nothing on this machine marks the app as bought
    public class LicenseInformation
    {
    }
}
