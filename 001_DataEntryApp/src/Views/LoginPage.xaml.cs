/*
 * Login screen that hides the navigation bar, binds a LoginViewModel built with this page's
 * Navigation, and lets any of three activation labels push an ActivationPage. The back button is
 * intercepted so the user must confirm before the app is closed through a platform service. On iOS
 * and Android, the entry focus handlers add padding to both scroll views, and the unfocus handlers
 * remove it.
 */
using DataEntryApp.ViewModels;
using Plugin.Connectivity;
using System; 
using DataEntryApp.Interface;
using Xamarin.Forms; 
using Xamarin.Forms.Xaml;
namespace DataEntryApp.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage 
    {
        public LoginPage() 
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);       
            BindingContext = new LoginViewModel(Navigation);
            // One recognizer instance is shared by all three labels, so a tap on any of them runs
            // the same handler.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnLabelClicked();// handle the tap
            };
            GoToActivation.GestureRecognizers.Add(tapGestureRecognizer);
            GoToActivationAndroid.GestureRecognizers.Add(tapGestureRecognizer);
            GoToActivationWindows.GestureRecognizers.Add(tapGestureRecognizer);
        }
        private async void OnLabelClicked()
        {
            await Navigation.PushAsync(new ActivationPage()); 
        }
        protected override bool OnBackButtonPressed()
        {
            ShowExitDialog();
            // Returning true consumes the back press, so the page stays put unless the user
            // answers yes in the dialog.
            return true;
        }
        private async void ShowExitDialog()
        {
            // DisplayAlert yields true only for the accept (Yes) button.
            var action = await DisplayAlert(Properties.Resources.ExitTypePopup, Properties.Resources.ExitMessage, Properties.Resources.ExitYesOption, Properties.Resources.ExitNoOption);
            if (action == true)
            {
                // Closing goes through whatever IFinishApp implementation the platform registered
                // with DependencyService.
                DependencyService.Get<IFinishApp>().CloseApp();
            }
        }
        void OnEntryFocused(object sender, EventArgs args)
        {
            string os = Device.RuntimePlatform;
            switch (os)
            {
                case "iOS":
                case "Android":
                    // A 200 top and 450 bottom padding adds scrollable space while an entry has
                    // focus; other platforms leave the padding unchanged.
                    MainScrollView.Padding = new Thickness(0, 200, 0, 450);
                    MainScrollViewAndroid.Padding = new Thickness(0, 200, 0, 450);
                    break;
            }
        }
        void OnEntryUnFocused(object sender, EventArgs args)
        {
            string os = Device.RuntimePlatform;
            switch (os)
            {
                case "iOS":
                case "Android":
                    // Zero padding undoes the focus padding on both scroll views together.
                    MainScrollView.Padding = new Thickness(0, 0, 0, 0);
                    MainScrollViewAndroid.Padding = new Thickness(0, 0, 0, 0);
                    break;
            }
        }
        protected override void OnAppearing()
        {
            string os = Device.RuntimePlatform;
            switch (os)
            {
                case "iOS":
                case "Android":
                    // Only iOS and Android centre the indicator; other platforms keep the layout
                    // set in XAML.
                    ActivationIndicator.HorizontalOptions = LayoutOptions.Center;
                    break;
            }
        }
    }
} 
