/*
 * The app's root object. It holds static state that the pages share: the user name, the token and
 * the popup flags. At start-up it creates the local SQLite tables and then shows the login page.
 * It also offers a reachability check that the view models call before any API request. The
 * platform head must register ISQLite with DependencyService before it constructs App, because the
 * constructor asks for it at once. The "EndPoint" property must be set before
 * CheckInternetConnection runs, since that method parses it as a Uri.
 */
using System;
using System.Threading.Tasks;
using DataEntryApp.Interface;
using DataEntryApp.Models;
using DataEntryApp.Views;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace DataEntryApp
{
    public partial class App : Application
    {
        public static string UserName { get; set; }
        public static string userToken { get; set; }
        public static bool IsLoginPopUpVisible { get; set; }
        public static bool fromPlayerDetailPage { get; set; }
        public static double ScreenHeight { get; set; }

        public App()
        {
            InitializeComponent();

            //Create the tables of every model the app stores
            var database = DependencyService.Get<ISQLite>().GetConnection();
            // sqlite-net's CreateTable leaves an existing table and its rows in place, so running
            // these calls on every start keeps what is stored.
            database.CreateTable<CombineModel>();
            database.CreateTable<AthleteModel>();
            database.CreateTable<DivisionModel>();
            database.CreateTable<PositionModel>();
            database.CreateTable<BasePositionModel>();
            database.CreateTable<MailModel>();
            database.CreateTable<SuspendedTaskModel>();
            // The connection is used only to create the tables, and it is disposed before the
            // first page opens.
            database.Dispose();

            MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// Checks the device is connected and the API's host reachable.
        /// </summary>
        public static async Task<bool> CheckInternetConnection()
        {
            // When there is no connection this returns before reading EndPoint, so no Uri is
            // parsed.
            if (!CrossConnectivity.Current.IsConnected)
                return false;
            var endPoint = new Uri(Current.Properties["EndPoint"].ToString());
            return await CrossConnectivity.Current.IsRemoteReachable(endPoint.Host, endPoint.Port, 5000);
        }
    }
}
