namespace DataEntryApp.Interface
{
    /// <summary>
    /// ISQLite: the platform's connection to the app's database.
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// App opens one connection at start and each DataEntryDatabase opens one more. The opener
        /// disposes it.
        /// </summary>
        SQLite.SQLiteConnection GetConnection();
    }
}
