// Stand-in for Xamarin.Forms' XAML loader (not the real library): builds the element tree of a page's
// XAML, embedded in its assembly, onto the page object; InitializeComponent (generated at build time
// by stubs/Xamarin.Forms.Build) calls it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        static readonly ConcurrentDictionary<Type, XDocument> documents = new ConcurrentDictionary<Type, XDocument>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var document = documents.GetOrAdd(callingType, Find);
            var loader = new XamlLoader(view, null);
            if (view is Element element)
                element.Names = loader.Names;
            loader.Fill(view, document.Root);
            return view;
        }

        /// <summary>The embedded .xaml whose x:Class is the type.</summary>
        static XDocument Find(Type type)
        {
            foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                using (var stream = type.Assembly.GetManifestResourceStream(name))
                {
                    var document = XDocument.Load(stream);
                    if ((string)document.Root.Attribute(XamlLoader.X + "Class") == type.FullName)
                        return document;
                }
            }
            throw new FileNotFoundException("No XAML for " + type.FullName);
        }
    }

    sealed class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace Forms = "http://xamarin.com/schemas/2014/forms";

        readonly object root;
        readonly XamlLoader parent;
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public XamlLoader(object root, XamlLoader parent) { this.root = root; this.parent = parent; }

        object Create(XElement element)
        {
            if (element.Name == Forms + "OnPlatform")
                return OnPlatform(element);
            if (element.Name == Forms + "DataTemplate")
            {
                var content = element.Elements().Single();
                return new DataTemplate(() => new XamlLoader(root, this).Create(content));
            }
            var instance = Activator.CreateInstance(ResolveType(element.Name));
            Fill(instance, element);
            return instance;
        }

        public void Fill(object target, XElement element)
        {
            var name = (string)element.Attribute(X + "Name");
            if (name != null)
                Names[name] = target;
            if (target is Style style)
            {
                FillStyle(style, element);
                return;
            }
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                SetAttribute(target, attribute.Name.LocalName, attribute.Value, element);
            foreach (var child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                    AddContent(target, child);
                else
                    SetPropertyElement(target, child.Name.LocalName.Substring(dot + 1), child);
            }
        }

        void FillStyle(Style style, XElement element)
        {
            style.TargetType = ResolveType(TypeName(element, (string)element.Attribute("TargetType")));
            foreach (var setter in element.Elements())
            {
                var property = BindableProperty.Find(style.TargetType, (string)setter.Attribute("Property"));
                style.Setters.Add(new Setter { Property = property, Value = Value((string)setter.Attribute("Value"), property.ReturnType) });
            }
        }

        void AddContent(object target, XElement child)
        {
            var value = Create(child);
            if (target is ResourceDictionary dictionary)
            {
                dictionary[(string)child.Attribute(X + "Key")] = value;
                return;
            }
            var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (content == null && target is IList list)
                list.Add(value);
            else
                Assign(target, content.Name, new[] { value });
        }

        void SetPropertyElement(object target, string property, XElement element)
        {
            var info = target.GetType().GetProperty(property);
            if (info != null && info.PropertyType == typeof(ResourceDictionary))
            {
                var dictionary = (ResourceDictionary)info.GetValue(target);
                foreach (var child in element.Elements())
                    if (child.Name == Forms + "ResourceDictionary")
                        Fill(dictionary, child);
                    else
                        AddContent(dictionary, child);
                return;
            }
            Assign(target, property, element.Elements().Select(Create).ToList());
        }

        /// <summary>Adds the values to a collection property, else sets the property to the value.</summary>
        void Assign(object target, string property, IList<object> values)
        {
            var info = FindProperty(target.GetType(), property);
            var current = info?.GetValue(target);
            if (current is IEnumerable && !(current is string) && !(values.Count == 1 && info.PropertyType.IsInstanceOfType(values[0]) && info.CanWrite))
            {
                var add = current.GetType().GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 1);
                foreach (var value in values)
                    add.Invoke(current, new[] { value });
                return;
            }
            SetMember(target, property, values.FirstOrDefault());
        }

        void SetAttribute(object target, string name, string text, XElement element)
        {
            // x:Static is read only when it fills the whole attribute, and the member's value is
            // turned into text and parsed again for the target. Xamarin.Forms assigns the member's
            // own object.
            if (text.StartsWith("{x:Static "))
                text = Static(text.Substring(10, text.Length - 11).Trim(), element);
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(TypeName(element, name.Substring(0, dot)));
                var attached = BindableProperty.Find(owner, name.Substring(dot + 1));
                ((BindableObject)target).SetValue(attached, Value(text, attached.ReturnType));
                return;
            }
            var evt = target.GetType().GetEvent(name);
            if (evt != null)
            {
                var handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            var property = target is BindableObject ? BindableProperty.Find(target.GetType(), name) : null;
            if (text.StartsWith("{") && MarkupName(text) == "Binding")
            {
                ((BindableObject)target).SetBinding(property, (Binding)Markup(text));
                return;
            }
            var info = FindProperty(target.GetType(), name);
            SetMember(target, name, Value(text, info?.PropertyType ?? property.ReturnType));
        }

        void SetMember(object target, string name, object value)
        {
            var info = FindProperty(target.GetType(), name);
            if (info != null && info.CanWrite)
                info.SetValue(target, ValueConverter.Convert(value, info.PropertyType));
            else
                ((BindableObject)target).SetValue(BindableProperty.Find(target.GetType(), name), value);
        }

        static PropertyInfo FindProperty(Type type, string name) => BindingExpression.FindProperty(type, name);

        /// <summary>Builds every branch (their names are registered) and answers the running platform's.</summary>
        object OnPlatform(XElement element)
        {
            var type = TypeArgument((string)element.Attribute(X + "TypeArguments"), element);
            object chosen = null;
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
            {
                var value = Value(attribute.Value, type);
                if (IsRunning(attribute.Name.LocalName)) chosen = value;
            }
            foreach (var branch in element.Elements())
            {
                var value = branch.HasElements ? Create(branch.Elements().First()) : Value(branch.Value.Trim(), type);
                // A branch counts by the text after the dot in its element name, so an On element
                // with a Platform attribute is never chosen. Xamarin.Forms picks On branches by
                // their Platform list.
                if (IsRunning(branch.Name.LocalName.Substring(branch.Name.LocalName.IndexOf('.') + 1))) chosen = value;
            }
            return chosen;
        }

        static bool IsRunning(string platform)
            => platform == Device.RuntimePlatform || (platform == "WinPhone" && Device.RuntimePlatform == Device.UWP);

        Type TypeArgument(string name, XElement element)
        {
            switch (name)
            {
                case "x:Double": return typeof(double);
                case "x:Int32": return typeof(int);
                case "x:Boolean": return typeof(bool);
                case "x:String": return typeof(string);
                default: return ResolveType(TypeName(element, name));
            }
        }

        object Value(string text, Type type) => text.StartsWith("{") ? Markup(text) : ValueConverter.FromString(text, type);

        static XName TypeName(XElement element, string prefixed)
        {
            int colon = prefixed.IndexOf(':');
            return colon < 0 ? element.GetDefaultNamespace() + prefixed
                : element.GetNamespaceOfPrefix(prefixed.Substring(0, colon)) + prefixed.Substring(colon + 1);
        }

        Type ResolveType(XName name)
        {
            if (name.Namespace == Forms)
                return typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName, true);
            var parts = name.NamespaceName.Substring("clr-namespace:".Length).Split(';');
            var assembly = parts.Length > 1 ? Assembly.Load(parts[1].Substring("assembly=".Length)) : root.GetType().Assembly;
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        /// <summary>{x:Static prefix:Type.Member}: the static property's or field's value, as text.</summary>
        string Static(string member, XElement element)
        {
            int dot = member.LastIndexOf('.');
            var type = ResolveType(TypeName(element, member.Substring(0, dot)));
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var value = type.GetProperty(member.Substring(dot + 1), flags)?.GetValue(null) ?? type.GetField(member.Substring(dot + 1), flags)?.GetValue(null);
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        static string MarkupName(string text)
        {
            var inner = text.Substring(1, text.Length - 2).Trim();
            int end = inner.IndexOfAny(new[] { ' ', ',' });
            return end < 0 ? inner : inner.Substring(0, end);
        }

        /// <summary>{Binding ...}, {StaticResource key}, {x:Reference name}, {x:Null}.</summary>
        object Markup(string text)
        {
            var name = MarkupName(text);
            var inner = text.Substring(1, text.Length - 2).Trim().Substring(name.Length);
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            foreach (var part in SplitTopLevel(inner))
            {
                int eq = part.IndexOf('=');
                if (eq < 0 || part.IndexOf('{') >= 0 && part.IndexOf('{') < eq) positional.Add(part);
                else named[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            }
            switch (name)
            {
                case "Binding":
                    var binding = new Binding(positional.FirstOrDefault() ?? (named.TryGetValue("Path", out var path) ? path : "."));
                    if (named.TryGetValue("Mode", out var mode)) binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), mode);
                    if (named.TryGetValue("Source", out var source)) binding.Source = Value(source, typeof(object));
                    if (named.TryGetValue("Converter", out var converter)) binding.Converter = (IValueConverter)Value(converter, typeof(object));
                    if (named.TryGetValue("ConverterParameter", out var parameter)) binding.ConverterParameter = Value(parameter, typeof(object));
                    if (named.TryGetValue("StringFormat", out var format)) binding.StringFormat = format.Trim('\'');
                    return binding;
                case "StaticResource":
                    return Resource(positional[0]);
                case "x:Reference":
                    return Reference(positional[0]);
                case "x:Null":
                    return null;
                default:
                    // Extensions other than these four, such as DynamicResource or x:Type, throw
                    // here. Xamarin.Forms supports them.
                    throw new NotSupportedException("Markup extension " + name);
            }
        }

        static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == ',' && depth == 0)
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) yield return part;
                    start = i + 1;
                }
                else if (text[i] == '{') depth++;
                else if (text[i] == '}') depth--;
            }
        }

        object Resource(string key)
        {
            // Only the root's own resources and the application's are searched. Xamarin.Forms also
            // searches the resource dictionaries of the element's parents up the tree.
            if (root is VisualElement element && element.Resources.TryGetValue(key, out var value))
                return value;
            if (root is Application application && application.Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        object Reference(string name)
        {
            for (var loader = this; loader != null; loader = loader.parent)
                if (loader.Names.TryGetValue(name, out var found))
                    return found;
            throw new KeyNotFoundException("x:Reference not found: " + name);
        }
    }
}
