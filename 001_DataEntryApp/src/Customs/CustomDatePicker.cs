/*
 * A date picker whose date may be empty. NullableDate and the base Date keep each other in step,
 * while NullText holds the text for the empty case. Setting NullableDate to a value sets Date. The
 * change to Date then writes the same value back to NullableDate, and a bindable property does not
 * raise a change for an equal value, so the exchange stops there.
 */
using System;
using Xamarin.Forms;

namespace DataEntryApp.Customs
{
    /// <summary>
    /// CustomDatePicker: a DatePicker whose date may be empty (NullableDate null, showing NullText).
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // A null leaves Date at its last value. Only NullableDate tells that the date is
                // empty.
                if (newValue != null)
                    ((CustomDatePicker)bindable).Date = (DateTime)newValue;
            });

        public static readonly BindableProperty NullTextProperty = BindableProperty.Create(nameof(NullText), typeof(string), typeof(CustomDatePicker));

        public CustomDatePicker()
        {
            PropertyChanged += (sender, e) =>
            {
                // Every change of Date, whether from the user or from NullableDate, becomes a
                // non-null NullableDate.
                if (e.PropertyName == nameof(Date))
                    NullableDate = Date;
            };
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }
    }
}
