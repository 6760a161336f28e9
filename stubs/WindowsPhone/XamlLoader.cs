// Stand-in for Silverlight's XAML loader: builds the element tree of a page or the App from its embedded XAML.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationClrNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Media" };

        // the XAML embedded in the assembly under its path, such as Views/HomePage.xaml
        public static string ReadResource(Assembly assembly, string path)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                throw new FileNotFoundException("No XAML at " + path);
            }
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        public static string ClassOf(string xaml)
        {
            return XElement.Parse(xaml).Attribute(XamlNamespace + "Class").Value;
        }

        public static void Load(object component, string xaml)
        {
            var names = new Dictionary<string, object>();
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = names;
            }
            Apply(component, XElement.Parse(xaml), component, names);
        }

        public static object CreateTemplateContent(DataTemplate template)
        {
            return Create(template.Content, template.Root, new Dictionary<string, object>());
        }

        // sets a property from XAML text, a resource or a bound value; what does not convert is left unset
        public static void SetValue(object target, PropertyInfo property, object value)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                var text = value.ToString();
                try
                {
                    if (type == typeof(string))
                    {
                        value = text;
                    }
                    else if (!(value is string))
                    {
                        return;
                    }
                    else if (type.IsEnum)
                    {
                        value = Enum.Parse(type, text);
                    }
                    else if (type == typeof(Uri))
                    {
                        value = new Uri(text, UriKind.RelativeOrAbsolute);
                    }
                    else if (type == typeof(ImageSource))
                    {
                        value = new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception)
                {
                    // Silverlight's parser raises a XamlParseException for a value it cannot
                    // convert instead.
                    return;
                }
            }
            property.SetValue(target, value);
        }

        private static object Create(XElement element, object root, Dictionary<string, object> names)
        {
            var type = ResolveType(element.Name);
            if (type == null)
            {
                // An element of an unknown namespace or type is dropped with all its content,
                // where Silverlight fails the whole load.
                return null;
            }
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Content = element.Elements().FirstOrDefault(), Root = root };
            }
            var created = Activator.CreateInstance(type);
            Apply(created, element, root, names);
            return created;
        }

        private static Type ResolveType(XName name)
        {
            if (name.NamespaceName == PresentationNamespace)
            {
                return PresentationClrNamespaces.Select(clrNamespace => typeof(XamlLoader).Assembly.GetType(clrNamespace + "." + name.LocalName)).FirstOrDefault(type => type != null);
            }
            if (!name.NamespaceName.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                return null;
            }
            var fullName = name.NamespaceName.Substring(14).Split(';')[0] + "." + name.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(fullName)).FirstOrDefault(type => type != null);
        }

        // attributes, then property elements and content, in document order
        private static void Apply(object target, XElement element, object root, Dictionary<string, object> names)
        {
            // Dotted attributes, such as the attached Grid.Row, are skipped, so attached
            // properties set as attributes have no effect here.
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && !a.Name.LocalName.Contains('.')))
            {
                if (attribute.Name == XamlNamespace + "Name")
                {
                    names[attribute.Value] = target;
                    if (target is FrameworkElement)
                    {
                        ((FrameworkElement)target).Name = attribute.Value;
                    }
                }
                else if (attribute.Name.Namespace == XNamespace.None)
                {
                    SetMember(target, attribute.Name.LocalName, attribute.Value, root);
                }
            }
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    SetPropertyElement(target, child.Name.LocalName.Substring(dot + 1), child, root, names);
                    continue;
                }
                var created = Create(child, root, names);
                // Children reach the target only through IAddChild, and inner text is never read.
                // Silverlight uses the type's content property, so here elements of other types
                // lose their XAML children and text.
                if (created != null && target is IAddChild)
                {
                    ((IAddChild)target).AddChild(created);
                }
            }
        }

        private static void SetMember(object target, string memberName, string value, object root)
        {
            var eventInfo = target.GetType().GetEvent(memberName);
            if (eventInfo != null)
            {
                // the handler is a method of the page (or App) that the XAML belongs to
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, root, value, false, false);
                // A handler name that does not bind to a method of root is skipped without error,
                // where Silverlight's loader throws.
                if (handler != null)
                {
                    eventInfo.AddEventHandler(target, handler);
                }
                return;
            }
            var property = target.GetType().GetProperty(memberName);
            if (property == null || !property.CanWrite)
            {
                // An unknown or read-only property is ignored here, where Silverlight throws.
                return;
            }
            if (value.StartsWith("{Binding", StringComparison.Ordinal))
            {
                if (target is FrameworkElement)
                {
                    ((FrameworkElement)target).AddBinding(ParseBinding(property, value, root));
                }
                return;
            }
            if (value.StartsWith("{StaticResource", StringComparison.Ordinal))
            {
                var resource = FindResource(value, root);
                if (resource != null)
                {
                    SetValue(target, property, resource);
                }
                return;
            }
            // Other markup extensions, such as {x:Null} or {TemplateBinding}, reach SetValue as
            // plain text, where Silverlight evaluates them.
            SetValue(target, property, value);
        }

        private static void SetPropertyElement(object target, string propertyName, XElement element, object root, Dictionary<string, object> names)
        {
            var property = target.GetType().GetProperty(propertyName);
            if (property == null)
            {
                return;
            }
            var current = property.GetValue(target);
            foreach (var child in element.Elements())
            {
                var created = Create(child, root, names);
                if (created == null)
                {
                    continue;
                }
                if (current is ResourceDictionary)
                {
                    ((ResourceDictionary)current)[child.Attribute(XamlNamespace + "Key").Value] = created;
                }
                else if (current is IList)
                {
                    ((IList)current).Add(created);
                }
                else
                {
                    SetValue(target, property, created);
                }
            }
        }

        // {StaticResource Key}: the page's resources, then the App's
        private static object FindResource(string reference, object root)
        {
            var key = reference.Trim('{', '}').Substring(14).Trim();
            var element = root as FrameworkElement;
            object found;
            // Resources of elements between the target and root are not searched, and a missing
            // key gives null, so the property stays unset. Silverlight searches every ancestor and
            // throws for a missing key.
            if (element != null && element.Resources.TryGetValue(key, out found))
            {
                return found;
            }
            return Application.Current.Resources.TryGetValue(key, out found) ? found : null;
        }

        // {Binding Path, Converter={StaticResource Key}, ConverterParameter='a,b'}
        private static Binding ParseBinding(PropertyInfo property, string text, object root)
        {
            var binding = new Binding { Property = property };
            var parts = new List<string>();
            var depth = 0;
            var quoted = false;
            var start = 8;
            for (var i = start; i < text.Length - 1; i++)
            {
                var c = text[i];
                quoted ^= c == '\'';
                depth += quoted ? 0 : c == '{' ? 1 : c == '}' ? -1 : 0;
                if (c == ',' && depth == 0 && !quoted)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start, text.Length - 1 - start));
            foreach (var part in parts.Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var equals = part.IndexOf('=');
                var value = part.Substring(equals + 1).Trim().Trim('\'');
                var key = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                // Only Path, Converter and ConverterParameter are read. Other binding settings
                // Silverlight accepts, such as Mode, ElementName or Source, are ignored.
                if (key == "Path")
                {
                    binding.Path = value;
                }
                else if (key == "Converter")
                {
                    binding.Converter = FindResource(value, root) as IValueConverter;
                }
                else if (key == "ConverterParameter")
                {
                    binding.ConverterParameter = value;
                }
            }
            return binding;
        }
    }
}
