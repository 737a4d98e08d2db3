/*
 * Lists the states an input validator can return.
 */
namespace Plugin.Controls.FloatingLabelEntry.Enumerations
{
    public enum FloatingLabelEntryState
    {
        /// <summary>
        /// Zero makes Unknown the default.
        /// </summary>
        Unknown = 0,
        Neutral = 1,
        Valid = 2,
        Warning = 3,
        Error = 4,
        Info = 5,
    }
}
