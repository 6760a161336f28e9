// Stand-in for the phone itself: starts the app as the phone does and takes the user's taps; the host and the tests drive it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using XBMCRemote7;

namespace PhoneHost
{
    public class Phone
    {
        private readonly TimeSpan _quiet;

        // what the phone showed besides the screen: message boxes, the marketplace, failed navigations
        public readonly List<string> Shown = new List<string>();
        public readonly List<Exception> Errors = new List<Exception>();

        // told of the marketplace and of failed navigations
        public Action<string> Told = text => { };

        // the user's answer to each message box
        public Func<string, MessageBoxButton, MessageBoxResult> Answer = (text, button) => MessageBoxResult.OK;

        public Phone(TimeSpan quiet)
        {
            _quiet = quiet;
            // Message boxes never wait here: each one goes into Shown, with its caption before the
            // text when the caption is not empty, and returns the scripted Answer at once, whereas
            // MessageBox.Show on the phone blocks until the user picks a button.
            MessageBox.Answer = (text, caption, button) =>
            {
                var shown = caption == "" ? text : caption + ": " + text;
                Shown.Add(shown);
                return Answer(shown, button);
            };
            MarketplaceDetailTask.Opened = () => Tell("marketplace: XBMC Remote7 (not bought: the app stays a trial)");
            // Exceptions the app leaves unhandled are only collected in Errors and the run goes
            // on, whereas on the phone they reach Application.UnhandledException.
            Deployment.Current.Dispatcher.Unhandled = exception => Errors.Add(exception);
        }

        public App App { get; private set; }
        public bool Closed { get; private set; }

