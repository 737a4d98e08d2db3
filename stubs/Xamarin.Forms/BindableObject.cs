// Stand-in for Xamarin.Forms (not the real library): bindable objects, properties and bindings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType,
                DefaultValue = defaultValue, DefaultBindingMode = defaultBindingMode, Changed = propertyChanged
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => Create(propertyName, returnType, declaringType, defaultValue);

        /// <summary>The property named <paramref name="name"/> of a type or its bases (its static NameProperty field).</summary>
        public static BindableProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.GetValue(null) is BindableProperty p)
                    return p;
            }
            return null;
        }
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter;
            StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        object bindingContext;
        bool bindingContextSet;

        /// <summary>
        /// Xamarin.Forms also raises PropertyChanging before a bindable value changes; this stub
        /// has no such event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return bindingContext; }
            set { bindingContextSet = true; SetBindingContext(value); }
        }

        internal void SetInheritedBindingContext(object value)
        {
            if (!bindingContextSet)
                SetBindingContext(value);
        }

        /// <summary>
        /// Runs on every assignment, even of the same object, reapplying bindings and raising both
        /// events; Xamarin.Forms keeps the context in a bindable property and raises nothing when
        /// it does not change.
        /// </summary>
        void SetBindingContext(object value)
        {
            bindingContext = value;
            List<BindingExpression> applied;
            lock (values) applied = bindings.Values.ToList();
            // a binding with its own source does not follow the binding context
            foreach (var b in applied.Where(b => !b.HasSource))
                b.Apply();
            OnBindingContextChanged();
            OnPropertyChanged(nameof(BindingContext));
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public object GetValue(BindableProperty property)
        {
            lock (values)
                return values.TryGetValue(property, out var value) ? value : property.DefaultValue;
        }

        internal bool IsSet(BindableProperty property)
        {
            lock (values) return values.ContainsKey(property);
        }

        /// <summary>
        /// The property keeps its binding here; in Xamarin.Forms a public SetValue removes a OneWay
        /// or OneTime binding from the property.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValue(property, value, false);

        internal void SetValue(BindableProperty property, object value, bool fromBinding)
        {
            value = ValueConverter.Convert(value, property.ReturnType);
            object old;
            BindingExpression binding;
            lock (values)
            {
                old = values.TryGetValue(property, out var o) ? o : property.DefaultValue;
                values[property] = value;
                bindings.TryGetValue(property, out binding);
            }
            if (Equals(old, value))
                return;
            property.Changed?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
            if (!fromBinding)
                binding?.WriteBack(value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            // Only Binding is accepted: any other BindingBase fails this cast, where Xamarin.Forms
            // accepts every kind of binding.
            var expression = new BindingExpression(this, targetProperty, (Binding)binding);
            lock (values)
            {
                if (bindings.TryGetValue(targetProperty, out var old))
                    old.Detach();
                bindings[targetProperty] = expression;
            }
            expression.Apply();
        }

        public void SetBinding(BindableProperty targetProperty, string path) => SetBinding(targetProperty, new Binding(path));
    }

    /// <summary>A binding applied to one property of one object: follows its source path and writes back.</summary>
    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly List<(INotifyPropertyChanged source, PropertyChangedEventHandler handler)> listeners = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        object leafObject;
        PropertyInfo leafProperty;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target; this.property = property; this.binding = binding;
        }

        public bool HasSource => binding.Source != null;

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public void Detach()
        {
            lock (listeners)
            {
                foreach (var (source, handler) in listeners)
                    source.PropertyChanged -= handler;
                listeners.Clear();
            }
        }

        public void Apply()
        {
            Detach();
            object current = binding.Source ?? target.BindingContext;
            // Parts are plain property names split on dots, so an indexer part such as Items[0]
            // finds no property and leaves the binding unresolved; Xamarin.Forms reads indexers.
            var parts = string.IsNullOrEmpty(binding.Path) || binding.Path == "." ? new string[0] : binding.Path.Split('.');
            bool resolved = current != null;
            leafObject = null; leafProperty = null;
            for (int i = 0; i < parts.Length && resolved; i++)
            {
                string name = parts[i].Trim();
                if (current is INotifyPropertyChanged notifier && Mode != BindingMode.OneTime)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                            Apply();
                    };
                    notifier.PropertyChanged += handler;
                    lock (listeners) listeners.Add((notifier, handler));
                }
                var info = FindProperty(current.GetType(), name);
                if (info == null) { resolved = false; break; }
                leafObject = current; leafProperty = info;
                current = info.GetValue(current);
                if (current == null && i < parts.Length - 1) resolved = false;
            }
            // Nothing reaches the source when the binding is applied; for OneWayToSource,
            // Xamarin.Forms pushes the target's current value to the source at that point.
            if (Mode == BindingMode.OneWayToSource)
                return;
            object value = resolved ? current : null;
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            else if (!resolved)
                value = property.DefaultValue;
            if (value != null && binding.StringFormat != null)
                value = string.Format(binding.StringFormat, value);
            target.SetValue(property, value, true);
        }

        public void WriteBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource)
                return;
            if (leafObject == null || leafProperty == null || !leafProperty.CanWrite)
                return;
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            leafProperty.SetValue(leafObject, ValueConverter.Convert(value, leafProperty.PropertyType));
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info;
            }
            return null;
        }
    }
}
