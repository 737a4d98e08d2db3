/*
 * Lets a user sign in again from a popup without leaving the current page. The constructor fills
 * UserName from App.UserName. The command calls Login only when both fields are non-empty. Login
 * checks connectivity and requests a token. On success it stores the token in App.userToken,
 * closes the popup and clears App.IsLoginPopUpVisible. It then resets stored combines that were
 * left downloading or waiting to sync, so their buttons show a state that can be acted on again.
 * IsBusy drives the busy indicator and is set back to false on each failure path.
 */
using DataEntryApp.Data;
using DataEntryApp.Helpers;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    public class LoginPopUpViewModel : BaseViewModel
    {
        INavigation Navigation;
        string _userName;
        string _password;
        bool _isBusy;
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        
        /// <summary>
        /// Set true when Login starts. Only the failure paths set it back to false; on success the
        /// popup is closed instead.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public ICommand LoginButtonClicked { get; private set; }

        public LoginPopUpViewModel(INavigation MainPageNav)
        {
            // App.UserName is updated by a successful Login, so the popup opens with the last
            // signed-in name.
            UserName = App.UserName;
            Navigation = MainPageNav;
            LoginButtonClicked = new Command(() =>
            {
                // Only null or empty values are rejected; whitespace-only input still reaches
                // Login.
                if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                {
                    Login();
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.UsernamePasswordBlankAlert, Resources.OkCloseButton);
                }
            }
            );
        }


        /// <summary>
        /// / This method verify if user entered credentials are correct or not and service call is made internally and if 
        /// /combine page load else it show user name and password incorrect message 
        /// </summary>
        async void Login()
        {

            try
            {
                IsBusy = true;
                // Offline, no request is made and NoInternetAlert is shown.
                if (await App.CheckInternetConnection())
                {
                    UserModel user = new UserModel();
                    user.Username = UserName;
                    user.Password = Password;
                    string url = Application.Current.Properties["EndPoint"] + Resources.LoginServiceMethod;
                    IsBusy = true;
                    // A null response is treated as wrong credentials.
                    var webRequest = await RestClient.HttpGetRequestLoginToken(url, user);
                    if (webRequest != null)
                    {
                        App.UserName = UserName;
                        // The token is the text between the first and second double quote, so a
                        // response of "abc" in quotes gives abc; a response with no quote makes
                        // index 1 throw, which lands in the catch below.
                        webRequest = webRequest.Split('"')[1];
                        App.userToken = webRequest;
                        //store is login pop up visible as false it to avoid visible login pop twice
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                        await PopupNavigation.PopAsync(true);
                        // Cleared only after the popup has been removed.
                        App.IsLoginPopUpVisible = false;

                        /*Enhancment#492 - when user login while the combine sharing process is in-progress state,the button should be inprogress full sized circle
                         * if the status is in local completed state then set the download button on that */
                        DataEntryDatabase<CombineModel> database = new DataEntryDatabase<CombineModel>();
                        // Picks combines whose state is Downloading or ToBeSynced, or whose
                        // IsDownloading flag is still set; ToList materialises the query before
                        // the loop updates rows.
                        foreach (CombineModel item in database.GetItems().Where(m => m.CombineState == (int)CombineState.Downloading || m.CombineState == (int)CombineState.ToBeSynced || m.IsDownloading == true).ToList())
                        {
                            // A download that was interrupted goes back to ToBeDownloaded with the
                            // download image, a pending sync goes back to InProgress, and any
                            // other flagged row only has IsDownloading cleared.
                            if (item.CombineState == (int)CombineState.Downloading)
                            {
                                item.CombineState = (int)CombineState.ToBeDownloaded;
                                item.ButtonImgSrc = "Images/downloadButton.png";
                                item.IsDownloading = false;
                            }
                            else if (item.CombineState == (int)CombineState.ToBeSynced)
                            {
                                item.CombineState = (int)CombineState.InProgress;
                                item.ButtonImgSrc = "Images/in_progressButton.png";
                                item.IsDownloading = false;
                            }
                            else
                            {
                                item.IsDownloading = false;
                            }
                            // Each changed row is written back individually.
                            database.UpdateItem(item);
                        }
                    }
                    else
                    {
                        IsBusy = false;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.UsernamePasswordIncorrectAlert, Resources.OkCloseButton);
                    }
                }
                else
                {
                    IsBusy = false;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.NoInternetAlert, Resources.OkCloseButton);
                }

            }
            catch (Exception)
            {
                // Any exception, including a malformed token or a database error, re-enables
                // interaction and shows the generic alert.
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.UnspecificAlert, Resources.OkCloseButton);
            }
        }
    }
}
