using System;
using System.IO;
using DataEntryApp.Interface;
using SQLite;
using Xamarin.Forms;

namespace DataEntryApp.Host
{
    /// <summary>
    /// The platform head: starts the app as Android does, and shows it on the console screen.
    /// Usage: DataEntryApp.Host API-ADDRESS (for example http://127.0.0.1:5080).
    /// </summary>
    public static class MainActivity
    {
        public static void Main(string[] args)
        {
            Start(args[0]);
            new DeviceScreen.Screen().Run(Console.In, Console.Out);
        }

        /// <summary>Registers the platform's services and creates the app on the API at this address.</summary>
        public static App Start(string endPoint)
        {
            Device.RuntimePlatform = Device.Android;
            DependencyService.Register<ISQLite, SQLiteAndroid>();
            DependencyService.Register<IFinishApp, FinishApp>();
            App.ScreenHeight = 800;
            var app = new App();
            app.Properties["EndPoint"] = endPoint.TrimEnd('/');
            return app;
        }

        /// <summary>One database file in the user's data folder.</summary>
        sealed class SQLiteAndroid : ISQLite
        {
            public SQLiteConnection GetConnection()
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DataEntryApp");
                Directory.CreateDirectory(folder);
                return new SQLiteConnection(Path.Combine(folder, "DataEntry.db3"));
            }
        }

        sealed class FinishApp : IFinishApp
        {
            public void CloseApp() => Environment.Exit(0);
        }
    }
}
