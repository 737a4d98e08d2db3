/*
 * Caps the digits typed after a decimal point in an Entry at four by dropping the last character
 * of the text when that run grows longer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DataEntryApp.Views
{
    public partial class PlayerDetailPage : ContentPage
    {
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = entry.Text;
            string modifiedText = null;

            // The lookbehind matches the first run of digits right after a period, without the
            // period.
            Regex keepAfterDecimalRegex = new Regex(@"(?<=[\.])[0-9]+");
            if (!String.IsNullOrEmpty(text))
            {
                if (keepAfterDecimalRegex.IsMatch(text))
                {
                    modifiedText = keepAfterDecimalRegex.Match(text).Value;
                }

                if (!String.IsNullOrEmpty(modifiedText) && modifiedText.Length > 4)
                {
                    // For example, "3.14159" matches "14159" (five digits) and becomes "3.1415";
                    // setting entry.Text raises this handler again on the shortened text.
                    text = text.Remove(text.Length - 1);
                    entry.Text = text;
                }
            }
        }
    }
}
