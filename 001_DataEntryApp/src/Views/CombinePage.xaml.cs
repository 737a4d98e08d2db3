/*
 * Shows a list of combines held in a CombineViewModel and refreshes it every time the page
 * appears. OnAppearing first loads stored combines, then on a background task fetches combines
 * from the API and matches them to the shown items by GUID: a changed lock state resets the item
 * for download and clears its stored athletes, and an unknown combine is added and saved. A second
 * background task resends stored mails when online and deletes those returned. The page then
 * renews four MessagingCenter subscriptions whose handlers set a combine's state and button image
 * by GUID. The remaining handlers toggle panels, forward taps to the view model and confirm app
 * exit.
 */
using DataEntryApp.Data;
using DataEntryApp.Models;
using DataEntryApp.ViewModels;
using DataEntryApp.Views.PopUps;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DataEntryApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CombinePage : ContentPage
    {        
        /// <summary>
        /// Constructor for Combine Page
        /// </summary>
        public CombinePage()
        {
           
            InitializeComponent();
            // Device.OnPlatform takes iOS, Android and WinPhone values in that order, so only iOS
            // gets a 20 unit top inset; the navigation bar is hidden on the next line, so nothing
            // else pushes content below the status bar.
            Padding = new Thickness(0, Device.OnPlatform(20,0,0), 0, 0);
            NavigationPage.SetHasNavigationBar(this, false);
            // Every handler below casts BindingContext back to CombineViewModel, so it must stay
            // that type for them to work.
            BindingContext = new CombineViewModel(Navigation, Device.RuntimePlatform);
        }

        /// <summary>
        /// When the page is launched and is about to be shown.
        /// Bind the database data to the UI and call the Combine and Division services to update the database with latest data
        /// </summary>
        protected override void OnAppearing()
        {
            // Both cases set the same centering; any other platform keeps the alignment given in
            // XAML.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    ActivationIndicator.HorizontalOptions = LayoutOptions.Center;
                    break;

                case Device.Android:
                    ActivationIndicator.HorizontalOptions = LayoutOptions.Center;
                    break;               
            }

            var viewModel = BindingContext as CombineViewModel;
            // The database and API refresh runs only when no fromLoginPage property is stored and
            // a UserName property is; the mail task and subscriptions below run either way.
            if (!Application.Current.Properties.ContainsKey("fromLoginPage"))
            {
                if (Application.Current.Properties.ContainsKey("UserName"))
                {
                    viewModel.GetCombinesFromDB();
                    // When App.fromPlayerDetailPage is set, divisions are not reloaded and the
                    // search panel is hidden instead.
                    if(!App.fromPlayerDetailPage)
                        viewModel.GetDivisionsFromDBAsync();
                    else
                        viewModel.ShowSearchPanel = false;

                    // The API call and database writes run off the UI thread and are not awaited,
                    // so OnAppearing goes on to register the subscriptions before this work
                    // finishes.
                    Task.Run(async () => {
                        try
                        {
                            // A null result leaves nothing to reconcile, and IsBusy is still
                            // cleared after the if block.
                            viewModel.CombineListContainer = await viewModel.GetCombinesFromAPI();

                            if (viewModel.CombineListContainer != null)
                            {
                                viewModel.IsBusy = true;

                                DataEntryDatabase<CombineModel> dbCombine = new DataEntryDatabase<CombineModel>();
                                DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();

                                // ToList takes a snapshot because new combines are added to
                                // CombineListContainer inside the loop, and adding to a collection
                                // while enumerating it would throw.
                                foreach (var combine in viewModel.CombineListContainer.ToList())
                                {
                                    var existingItem = viewModel.CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault();
                                    if (existingItem != null)
                                    {
                                        // Only a change of lock state acts: server locked with
                                        // local unlocked locks the item, server unlocked with
                                        // local locked unlocks it; if both are null or both are
                                        // set, the item is left as it is.
                                        if(combine.DateLocked != null)
                                        {
                                            if (existingItem.DateLocked == null)
                                            {
                                                existingItem.DateLocked = combine.DateLocked;
                                                existingItem.LockedImageSrc = Properties.Resources.LockedImagePath;

                                                // The combine's stored athletes are deleted and its
                                                // state set to ToBeDownloaded with the download
                                                // button, so its data must be downloaded again under
                                                // the new lock state.
                                                dbPlayer.DeleteAllPerCombine(combine.GUID);

                                                viewModel.CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                                                viewModel.CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;                                               
                                                // Saved only after the in-memory changes so the
                                                // stored row matches what is shown.
                                                dbCombine.UpdateItem(existingItem);
                                            }
                                        }
                                        else if(combine.DateLocked == null)
                                        {
                                            if (existingItem.DateLocked != null)
                                            {
                                                // combine.DateLocked is null in this branch, so this
                                                // clears the local lock date along with the lock
                                                // image.
                                                existingItem.DateLocked = combine.DateLocked;
                                                existingItem.LockedImageSrc = null;

                                                dbPlayer.DeleteAllPerCombine(combine.GUID);

                                                viewModel.CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                                                viewModel.CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                                dbCombine.UpdateItem(existingItem);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A combine with no matching GUID is shown, added to the
                                        // container and written to the database.
                                        viewModel.CombineListDataItems.Add(combine);
                                        viewModel.CombineListContainer.Add(combine);
                                        dbCombine.UpdateItem(combine);

                                        // Divisions are fetched once per new combine, so three new
                                        // combines mean three API calls; each non-null result
                                        // clears the picker list and reloads it from the database.
                                        if (await viewModel.GetDivisionsFromAPI() != null)
                                        {
                                            viewModel.DivisionPickerList = null;
                                            viewModel.GetDivisionsFromDBAsync();
                                        }
                                    }
                                }
                            }

                            viewModel.IsBusy = false;
                        }
                        catch(Exception ex)
                        {
                            viewModel.IsBusy = false;
                            // DisplayAlert has to run on the main thread, so it is marshalled
                            // there; the user sees only a general message, not the exception.
                            Device.BeginInvokeOnMainThread(async () => await DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton));
                        }
                    });
                }
            }

            // Runs on every appearance regardless of the login checks above.
            Task.Run(async () => {
                try
                {
                    if (await App.CheckInternetConnection())
                    {
                        //Mail popup Code for checking and sending unsuccessfull mails
                        DataEntryDatabase<MailModel> dbmail = new DataEntryDatabase<MailModel>();
                        // All stored mails are handed to SendMailTrigger, and only those in the
                        // returned list are deleted by ID; the rest stay stored for the next
                        // appearance.
                        var deleteMailList = await EmailPopUpViewModel.SendMailTrigger(dbmail.GetItems().ToList());
                        foreach (MailModel m in deleteMailList)
                        {
                            dbmail.DeleteItemById(m.ID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });

            // OnAppearing runs each time the page is shown, so removing the old subscriptions
            // first keeps handlers from piling up and showing the same alert several times.
            MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncSuccessfullMessage);
            MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncFailMessage);
            MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.ResetSuccessfullMessage);
            MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);

            // arg carries the combine GUID; the state changes only after the user dismisses the
            // alert, because DisplayAlert is awaited.
            MessagingCenter.Subscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncSuccessfullMessage, (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.SyncAlert, Properties.Resources.OkCloseButton);
                    
                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;

                    // Once a sync result arrives, the sync and unauthorised subscriptions are
                    // removed, while the reset subscription stays; all are restored on the next
                    // OnAppearing.
                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncSuccessfullMessage);
                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncFailMessage);
                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);
                });               
            });

            MessagingCenter.Subscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncFailMessage, (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.SyncUnsuccessfullAlert, Properties.Resources.OkCloseButton);
                            
                    // A failed sync puts the combine back to InProgress with the in-progress
                    // button.
                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().CombineState = (int)CombineState.InProgress;
                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().ButtonImgSrc = Properties.Resources.InProgressButtonImagePath;

                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncSuccessfullMessage);
                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncFailMessage);
                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);
                });
            });

            // Unlike the other handlers, this one is not marshalled to the main thread and changes
            // the item on whatever thread sends the message.
            MessagingCenter.Subscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.ResetSuccessfullMessage, (sender, arg) =>
            {
                viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;

                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.ResetSuccessfullMessage);
                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);
            });

            // App.IsLoginPopUpVisible keeps repeated unauthorised messages from pushing more than
            // one login popup; the flag is set only after the popup has been pushed.
            MessagingCenter.Subscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage, (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!App.IsLoginPopUpVisible)
                    {
                        await DisplayAlert(Properties.Resources.AlertTypePopup, "Your login session has expired. Please login again.", Properties.Resources.OkCloseButton);
                        await Navigation.PushPopupAsync(new LoginPopUpPage());
                        App.IsLoginPopUpVisible = true;
                    }

                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().CombineState = (int)CombineState.InProgress;
                    viewModel.CombineListDataItems.Where(m => m.GUID == arg).FirstOrDefault().ButtonImgSrc = Properties.Resources.InProgressButtonImagePath;

                    MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);
                });             
            });
        }

        /// <summary>
        /// Each tap flips the user panel between shown and hidden.
        /// </summary>
        void OnUserProfileTapped(object sender, EventArgs args)
        {
            if(!userPanel.IsVisible)
            {
                userPanel.IsVisible = true;
            }
            else
            {
                userPanel.IsVisible = false;
            }
        }

        /// <summary>
        /// Taps anywhere on the screen are passed to the view model's OnScreenCommand.
        /// </summary>
        void OnScreenTapped(object sender, EventArgs args)
        {
            var viewModel = BindingContext as CombineViewModel;
            viewModel.OnScreenCommand.Execute(null);
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) return;
            var listview = (ListView)sender;
            // Clearing SelectedItem removes the row's selection highlight after each tap.
            listview.SelectedItem = null;

            var viewModel = BindingContext as CombineViewModel;
            viewModel.OnScreenCommand.Execute(null);
        }        

        void onImageStackTapped(object sender, EventArgs e)
        {
            // The sender must be a StackLayout, or the cast throws InvalidCastException.
            var imgStack = (StackLayout)sender;
            imgStack.BackgroundColor = Color.Red;
        }

        void OnStartIconTapped(object sender, EventArgs args)
        {
            // Focus is called on all three platform variants of the start date control rather than
            // picking one by platform.
            IOSStartDate.Focus();
            AndroidStartDate.Focus();
            WinStartDate.Focus();
        }

        void OnLogOutTapped(object sender, EventArgs args)
        {
            DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
        }

        void OnEndIconTapped(object sender, EventArgs args)
        {
            // Same as the start icon: the end date control of each platform is focused in turn.
            IOSEndDate.Focus();
            AndroidEndDate.Focus();
            WinEndDate.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            ShowExitDialog();
            // Returning true cancels the default back navigation; ShowExitDialog decides whether
            // the app closes.
            return true;
        }

        async void ShowExitDialog()
        {
            // With accept and cancel buttons DisplayAlert returns true only when the ExitYesOption
            // button is chosen.
            if (await DisplayAlert(Properties.Resources.ExitTypePopup, Properties.Resources.ExitMessage, Properties.Resources.ExitYesOption, Properties.Resources.ExitNoOption))
            {
                // The platform's IFinishApp implementation is resolved through DependencyService
                // and does the actual closing.
                var finisher = DependencyService.Get<Interface.IFinishApp>();
                finisher.CloseApp();
            }
        }
    }
}
