/*
 * View model for the main login screen. The constructor restores a remembered user name from the
 * persisted "UserName" property and sets RememberMe. The command calls Login only when both fields
 * are filled. After a token is obtained, Login clears local data if a different user signed in
 * last, then saves or forgets the remembered name and records loggedInUser. Finally it stores the
 * token and pushes CombinePage. IsBusy and IsEntryButtonEnabled always change together, and each
 * failure path restores them.
 */
using DataEntryApp.Data;
using DataEntryApp.Helpers;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.Views;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        INavigation Navigation;
        string _userName;
        string _password;
        bool _rememberMe;
        bool _isBusy;
        bool _isEntryButtonEnabled;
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
        /// Read after a successful login: true saves UserName for the next start, false removes any
        /// saved name.
        /// </summary>
        public bool RememberMe
        {
            get
            {
                return _rememberMe;
            }

            set
            {
                _rememberMe = value;
                OnPropertyChanged("RememberMe");
            }
        }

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
        /// <summary>
        /// False from the start of Login until a failure path sets it back to true.
        /// </summary>
        public bool IsEntryButtonEnabled
        {
            get
            {
                return _isEntryButtonEnabled;
            }
            set
            {
                _isEntryButtonEnabled = value;
                OnPropertyChanged(nameof(IsEntryButtonEnabled));
            }
        }

        public ICommand LoginButtonClicked { get; private set; }

        public LoginViewModel(INavigation MainPageNav)
        {
            IsEntryButtonEnabled = true;
            Navigation = MainPageNav;
            // ContainsKey is checked before the indexer, because reading a missing key from the
            // Properties dictionary throws.
            if (Application.Current.Properties.ContainsKey("UserName") && !string.IsNullOrEmpty(Application.Current.Properties["UserName"].ToString()))
            {
                RememberMe = true;
                UserName = Application.Current.Properties["UserName"].ToString();
            }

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
        private async void Login()
        {

            try
            {
                IsBusy = true;
                IsEntryButtonEnabled = false;
                if (await App.CheckInternetConnection())
                {
                    UserModel user = new UserModel();
                    user.Username = UserName;
                    user.Password = Password;
                    string url = Application.Current.Properties["EndPoint"] + Resources.LoginServiceMethod;
                    IsBusy = true;
                    IsEntryButtonEnabled = false;
                    // A null response is treated as wrong credentials and handled in the else
                    // branch.
                    var response = await RestClient.HttpGetRequestLoginToken(url, user);
                    if (response != null)
                    {
                        // This must run before loggedInUser is overwritten below; otherwise the
                        // comparison would always see the new name and never clear the previous
                        // user's data.
                        await checkLoggedInUser();
                        if (RememberMe == true)
                        {
                            await StoreCredentialsForRememberMe();
                        }
                        else if (Application.Current.Properties.ContainsKey("UserName"))
                        {
                            Application.Current.Properties.Remove("UserName");
                            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                        }
                        // This records the user for the next checkLoggedInUser comparison.
                        Application.Current.Properties["loggedInUser"] = UserName;
                        await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                        App.UserName = UserName;
                        // The token is the text between the first and second double quote; a
                        // response without one throws and ends in the catch with the generic
                        // alert.
                        response = response.Split('"')[1];
                        App.userToken = response;
                        // Stored as the string "true", not a bool.
                        Application.Current.Properties["fromLoginPage"] = "true";
                        await Navigation.PushAsync(new CombinePage());
                    }
                    else
                    {
                        IsBusy = false;
                        IsEntryButtonEnabled = true;
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.UsernamePasswordIncorrectAlert, Resources.OkCloseButton);
                    }
                }
                else
                {
                    IsBusy = false;
                    IsEntryButtonEnabled = true;
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.NoInternetAlert, Resources.OkCloseButton);
                }

            }
            catch (System.Exception)
            {
                IsBusy = false;
                IsEntryButtonEnabled = true;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                            (Resources.AlertTypePopup, Resources.UnspecificAlert, Resources.OkCloseButton);
            }
        }

        /// <summary>
        /// store user entered user name for remember me in the application properties
        /// </summary>
        private async Task StoreCredentialsForRememberMe()
        {
            // Only the user name is persisted; the password is not.
            Application.Current.Properties["UserName"] = UserName;
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Delete all local data if the current logged in user and login user is different
        /// </summary>
        private async Task checkLoggedInUser()
        {
            DataEntryDatabase<CombineModel> dbCombine = new DataEntryDatabase<CombineModel>();
            DataEntryDatabase<AthleteModel> dbAthlete = new DataEntryDatabase<AthleteModel>();
            DataEntryDatabase<DivisionModel> dbDivision = new DataEntryDatabase<DivisionModel>();
            DataEntryDatabase<PositionModel> dbPosition = new DataEntryDatabase<PositionModel>();
            DataEntryDatabase<BasePositionModel> dbBasePositions = new DataEntryDatabase<BasePositionModel>();
            DataEntryDatabase<MailModel> dbMail = new DataEntryDatabase<MailModel>();
            DataEntryDatabase<SuspendedTaskModel> dbSuspendedTaskModel = new DataEntryDatabase<SuspendedTaskModel>();

            // The comparison ignores case, so "Coach" and "coach" count as the same user and
            // nothing is deleted. On a first login, with no loggedInUser key, nothing is deleted
            // either. UserName is non-null here because the command checked it.
            if (Application.Current.Properties.ContainsKey("loggedInUser") && Application.Current.Properties["loggedInUser"].ToString().ToLower() != UserName.ToLower())
            {
                // Seven tables are emptied, including queued mails from the email popup and
                // suspended tasks, so the new user sees none of the previous user's data.
                dbCombine.DeleteAll();
                dbAthlete.DeleteAll();
                dbDivision.DeleteAll();
                dbPosition.DeleteAll();
                dbBasePositions.DeleteAll();
                dbMail.DeleteAll();
                dbSuspendedTaskModel.DeleteAll();
                // The stored combine timestamp is cleared along with the tables and saved right
                // away.
                Application.Current.Properties["combineTimeStamp"] = null;
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
            }
        }
    }
}
