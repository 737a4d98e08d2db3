using SQLite;
using System;
using System.ComponentModel;

namespace DataEntryApp.Models
{
    /// <summary>
    /// This table has no primary key, so rows cannot be updated or deleted one by one. It is
    /// cleared and refilled from the API as a whole.
    /// </summary>
    public class BasePositionModel
    {
        /// <summary>
        /// base position id.
        /// </summary>
        public int PositionID { get; set; }

        /// <summary>
        /// base position namee .
        /// </summary>
        public string PositionName { get; set; }
    }

    /// <summary>
    /// Not among the tables created at app start. All its values, scores included, are strings.
    /// </summary>
    public  class BenchmarkModel
    {

        public string TestName { get; set; }
        public string Score { get; set; }
        public string Rank { get; set; }
        public string CollegeAvg { get; set; }
        public string PerccentileCollege { get; set; }
        public string StackBackgroundColor { get; set; }

    }
    /// <summary>
    /// DivisionModel.
    /// </summary>
    public class DivisionModel
    {
        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>
        /// The name of the category.
        /// </value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the category unique identifier.
        /// </summary>
        /// <value>
        /// The category unique identifier.
        /// </value>
        public int fkCatagoryID { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>
        /// The created on.
        /// </value>
        public DateTime? CreatedOn { get; set; }

        /// <summary>
        /// Gets or sets the deleted on.
        /// </summary>
        /// <value>
        /// The deleted on.
        /// </value>
        public DateTime? DeletedOn { get; set; }

        /// <summary>
        /// Gets or sets the name of the division.
        /// </summary>
        /// <value>
        /// The name of the division.
        /// </value>
        public string DivisionName { get; set; }
    }
    public class MailModel
    {
        /// <summary>
        /// SQLite assigns the ID on insert, so new items go in with ID 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the athlete identifier.
        /// </summary>
        /// <value>
        /// The athlete identifier.
        /// </value>
        public int AthleteId { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        /// <value>
        /// The email address.
        /// </value>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the created on.
        /// </summary>
        /// <value>
        /// The created on.
        /// </value>
        public DateTime? CreatedOn { get; set; }
    }
    /// <summary>
    /// A task to run again later. A combine download rejected for an expired login is stored with
    /// PageName "CombinePage", TaskName "DownloadCombine" and the combine's GUID as TaskData.
    /// </summary>
    public class SuspendedTaskModel
    {
        /// <summary>
        /// The key autoincrements, so the same task can be queued more than once.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the task.
        /// </summary>
        /// <value>
        /// The name of the task.
        /// </value>
        public string TaskName { get; set; }

        /// <summary>
        /// Gets or sets the name of the page.
        /// </summary>
        /// <value>
        /// The name of the page.
        /// </value>
        public string PageName { get; set; }

        /// <summary>
        /// Gets or sets the task data.
        /// </summary>
        /// <value>
        /// The task data.
        /// </value>
        public string TaskData { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName { get; set; }
    }
    /// <summary>
    /// Not among the tables created at app start. CombinesGUID is a Guid here, while AthleteModel
    /// keeps it as a string, so converting between them needs an explicit change of type.
    /// </summary>
    public class UpdateAthleteModel
    {

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the combines unique identifier.
        /// </summary>
        /// <value>
        /// The combines unique identifier.
        /// </value>
        public Guid CombinesGUID { get; set; }

        /// <summary>
        /// Gets or sets the athlete unique identifier.
        /// </summary>
        /// <value>
        /// The athlete unique identifier.
        /// </value>
        [PrimaryKey]
        public Guid AthleteGUID { get; set; }

        /// <summary>
        /// Gets or sets the VPI.
        /// </summary>
        /// <value>
        /// The VPI.
        /// </value>
        public float? VPI { get; set; }

        /// <summary>
        /// Gets or sets the vertical.
        /// </summary>
        /// <value>
        /// The vertical.
        /// </value>
        public float? Vertical { get; set; }

