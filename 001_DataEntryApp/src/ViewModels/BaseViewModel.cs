using System.ComponentModel;

namespace DataEntryApp.ViewModels
{
    /// <summary>
    /// BaseViewModel: raises PropertyChanged for the view models' bound properties.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses pass names as strings, and a misspelt name refreshes nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
