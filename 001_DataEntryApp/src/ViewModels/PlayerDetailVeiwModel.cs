/*
 * Drives the player detail page in two modes. The one-argument constructor shows a single
 * activated player, and the other lists a combine's athletes for scoring. Selecting an athlete
 * recolours the rows and rebuilds eight benchmark rows from Tests, reading AthleteModel's float?
 * properties by reflection. The score and BIB popups write the athlete to the local database
 * through Store, which marks the combine InProgress. Sync sends all athletes to the API. On
 * success it acts like Reset: it deletes the combine's athletes locally, marks the combine
 * ToBeDownloaded and tells other pages through MessagingCenter. combinePlayers holds the whole
 * combine, while PlayerList is the searched and displayed part of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using DataEntryApp.Data;
using DataEntryApp.Helpers;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.Views.PopUps;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    /// <summary>
    /// PlayerDetailVeiwModel: a combine's athletes and the selected athlete's results, or a player's own page.
    /// </summary>
    public class PlayerDetailVeiwModel : BaseViewModel
    {
        /// <summary>
        /// The eight tests: the athlete's property, its label and the hint of its score.
        /// </summary>
        static readonly string[][] Tests =
        {
            new[] { "Height", Resources.AthleteHeightProperty, Resources.hintTextForInches },
            new[] { "Reach", Resources.AthleteReachProperty, Resources.hintTextForInches },
            new[] { "Vertical", Resources.AthleteVerticalProperty, Resources.hintTextForInches },
            new[] { "Attack", Resources.AthleteAttackProperty, Resources.hintTextForInches },
            new[] { "Block", Resources.AthleteBlockProperty, Resources.hintTextForInches },
            new[] { "Swing", Resources.AthleteSwingProperty, Resources.hintTextForMPH },
            new[] { "Agility", Resources.AthleteAgilityProperty, Resources.hintTextForSecond },
            new[] { "Acceleration", Resources.AthleteAccelProperty, Resources.hintTextForSecond },
        };

        /// <summary>
        /// This is null in the single-player mode. In the combine mode the Email, Sync and Reset
        /// commands use it.
        /// </summary>
        INavigation Navigation;
        ObservableCollection<AthleteModel> _playerList;
        ObservableCollection<AthleteModel> _missingPlayerList;
        /// <summary>
        /// The whole combine, which a search does not narrow. Benchmarks, the BIB duplicate check,
        /// search and sync all read this list rather than PlayerList.
        /// </summary>
        List<AthleteModel> combinePlayers;
        List<BenchmarkModel> _benchmarkList;
        AthleteModel _selectedPlayer;
        bool _isNoAthleteVisible;
        bool _isUserProfilePanelVisible;
        bool _isScorePopUpVisible;
        bool _isBIBPopUpVisible;
        string _scoreText;
        string _scoreTestName;
        string _scoreHint;
        string _bibText;
        /// <summary>
        /// The AthleteModel property name (column 0 of Tests) of the test whose score popup is
        /// open. OpenScorePopUp sets it and SaveScore reads it.
        /// </summary>
        string scoreTest;

        /// <summary>
        /// The player of a player's own page (opened by activation).
        /// </summary>
        public AthleteModel Player { get; set; }

        /// <summary>
        /// This is null in the single-player mode, where none of the commands that read it are
        /// created.
        /// </summary>
        public CombineModel SelectedCombine { get; set; }

        public string UserName { get; set; }

        public ObservableCollection<AthleteModel> PlayerList
        {
            get { return _playerList; }
            set { _playerList = value; OnPropertyChanged("PlayerList"); }
        }

        public ObservableCollection<AthleteModel> MissingPlayerList
        {
            get { return _missingPlayerList; }
            set { _missingPlayerList = value; OnPropertyChanged("MissingPlayerList"); }
        }

        public List<FilterModel> FilterList { get; set; }

        public AthleteModel SelectedPlayer
        {
            get { return _selectedPlayer; }
            set { _selectedPlayer = value; OnPropertyChanged("SelectedPlayer"); }
        }

        public bool IsNoAthleteVisible
        {
            get { return _isNoAthleteVisible; }
            set { _isNoAthleteVisible = value; OnPropertyChanged("IsNoAthleteVisible"); }
        }

        public bool IsUserProfilePanelVisible
        {
            get { return _isUserProfilePanelVisible; }
            set { _isUserProfilePanelVisible = value; OnPropertyChanged("IsUserProfilePanelVisible"); }
        }

        public List<BenchmarkModel> BenchmarkList
        {
            get { return _benchmarkList; }
            set { _benchmarkList = value; OnPropertyChanged("BenchmarkList"); }
        }

        public string SearchText { get; set; }

        public bool IsScorePopUpVisible
        {
            get { return _isScorePopUpVisible; }
            set { _isScorePopUpVisible = value; OnPropertyChanged("IsScorePopUpVisible"); }
        }

        public bool IsBIBPopUpVisible
        {
            get { return _isBIBPopUpVisible; }
            set { _isBIBPopUpVisible = value; OnPropertyChanged("IsBIBPopUpVisible"); }
        }

        public string ScoreText
        {
            get { return _scoreText; }
            set { _scoreText = value; OnPropertyChanged("ScoreText"); }
        }

        public string ScoreTestName
        {
            get { return _scoreTestName; }
            set { _scoreTestName = value; OnPropertyChanged("ScoreTestName"); }
        }

        public string ScoreHint
        {
            get { return _scoreHint; }
            set { _scoreHint = value; OnPropertyChanged("ScoreHint"); }
        }

        public string BIBText
        {
            get { return _bibText; }
            set { _bibText = value; OnPropertyChanged("BIBText"); }
        }

        public ICommand GetPlayerDetailsCommand { get; private set; }
        public ICommand OnFilterItemClicked { get; private set; }
        public ICommand CloseUserPopupCommand { get; private set; }
        public ICommand OnScoreTapped { get; private set; }
        public ICommand SaveScoreCommand { get; private set; }
        public ICommand OnBIBTapped { get; private set; }
        public ICommand SaveBIBCommand { get; private set; }
        public ICommand ClosePopUpCommand { get; private set; }
        public ICommand SearchCommand { get; private set; }
        public ICommand SyncCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand EmailCommand { get; private set; }

        /// <summary>
        /// No command, navigation or combine is set here, so every command property stays null.
        /// </summary>
        public PlayerDetailVeiwModel(AthleteModel player)
        {
            Player = player;
            // combinePlayers holds only this athlete, so each benchmark ranks him against himself.
            // For any score he has, this gives rank 1, his own score as the average, and 0%.
            PlayerList = new ObservableCollection<AthleteModel> { player };
            combinePlayers = PlayerList.ToList();
        }

        public PlayerDetailVeiwModel(List<AthleteModel> selectedCombinePlayerList, INavigation MainPageNav, CombineModel selectedCombine)
        {
            Navigation = MainPageNav;
            SelectedCombine = selectedCombine;
            UserName = App.UserName;
            combinePlayers = selectedCombinePlayerList;
            // PlayerList is a separate collection. combinePlayers is the caller's own list until
            // SaveBIB replaces it with a sorted copy.
            PlayerList = new ObservableCollection<AthleteModel>(selectedCombinePlayerList);
            // Each filter's condition is a SQL fragment such as "Height is null". It is handed to
            // the database together with the combine's GUID, so a filter lists the combine's
            // athletes who lack that score.
            FilterList = Tests.Select(test => new FilterModel { FilterName = test[1], FilterCondition = test[0] + " is null" }).ToList();

            GetPlayerDetailsCommand = new Command<AthleteModel>(SelectPlayer);
            OnFilterItemClicked = new Command<FilterModel>(filter =>
            {
                DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();
                // The list is read from the database rather than from memory. Every edit is stored
                // at once, so the two agree.
                MissingPlayerList = new ObservableCollection<AthleteModel>(dbPlayer.GetDataByUnkownWhereCondition(filter.FilterCondition, SelectedCombine.GUID));
            });
            CloseUserPopupCommand = new Command(() => IsUserProfilePanelVisible = false);
            OnScoreTapped = new Command<string>(OpenScorePopUp);
            SaveScoreCommand = new Command(SaveScore);
            OnBIBTapped = new Command(() =>
            {
                // A combine with a DateLocked value is locked, and its BIBs can no longer be
                // edited.
                if (SelectedPlayer != null && SelectedCombine.DateLocked == null)
                {
                    BIBText = SelectedPlayer.BIB;
                    IsBIBPopUpVisible = true;
                }
            });
            SaveBIBCommand = new Command(SaveBIB);
            ClosePopUpCommand = new Command(ClosePopUp);
            SearchCommand = new Command(SearchPlayers);
            SyncCommand = new Command(Sync);
            ResetCommand = new Command(Reset);
            EmailCommand = new Command(async () =>
            {
                if (SelectedPlayer != null)
                    await Navigation.PushPopupAsync(new EmailPopUpPage(SelectedPlayer));
            });
        }

        /// <summary>
        /// Shows the selected athlete, his row in the selected colours.
        /// </summary>
        void SelectPlayer(AthleteModel player)
        {
            // The player is null when the list is empty, because OnPlayerDetailLoaded passes
            // FirstOrDefault.
            if (player == null)
                return;
            // The row colours are strings. The list's converters compare them with the selected
            // colour to choose the name colour and the background.
            foreach (AthleteModel athlete in PlayerList)
                athlete.SelectedTextColor = Resources.PlayerListViewUnselectedTextColor;
            player.SelectedTextColor = Resources.PlayerListViewSelectedTextColor;
            SelectedPlayer = player;
            // The rows are rebuilt on each selection, so they show the scores most recently stored
            // by Store.
            BenchmarkList = Tests.Select((test, index) => Benchmark(test, index)).ToList();
        }

        /// <summary>
        /// The selected athlete's score in a test, his rank among the combine's athletes, the combine's
        /// average and the share of its athletes below him; a timed test ranks the lowest time first.
        /// </summary>
        BenchmarkModel Benchmark(string[] test, int index)
        {
            // In timed tests a lower value is better, so the comparisons below are reversed.
            var timed = test[0] == "Agility" || test[0] == "Acceleration";
            // Column 0 of each Tests row must name a float? property of AthleteModel. Otherwise
            // GetProperty gives null, or the cast fails.
            var property = typeof(AthleteModel).GetProperty(test[0]);
            var score = (float?)property.GetValue(SelectedPlayer);
            // The non-null scores of the whole combine, including the selected athlete's. For
            // example, Vertical scores of 30, 32 and 28 with the athlete at 30 give rank 2,
            // average "30" and 33%, because 1*100/3 truncates. The same values in Agility give
            // rank 2 and 33%, counting the single higher time. Athletes with equal scores share a
            // rank. When he has a score and belongs to combinePlayers, the count is at least one.
            var scores = combinePlayers.Select(m => (float?)property.GetValue(m)).Where(m => m != null).Select(m => m.Value).ToList();
            return new BenchmarkModel
            {
                TestName = test[1],
                Score = score?.ToString(CultureInfo.InvariantCulture),
                Rank = score == null ? null : (scores.Count(m => timed ? m < score : m > score) + 1).ToString(),
                CollegeAvg = scores.Count == 0 ? null : scores.Average().ToString("0.##", CultureInfo.InvariantCulture),
                PerccentileCollege = score == null ? null : (scores.Count(m => timed ? m > score : m < score) * 100 / scores.Count) + "%",
                StackBackgroundColor = index % 2 == 0 ? Resources.BenchmarkStackDefaultBackgroundColor : Resources.BenchmarkStackAlternateBackgroundColor
            };
        }

        /// <summary>
        /// Opens the score popup for a test, unless the combine is locked.
        /// </summary>
        void OpenScorePopUp(string test)
        {
            if (SelectedPlayer == null || SelectedCombine.DateLocked != null)
                return;
            // The parameter must be a name in column 0 of Tests, or First throws.
            var row = Tests.First(m => m[0] == test);
            scoreTest = test;
            ScoreTestName = row[1];
            ScoreHint = row[2];
            // The popup opens empty. ClosePopUp asks for confirmation only once something has been
            // typed.
            ScoreText = null;
            IsScorePopUpVisible = true;
        }

        async void SaveScore()
        {
            float score;
            if (string.IsNullOrEmpty(ScoreText))
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.EmptyScoreAlert, Resources.OkCloseButton);
            else if (!float.TryParse(ScoreText, NumberStyles.Float, CultureInfo.InvariantCulture, out score))
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, "Please enter a valid score.", Resources.OkCloseButton);
            else
            {
                // The boxed float is assigned through reflection to the float? property named by
                // scoreTest.
                typeof(AthleteModel).GetProperty(scoreTest).SetValue(SelectedPlayer, score);
                IsScorePopUpVisible = false;
                // Store also reselects the athlete, which refreshes his benchmarks with the new
                // score.
                Store(SelectedPlayer);
            }
        }

        async void SaveBIB()
        {
            int bib;
            if (string.IsNullOrEmpty(BIBText))
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.RequiredBIBAlert, Resources.OkCloseButton);
            else if (!int.TryParse(BIBText, out bib))
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.OnlyIntegerAlert, Resources.OkCloseButton);
            else if (combinePlayers.Any(m => m != SelectedPlayer && m.BIB == BIBText))
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.BIBExistAlert, Resources.OkCloseButton);
            else
            {
                SelectedPlayer.BIB = BIBText;
                IsBIBPopUpVisible = false;
                Store(SelectedPlayer);
                // Both lists are sorted again by the key from
                // CombineViewModel.ToSortBibAlphanumerically. PlayerList is sorted from itself, so
                // it keeps the current search.
                combinePlayers = combinePlayers.OrderBy(m => CombineViewModel.ToSortBibAlphanumerically(m.BIB)).ToList();
                PlayerList = new ObservableCollection<AthleteModel>(PlayerList.OrderBy(m => CombineViewModel.ToSortBibAlphanumerically(m.BIB)));
            }
        }

        /// <summary>
        /// Stores the athlete's row; the combine is then in progress.
        /// </summary>
        void Store(AthleteModel athlete)
        {
            new DataEntryDatabase<AthleteModel>().UpdateItem(athlete);
            // Any stored edit moves the combine to InProgress, the only state that Sync will send.
            SetCombineState(CombineState.InProgress, Resources.InProgressButtonImagePath);
            // Reselecting redraws the row colours and the benchmarks from the stored values.
            SelectPlayer(athlete);
        }

        /// <summary>
        /// Sets and stores the combine's state and the image of its button.
        /// </summary>
        void SetCombineState(CombineState state, string buttonImage)
        {
            SelectedCombine.CombineState = (int)state;
            SelectedCombine.ButtonImgSrc = buttonImage;
            new DataEntryDatabase<CombineModel>().UpdateItem(SelectedCombine);
        }

        async void ClosePopUp()
        {
            // The user is asked only when closing the score popup with text typed in it. Answering
            // No keeps the popup open. The BIB popup closes without asking.
            if (IsScorePopUpVisible && !string.IsNullOrEmpty(ScoreText) && !await Application.Current.MainPage.DisplayAlert(
                Resources.AlertTypePopup, Resources.CancelPopUpMessage, Resources.ExitYesOption, Resources.ExitNoOption))
                return;
            IsScorePopUpVisible = false;
            IsBIBPopUpVisible = false;
        }

        async void SearchPlayers()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.SearchRequiredAlert, Resources.OkCloseButton);
                return;
            }
            // The text is trimmed and lowered. A BIB must match it exactly, while a name only has
            // to contain it: "ann" matches "Joanne Lee", and "12" matches only BIB "12". The
            // search runs over combinePlayers, so one search does not narrow the next.
            var text = SearchText.Trim().ToLower();
            PlayerList = new ObservableCollection<AthleteModel>(combinePlayers.Where(m => m.BIB == text || (m.AthleteName ?? "").ToLower().Contains(text)));
            IsNoAthleteVisible = PlayerList.Count == 0;
        }

        /// <summary>
        /// Sends the combine's athletes to the API; on success they are removed here and the combine is to be downloaded again.
        /// </summary>
        async void Sync()
        {
            // Only an InProgress combine has edits that have not been sent.
            if (SelectedCombine.CombineState != (int)CombineState.InProgress)
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.SyncNothingAlert, Resources.OkCloseButton);
                return;
            }
            if (!await App.CheckInternetConnection())
            {
                await Application.Current.MainPage.DisplayAlert(Resources.AlertTypePopup, Resources.NoInternetAlert, Resources.OkCloseButton);
                return;
            }
            // The combine is marked ToBeSynced before the request. It goes back to InProgress only
            // when the send fails. After an "Unauthorized" result it stays ToBeSynced.
            SetCombineState(CombineState.ToBeSynced, Resources.SyncButtonImagePath);

            var athletes = combinePlayers.Select(m => new UpdateAthleteModel
            {
                ID = m.ID, AthleteId = m.ID, AthleteGUID = m.AthleteGUID, CombinesGUID = new Guid(m.CombinesGUID), CombineID = SelectedCombine.ID,
                BIB = m.BIB, FirstName = m.FirstName, LastName = m.LastName, PositionID = m.PositionID, PositionName = m.PositionName, VPI = m.VPI,
                Height = m.Height, Reach = m.Reach, Vertical = m.Vertical, Attack = m.Attack, Block = m.Block, Swing = m.Swing,
                Agility = m.Agility, Acceleration = m.Acceleration, UpdatedOn = DateTime.Now
            }).ToList();
            // Any exception from the request leaves the result null, so it is handled as a failed
            // sync.
            string result = null;
            try
            {
                result = await RestClient.HttpPutRequest(Application.Current.Properties["EndPoint"] + Resources.SyncServiceMethod,
                    new StringContent(JsonConvert.SerializeObject(athletes), Encoding.UTF8, "application/json"), App.userToken);
            }
            catch (Exception)
            {
            }

            if (result == "Unauthorized")
            {
                // The queued task records the page, the task name and the combine's GUID, so this
                // sync can be run again later. The message carries the same GUID.
                new DataEntryDatabase<SuspendedTaskModel>().InsertItem(new SuspendedTaskModel { PageName = "PlayerDetailPage", TaskName = "SyncCombine", TaskData = SelectedCombine.GUID });
                MessagingCenter.Send(this, Resources.UnauthorisedMessage, SelectedCombine.GUID);
            }
            else if (result == null)
            {
                SetCombineState(CombineState.InProgress, Resources.InProgressButtonImagePath);
                MessagingCenter.Send(this, Resources.SyncFailMessage, SelectedCombine.GUID);
            }
            else
            {
                // After a successful send the local athletes are deleted, and the combine must be
                // downloaded again before anyone can edit it.
                ToBeDownloaded(Resources.SyncSuccessfullMessage);
                await Navigation.PopAsync();
            }
        }

        async void Reset()
        {
            // Nothing happens unless the user answers Yes. Reset then discards the local scores in
            // the same way as a successful sync.
            if (await Application.Current.MainPage.DisplayAlert(Resources.ResetTypePopUp, Resources.ResetPopUpMessage, Resources.ExitYesOption, Resources.ExitNoOption))
            {
                ToBeDownloaded(Resources.ResetSuccessfullMessage);
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Removes the combine's athletes here, sets it to be downloaded again and tells the combines page.
        /// </summary>
        void ToBeDownloaded(string message)
        {
            // The athletes are deleted before the state changes, so the stored combine never says
            // ToBeDownloaded while its athletes are still stored.
            new DataEntryDatabase<AthleteModel>().DeleteAllPerCombine(SelectedCombine.GUID);
            SetCombineState(CombineState.ToBeDownloaded, Resources.DownloadButtonImagePath);
            MessagingCenter.Send(this, message, SelectedCombine.GUID);
        }

        /// <summary>
        /// Selects the first athlete, or shows that there is none.
        /// </summary>
        public Task OnPlayerDetailLoaded(View mainPanel)
        {
            // The page calls this when it loads. An existing selection is kept, so returning to
            // the page does not move it back to the first athlete.
            IsNoAthleteVisible = PlayerList.Count == 0;
            if (SelectedPlayer == null)
                SelectPlayer(PlayerList.FirstOrDefault());
            return Task.CompletedTask;
        }
    }
}
