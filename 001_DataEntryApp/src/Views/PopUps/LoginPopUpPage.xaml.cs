/*
 * A popup page bound to a LoginPopUpViewModel that gets the popup's own Navigation.
 */
using DataEntryApp.ViewModels;
using Rg.Plugins.Popup.Pages;

namespace DataEntryApp.Views.PopUps
{
    public partial class LoginPopUpPage : PopupPage
    {
        public LoginPopUpPage()
        {
            InitializeComponent();
            BindingContext = new LoginPopUpViewModel(Navigation);
        }
    }
}
