// Stands in for the phone runtime's XAML loader: builds an element tree from the app's XAML onto its component.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // Sets target's attributes and children from element; names and event handlers belong to root.
        internal static void Apply(object root, object target, XElement element)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName, text = attribute.Value;
                if (attribute.Name == X + "Name") ((UIElement)root).Register(text, target);
                // Attached properties such as Grid.Row, attributes in other namespaces and
                // {StaticResource} values are skipped and keep the element's defaults; the phone's
                // loader applies them.
                if (attribute.Name.Namespace != XNamespace.None || attribute.IsNamespaceDeclaration || name.Contains('.') || text.StartsWith("{StaticResource"))
                    continue;
                EventInfo handler = type.GetEvent(name);
                // An attribute that names neither an event nor a property of the type is silently
                // ignored here, where the phone's parser fails with a XamlParseException.
                PropertyInfo property = type.GetProperty(name);
                if (handler != null)
                    handler.AddEventHandler(target, root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .CreateDelegate(handler.EventHandlerType, root));
                else if (property == null)
                    continue;
                else if (text.StartsWith("{Binding "))
                    ((UIElement)target).Bindings.Add(new Binding((UIElement)target, property, text[9..^1].Trim()));
                else
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, text)
                        : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property == null) continue;
                    if (property.CanWrite) property.SetValue(target, Create(root, child.Elements().Single()));
                    else foreach (XElement item in child.Elements()) ((IList)property.GetValue(target)).Add(Create(root, item));
                }
                else if (target is ContentControl control) control.Content = (UIElement)Create(root, child);
                else if (target is Panel panel)
                {
                    var content = (UIElement)Create(root, child);
                    content.Parent = panel;
                    panel.Children.Add(content);
                }
                else ((ApplicationBar)target).Buttons.Add(Create(root, child));
            }
        }

        // The default namespace names System.Windows.Controls, then System.Windows; clr-namespace:NS;assembly=A names NS in A.
        internal static object Create(object root, XElement element)
        {
            string space = element.Name.NamespaceName, name = element.Name.LocalName;
            Assembly phone = typeof(Xaml).Assembly;
            Type type = space.StartsWith("clr-namespace:")
                ? Type.GetType(space.Substring(14).Replace(";assembly=", "." + name + ", "), true)
                : phone.GetType("System.Windows.Controls." + name) ?? phone.GetType("System.Windows." + name, true);
            object created = Activator.CreateInstance(type);
            if (created is DataTemplate template) template.Content = element.Elements().Single();
            else Apply(root, created, element);
            return created;
        }
    }
}
