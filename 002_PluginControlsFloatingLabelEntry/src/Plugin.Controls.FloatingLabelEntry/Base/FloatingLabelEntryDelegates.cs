/*
 * Declares the validator signature that turns entry text, plus an optional pattern, into a state.
 */
using Plugin.Controls.FloatingLabelEntry.Enumerations;

namespace Plugin.Controls.FloatingLabelEntry.Base
{
    public delegate FloatingLabelEntryState InputValidatorDelegate(string inputValue, string regEx = null);
}
