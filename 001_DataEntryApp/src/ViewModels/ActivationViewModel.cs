/*
 * Backs the activation page with a bound code entry, a busy flag and one command. The command
 * alerts when the code is empty and otherwise runs Activate. Activate checks connectivity and asks
 * the API for the athlete of the code. On a non-null response it opens PlayerDetailPage for that
 * athlete. A null response means the code is incorrect, and any exception gives a general alert.
 * IsBusy is cleared on each of these paths before the alert or the navigation.
 */
using System;
using System.Windows.Input;
using DataEntryApp.Helpers;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    public class ActivationViewModel : BaseViewModel
    {
        /// <summary>
        /// The caller's navigation stack, onto which the player page is pushed.
        /// </summary>
        INavigation Navigation;
        string _activationCode;
        bool _isBusy;

        public string ActivationCode
        {
            get { return _activationCode; }
            set
            {
                _activationCode = value;
                OnPropertyChanged("ActivationCode");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public ICommand CheckActivationCode { get; private set; }

        public ActivationViewModel(INavigation MainPageNav)
        {
            Navigation = MainPageNav;
            CheckActivationCode = new Command(() =>
            {
                if (!string.IsNullOrEmpty(ActivationCode))
                {
                    // Activate is async void, so the command returns at once. Its errors are
                    // caught inside Activate and shown as alerts.
                    Activate();
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.ActivatioCodeBlankAlert, Resources.OkCloseButton);
                }
            });
        }

        /// <summary>
        /// Asks the API for the player of the activation code and opens his page.
        /// </summary>
        private async void Activate()
        {
            try
            {
                IsBusy = true;
                if (await App.CheckInternetConnection())
                {
                    // The code is escaped so that it stays one part of the URL: "a b/c" is sent as
                    // "a%20b%2Fc".
                    string url = Application.Current.Properties["EndPoint"] + Resources.ActivationCodeServiceMethod + Uri.EscapeDataString(ActivationCode);
                    var response = await RestClient.HttpGetRequestWithoutToken(url);
                    // The flag is cleared before the alert or the push, so the busy indicator is
                    // not left on when the user comes back.
                    IsBusy = false;
                    if (response != null)
                    {
                        AthleteModel player = JsonConvert.DeserializeObject<AthleteModel>(response);
                        // The displayed name is built here from the two name parts, replacing any
                        // value of AthleteName in the response. For example, "Ann" and "Lee" give
                        // "Ann Lee".
                        player.AthleteName = player.FirstName + " " + player.LastName;
                        await Navigation.PushAsync(new PlayerDetailPage(player));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert
                            (Resources.AlertTypePopup, Resources.ActivationCodeIncorrectAlert, Resources.OkCloseButton);
                    }
                }
                else
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.NoInternetAlert, Resources.OkCloseButton);
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert
                    (Resources.AlertTypePopup, Resources.UnspecificAlert, Resources.OkCloseButton);
            }
        }
    }
}
