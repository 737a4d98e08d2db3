/*
 * Lists the keyboard and picker input modes an entry can request.
 */
namespace Plugin.Controls.FloatingLabelEntry.Enumerations
{
    public enum CustomKeyboardEnum
    {
        /// <summary>
        /// Zero makes Text the default.
        /// </summary>
        Text = 0,
        Chat = 1,
        Email = 2,
        Numeric = 3,
        Phone = 4,
        Url = 5,
        EmailAndNumeric = 6,
        DatePicker = 7,
        TimePicker = 8,
        None = 9,
        Test = 10,
    }
}
