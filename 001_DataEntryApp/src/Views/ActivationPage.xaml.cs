/*
 * Code-behind for the activation screen: it hides the navigation bar, binds to an
 * ActivationViewModel built from this page's Navigation, asks before closing the app on hardware
 * back, and pads the scroll views while an entry has focus.
 */
using DataEntryApp.Interface;
using DataEntryApp.ViewModels;
using Xamarin.Forms;
namespace DataEntryApp.Views
{
  public partial class ActivationPage : ContentPage
  {
    public ActivationPage()
    {
      InitializeComponent();
      NavigationPage.SetHasNavigationBar(this, false);
      // The view model gets this page's Navigation so it can move between pages itself.
      BindingContext = new ActivationViewModel(this.Navigation);
    }
    protected override void OnAppearing()
    {
      if (Device.RuntimePlatform == Device.iOS)
      {
        ActivationIndicator.HorizontalOptions = LayoutOptions.Center;
      }
      else if (Device.RuntimePlatform == Device.Android)
      {
        ActivationIndicator.HorizontalOptions = LayoutOptions.Center;
      }
    }
    protected override bool OnBackButtonPressed()
    {
      ShowExitDialog();
      // Returning true cancels the default back navigation, so only the dialog's answer decides.
      return true;
    }
    /// <summary>
    /// Fire-and-forget async void, because the synchronous back handler cannot await the alert.
    /// </summary>
    async void ShowExitDialog()
    {
      var answer = await DisplayAlert(Properties.Resources.ExitTypePopup, Properties.Resources.ExitMessage, Properties.Resources.ExitYesOption, Properties.Resources.ExitNoOption);
      if (answer)
        DependencyService.Get<IFinishApp>().CloseApp();
    }
    void OnEntryFocused(object sender, System.EventArgs args)
    {
      if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
      {
        // Both scroll views are padded, and OnEntryUnFocused resets them to zero.
        this.MainScrollView.Padding = new Thickness(0, 200, 0, 450);
        this.MainScrollViewAndroid.Padding = new Thickness(0, 200, 0, 450);
      }
    }
    void OnEntryUnFocused(object sender, System.EventArgs args)
    {
      if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
      {
        this.MainScrollView.Padding = new Thickness(0, 0, 0, 0);
        this.MainScrollViewAndroid.Padding = new Thickness(0, 0, 0, 0);
      }
    }
  }
}
