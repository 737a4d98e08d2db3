/*
 * A popup page for one athlete. It is bound to an EmailPopUpViewModel built from the popup's own
 * Navigation and that athlete.
 */
using DataEntryApp.Models;
using DataEntryApp.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace DataEntryApp.Views.PopUps
{
    public partial class EmailPopUpPage : PopupPage
    {
        public EmailPopUpPage(AthleteModel athlete)
        {
            InitializeComponent();
            BindingContext = new EmailPopUpViewModel(Navigation, athlete);
        }
    }
}