        /// <summary>
        /// Gets or sets the acceleration.
        /// </summary>
        /// <value>
        /// The acceleration.
        /// </value>
        public float? Acceleration { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float? Height { get; set; }

        /// <summary>
        /// Gets or sets the reach.
        /// </summary>
        /// <value>
        /// The reach.
        /// </value>
        public float? Reach { get; set; }

        /// <summary>
        /// Gets or sets the swing.
        /// </summary>
        /// <value>
        /// The swing.
        /// </value>
        public float? Swing { get; set; }

        /// <summary>
        /// Gets or sets the agility.
        /// </summary>
        /// <value>
        /// The agility.
        /// </value>
        public float? Agility { get; set; }

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        /// <value>
        /// The block.
        /// </value>
        public float? Block { get; set; }

        /// <summary>
        /// Gets or sets the bib.
        /// </summary>
        /// <value>
        /// The bib.
        /// </value>
        public string BIB { get; set; }

        /// <summary>
        /// Gets or sets the updated on.
        /// </summary>
        /// <value>
        /// The updated on.
        /// </value>
        public DateTime? UpdatedOn { get; set; }

        /// <summary>
        /// Gets or sets the combine identifier.
        /// </summary>
        /// <value>
        /// The combine identifier.
        /// </value>
        public int CombineID { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>
        /// The first name.
        /// </value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>
        /// The last name.
        /// </value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the name of the position.
        /// </summary>
        /// <value>
        /// The name of the position.
        /// </value>
        public string PositionName { get; set; }

        /// <summary>
        /// Gets or sets the grad year.
        /// </summary>
        /// <value>
        /// The grad year.
        /// </value>
        public float? GradYear { get; set; }

        /// <summary>
        /// Gets or sets the athlete identifier.
        /// </summary>
        /// <value>
        /// The athlete identifier.
        /// </value>
        public int AthleteId { get; set; }

        /// <summary>
        /// Gets or sets the attack.
        /// </summary>
        /// <value>
        /// The attack.
        /// </value>
        public float? Attack { get; set; }

        /// <summary>
        /// Gets or sets the position identifier.
        /// </summary>
        /// <value>
        /// The position identifier.
        /// </value>
        public int? PositionID { get; set; }
    }
    /// <summary>
    /// Not among the tables created at app start.
    /// </summary>
    public class UserModel
    {


        /// <summary>
        /// User Name.
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Password.
        /// </summary>
        public string Password { get; set; }
    }
    /// <summary>
    /// This table has no primary key, so rows cannot be updated or deleted one by one.
    /// </summary>
    public class PositionModel
    {

        public string PositionName { get; set; }
        public string TestName { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public int PositionID { get; set; }
    }

    /// <summary>
    /// CombineState: the state of a combine's button on the dashboard.
    /// </summary>
    public enum CombineState
    {
        /// <summary>
        /// ToBeDownloaded is -1, so a combine whose int state was never set (0) matches no value
        /// and gets no button image.
        /// </summary>
        ToBeDownloaded = -1,
        Started = 1,
        InProgress = 2,
        /// <summary>
        /// Given after downloading a locked combine. Such a combine opens for viewing only.
        /// </summary>
        IsSynced = 3,
        /// <summary>
        /// Stored while the athletes download. Every failure sets ToBeDownloaded back.
        /// </summary>
        Downloading = 4,
        /// <summary>
        /// Only given the sync button image. Tapping a combine in this state does nothing.
        /// </summary>
        ToBeSynced = 5
    }

    /// <summary>
    /// CombineModel: a combine (try-out event) and the state of its button.
    /// </summary>
    public class CombineModel : INotifyPropertyChanged
    {
        string _buttonImgSrc;
        string _lockedImageSrc;
        bool _isDownloading;
        int _combineState;

        /// <summary>
        /// Only CombineState, ButtonImgSrc, LockedImageSrc and IsDownloading raise PropertyChanged.
        /// Setting the other fields does not refresh a bound row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the combine unique identifier.
        /// </summary>
        [PrimaryKey]
        public string GUID { get; set; }

        /// <summary>
        /// ID is what the athletes request sends. GUID is the table key, and athletes link to it
        /// through CombinesGUID.
        /// </summary>
        public int ID { get; set; }
        public string CombineName { get; set; }
        public string Location { get; set; }
        public string Venue { get; set; }
        /// <summary>
        /// Orders the dashboard newest first. The date search compares its calendar day.
        /// </summary>
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// Compared with DivisionModel.ID when searching by division.
        /// </summary>
        public int fkDivisionID { get; set; }
        /// <summary>
        /// Non-null marks the combine as locked: it gets the lock image, downloads as IsSynced, and
        /// cannot be opened in the Started or InProgress state.
        /// </summary>
        public DateTime? DateLocked { get; set; }
        /// <summary>
        /// Set to the company logo whenever a combine is first stored.
        /// </summary>
        public string ImageSrc { get; set; }
        /// <summary>
        /// Filled by CombineViewModel from CreatedOn as an upper-case long date with the weekday.
        /// </summary>
        public string DisplayDate { get; set; }

        /// <summary>
        /// Gets or sets the state (a CombineState value).
        /// </summary>
        public int CombineState
        {
            get { return _combineState; }
            // Kept as an int rather than the enum, so compare it with cast CombineState values.
            set { _combineState = value; OnPropertyChanged("CombineState"); }
        }

        /// <summary>
        /// Gets or sets the image of the combine's button.
        /// </summary>
        public string ButtonImgSrc
        {
            get { return _buttonImgSrc; }
            set { _buttonImgSrc = value; OnPropertyChanged("ButtonImgSrc"); }
        }

        /// <summary>
        /// Gets or sets the lock image, shown when the combine is locked.
        /// </summary>
        public string LockedImageSrc
        {
            get { return _lockedImageSrc; }
            set { _lockedImageSrc = value; OnPropertyChanged("LockedImageSrc"); }
        }

        /// <summary>
        /// Gets or sets whether the combine's athletes are being downloaded.
        /// </summary>
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set { _isDownloading = value; OnPropertyChanged("IsDownloading"); }
        }

        void OnPropertyChanged(string propertyName)
        {
            // Raised only when something is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// AthleteModel: an athlete of a combine and his results.
    /// </summary>
    public class AthleteModel : INotifyPropertyChanged
    {
        string _selectedTextColor;
        string _bib;

        /// <summary>
        /// Only BIB and SelectedTextColor raise PropertyChanged, so only they refresh a bound row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the athlete unique identifier.
        /// </summary>
        [PrimaryKey]
        public Guid AthleteGUID { get; set; }

        public int ID { get; set; }
        public int GridId { get; set; }
        /// <summary>
        /// Holds the owning combine's GUID as a string. Athlete lookups compare it with
        /// CombineModel.GUID.
        /// </summary>
        public string CombinesGUID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Built as FirstName, a space and LastName after a download or an activation.
        /// </summary>
        public string AthleteName { get; set; }
        public int? PositionID { get; set; }
        public string PositionName { get; set; }
        /// <summary>
        /// Rounded to one decimal when a combine's athletes are downloaded.
        /// </summary>
        public float? VPI { get; set; }
        public float? Height { get; set; }
        public float? Reach { get; set; }
        public float? Vertical { get; set; }
        public float? Attack { get; set; }
        public float? Block { get; set; }
        public float? Swing { get; set; }
        public float? Agility { get; set; }
        public float? Acceleration { get; set; }
        /// <summary>
        /// Set on download to "White" and "#fcfcfc", the converters' unselected colours.
        /// </summary>
        public string ListViewUpperBackgroundColor { get; set; }
        public string ListViewLowerBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the bib.
        /// </summary>
        public string BIB
        {
            get { return _bib; }
            set { _bib = value; OnPropertyChanged("BIB"); }
        }

        /// <summary>
        /// Gets or sets the text colour of the athlete's row: selected or not.
        /// </summary>
        public string SelectedTextColor
        {
            // The list converters compare this with the selected-colour resource, so it also
            // carries the selection state.
            get { return _selectedTextColor; }
            set { _selectedTextColor = value; OnPropertyChanged("SelectedTextColor"); }
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// FilterModel: a test whose missing results the athletes list can be filtered by.
    /// </summary>
    public class FilterModel
    {
        /// <summary>
        /// Gets or sets the name of the test.
        /// </summary>
        public string FilterName { get; set; }

        /// <summary>
        /// Gets or sets the where condition of the athletes missing the test's result.
        /// </summary>
        public string FilterCondition { get; set; }
    }
}
