using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DataEntryApp.Data;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using Xamarin.Forms;

namespace DataEntryApp.ViewModels
{
    /// <summary>
    /// PlayerDetailVeiwModel: a combine's athletes and the selected athlete's results, or a player's own page.
    /// </summary>
    public class PlayerDetailVeiwModel : BaseViewModel
    {
        INavigation Navigation;
        ObservableCollection<AthleteModel> _playerList;
        ObservableCollection<AthleteModel> _missingPlayerList;
        AthleteModel _selectedPlayer;
        bool _isNoAthleteVisible;
        bool _isUserProfilePanelVisible;

        /// <summary>
        /// The player of a player's own page (opened by activation).
        /// </summary>
        public AthleteModel Player { get; set; }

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

        public ICommand GetPlayerDetailsCommand { get; private set; }
        public ICommand OnFilterItemClicked { get; private set; }
        public ICommand CloseUserPopupCommand { get; private set; }

        public PlayerDetailVeiwModel(AthleteModel player)
        {
            Player = player;
            PlayerList = new ObservableCollection<AthleteModel> { player };
        }

        public PlayerDetailVeiwModel(List<AthleteModel> selectedCombinePlayerList, INavigation MainPageNav, CombineModel selectedCombine)
        {
            Navigation = MainPageNav;
            SelectedCombine = selectedCombine;
            UserName = App.UserName;
            PlayerList = new ObservableCollection<AthleteModel>(selectedCombinePlayerList);
            FilterList = new List<FilterModel>
            {
                new FilterModel { FilterName = Resources.AthleteHeightProperty, FilterCondition = "Height is null" },
                new FilterModel { FilterName = Resources.AthleteReachProperty, FilterCondition = "Reach is null" },
                new FilterModel { FilterName = Resources.AthleteVerticalProperty, FilterCondition = "Vertical is null" },
                new FilterModel { FilterName = Resources.AthleteAttackProperty, FilterCondition = "Attack is null" },
                new FilterModel { FilterName = Resources.AthleteBlockProperty, FilterCondition = "Block is null" },
                new FilterModel { FilterName = Resources.AthleteSwingProperty, FilterCondition = "Swing is null" },
                new FilterModel { FilterName = Resources.AthleteAgilityProperty, FilterCondition = "Agility is null" },
                new FilterModel { FilterName = Resources.AthleteAccelProperty, FilterCondition = "Acceleration is null" },
            };

            GetPlayerDetailsCommand = new Command<AthleteModel>(SelectPlayer);
            OnFilterItemClicked = new Command<FilterModel>(filter =>
            {
                DataEntryDatabase<AthleteModel> dbPlayer = new DataEntryDatabase<AthleteModel>();
                MissingPlayerList = new ObservableCollection<AthleteModel>(dbPlayer.GetDataByUnkownWhereCondition(filter.FilterCondition, SelectedCombine.GUID));
            });
            CloseUserPopupCommand = new Command(() => IsUserProfilePanelVisible = false);
        }

        /// <summary>
        /// Shows the selected athlete, his row in the selected colours.
        /// </summary>
        void SelectPlayer(AthleteModel player)
        {
            if (player == null)
                return;
            foreach (AthleteModel athlete in PlayerList)
                athlete.SelectedTextColor = Resources.PlayerListViewUnselectedTextColor;
            player.SelectedTextColor = Resources.PlayerListViewSelectedTextColor;
            SelectedPlayer = player;
        }

        /// <summary>
        /// Selects the first athlete, or shows that there is none.
        /// </summary>
        public Task OnPlayerDetailLoaded(View mainPanel)
        {
            IsNoAthleteVisible = PlayerList.Count == 0;
            if (SelectedPlayer == null)
                SelectPlayer(PlayerList.FirstOrDefault());
            return Task.CompletedTask;
        }
    }
}
