/*
 * Drives a screen listing combines that are cached in a local database. On construction it shows
 * the cached combines and builds the division picker from the cache. When the app properties mark
 * a fresh login, it also starts background tasks that refresh combines, divisions and base
 * positions from a REST endpoint, write them back to the database and reload the screen. Tapping a
 * combine's button either downloads its athletes, turning the combine's state from ToBeDownloaded
 * into Started or IsSynced, or opens a player detail page for a combine that is already
 * downloaded. The search filters the cached combines by text, date range and division.
 * CombineListDataItems is the bound list shared by these paths: the loaders and the search replace
 * it, and the download updates single items in it by GUID. The static IsAlreadyDownloading flag
 * lets one download run at a time across all instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using DataEntryApp.Helpers;
using Plugin.Connectivity;
using Newtonsoft.Json;
using static DataEntryApp.Data.DataEntryDatabase<DataEntryApp.Models.CombineModel>;
using static DataEntryApp.Data.DataEntryDatabase<DataEntryApp.Models.DivisionModel>;
using static DataEntryApp.Data.DataEntryDatabase<DataEntryApp.Models.BasePositionModel>;
using static DataEntryApp.Data.DataEntryDatabase<DataEntryApp.Models.AthleteModel>;
using DataEntryApp.Views;
using Xamarin.Forms;
using DataEntryApp.Models;
using System.Resources;
using System.Windows.Input;
using System.Net.Http;
using System.Net;
using Rg.Plugins.Popup.Extensions;
using DataEntryApp.Views.PopUps;
using Rg.Plugins.Popup.Pages;
using DataEntryApp.Data;

namespace DataEntryApp.ViewModels
{
    /// <summary>
    /// CombineViewModel class inherited from BaseViewModel.
    /// </summary>
    public class CombineViewModel : BaseViewModel
    {
        #region Variable declaration
        /// <summary>
        /// Supplied by the constructor; used to push the player detail page, the login page and the
        /// login popup.
        /// </summary>
        INavigation Navigation;
		private ObservableCollection<CombineModel> _combineListDataItems;
        /// <summary>
        /// Starts true so the cached list is shown before any search has run; a search with no
        /// results sets it to false.
        /// </summary>
        private Boolean _isCombineListVisible = true;
        private ObservableCollection<CombineModel> _combineListContainer;
		private String _combineName;
		/// <summary>
		/// StartDate and EndDate are the search bounds on every platform except "UWP"; each may be
		/// null, which means that side of the range is open.
		/// </summary>
		private DateTime? _startDate;
		private DateTime? _endDate;
		/// <summary>
		/// The Windows pair replaces StartDate/EndDate in the search when devicePlatform is "UWP".
		/// The constructor sets both, so on that platform the range is closed from the start.
		/// </summary>
		private DateTime? _startDateWindows;
		private DateTime? _endDateWindows;
        private String _userName;
		private Boolean _isBusy;
		private Boolean _isNoSearchDataVisible;
        private Boolean _isBackProcess;
        private Boolean _isUserProfilePanelVisible;
        private Boolean _isStartDateSelected;
        private Boolean _isEndDateSelected;
        private Boolean _showSearchPanel;
        /// <summary>
        /// Position in DivisionPickerList. 0 is the "Select Division" placeholder and means no
        /// division filter; any n &gt; 0 stands for the stored division at index n - 1.
        /// </summary>
        private Int32 _divisionIndex;
        private List<String> _divisionPickerList;

        #endregion

        #region Public variables/Properties

        /// <summary>
        /// Static, so it is shared by every CombineViewModel. CombineStatusImageTapped sets it when
        /// a download begins and clears it on every exit path of that download, including the outer
        /// catch.
        /// </summary>
        public static bool IsAlreadyDownloading { get; set; }
        /// <summary>
        /// The list the view binds to. GetCombinesFromDB and SearchDashboardCombine replace it as a
        /// whole; CombineStatusImageTapped looks items up by GUID and changes them in place.
        /// </summary>
        public ObservableCollection<CombineModel> CombineListDataItems
        {
            get { return _combineListDataItems; }
            set
            {
                _combineListDataItems = value;
                OnPropertyChanged("CombineListDataItems");
            }
        }
        /// <summary>
        /// Holds the last search as a deferred LINQ query. Every enumeration (Count, the image
        /// pass, the collection copy) runs the filter and the sort again over the sequence that
        /// GetItems returned.
        /// </summary>
        IEnumerable<CombineModel> searchedCombines;
        /// <summary>
        /// Property to set combine list container binding property.
        /// </summary>
        public ObservableCollection<CombineModel> CombineListContainer
        {
            // In this class it holds the constructor's API result, and that result is used only
            // for its null check.
            get { return _combineListContainer; }
            set
            {
                _combineListContainer = value;
                OnPropertyChanged("CombineListContainer");
            }
        }

        /// <summary>
        /// Property to set combine name binding property.
        /// </summary>
        public String CombineName
        {
            get { return _combineName; }
            set
            {
                _combineName = value;
                OnPropertyChanged("CombineName");
            }
        }

        /// <summary>
        /// Property to set start date binding property.
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                return _startDate;
            }

            set
            {
                _startDate = value;
                OnPropertyChanged("StartDate");

                // Keeps IsStartDateSelected equal to whether a start date is set, so clearing the
                // date through this setter also clears the flag.
                if(_startDate != null)
                {
                    IsStartDateSelected = true;
                }
                else
                {
                    IsStartDateSelected = false;
                }
            }
        }

        /// <summary>
        /// Property to set end date binding property.
        /// </summary>
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }

            set
            {
                _endDate = value;
                OnPropertyChanged("EndDate");

                // Same pairing as StartDate: IsEndDateSelected follows whether EndDate is null.
                if (_endDate != null)
                {
                    IsEndDateSelected = true;
                }
                else
                {
                    IsEndDateSelected = false;
                }
            }
        }

        /// <summary>
        /// Property to set start date windows phone binding property.
        /// </summary>
        public DateTime? StartDateWindows
        {
            get
            {
                return _startDateWindows;
            }

            set
            {
                _startDateWindows = value;
                OnPropertyChanged("StartDateWindows");
            }
        }

        /// <summary>
        /// Property to set end date windows phone binding property.
        /// </summary>
        public DateTime? EndDateWindows
        {
            get
            {
                return _endDateWindows;
            }

            set
            {
                _endDateWindows = value;
                OnPropertyChanged("EndDateWindows");
            }
        }

        /// <summary>
        /// Property to set user name.
        /// </summary>
        public String UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

		/// <summary>
		/// Property to set is busy binding property.
		/// </summary>
		public Boolean IsBusy
		{
			// Set both from the UI thread and from the background tasks the constructor starts, so
			// the last writer decides the value.
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		/// <summary>
		/// Property to set no search data visibility binding property.
		/// </summary>
		public Boolean IsNoSearchDataVisible
		{
			get { return _isNoSearchDataVisible; }
			set 
			{ 
				_isNoSearchDataVisible = value;
				OnPropertyChanged("IsNoSearchDataVisible");
			}
		}

 		/// <summary>
		/// Property to set combine list visibility binding property.
		/// </summary>
		public Boolean IsCombineListVisible
		{
			get { return _isCombineListVisible; }
			set 
			{ 
				_isCombineListVisible = value;
				OnPropertyChanged("IsCombineListVisible");
			}
		}

        /// <summary>
		/// Property to set back process binding property.
		/// </summary>
		public Boolean IsBackProcess
        {
            get { return _isBackProcess; }
            set
            {
                _isBackProcess = value;
                OnPropertyChanged("IsBackProcess");
            }
        }

        /// <summary>
		/// Property to set user profile panel visibility binding property.
		/// </summary>
		public Boolean IsUserProfilePanelVisible
        {
            get { return _isUserProfilePanelVisible; }
            set
            {
                _isUserProfilePanelVisible = value;
                OnPropertyChanged("IsUserProfilePanelVisible");
            }
        }

        /// <summary>
		/// Property to set is Start Date Selected binding property.
		/// </summary>
		public Boolean IsStartDateSelected
        {
            get { return _isStartDateSelected; }
            set
            {
                _isStartDateSelected = value;
                OnPropertyChanged("IsStartDateSelected");
            }
        }

        /// <summary>
		/// Property to set is End Date Selected binding property.
		/// </summary>
		public Boolean IsEndDateSelected
        {
            get { return _isEndDateSelected; }
            set
            {
                _isEndDateSelected = value;
                OnPropertyChanged("IsEndDateSelected");
            }
        }

        /// <summary>
		/// Property to set display search panel binding property.
		/// </summary>
		public Boolean ShowSearchPanel
        {
            get { return _showSearchPanel; }
            set
            {
                _showSearchPanel = value;
                OnPropertyChanged("ShowSearchPanel");
            }
        }

        /// <summary>
        /// Property to set division index binding property.
        /// </summary>
        public Int32 DivisionIndex
        {
            get
            {
                return _divisionIndex;
            }

            set
            {
                _divisionIndex = value;
                OnPropertyChanged("DivisionIndex");
            }
        }

        /// <summary>
        /// Property to set division picker list binding property.
        /// </summary>
        public List<String> DivisionPickerList
        {
            get
            {
                return _divisionPickerList;
            }

            set
            {
                _divisionPickerList = value;
                OnPropertyChanged("DivisionPickerList");
            }
        }
		#endregion

		#region Methods/Functions

		#region Commands

		/// <summary>
		/// Bind logout image tap command with function
		/// </summary>
		public ICommand OnLogoutTapped { private set; get; }

		/// <summary>
		/// Bind combine search image tap command with function
		/// </summary>
		public ICommand SearchCombine { private set; get; }

        /// <summary>
        /// Bind user profile image tap command with function
        /// </summary>
        public ICommand UserProfileCommand { private set; get; }

        /// <summary>
        /// Bind on screen tap command with function
        /// </summary>
        public ICommand OnScreenCommand { private set; get; }

        /// <summary>
        /// Bind remove start date icon tap command with function
        /// </summary>
        public ICommand OnRemoveStartDateIconTapped { private set; get; }

        /// <summary>
        /// Bind remove end date icon tap command with function
        /// </summary>
        public ICommand OnRemoveEndDateIconTapped { private set; get; }

        /// <summary>
        /// Bind search image tap command with function
        /// </summary>
        public ICommand OnSearchImageTapped { private set; get; }

		/// <summary>
		/// Bind combine status image tap command with function
		/// </summary>
		public Command<CombineModel> OnDownloadButtonTapped { private set; get; }

        /// <summary>
        /// Compared with the literal "UWP" in SearchDashboardCombine to choose which pair of date
        /// bounds to use.
        /// </summary>
        public String devicePlatform { get; set; }

        /// <summary>
        /// Becomes true after the first search and is never reset here; SearchPanelVisibility reads
        /// it to decide whether closing the panel keeps the chosen division.
        /// </summary>
        public bool isSearched { get; set; }
		#endregion

        /// <summary>
        /// Combines the view model.
        /// </summary>
        /// <param name="MainPageNav">Main page nav.</param>
        public CombineViewModel(INavigation MainPageNav, String Platform)
		{
            // The platform string is stored before anything else because the search depends on it.
            devicePlatform = Platform;

            // Starts as an empty list so the picker has a source before GetDivisionsFromDBAsync
            // fills it.
            DivisionPickerList = new List<string>();

			//This context is passed from MainPage
			Navigation = MainPageNav;

            // Copied once at construction; a later change to App.UserName does not reach this
            // property.
            UserName = App.UserName;

            // On UWP these defaults are always set, so a search there covers combines created from
            // 1 Jan 2000 through the day this view model was built, unless the user changes them.
            StartDateWindows = new DateTime(2000, 1, 1);//Set default date in windows phone
            EndDateWindows = DateTime.Now;

            // Each command only forwards to a private method, so a command's behaviour is whatever
            // that method does when it runs.
            OnLogoutTapped = new Command(() => 
            {
				Logout();
			});

            // The generic command receives the tapped list item as its parameter and passes it on
            // unchanged.
            OnDownloadButtonTapped = new Command<CombineModel>((combine) => 
			{
				CombineStatusImageTapped(combine);
			});

			SearchCombine = new Command( () => 
			{
				SearchDashboardCombine ();
			});

            UserProfileCommand = new Command(() =>
            {
                OpenUserProfile();
            });

            OnScreenCommand = new Command(() =>
            {
                CloseUserProfile();
            });

            // Clears the start bound; the StartDate setter also clears IsStartDateSelected.
            OnRemoveStartDateIconTapped = new Command(() =>
            {
                SetStartDateNull();
            });

            OnRemoveEndDateIconTapped = new Command(() =>
            {
                SetEndDateNull();
            });

            // Toggles the search panel and also hides the user profile panel.
            OnSearchImageTapped = new Command(() =>
            {
                SearchPanelVisibility();
            });

            // Runs synchronously so the cached combines are shown at once, before any network
            // refresh.
            GetCombinesFromDB();

            // The returned task is not awaited, because a constructor cannot await. When the table
            // is empty it goes on to call the API, and the constructor continues without waiting
            // for it.
            GetDivisionsFromDBAsync();

            // Selects the placeholder so that no division filter is active at start.
            DivisionIndex = 0;

            // The flag is stored as the string "true", so any other value, or a missing key, skips
            // the three refresh tasks. The three tasks below run concurrently on the thread pool.
            if (Application.Current.Properties.ContainsKey("fromLoginPage") && Application.Current.Properties["fromLoginPage"] as string == "true")
            {
                // Task one: refresh combines from the API, then rebuild the bound list from the
                // database.
                Task.Run(async () => 
                {
                    try
                    {
                        IsBusy = true;

                        //Get combines list from API
                        CombineListContainer = await GetCombinesFromAPI();

                        // GetCombinesFromAPI returns null when offline, on an unauthorized or
                        // empty response, or on any exception; in those cases the list built from
                        // the cache stays as it is.
                        if(CombineListContainer != null)
                {
                            //Get combines list data from DB
							GetCombinesFromDB ();
						}

                        // The combine task and the division task both remove the flag. Checking
                        // first lets whichever finishes second skip the removal. Saving the
                        // properties stores the removal, so a later construction does not refresh
                        // again, and it also stores the combine timestamp that was just written.
                        if (Application.Current.Properties.ContainsKey("fromLoginPage"))
                        {
                            Application.Current.Properties.Remove("fromLoginPage");
                            await Application.Current.SavePropertiesAsync();
                        }

                        // IsBusy is shared with the division task, which sets it to true but never
                        // clears it, so the final value depends on which task writes last.
                        IsBusy = false;
                    }
                    catch(Exception)
                    {
                        // Errors from the refresh are swallowed here, leaving the cached list on
                        // screen.
                        IsBusy = false;
                    }
                });
                
                // Task two: replace the stored divisions with the server's list and rebuild the
                // picker from the database.
                Task.Run(async () =>
                {
                    try
                    {
                        // The division task sets IsBusy but, unlike the combine task, never clears
                        // it.
                        IsBusy = true;

                        //Get Divisions from Api
                        if(await GetDivisionsFromAPI() != null)
                        {
                            await GetDivisionsFromDBAsync();
                        }

                        if (Application.Current.Properties.ContainsKey("fromLoginPage"))
                        {
                            Application.Current.Properties.Remove("fromLoginPage");
                            await Application.Current.SavePropertiesAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rethrowing ends this background task with a fault; the constructor does
                        // not await the task, so the exception does not reach the caller.
                        throw ex;
                    }
                });

                // Task three only refreshes the stored base positions; its result is not used by
                // this class.
                Task.Run(async () =>
                {
                    try
                    {
                        //Get Base Positions from Api
                        await GetBasePositionFromAPI();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                });
            }
        }

        /// <summary>
        /// Gets all combines from API and saves them in data base.
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<CombineModel>> GetCombinesFromAPI () 
        {
            // Returns null when offline, when the response is null or "Unauthorized", or on any
            // exception. If a timestamp is stored, it asks only for combines changed after that
            // time, merges them by GUID and returns just those. With no timestamp it inserts the
            // full list only into an empty table and then returns every stored combine. In both
            // cases it records a new timestamp for the next call.
            try 
            {
                //Check internet connectivity
                bool isNetworkconnection = await App.CheckInternetConnection();

                if (isNetworkconnection) 
                {
                    // The athlete table is opened as well because an updated combine's stored
                    // athletes are deleted below.
                    DataEntryDatabase<CombineModel> dbCombine = new DataEntryDatabase<CombineModel>();
					DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();

                    List<CombineModel> updatedCombines = new List<CombineModel>();

                    // If no timestamp is stored, the null appended to the URL adds nothing, so the
                    // request asks for all combines.
                    String timestamp = null;

                    //Check if the timestamp exist. If exist, make a API request for updated combines after timestamp.
                    //If not exist, do a API request for all combines
                    if (Application.Current.Properties.ContainsKey("combineTimeStamp"))
                    {
                        timestamp = Application.Current.Properties["combineTimeStamp"] as String;
                    }

                    //Call service method that returns all matching combines list from database.            
                    String JsonResult = await RestClient.HttpGetRequest(Application.Current.Properties["EndPoint"] + Properties.Resources.CombinesServiceMethod + timestamp, App.userToken);

                    // RestClient signals an expired session with the string "Unauthorized" instead
                    // of throwing, so that string is treated like a missing response.
                    if (JsonResult != null && JsonResult != "Unauthorized") 
                    {
                        //Timestamp to save for combines, once they are stored
                        String newTimestamp = ConvertToEpochTimestamp().ToString();

                        //Deserialize json data into Observable Collection class.
                        ObservableCollection<CombineModel> combineListContainer = JsonConvert.DeserializeObject<ObservableCollection<CombineModel>>(JsonResult);

                        //Store all the combines retrieved from database in a variable.
                            System.Collections.Generic.IEnumerable<CombineModel> combineListInDb = dbCombine.GetItems();

                        // Incremental branch: each returned combine is either an update to a
                        // stored one or a new one.
                        if (!String.IsNullOrEmpty(timestamp))
                        {
                            foreach (var combine in combineListContainer)
                            {
                                //Compare combine with guid in Combine table is same as combine Guid in ObservableCollection
                                if (combineListInDb.Where(m => m.GUID == combine.GUID).FirstOrDefault() != null)
                                {
                                    // An updated combine goes back to ToBeDownloaded whatever its
                                    // local state was. Its stored athletes are deleted so that the
                                    // next download fetches them fresh.
                                    combine.CombineState = (int)CombineState.ToBeDownloaded;
                                    dbCombine.UpdateItem(combine);

                                    //Delete players from database which is associated with updated Combine
                                    IEnumerable<AthleteModel> playersFromCombine = dbPlayer.GetItems().Where(m => m.CombinesGUID == combine.GUID);//Get all player from database.

                                    // Each athlete row is deleted by its own GUID.
                                    foreach (AthleteModel player in playersFromCombine)
                                    {
                                        dbPlayer.DeleteItem(player.AthleteGUID);
                                    }
                                }
                                else
                                {
                                    // New combines get the default logo; unlike the full load,
                                    // this branch does not set LockedImageSrc for locked combines.
                                    combine.ImageSrc = Properties.Resources.CompanyLogoImagePath;
                                    combine.CombineState = (int)CombineState.ToBeDownloaded;
                                    dbCombine.InsertItem(combine);
                                }

                                // Both updated and new combines go into the returned list, so the
                                // caller sees only what changed in this call.
                                updatedCombines.Add(combine);
                            }

                            // Stored in the in-memory property bag only; it is saved when
                            // SavePropertiesAsync runs, as the constructor's first task does after
                            // this returns.
                            Application.Current.Properties["combineTimeStamp"] = newTimestamp;
                            return new ObservableCollection<CombineModel>(updatedCombines);
                        }
                        else 
                        {
                            //Insert new combine(s) into database.
                            if(combineListInDb.Count() == 0)
                            {
                                // Reached only when there is no timestamp and the combine table is
                                // empty, such as on first use. If the table already holds
                                // combines, the downloaded list is discarded, yet the timestamp
                                // below is still advanced.
                                foreach (CombineModel combine in combineListContainer)
                                {
                                    // A locked combine also gets the locked-image path, which is
                                    // never set in the incremental branch.
                                    if(combine.DateLocked != null)
                                    {
                                        combine.LockedImageSrc = Properties.Resources.LockedImagePath;
                                    }
                                    combine.ImageSrc = Properties.Resources.CompanyLogoImagePath;
                                    combine.CombineState = (int)CombineState.ToBeDownloaded;
                                    dbCombine.InsertItem(combine);
                                }
                            }
                            
                            // Advanced even when nothing was inserted, so the next call asks only
                            // for changes after now.
                            Application.Current.Properties["combineTimeStamp"] = newTimestamp;
                            // Returns every stored combine rather than just the response, because
                            // the table may have held combines already.
                            return new ObservableCollection<CombineModel>(dbCombine.GetItems());
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception) 
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the divisions.
        /// </summary>
        /// <returns>The divisions.</returns>
        public async Task<ObservableCollection<DivisionModel>> GetDivisionsFromAPI()
        {
            // Reads the cached divisions first, so there is a fallback. When online with a valid
            // response, the table is emptied and refilled with the server's list and the new rows
            // are returned. Otherwise the cached rows are returned, or null when the cache is
            // empty or any exception occurs.
            try
            {
                DataEntryDatabase<DivisionModel> dbDivision = new DataEntryDatabase<DivisionModel>();

                //Store all the divisions retrieved from database in a variable.
                IEnumerable<DivisionModel> DivisionElements = dbDivision.GetItems();

                //Checks if network connection exists.
                bool isNetworkconnection = await App.CheckInternetConnection();

                if (isNetworkconnection)
                {
                    //Call service method that returns all divisions.            
                    String JsonResult = await RestClient.HttpGetRequest(Application.Current.Properties["EndPoint"] + Properties.Resources.CombinesDivisionServiceMethod, App.userToken);

                    if (JsonResult != null && JsonResult != "Unauthorized")
                    {
                        //Deserialize json data into Observable Collection class.
                        ObservableCollection<DivisionModel> divisionListContainer = JsonConvert.DeserializeObject<ObservableCollection<DivisionModel>>(JsonResult);

                        //If data exists in DB, remove all DB data.
                        if (DivisionElements.Count() > 0)
                        {
                            // The table is cleared before the inserts so that it mirrors the
                            // server and holds no stale or duplicate rows.
                            dbDivision.DeleteAll();
                        }


                        foreach (DivisionModel item in divisionListContainer)
                        {
                            //Insert into DB
                            dbDivision.InsertItem(item);
                        }

                        //Get inserted data in DB on last condition true.
                        DivisionElements = dbDivision.GetItems();

                        // The identity Select only copies the rows into a list for the returned
                        // collection; an empty server list produces an empty, non-null collection.
                        return new ObservableCollection<DivisionModel>(DivisionElements.Select(m => m).ToList());
                    }
                    else
                    {
                        // Unauthorized or missing response: the cached divisions are returned as
                        // they are.
                        if (DivisionElements.Count() > 0)
                        {
                            //Per DB
                            return new ObservableCollection<DivisionModel>(DivisionElements.Select(m => m).ToList());
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    // Offline: the same fallback to the cached divisions.
                    if (DivisionElements.Count() > 0)
                    {
                        //Per DB
                        return new ObservableCollection<DivisionModel>(DivisionElements.Select(m => m).ToList());
                    }
                        else
                        {
                        return null;
                        }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the base position from API.
        /// </summary>
        /// <returns>The base position from API.</returns>
        public async Task<ObservableCollection<BasePositionModel>> GetBasePositionFromAPI()
        {
            // Same pattern as GetDivisionsFromAPI, applied to base positions: replace the table
            // with the server's list when it can, fall back to the cached rows otherwise, and
            // return null when there is nothing cached or an exception occurs.
            try
            {
                DataEntryDatabase<BasePositionModel> dbBasePosition = new DataEntryDatabase<BasePositionModel>();

                //Store all the base positions retrieved from database in a variable.
                IEnumerable<BasePositionModel> PositionElements = dbBasePosition.GetItems();

                //Checks if network connection exists.
                bool isNetworkconnection = await App.CheckInternetConnection();

                if (isNetworkconnection)
                {
                    //Call service method that returns all base positions.            
                    String JsonResult = await RestClient.HttpGetRequest(Application.Current.Properties["EndPoint"] + Properties.Resources.BasePositionServiceMethod, App.userToken);

                    if (JsonResult != null && JsonResult != "Unauthorized")
                    {
                        //Deserialize json data into Observable Collection class.
                        ObservableCollection<BasePositionModel> basePositionListContainer = JsonConvert.DeserializeObject<ObservableCollection<BasePositionModel>>(JsonResult);

                        //If data exists in DB, remove all DB data.
                        if (PositionElements.Count() > 0)
                        {
                            // Cleared before the inserts so the stored positions match the
                            // server's list exactly.
                            dbBasePosition.DeleteAll();
                        }


                        foreach (BasePositionModel item in basePositionListContainer)
                        {
                            //Insert into DB
                            dbBasePosition.InsertItem(item);
                        }

                        //Get inserted data in DB on last condition true.
                        PositionElements = dbBasePosition.GetItems();

                        return new ObservableCollection<BasePositionModel>(PositionElements.Select(m => m).ToList());
                    }
                    else
                    {
                        // Unauthorized or missing response: the previously stored positions are
                        // returned.
                        if (PositionElements.Count() > 0)
                        {
                            //Per DB
                            return new ObservableCollection<BasePositionModel>(PositionElements.Select(m => m).ToList());
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    if (PositionElements.Count() > 0)
                    {
                        //Per DB
                        return new ObservableCollection<BasePositionModel>(PositionElements.Select(m => m).ToList());
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the combines from DB.
        /// </summary>
        public void GetCombinesFromDB () 
        {
            // Rebuilds the bound list from the database, newest CreatedOn first. The button image
            // and display date are set on each item before the list is published, so the view
            // never shows items without them.
            try 
            {
                DataEntryDatabase<CombineModel> combineDataBase = new DataEntryDatabase<CombineModel>();

                // The ordered query is enumerated twice, once by the image pass and once by the
                // collection constructor, and OrderByDescending sorts the sequence from GetItems
                // again on each pass.
                IOrderedEnumerable<CombineModel> combineList = combineDataBase.GetItems().OrderByDescending(m => m.CreatedOn);
                CombineStatusImageButton(combineList);
                // Assigning a new collection raises the property-changed event, so the view swaps
                // the whole list instead of receiving item changes.
                CombineListDataItems = new ObservableCollection<CombineModel>(combineList);
            }
            catch (Exception ex) 
            {
                // Rethrows to the caller; in the constructor that means construction fails, and in
                // the first background task the catch there handles it.
                throw ex;
            }
        }

        /// <summary>
        /// Gets the divisions from DB.
        /// </summary>
        /// <returns>The divisions from DB.</returns>
        public async Task GetDivisionsFromDBAsync()
        {
            // Builds the picker source as "Select Division" followed by the stored division names
            // in the order GetItems returns them. The search relies on the same order. With stored
            // divisions A and B the list is ["Select Division", "A", "B"], and index 2 selects B.
            // If the table is empty, it fetches from the API and calls itself again once rows
            // exist.
            try
            {
                List<string> divisionList = new List<string>();

                DataEntryDatabase<DivisionModel> divisionDataBase = new DataEntryDatabase<DivisionModel>();

                var DivisionElements = divisionDataBase.GetItems();

                if (DivisionElements.Count() > 0)
                {
                    //Add select division into divisionlist for picker.
                    divisionList.Add("Select Division");

                    //Loop through enumerable container and add into the list.
                    foreach (DivisionModel division in DivisionElements)
                    {
                        // The list's order must match the order of the table, because
                        // SearchDashboardCombine maps index n back with ElementAt(n - 1).
                        divisionList.Add(division.DivisionName);
                    }

                    // Assigning a new list raises the change notification; changing the old list
                    // in place would not.
                    DivisionPickerList = divisionList;
                    // Every rebuild resets the selection to the placeholder, which clears any
                    // chosen division.
                    DivisionIndex = 0;
                }
                else
                {
                    //Get Divisions from Api
                    if ((await GetDivisionsFromAPI())?.Count > 0)
                    {
                        //If data found from Api, again find into database.
                        await GetDivisionsFromDBAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Combines the status image button.
		/// </summary>
		private void CombineStatusImageButton(IEnumerable<CombineModel> combineList)
		{
            // Sets the button image that matches each combine's state, and a display date made
            // from CreatedOn in the form month name, two-digit day, year, weekday, all
            // upper-cased. States with no case here, IsSynced among them, keep their stored image
            // and display date.
            foreach (var combine in combineList)
			{
				switch (combine.CombineState) 
				{
                    //If state for is To Be Downloaded.
                    case (int)CombineState.ToBeDownloaded:
                        combine.ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
						combine.DisplayDate = String.Format("{0:MMMM dd, yyyy dddd}", combine.CreatedOn).ToUpper();
						break;
                    //if state is Started
                    case (int)CombineState.Started:
                        combine.ButtonImgSrc = Properties.Resources.StartTestButtonImagePath;
						combine.DisplayDate = String.Format("{0:MMMM dd, yyyy dddd}", combine.CreatedOn).ToUpper();
						break;
                    //If state is In Progress
                    case (int)CombineState.InProgress:
                        combine.ButtonImgSrc = Properties.Resources.InProgressButtonImagePath;
						combine.DisplayDate = String.Format("{0:MMMM dd, yyyy dddd}", combine.CreatedOn).ToUpper();
						break;
                    //If state is downloading
                    case (int)CombineState.Downloading:
                        combine.ButtonImgSrc = Properties.Resources.DownloadingButtonImagePath;
						combine.DisplayDate = String.Format("{0:MMMM dd, yyyy dddd}", combine.CreatedOn).ToUpper();
						break;
                    //if state is to be synced
                    case (int)CombineState.ToBeSynced:
                        combine.ButtonImgSrc = Properties.Resources.SyncButtonImagePath;
						combine.DisplayDate = String.Format("{0:MMMM dd, yyyy dddd}", combine.CreatedOn).ToUpper();
						break;
					// A combine in any unlisted state, including IsSynced, is left as it was
					// stored, so its button image must already have been saved, as the download
					// does.
					default:
						break;
				}

                // Upper-cases the location on the model object itself; the change is not written
                // to the database here.
                if (!String.IsNullOrEmpty(combine.Location))
                {
                    combine.Location = combine.Location.ToUpper();
                }
            }
        }

        /// <summary>
        /// Combines the status image tapped.
        /// </summary>
        /// <returns>The status image tapped.</returns>
        public async void CombineStatusImageTapped(CombineModel combine)
		{
			// The command target is async void, so every failure is caught inside. ToBeDownloaded
			// starts a download that ends in Started (unlocked) or IsSynced (locked), or rolls
			// back to ToBeDownloaded on failure. Started and InProgress open the player page
			// unless the combine is locked. IsSynced always opens it. Other states, such as
			// Downloading or ToBeSynced, do nothing.
			try 
			{
				//Settting object class with observable collection class
				List<AthleteModel> PlayerDetailList = new List<AthleteModel>();

                //Set Is User profile panel visible false
                IsUserProfilePanelVisible = false;

				//Database object for athlete
				DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();
				DataEntryDatabase<CombineModel> dbCombine = new DataEntryDatabase<CombineModel>();

                // Only a combine that has not yet been downloaded starts the network path.
                if (combine.CombineState == (int)CombineState.ToBeDownloaded)
				{
					// The static guard means a tap on any combine while a download runs shows the
					// already-downloading alert instead of starting a second download.
					if(!CombineViewModel.IsAlreadyDownloading)
					{
						try 
						{
							//Setting Is already downloading property as true
							CombineViewModel.IsAlreadyDownloading = true;

							//Setting Is downloading indicator as true
							combine.IsDownloading = true;
                            // The combine is switched to the downloading image and state before
                            // the connectivity check, so the change shows at once.
                            combine.ButtonImgSrc = Properties.Resources.DownloadingButtonImagePath;
                            combine.CombineState = (int)CombineState.Downloading;
							// The Downloading state is written to the database before the network
							// call; every failure path below writes ToBeDownloaded back.
							dbCombine.UpdateItem(combine);
							//Checks if network connection exists.
							bool isNetworkconnection = await App.CheckInternetConnection();

							// The request and the database inserts run on the thread pool.
							// Awaiting the task sends any exception thrown inside it to the catch
							// below.
							if(isNetworkconnection)
							{
								//Get the data for players in Combine from API
								await Task.Run(async () =>
								{
									//Call service method that returns all players of the combine.            
									String JsonResult = await RestClient.HttpGetRequest(Application.Current.Properties["EndPoint"] + Properties.Resources.AthleteCombineServiceMethod + combine.ID, App.userToken);

                                    // A valid response: store the athletes and advance the
                                    // combine's state.
                                    if(JsonResult != null && JsonResult != "Unauthorized")
									{
                                        //Deserialize json data into Observable Collection class.
                                        ObservableCollection<AthleteModel> playerListContainer = JsonConvert.DeserializeObject<ObservableCollection<AthleteModel>>(JsonResult);

                                        //Setting player properties like name and VPI
                                        IEnumerable<AthleteModel> updatedPlayers = playerListContainer.Where(m => m.CombinesGUID == combine.GUID);

                                        // Only athletes whose CombinesGUID matches this combine
                                        // are stored. Each gets default list colours, a full name
                                        // made from first and last name, and a VPI rounded to one
                                        // decimal, so 12.346 becomes 12.3.
                                        foreach (AthleteModel player in updatedPlayers)
                                        {
                                            //Setting player property and saving into database
                                            player.SelectedTextColor = Properties.Resources.PlayerListViewUnselectedTextColor;
                                            player.ListViewUpperBackgroundColor = "White";
                                            player.ListViewLowerBackgroundColor = "#fcfcfc";
                                            player.AthleteName = player.FirstName + " " + player.LastName;
                                            player.VPI = (float)Math.Round((float)player.VPI,1);
                                            dbPlayer.InsertItem(player);
                                        }

                                        //Change combine status and update database.
                                        if (combine.DateLocked != null)
                                        {
                                            // A locked combine goes straight to IsSynced with the
                                            // view button and cannot be tested; an unlocked one
                                            // becomes Started with the start-test button.
                                            combine.CombineState = (int)CombineState.IsSynced;
                                            combine.ButtonImgSrc = Properties.Resources.ViewTestButtonImagePath;
                                            combine.IsDownloading = false;
										dbCombine.UpdateItem(combine);
                                            // Assumes the bound list still holds an item with this
                                            // GUID; if it does not, FirstOrDefault yields null and
                                            // the member access throws into the catch below.
                                            CombineListDataItems.Where(m=> m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.IsSynced;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.ViewTestButtonImagePath;
                                        }
                                        else
                                        {
                                            combine.CombineState = (int)CombineState.Started;
                                            combine.ButtonImgSrc = Properties.Resources.StartTestButtonImagePath;
                                            combine.IsDownloading = false;
                                            dbCombine.UpdateItem(combine);
                                            // Both the stored combine and the matching bound item
                                            // get the new state and image, so the database and the
                                            // screen agree.
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.Started;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.StartTestButtonImagePath;
                                        }

                                        //Setting indicator property as false
                                        CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().IsDownloading = false;

                                        // Saves the app property bag, so changes such as the
                                        // combine timestamp are persisted at this point.
                                        await Application.Current.SavePropertiesAsync();
									}
									else
									{
                                        // Expired session: roll the combine back and record the
                                        // download as a suspended task keyed by the combine GUID,
                                        // then ask the user to log in.
                                        if (JsonResult == "Unauthorized")
                                        {
                                            combine.IsDownloading = false;
                                            combine.CombineState = (int)CombineState.ToBeDownloaded;
                                            combine.ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                            // Cleared here as well as at the end of the outer try,
                                            // so the guard is released even before the login
                                            // prompt.
                                            CombineViewModel.IsAlreadyDownloading = false;
                                            dbCombine.UpdateItem(combine);
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().IsDownloading = false;

                                            #region Saving data into Suspended Tasks Table
                                            // The suspended task row stores the page name, the
                                            // task name and the combine GUID as its data.
                                            DataEntryDatabase<SuspendedTaskModel> dbSuspendedTask = new DataEntryDatabase<SuspendedTaskModel>();

                                            SuspendedTaskModel suspendedTask = new SuspendedTaskModel();

                                            suspendedTask.PageName = "CombinePage";
                                            suspendedTask.TaskName = "DownloadCombine";
                                            suspendedTask.TaskData = combine.GUID;

                                            dbSuspendedTask.InsertItem(suspendedTask);
                                            #endregion

                                            
                                            // App.IsLoginPopUpVisible keeps concurrent
                                            // unauthorized results from queueing a second alert
                                            // and popup.
                                            if (!App.IsLoginPopUpVisible)
                                            {
                                                //Show login alert and navigate to login page.
                                                Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, "Your login session has expired. Please login again.", Properties.Resources.OkCloseButton);
                                                    await this.Navigation.PushPopupAsync(new LoginPopUpPage());
                                                });
                                                // The flag is set at once, before the queued alert
                                                // runs, so a second unauthorized response that
                                                // arrives meanwhile is already blocked.
                                                App.IsLoginPopUpVisible = true;
                                            }
 
                                        }
                                        else
                                        {
                                            // Any other failed response rolls back in the same way
                                            // and shows the generic alert, without recording a
                                            // suspended task.
                                            combine.IsDownloading = false;
                                            combine.CombineState = (int)CombineState.ToBeDownloaded;
                                            combine.ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                            CombineViewModel.IsAlreadyDownloading = false;
                                            dbCombine.UpdateItem(combine);
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().IsDownloading = false;
                                            Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton));
                                        }
                                    }
                                });

                                // Runs after the background task has finished, whatever its
                                // outcome.
                                combine.IsDownloading = false;
							}
							else
							{
								// Offline: roll back to ToBeDownloaded in the database and in the
								// bound list, then show the no-internet alert.
								combine.IsDownloading = false;
                                combine.CombineState = (int)CombineState.ToBeDownloaded;
                                combine.ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
								CombineViewModel.IsAlreadyDownloading = false;
								dbCombine.UpdateItem(combine);
                                CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                                CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                                CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().IsDownloading = false;
                                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.NoInternetAlert, Properties.Resources.OkCloseButton);
							}

							// Releases the guard after each path of the inner try that returns
							// normally.
							CombineViewModel.IsAlreadyDownloading = false;
						}
						catch(Exception)
						{
							// Catches errors from the download, including those thrown inside
							// Task.Run, rolls the combine back and shows the generic alert.
							combine.IsDownloading = false;
                            combine.CombineState = (int)CombineState.ToBeDownloaded;
                            combine.ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
							CombineViewModel.IsAlreadyDownloading = false;
							dbCombine.UpdateItem(combine);
                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().CombineState = (int)CombineState.ToBeDownloaded;
                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().ButtonImgSrc = Properties.Resources.DownloadButtonImagePath;
                            CombineListDataItems.Where(m => m.GUID == combine.GUID).FirstOrDefault().IsDownloading = false;
                            await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
						}
					}
					else
					{
						// A download is already running somewhere, so this tap only shows an
						// alert.
						await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.AlreadyDownloadingAlert, Properties.Resources.OkCloseButton);
					}
				}
				else if (combine.CombineState == (int)CombineState.Started)
				{
					// Started combines open the player list only while DateLocked is null; a
					// locked one gets an alert instead.
					IsBusy = true;

					//Get players for a combine from DB
                    if (combine.DateLocked == null)
                    {
                        // Athletes are read on the thread pool and awaited before navigation, so
                        // the page is built with the full list.
                        await Task.Run(async () =>
                                {
                                    PlayerDetailList = await GetPlayersDataFromDB(combine.GUID.ToString());
                                });

                        //Navigate to player detail page.
                        await Navigation.PushAsync(new PlayerDetailPage(PlayerDetailList, combine));

                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.DateLockedAlert, Properties.Resources.OkCloseButton);
                    }

					// Clears the busy flag whichever branch ran above.
					IsBusy = false;
				}
				else if (combine.CombineState == (int)CombineState.InProgress)
				{
                    // InProgress follows the same lock rule as Started: no navigation once
                    // DateLocked is set.
                    if (combine.DateLocked == null)
                    {
                        IsBusy = true;
                        //Get players for a combine from DB
                        await Task.Run(async () =>
                                {
                                    PlayerDetailList = await GetPlayersDataFromDB(combine.GUID.ToString());
                                });
                        //Navigate to player detail page.
                        await Navigation.PushAsync(new PlayerDetailPage(PlayerDetailList, combine));
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                        await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.DateLockedAlert, Properties.Resources.OkCloseButton);
                    }

					IsBusy = false;
				}
				else if (combine.CombineState == (int)CombineState.IsSynced)
				{
					// IsSynced skips the lock check, so a locked combine can still be opened for
					// viewing.
					IsBusy = true;

					//Get players for a combine from DB
					await Task.Run(async () =>
					{
						PlayerDetailList = await GetPlayersDataFromDB(combine.GUID.ToString());
					});
					
					//Navigate to player detail page.
					await Navigation.PushAsync(new PlayerDetailPage(PlayerDetailList, combine));

					IsBusy = false;
				}

			}
			catch (Exception) 
			{
                // Outer catch: also releases the static download guard, so a failure outside the
                // inner try cannot leave downloads blocked.
                IsBusy = false;

                CombineViewModel.IsAlreadyDownloading = false;

                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
            }
		}

		/// <summary>
		/// Gets the players data from DB.
		/// </summary>
		/// <returns>The players data from DB.</returns>
		public async Task<List<AthleteModel>> GetPlayersDataFromDB (String selectedCombineGuid) 
		{
			// Returns the athletes of one combine, sorted by BIB using a numeric-aware key. On any
			// error it shows the generic alert and returns null.
			try 
			{
                //Hide User profile panel 
                IsUserProfilePanelVisible = false;

				//Database object for players
				DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();

                // Filters by the combine's GUID string, then sorts by the padded key. BIBs "A10",
                // "A9", "B2" become "A0000000010", "A0000000009", "B0000000002" and sort as A9,
                // A10, B2.
                return new List<AthleteModel>(dbPlayer.GetItems().Where(m => m.CombinesGUID == selectedCombineGuid).ToList().OrderBy(m => ToSortBibAlphanumerically(m.BIB)));

			}
			catch (Exception) 
			{
                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
				// The callers pass this result straight to PlayerDetailPage, so on error that page
				// receives null.
				return null;
			}
		}
       
        #region Dashboard Filtering
        /// <summary>
        /// Pad digits with 0 to be correctly sorted using OrderBy
        /// </summary>
        /// <returns>string.</returns>
        /// <param name="bib">Bib.</param>
        public static string ToSortBibAlphanumerically(string bib)
        {
            // A null BIB maps to the empty string, so those athletes sort before all others.
            if (bib == null)
                return "";

            // Each run of digits is left-padded with zeros to ten characters, so numbers compare
            // by value: "9" becomes "0000000009" and sorts before "0000000010". Runs longer than
            // ten digits are not shortened.
            return System.Text.RegularExpressions.Regex.Replace(bib, "[0-9]+", match => match.Value.PadLeft(10, '0'));
        }

        /// <summary>
        /// Search Dashboard combines.
        /// </summary>
		private async void SearchDashboardCombine () 
		{
			// Checks the date range, resolves the chosen division, filters the stored combines by
			// text, dates and division, then either shows the results newest first or shows the
			// no-data message.
			try 
			{
                //Set Is User profile panel visible false
                IsUserProfilePanelVisible = false;

				DataEntryDatabase<CombineModel> dbCombine = new DataEntryDatabase<CombineModel>();

                //Comparing End Date to Start Date. Start Date must be less or equal to End Date else throw exception
			    if (StartDate != null && EndDate != null && StartDate > EndDate
					|| StartDateWindows != null && EndDateWindows != null && StartDateWindows > EndDateWindows)
				{
                        // Reached when either pair of bounds has its start after its end, for
                        // example start on day X+1 and end on day X. Because && binds tighter than
                        // ||, each pair is tested as a whole, and both pairs are tested on every
                        // platform.
                        await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.SearchStartEndDateAlert, Properties.Resources.OkCloseButton);
						return;
				}

                //The picked division: the picker lists the stored divisions after "Select Division"
                int divisionID = DivisionIndex > 0 ? new DataEntryDatabase<DivisionModel>().GetItems().ElementAt(DivisionIndex - 1).ID : 0;

                // An index of 0 gives divisionID 0 and turns the division filter off. Otherwise
                // the stored division at DivisionIndex - 1 is used, for example index 2 gives
                // ElementAt(1).ID, which assumes the table is still in the order the picker was
                // built from. UWP then uses the Windows date pair and every other platform uses
                // StartDate/EndDate.
                if (devicePlatform == "UWP")
				{
                    // An empty search text matches every combine. Otherwise the trimmed text must
                    // appear, ignoring case, in the name, the location or the venue, and a null or
                    // empty field counts as no match. Text of only spaces trims to "" and so
                    // matches any combine with a non-empty field. Both date bounds compare dates
                    // only and are inclusive, so a combine created late on the start day is
                    // included.
                    searchedCombines = dbCombine.GetItems()
                        .Where(m =>
                            (String.IsNullOrEmpty(CombineName) || (
                                (String.IsNullOrEmpty(m.CombineName) && !String.IsNullOrEmpty(CombineName) ? false : m.CombineName.ToLower().Contains(CombineName.ToLower().Trim()))
                                    || (String.IsNullOrEmpty(m.Location) && !String.IsNullOrEmpty(CombineName) ? false : m.Location.ToLower().Contains(CombineName.ToLower().Trim()))
                                        || (String.IsNullOrEmpty(m.Venue) && !String.IsNullOrEmpty(CombineName) ? false : m.Venue.ToLower().Contains(CombineName.ToLower().Trim()))))
                                            && (StartDateWindows == null || m.CreatedOn.Date >= Convert.ToDateTime(StartDateWindows).Date)
                                                && (EndDateWindows == null || m.CreatedOn.Date <= Convert.ToDateTime(EndDateWindows).Date)
                                                    && (DivisionIndex == 0 || m.fkDivisionID == divisionID))
                                                        .OrderByDescending(m => m.CreatedOn);
				}
				else 
				{
                    // Same filter as the UWP branch, with the StartDate/EndDate pair as bounds.
                    searchedCombines = dbCombine.GetItems()
                        .Where(m =>
                            (String.IsNullOrEmpty(CombineName) || (
                                (String.IsNullOrEmpty(m.CombineName) && !String.IsNullOrEmpty(CombineName) ? false : m.CombineName.ToLower().Contains(CombineName.ToLower().Trim()))
                                    || (String.IsNullOrEmpty(m.Location) && !String.IsNullOrEmpty(CombineName) ? false : m.Location.ToLower().Contains(CombineName.ToLower().Trim()))
                                        || (String.IsNullOrEmpty(m.Venue) && !String.IsNullOrEmpty(CombineName) ? false : m.Venue.ToLower().Contains(CombineName.ToLower().Trim()))))
                                            && (StartDate == null || m.CreatedOn.Date >= Convert.ToDateTime(StartDate).Date)
                                                && (EndDate == null || m.CreatedOn.Date <= Convert.ToDateTime(EndDate).Date)
                                                    && (DivisionIndex == 0 || m.fkDivisionID == divisionID))
                                                        .OrderByDescending(m => m.CreatedOn);
				}

                // Count runs the deferred query. The image pass and the collection copy below run
                // it again, so all three see the same filter.
                if (searchedCombines.Count() > 0)
                {
                    IsNoSearchDataVisible = false;
                    // The image pass runs before the copy, so the bound items carry their button
                    // images and display dates.
                    this.CombineStatusImageButton(searchedCombines);
                    CombineListDataItems = new ObservableCollection<CombineModel>(searchedCombines);
                    IsCombineListVisible = true;
                }
                else
                {
                    // With no results the old list is hidden but left in place, and only the
                    // no-data message shows.
                    IsCombineListVisible = false;
                    IsNoSearchDataVisible = true;
                }
                // Set after any search that gets past the checks, even one with no results.
                isSearched = true;
            }
			catch (Exception)
			{
                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
                return;
			}

		}
        #endregion

        /// <summary>
        /// Opens the user profile.
        /// </summary>
        private void OpenUserProfile () 
        {
            // Toggles the panel: one tap opens it and the next closes it.
            if (IsUserProfilePanelVisible)
            {
                IsUserProfilePanelVisible = false;
            }
            else
            {
                IsUserProfilePanelVisible = true;
            }
        }

        /// <summary>
        /// Closes the user profile.
        /// </summary>
        private void CloseUserProfile () 
        {
            // Bound to OnScreenCommand, so a tap on the screen always closes the panel, whatever
            // its state.
            IsUserProfilePanelVisible = false;
        }

        /// <summary>
        /// Converts to epoch timestamp.
        /// </summary>
        /// <returns>The to epoch timestamp.</returns>
        public static long ConvertToEpochTimestamp()
        {
            // Milliseconds since 1970-01-01 UTC, so one second after the epoch gives 1000.
            // GetCombinesFromAPI stores this value as the start of its next incremental request.
            var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (long)(DateTime.UtcNow - origin).TotalMilliseconds;
        }

        /// <summary>
        /// Sets the start date null.
        /// </summary>
        private void SetStartDateNull () 
        {
            // The StartDate setter already clears IsStartDateSelected; the next line sets it again
            // to the same value.
            StartDate = null;
            IsStartDateSelected = false;
        }

        /// <summary>
        /// Sets the end date null.
        /// </summary>
        private void SetEndDateNull()
        {
            // As with the start date, the EndDate setter already keeps IsEndDateSelected in step.
            EndDate = null;
            IsEndDateSelected = false;
        }

        /// <summary>
        /// Searchs the panel visibility.
        /// </summary>
        private void SearchPanelVisibility () 
        {
            //Set Is User profile panel visible false
            IsUserProfilePanelVisible = false;

            // Closing the panel resets the division only if no search has run yet. Opening it
            // always resets the division to the placeholder.
            if (ShowSearchPanel) 
            {
                if(!isSearched)
                {
                    DivisionIndex = 0;
                }

                ShowSearchPanel = false;
            }
            else 
            {
                ShowSearchPanel = true;
                DivisionIndex = 0;
            }
        }

		/// <summary>
		/// Logout
		/// </summary>
        private async void Logout () 
        {
            // Clears the stored token, unsubscribes this instance from the four
            // PlayerDetailVeiwModel messages it listens for, and pushes the login page onto the
            // current navigation stack. The static download guard and the cached data are left as
            // they are.
            try
            {
                //Remove token from app
                App.userToken = "";

                //Remove Messageing center
                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncSuccessfullMessage);
                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.SyncFailMessage);
                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.ResetSuccessfullMessage);
                MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(this, Properties.Resources.UnauthorisedMessage);

                //Navigte to login page
                await Navigation.PushAsync(new LoginPage());
            }
            catch (Exception)
            {
                // Any failure during logout shows the generic alert; by then the token may already
                // have been cleared.
                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTypePopup, Properties.Resources.UnspecificAlert, Properties.Resources.OkCloseButton);
            }
		}
        #endregion
	}
}
