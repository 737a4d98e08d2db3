/*
 * Validates a comma-separated list of email addresses typed into a popup and asks a web service to
 * send one athlete's results to each address, keeping any that were not sent in the local
 * MailModel table. The SendEmailClicked command checks every trimmed entry against emailRegex and
 * calls SendEmail only when all of them match. SendEmail closes the popup first. When online, it
 * builds one MailModel per address, passes them to SendMailTrigger and stores whichever were not
 * returned. When offline, it stores every address for later. SendMailTrigger posts one request per
 * entry and returns the entries the server accepted.
 */
using DataEntryApp.Data;
using DataEntryApp.Helpers;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    public class EmailPopUpViewModel : BaseViewModel
    {
        INavigation Navigation;
        string _emailIDs;
        /// <summary>
        /// Anchored with ^ and $ and applied with IgnoreCase, so the whole trimmed entry must
        /// match, not just part of it.
        /// </summary>
        const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        /// <summary>
        /// Its ID becomes the AthleteId of every MailModel built in SendEmail.
        /// </summary>
        private AthleteModel AthleteInfo { get; set; }

        public string EmailIDs
        {
            get
            {
                return _emailIDs;
            }

            set
            {
                _emailIDs = value;
                OnPropertyChanged("EmailIDs");
            }
        }

        public ICommand SendEmailClicked { get; set; }

        public EmailPopUpViewModel(INavigation MainPageNav, AthleteModel currentAthleteInfo)
        {
            AthleteInfo = currentAthleteInfo;
            Navigation = MainPageNav;
            SendEmailClicked = new Command(() =>
            {
                bool isEmailValid = false;
                if (!string.IsNullOrEmpty(EmailIDs))
                {
                    foreach (string email in EmailIDs.Split(','))
                    {
                        Regex emailMatch = new Regex(emailRegex, RegexOptions.IgnoreCase);
                        if (emailMatch.IsMatch(email.Trim()))
                        {
                            isEmailValid = true;
                        }
                        else
                        {
                            isEmailValid = false;
                            break;
                        }
                    }
                    if (isEmailValid)
                    {
                        SendEmail();
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, "Please enter valid email id", Resources.OkCloseButton);
                    }
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, "Please Enter Email ID", Resources.OkCloseButton);
                    return;
                }
            }
            );
        }

        /// <summary>
        /// Method for send email trigger to the web API and pop-up page pop up
        /// </summary>
        public async void SendEmail()
        {
            try
            {
                // The popup is closed before any network or database work, so the result alerts
                // below appear after it is gone.
                await PopupNavigation.PopAsync(true);
                DataEntryDatabase<MailModel> dbMail = new DataEntryDatabase<MailModel>();
                if (await App.CheckInternetConnection())
                {
                    List<MailModel> athletesList = new List<MailModel>();
                    foreach (string email in EmailIDs.Split(','))
                    {
                        MailModel athleteModel = new MailModel();
                        athleteModel.AthleteId = AthleteInfo.ID;
                        athleteModel.EmailAddress = email.Trim();
                        athleteModel.CreatedOn = DateTime.Now;
                        athletesList.Add(athleteModel);
                    }
                    // SendMailTrigger returns a subset of the same MailModel instances it was
                    // given, which lets the count and Contains checks below compare them against
                    // athletesList.
                    List<MailModel> mailsSentAthletes = await SendMailTrigger(athletesList);

                    // All addresses count as sent only when every entry came back; for example,
                    // with 3 addresses and 2 accepted, the one missing entry is inserted into
                    // dbMail and the generic alert is shown.
                    if (mailsSentAthletes.Count == athletesList.Count)
                    {
                        // The code runs after several awaits, so the alert is marshalled onto the
                        // UI thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                            (Resources.AlertTypePopup, Resources.MailSentSuccessfullMessage, Resources.OkCloseButton);
                        });
                    }
                    else
                    {
                        //Keep the mails not sent, to send them again later
                        foreach (MailModel mail in athletesList.FindAll(m => !mailsSentAthletes.Contains(m)))
                            dbMail.InsertItem(mail);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                            (Resources.AlertTypePopup, Resources.UnspecificAlert, Resources.OkCloseButton);
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                        (Resources.AlertTypePopup, Resources.SendingMailAlert, Resources.OkCloseButton);
                    });

                    // Offline, no request is made; each trimmed address is queued with the current
                    // time after the user is told the mail will be sent later.
                    foreach (string email in EmailIDs.Split(','))
                    {
                        MailModel mailModel = new MailModel();
                        mailModel.AthleteId = AthleteInfo.ID;
                        mailModel.EmailAddress = email.Trim();
                        mailModel.CreatedOn = DateTime.Now;
                        dbMail.InsertItem(mailModel);
                    }
                }
            }
            catch (Exception)
            {
                // This catches anything thrown here or rethrown by SendMailTrigger; in that case
                // nothing is inserted into dbMail, because insertion happens only after
                // SendMailTrigger returns.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert
                    (Resources.AlertTypePopup, Resources.UnspecificAlert, Resources.OkCloseButton);
                });
            }
        }

        /// <summary>
        /// Web API trigger for send emails
        /// </summary>
        /// <param name="athletesList"></param>
        public static async Task<List<MailModel>> SendMailTrigger(List<MailModel> athletesList)
        {
            try
            {
                // Requests run one at a time in list order. Each query carries AthleteId as
                // athleteCombineResultsId and the escaped address, with a null address sent as
                // empty.
                List<MailModel> sentAthletesMailList = new List<MailModel>();
                foreach (MailModel athlete in athletesList)
                {
                    string methodName = Resources.AthleteCombineServiceMethod;
                    var webRequest = await RestClient.HttpPostRequest(Application.Current.Properties["EndPoint"] +
                        methodName + "?athleteCombineResultsId=" + athlete.AthleteId + "&emailAddress=" + Uri.EscapeDataString(athlete.EmailAddress ?? string.Empty), App.userToken);
                    // Any non-null reply other than the literal "Unauthorized" counts as sent.
                    if (webRequest != null && webRequest != "Unauthorized")
                    {
                        sentAthletesMailList.Add(athlete);
                    }
                }
                return sentAthletesMailList;
            }
            catch (Exception ex)
            {
                // Any exception, including one partway through the loop, discards the partial list
                // and passes to the caller's catch.
                throw ex;
            }

        }
    }
}
