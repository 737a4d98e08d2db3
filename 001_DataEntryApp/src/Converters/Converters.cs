using System;
using System.Globalization;
using DataEntryApp.Properties;
using Xamarin.Forms;

namespace DataEntryApp.Converters
{
    /// <summary>
    /// Visible when the string is not empty.
    /// </summary>
    public class BooleanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-empty string gives true. Null or a non-string value gives false.
            return !string.IsNullOrEmpty(value as string);
        }

        /// <summary>
        /// Bindings using these converters must be one-way, since ConvertBack throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The athlete's name colour in the players list: selected or not (the row's SelectedTextColor).
    /// </summary>
    public class PlayerListViewNameColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The row's colour string also carries the selection. Only the selected-colour
            // resource matches; any other value draws black.
            return value as string == Resources.PlayerListViewSelectedTextColor ? Color.FromHex(Resources.PlayerListViewSelectedTextColor) : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The background of the players list's upper (parameter "0") or lower ("1") row: selected or not.
    /// </summary>
    public class PlayerListViewBackGroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A selected row gets the same tint whichever row the parameter names.
            if (value as string == Resources.PlayerListViewSelectedTextColor)
                return Color.FromRgb(252, 246, 248);
            // Unselected, the lower row ("1") is off-white. Any other parameter, including none,
            // gives white.
            return parameter as string == "1" ? Color.FromHex("#fcfcfc") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
