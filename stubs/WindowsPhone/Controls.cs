// Stand-in for Silverlight's controls (System.Windows.Controls, .Primitives, .Data, .Input): only what XBMC Remote7 uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    // {Binding Path, Converter=..., ConverterParameter=...} on one property of an element
    internal class Binding
    {
        public PropertyInfo Property;
        public string Path;
        public IValueConverter Converter;
        public object ConverterParameter;

        /// <summary>
        /// Path is looked up as one property name with GetProperty, so a dotted path such as "A.B"
        /// or an unknown name gives null in this stub, where Silverlight resolves property paths.
        /// </summary>
        public void Update(FrameworkElement target)
        {
            var source = target.DataContext;
            object value = null;
            if (source != null)
            {
                if (Path != null)
                {
                    var property = source.GetType().GetProperty(Path);
                    source = property == null ? null : property.GetValue(source);
                }
                value = Converter == null ? source : Converter.Convert(source, Property.PropertyType, ConverterParameter, CultureInfo.CurrentCulture);
            }
            XamlLoader.SetValue(target, Property, value);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                {
                    return;
                }
                _selectedItem = value;
                if (SelectionChanged != null)
                {
                    // These args carry no AddedItems or RemovedItems, unlike Silverlight's
                    // SelectionChangedEventArgs.
                    SelectionChanged(this, new SelectionChangedEventArgs());
                }
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace System.Windows.Controls
{
    // an element that XAML content is added to
    internal interface IAddChild
    {
        void AddChild(object child);
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class Control : FrameworkElement
    {
    }

    public class Panel : FrameworkElement, IAddChild
    {
        private readonly List<UIElement> _children = new List<UIElement>();

        public Brush Background { get; set; }

        void IAddChild.AddChild(object child)
        {
            _children.Add((UIElement)child);
            Adopt(child as FrameworkElement);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return _children.OfType<FrameworkElement>(); }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement, IAddChild
    {
        private UIElement _child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return _child; }
            set
            {
                _child = value;
                Adopt(value as FrameworkElement);
            }
        }

        void IAddChild.AddChild(object child)
        {
            Child = (UIElement)child;
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return _child is FrameworkElement ? new[] { (FrameworkElement)_child } : Enumerable.Empty<FrameworkElement>(); }
        }
    }

    public class ContentControl : Control, IAddChild
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                Adopt(value as FrameworkElement);
            }
        }

        void IAddChild.AddChild(object child)
        {
            Content = child;
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return _content is FrameworkElement ? new[] { (FrameworkElement)_content } : Enumerable.Empty<FrameworkElement>(); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }

    public class CheckBox : Button
    {
        public bool? IsChecked { get; set; }

        /// <summary>
        /// Only flips between true and false and raises no Checked or Unchecked events, unlike
        /// Silverlight's ToggleButton, which has both those events and a three-state mode.
        /// </summary>
        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class DataTemplate
    {
        internal XElement Content;
        internal object Root;

        internal DependencyObject LoadContent()
        {
            return (DependencyObject)XamlLoader.CreateTemplateContent(this);
        }
    }

    // one item of an items control as the screen shows it
    internal class RealisedItem
    {
        public object Item;
        public FrameworkElement Content;
        public bool IsHeader;
    }

    public class ItemsControl : Control
    {
        private IEnumerable _itemsSource;
        internal readonly List<RealisedItem> Realised = new List<RealisedItem>();

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            // Items are realised once, when the source is assigned; later changes to an
            // INotifyCollectionChanged source are not tracked here, unlike Silverlight's
            // ItemsControl.
            set
            {
                _itemsSource = value;
                Realised.Clear();
                if (value != null)
                {
                    Realise(value);
                }
            }
        }

        internal virtual void Realise(IEnumerable items)
        {
            foreach (var item in items)
            {
                AddRealised(item, ItemTemplate, false);
            }
        }

        internal void AddRealised(object item, DataTemplate template, bool isHeader)
        {
            var content = template == null ? new TextBlock { Text = item.ToString() } : (FrameworkElement)template.LoadContent();
            content.DataContext = item;
            Adopt(content);
            Realised.Add(new RealisedItem { Item = item, Content = content, IsHeader = isHeader });
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Realised.Select(realised => realised.Content); }
        }
    }

    public class ListBox : Selector
    {
    }
}
