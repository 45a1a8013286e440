// Stand-in of the phone's XAML reader: builds the element tree of a page or of the app from the
// XAML that the XAML step (Xaml.targets) embedded, hooks its events to the code-behind and
// records its names for FindName. What the stand-in has no member for is skipped.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        private static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] presentation = { "System.Windows", "System.Windows.Controls", "System.Windows.Media" };

        internal static void Load(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.Split(";component/")[1];
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(name))
            {
                Fill(component, XDocument.Load(stream).Root, component);
            }
        }

        private static Type Resolve(XNamespace ns, string name)
        {
            string[] namespaces = ns.NamespaceName.StartsWith("clr-namespace:")
                ? new[] { ns.NamespaceName.Substring(14).Split(';')[0] }
                : presentation;
            return namespaces.SelectMany(n => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n + "." + name)))
                .FirstOrDefault(t => t != null);
        }

        private static object Create(XElement element, object component)
        {
            Type type = Resolve(element.Name.Namespace, element.Name.LocalName);
            if (type == null)
                return null;
            object target = Activator.CreateInstance(type);
            Fill(target, element, component);
            return target;
        }

        private static void Fill(object target, XElement element, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string member = attribute.Name.LocalName;
                if (attribute.Name == x + "Name")
                    ((FrameworkElement)component).names[attribute.Value] = target;
                // Attribute values in braces, such as bindings and StaticResource, and dotted
                // attached-property attributes such as Grid.Row are skipped here, where the
                // phone's XAML parser applies them.
                if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None
                    || member.Contains('.') || attribute.Value.StartsWith("{"))
                    continue;
                EventInfo e = type.GetEvent(member);
                PropertyInfo property = type.GetProperty(member);
                if (e != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                }
                else if (property != null && property.CanWrite)
                {
                    Type valueType = property.PropertyType;
                    // Only enums, primitives and strings are converted; attribute values of other
                    // types, such as brushes, thicknesses or URIs, are dropped, where the phone's
                    // parser converts them with type converters.
                    if (valueType.IsEnum)
                        property.SetValue(target, Enum.Parse(valueType, attribute.Value));
                    else if (valueType.IsPrimitive || valueType == typeof(string))
                        property.SetValue(target, Convert.ChangeType(attribute.Value, valueType, CultureInfo.InvariantCulture));
                }
            }
            foreach (XElement child in element.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 1)
                {
                    // Content: a panel's children, else the single content.
                    object value = Create(child, component);
                    if (value == null)
                        continue;
                    if (type.GetProperty("Children")?.GetValue(target) is IList children)
                        children.Add(value);
                    else
                        type.GetProperty("Content")?.SetValue(target, value);
                    continue;
                }
                Type owner = Resolve(child.Name.Namespace, parts[0]);
                PropertyInfo property = type.GetProperty(parts[1]);
                if (owner == null)
                    continue;
                if (!owner.IsAssignableFrom(type) || property == null)
                {
                    // An attached property, such as GestureService.GestureListener.
                    owner.GetMethod("Set" + parts[1])?.Invoke(null, new[] { target, Create(child.Elements().First(), component) });
                }
                else if (property.GetValue(target) is IDictionary dictionary)
                {
                    foreach (XElement item in child.Elements())
                        dictionary[(string)item.Attribute(x + "Key")] = Create(item, component);
                }
                else if (property.GetValue(target) is IList list)
                {
                    foreach (XElement item in child.Elements())
                        list.Add(Create(item, component));
                }
                else if (property.CanWrite)
                {
                    property.SetValue(target, Create(child.Elements().First(), component));
                }
            }
        }
    }
}
