// Stand-in for the phone's XAML reader: builds the elements of an embedded .xaml onto its component.
// Attributes and property elements that the stand-in does not model (layout, style, fonts) are skipped.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        internal const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] defaultNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Controls.Primitives" };
        private static readonly string[] contentProperties = { "Children", "Items", "Buttons", "Content", "Child" };

        // Reads "/Assembly;component/File.xaml" from that assembly's resources.
        internal static XElement read(Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(";component/");
            using Stream stream = Assembly.Load(parts[0]).GetManifestResourceStream(parts[1]) ?? throw new ArgumentException("no XAML at " + uri);
            return XElement.Load(stream);
        }

        internal static void load(object component, Uri uri)
        {
            if (component is FrameworkElement root) root.names = new Dictionary<string, object>();
            fill(component, read(uri), component);
        }

        internal static object create(XElement xml, object component)
        {
            object made = Activator.CreateInstance(type(xml.Name));
            if (made is DataTemplate template)
            {
                template.content = xml.Elements().Single();
                // Names given by x:Name inside the template go into the component's own scope,
                // because fill registers them there, while Silverlight gives each loaded template
                // a scope of its own; a name repeated by a later load then points to the newest
                // element.
                template.component = component;
            }
            else
            {
                fill(made, xml, component);
            }
            return made;
        }

        // Default namespace: the stand-in's types; "clr-namespace:NS;assembly=A": NS.Name in the loaded assemblies.
        private static Type type(XName name)
        {
            string[] clr = name.NamespaceName.StartsWith("clr-namespace:") ? name.NamespaceName.Substring(14).Split(";assembly=") : null;
            if (clr?.Length > 1)
            {
                try { Assembly.Load(clr[1]); } catch (IOException) { }
            }
            foreach (string ns in clr != null ? new[] { clr[0] } : defaultNamespaces)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = a.GetType(ns + "." + name.LocalName);
                    if (t != null) return t;
                }
            }
            throw new InvalidOperationException("unknown XAML element " + name);
        }

        private static void fill(object target, XElement xml, object component)
        {
            Type type = target.GetType();
            foreach (XAttribute a in xml.Attributes())
            {
                string name = a.Name.LocalName;
                if (a.Name.NamespaceName == X)
                {
                    if (name != "Name") continue;
                    ((FrameworkElement)component).names[a.Value] = target;
                    if (target is FrameworkElement named) named.Name = a.Value;
                    continue;
                }
                if (a.IsNamespaceDeclaration || a.Name.Namespace != XNamespace.None || name.Contains('.')) continue;
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                    continue;
                }
                PropertyInfo p = type.GetProperty(name);
                if (p?.SetMethod == null || !p.SetMethod.IsPublic) continue;
                string v = a.Value;
                if (v.StartsWith("{Binding"))
                {
                    string path = v.Substring(8).TrimEnd('}').Replace("Path=", "").Trim();
                    ((FrameworkElement)target).bindings.Add(new Binding((FrameworkElement)target, p, path == "" ? null : path));
                }
                else if (v.StartsWith("{StaticResource "))
                {
                    // the page's resources, then the application's; the phone's theme is not modelled
                    string key = v.Substring(16).TrimEnd('}').Trim();
                    if ((component as FrameworkElement)?.Resources.TryGetValue(key, out object found) == true
                        || Application.Current?.Resources.TryGetValue(key, out found) == true)
                        p.SetValue(target, found);
                }
                else
                {
                    p.SetValue(target, convert(v, p.PropertyType));
                }
            }
            foreach (XElement child in xml.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo p = type.GetProperty(name.Substring(name.LastIndexOf('.') + 1));
                    if (p == null) continue;
                    foreach (XElement item in child.Elements())
                    {
                        object made = create(item, component);
                        object value = p.GetValue(target);
                        if (value is IDictionary dictionary) dictionary.Add(item.Attribute(XName.Get("Key", X)).Value, made);
                        else if (value is IList list) list.Add(made);
                        else p.SetValue(target, made);
                    }
                }
                else
                {
                    addContent(target, create(child, component));
                }
            }
        }

        private static void addContent(object target, object child)
        {
            // The content property is the first of these names that the type has, not the one the
            // type declares through its ContentProperty attribute as in Silverlight; a type with
            // none of them throws.
            foreach (string name in contentProperties)
            {
                PropertyInfo p = target.GetType().GetProperty(name);
                if (p == null) continue;
                if (p.GetValue(target) is IList list) list.Add(child);
                else p.SetValue(target, child);
                return;
            }
            throw new InvalidOperationException(target.GetType().Name + " takes no content");
        }

        private static object convert(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(object)) return text;
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    // {Binding} or {Binding path}: reads the DataContext, again when it changes or raises PropertyChanged for the path.
    internal class Binding
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string path;
        private object source;

        internal Binding(FrameworkElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path;
        }

        internal void update()
        {
            object context = target.DataContext;
            if (source != context)
            {
                release();
                source = context;
                if (context is INotifyPropertyChanged now && path != null) now.PropertyChanged += changed;
            }
            // The path names one property of the context, so a dotted path such as A.B finds no
            // property here and sets null, where Silverlight follows each step of the path.
            object value = context == null || path == null ? context : context.GetType().GetProperty(path)?.GetValue(context);
            property.SetValue(target, property.PropertyType == typeof(string) ? value?.ToString() : value);
        }

        internal void release()
        {
            if (source is INotifyPropertyChanged old) old.PropertyChanged -= changed;
            source = null;
        }

        private void changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path) update();
        }
    }
}
