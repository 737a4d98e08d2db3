// Stand-in for Xamarin.Forms (not the real library): value types, enums, type converters and event args.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

    public struct Color
    {
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Red = new Color(1, 0, 0);

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        /// <summary>
        /// A three-digit value is expanded, but a four-digit #ARGB value is read as plain RGB, and
        /// text that isn't hex throws. Xamarin.Forms expands #ARGB as well.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            return hex.Length == 8
                ? new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0)
                : FromRgb((int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255));
        }

        /// <summary>"#RRGGBB", "rgb(r,g,b)" or a colour's name, as XAML writes them.</summary>
        public static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
                return FromHex(text);
            if (text.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase))
            {
                var n = text.Substring(4).TrimEnd(')').Split(',').Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
                return FromRgb(n[0], n[1], n[2]);
            }
            // Only the six colours declared above can be named, and any other name throws
            // FormatException. Xamarin.Forms' Color declares a field for each of many named
            // colours.
            var field = typeof(Color).GetField(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field == null)
                throw new FormatException("Unknown colour " + text);
            return (Color)field.GetValue(null);
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static Thickness Parse(string text)
        {
            var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public static Rectangle Parse(string text)
        {
            var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
    }

    public struct Font
    {
        public double FontSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }

        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None)
            => new Font { FontSize = size, FontAttributes = attributes };
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
    }

    public class FontTypeConverter : TypeConverter
    {
        /// <summary>"Bold,30", "20", "Large": size and attributes in any order.</summary>
        public override object ConvertFromInvariantString(string value)
        {
            double size = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            var attributes = FontAttributes.None;
            foreach (var part in value.Split(',').Select(p => p.Trim()))
            {
                if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) size = n;
                else if (Enum.TryParse(part, true, out NamedSize named)) size = Device.GetNamedSize(named, typeof(Label));
                else if (Enum.TryParse(part, true, out FontAttributes a)) attributes |= a;
            }
            return Font.SystemFontOfSize(size, attributes);
        }
    }

    public class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            value = value.Trim();
            if (value.Equals("auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (value.EndsWith("*"))
                return new GridLength(value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
        }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => ImageSource.FromFile(value);
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// Any string becomes a FileImageSource, even an absolute URL. Xamarin.Forms turns an
        /// absolute URI that isn't a file into a UriImageSource.
        /// </summary>
        public static implicit operator ImageSource(string file) => FromFile(file);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public override string ToString() => File;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
        public object Group { get; }
        public object Item { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    /// <summary>Turns a value into the type of the property it is set on: XAML strings and bound values.</summary>
    public static class ValueConverter
    {
        public static object Convert(object value, Type type)
        {
            if (type == typeof(object))
                return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            if (underlying != null)
                return Convert(value, underlying);
            if (type == typeof(string))
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is string text)
                return FromString(text, type);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return value;
        }

        public static object FromString(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return string.IsNullOrEmpty(text) ? null : FromString(text, underlying);
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(double) && Enum.TryParse(text, true, out NamedSize named) && !char.IsDigit(text[0]))
                return Device.GetNamedSize(named, typeof(Label));
            if (type == typeof(Color)) return Color.Parse(text);
            if (type == typeof(Thickness)) return Thickness.Parse(text);
            if (type == typeof(Rectangle)) return Rectangle.Parse(text);
            if (type == typeof(GridLength)) return new GridLengthTypeConverter().ConvertFromInvariantString(text);
            if (type == typeof(Font)) return new FontTypeConverter().ConvertFromInvariantString(text);
            if (typeof(ImageSource).IsAssignableFrom(type)) return ImageSource.FromFile(text);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text.Trim(), BindingFlags.Public | BindingFlags.Static).GetValue(null);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