        public PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)App.RootFrame.Content; }
        }

        // a phone that has never run the app: its isolated store emptied
        public static void Wipe()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var directory in new[] { "" }.Concat(store.GetDirectoryNames()))
                {
                    foreach (var file in store.GetFileNames(Path.Combine(directory, "*")))
                    {
                        store.DeleteFile(Path.Combine(directory, file));
                    }
                }
            }
            IsolatedStorageSettings.Forget();
        }

        private void Tell(string text)
        {
            Shown.Add(text);
            Told(text);
        }

        // the host's part: create the App, raise Launching, navigate to the manifest's start page
        public void Start()
        {
            Run(() =>
            {
                App = new App();
                App.RootFrame.NavigationFailed += (sender, e) => Tell("navigation failed: " + e.Uri);
                PhoneApplicationService.Current.RaiseLaunching();
                var manifest = XDocument.Parse(XamlLoader.ReadResource(typeof(App).Assembly, "Properties/WMAppManifest.xml"));
                var startPage = manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
                App.RootFrame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
        }

        // runs the action on the UI thread, then the app's work until it is quiet; timers tick for the given seconds
        public void Run(Action action, double timerSeconds = 0)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
            Deployment.Current.Dispatcher.Run(_quiet, DateTime.UtcNow.AddSeconds(timerSeconds));
        }

        public void Wait(double seconds)
        {
            Run(() => { }, seconds);
        }

        public void Tap(string name)
        {
            Run(() =>
            {
                var target = Find(name);
                // IsEnabled is not checked, so a disabled button or app bar item still runs its
                // click here, which a tap on the phone would not do.
                if (target is Button)
                {
                    ((Button)target).OnClick();
                }
                else if (target is ApplicationBarMenuItem)
                {
                    ((ApplicationBarMenuItem)target).RaiseClick();
                }
                else
                {
                    ((UIElement)target).RaiseMouseLeftButtonDown();
                }
            });
        }

        // taps the first element of the item's template that takes taps, then the list selects the item
        public void Tap(string list, string item)
        {
            Run(() =>
            {
                var realised = FindItem(list, item);
                Tree(realised.Content).First(element => element.HandlesMouseLeftButtonDown).RaiseMouseLeftButtonDown();
                ((Selector)Find(list)).SelectedItem = realised.Item;
            });
        }

        public void Select(string list, string item)
        {
            Run(() => ((Selector)Find(list)).SelectedItem = FindItem(list, item).Item);
        }

        public void Type(string name, string text)
        {
            Run(() => ((TextBox)Find(name)).Text = text);
        }

        // the hardware back key: the page before, or on the first page the app closes
        public void Back()
        {
            // No BackKeyPress is raised first, so a page cannot cancel the back key here as it can
            // on the phone.
            if (App.RootFrame.CanGoBack)
            {
                Run(App.RootFrame.GoBack);
            }
            else
            {
                Close();
            }
        }

        public void Close()
        {
            Run(() =>
            {
                // Only Closing is raised and Closed is set. Unlike the phone, which ends the
                // process, static state stays in memory, so a later Start in the same process sees
                // it.
                PhoneApplicationService.Current.RaiseClosing();
                Closed = true;
            });
        }

        public void Deactivate()
        {
            Run(() =>
            {
                Page.RaiseNavigatedFrom(new NavigationEventArgs(App.RootFrame.CurrentSource));
                PhoneApplicationService.Current.RaiseDeactivated();
            });
        }

        public void Activate()
        {
            Run(() =>
            {
                // The same App and page objects get Activated and NavigatedTo, whereas a
                // tombstoned app on the phone is started afresh with a new App and page.
                PhoneApplicationService.Current.RaiseActivated();
                Page.RaiseNavigatedTo(new NavigationEventArgs(App.RootFrame.CurrentSource));
            });
        }

        // the page's address, then what it shows from top to bottom
        public string Screen()
        {
            var lines = new List<string> { "== " + App.RootFrame.CurrentSource };
            Describe(Page, lines);
            var bar = Page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                lines.Add("app bar: " + string.Join(" ", bar.Buttons.Cast<ApplicationBarIconButton>().Select(b => "[" + b.Text + " " + Path.GetFileName(b.IconUri.OriginalString) + "]")));
                if (bar.IsMenuEnabled && bar.MenuItems.Count > 0)
                {
                    lines.Add("menu: " + string.Join(" ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => "[" + m.Text + "]")));
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        private static void Describe(FrameworkElement element, List<string> lines)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            var text = Text(element);
            if (text != null)
            {
                lines.Add(text);
            }
            var list = element as ItemsControl;
            if (list != null)
            {
                var selector = list as Selector;
                foreach (var realised in list.Realised)
                {
                    var texts = new List<string>();
                    Describe(realised.Content, texts);
                    var mark = realised.IsHeader ? "" : selector != null && Equals(selector.SelectedItem, realised.Item) ? "> " : "  ";
                    lines.Add(mark + string.Join(" ", texts));
                }
                return;
            }
            foreach (var child in element.LogicalChildren)
            {
                Describe(child, lines);
            }
        }

        private static string Text(FrameworkElement element)
        {
            if (element is TextBlock)
            {
                return string.IsNullOrEmpty(((TextBlock)element).Text) ? null : ((TextBlock)element).Text;
            }
            if (element is TextBox)
            {
                return element.Name + ": [" + ((TextBox)element).Text + "]";
            }
            if (element is CheckBox)
            {
                return (((CheckBox)element).IsChecked == true ? "[x] " : "[ ] ") + ((CheckBox)element).Content;
            }
            if (element is Button)
            {
                return "[" + ((Button)element).Content + "]";
            }
            if (element is Image)
            {
                return Picture(((Image)element).Source);
            }
            if (element is ProgressBar)
            {
                return "loading...";
            }
            if (element is Panorama)
            {
                var panorama = (Panorama)element;
                var background = panorama.Background as ImageBrush;
                var shown = string.Join(" ", new[] { panorama.Title as string, background == null ? null : Picture(background.ImageSource) }.Where(s => !string.IsNullOrEmpty(s)));
                return shown == "" ? null : shown;
            }
            if (element is PanoramaItem || element is PivotItem)
            {
                var header = element is PanoramaItem ? ((PanoramaItem)element).Header : ((PivotItem)element).Header;
                return "-- " + header + " --";
            }
            return null;
        }

        private static string Picture(ImageSource source)
        {
            var bitmap = source as BitmapSource;
            return bitmap == null || bitmap.PixelWidth == 0 ? null : "[image " + bitmap.PixelWidth + "x" + bitmap.PixelHeight + "]";
        }

        private static IEnumerable<FrameworkElement> Tree(FrameworkElement element)
        {
            return new[] { element }.Concat(element.LogicalChildren.SelectMany(Tree));
        }

        // by x:Name, else a button, app bar item or tappable element showing that text
        private object Find(string name)
        {
            var named = Page.FindName(name);
            if (named != null)
            {
                return named;
            }
            var bar = Page.ApplicationBar;
            var barItems = bar == null ? Enumerable.Empty<ApplicationBarMenuItem>() : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
            return (object)barItems.FirstOrDefault(item => item.Text == name)
                ?? Tree(Page).FirstOrDefault(element => (element is Button && Equals(((Button)element).Content, name))
                    || (element.HandlesMouseLeftButtonDown && Tree(element).Any(e => Text(e) == name)))
                ?? throw new ArgumentException("Nothing on the screen is named " + name);
        }

        // the item at that index, or the one with a string property of that text
        private RealisedItem FindItem(string list, string item)
        {
            var items = ((ItemsControl)Find(list)).Realised.Where(realised => !realised.IsHeader).ToList();
            int index;
            var found = int.TryParse(item, out index) && index < items.Count ? items[index]
                : items.FirstOrDefault(realised => realised.Item.GetType().GetProperties()
                    .Any(property => property.PropertyType == typeof(string) && Equals(property.GetValue(realised.Item), item)));
            if (found == null)
            {
                throw new ArgumentException("No item " + item + " in " + list);
            }
            return found;
        }
    }
}
