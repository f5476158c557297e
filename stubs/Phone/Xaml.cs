// Stand-in for the phone's XAML reader (Application.LoadComponent): builds the elements that a XAML file embedded
// in the app's assembly describes, sets their plain attributes, registers each x:Name, and hooks each event to the
// method of that name on the app or page. What it has no member for ({StaticResource ...}, Margin, styles,
// attached properties) is passed over.
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Phone;

static class Xaml
{
    internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    // The XAML file that the assembly embeds under that name, or null.
    internal static XDocument Read(Assembly assembly, string name)
    {
        using var stream = assembly.GetManifestResourceStream(name);
        return stream == null ? null : XDocument.Load(stream);
    }

    // resourceLocator: "/Assembly;component/File.xaml".
    internal static void Load(object component, Uri resourceLocator)
    {
        var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
        Fill(component, Read(Assembly.Load(parts[0]), parts[1]).Root, component);
    }

    static void Fill(object target, XElement element, object component)
    {
        var type = target.GetType();
        foreach (var attribute in element.Attributes())
        {
            string name = attribute.Name.LocalName, value = attribute.Value;
            if (attribute.Name == X + "Name")
                (component as FrameworkElement)?.Names[value] = target;
            else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name.Contains('.') || value.StartsWith('{'))
                continue;
            else if (type.GetEvent(name) is { } e)
                e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, component,
                    component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)));
            else if (type.GetProperty(name) is { CanWrite: true } p && (p.PropertyType.IsEnum || p.PropertyType.IsAssignableFrom(typeof(string))))
                p.SetValue(target, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, value) : value);
        }
        foreach (var child in element.Elements())
        {
            // A property element such as ApplicationBar.MenuItems, else content: a panel's children or a page's content.
            var dot = child.Name.LocalName.IndexOf('.');
            if (dot < 0)
                Set(target, type.GetProperty("Children") ?? type.GetProperty("Content"), Create(child, component));
            else if (type.GetProperty(child.Name.LocalName[(dot + 1)..]) is { } property)
                foreach (var item in child.Elements())
                    Set(target, property, Create(item, component));
        }
    }

    static void Set(object target, PropertyInfo property, object value)
    {
        if (property.GetValue(target) is IList list)
            list.Add(value);
        else
            property.SetValue(target, value);
    }

    static object Create(XElement element, object component)
    {
        var ns = element.Name.NamespaceName;
        string[] namespaces = ns.StartsWith("clr-namespace:") ? [ns["clr-namespace:".Length..].Split(';')[0]] : ["System.Windows.Controls", "System.Windows"];
        var value = Activator.CreateInstance(namespaces.Select(n => typeof(Xaml).Assembly.GetType(n + "." + element.Name.LocalName)).First(t => t != null));
        Fill(value, element, component);
        return value;
    }
}
