/*
 * Runs an InputValidatorDelegate on four sample strings and prints the state each gets: empty is
 * Neutral, a null pattern gives Unknown, and otherwise one to six digits is Valid and anything
 * else Error, so '42' is Valid while '4x2' and '1234567' are Error.
 */
using System;
using System.Text.RegularExpressions;
using Plugin.Controls.FloatingLabelEntry.Base;
using Plugin.Controls.FloatingLabelEntry.Enumerations;

namespace Plugin.Controls.FloatingLabelEntry.Example
{
    /// <summary>
    /// A caller of the library: validates a few BIB numbers with an InputValidatorDelegate.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            InputValidatorDelegate validator = (inputValue, regEx) =>
            {
                if (string.IsNullOrEmpty(inputValue))
                    return FloatingLabelEntryState.Neutral;
                if (regEx == null)
                    return FloatingLabelEntryState.Unknown;
                return Regex.IsMatch(inputValue, regEx) ? FloatingLabelEntryState.Valid : FloatingLabelEntryState.Error;
            };

            foreach (var input in new[] { "", "42", "4x2", "1234567" })
                Console.WriteLine("'" + input + "': " + validator(input, @"^[0-9]{1,6}$"));
        }
    }
}
