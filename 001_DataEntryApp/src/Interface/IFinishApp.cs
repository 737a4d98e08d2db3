namespace DataEntryApp.Interface
{
    /// <summary>
    /// IFinishApp: ends the app on the platform.
    /// </summary>
    public interface IFinishApp
    {
        /// <summary>
        /// Implemented by each platform, since ending the app is platform-specific.
        /// </summary>
        void CloseApp();
    }
}
