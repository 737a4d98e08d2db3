using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DataEntryApp;
using DataEntryApp.Host;
using DataEntryApp.Properties;
using DataEntryApp.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataEntryApp.Tests
{
    /// <summary>
    /// Plays the device for a test: the API stand-in on loopback, the app started as the head starts
    /// it in a fresh user data folder, and the console screen a person would use.
    /// </summary>
    public sealed class Device
    {
        public const string Api = "http://127.0.0.1:5091";
        static Device() { StartApi(Api); }

        public Device(string endPoint = Api, bool freshData = true)
        {
            if (freshData)
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "DataEntryApp.Tests", Guid.NewGuid().ToString("N")));
            // A fresh start: the last run of the app ends its work, and what it subscribed to or flagged goes with it
            if (Application.Current != null)
                Screen.Settle();
            while (Alert.Pending != null) Alert.Pending.Answer(Alert.Pending.Buttons.Last());
            // MessagingCenter would still deliver messages to the pages of the last app, so their
            // subscriptions are dropped.
            if (Application.Current?.MainPage is NavigationPage last)
                foreach (var page in last.NavigationStack)
                    foreach (var message in new[] { Resources.SyncSuccessfullMessage, Resources.SyncFailMessage, Resources.ResetSuccessfullMessage, Resources.UnauthorisedMessage })
                        MessagingCenter.Unsubscribe<PlayerDetailVeiwModel, string>(page, message);
            // These statics outlive an app in one process and would otherwise carry into the next
            // test.
            App.IsLoginPopUpVisible = App.fromPlayerDetailPage = CombineViewModel.IsAlreadyDownloading = false;
            while (PopupNavigation.PopupStack.Count > 0) PopupNavigation.PopAsync();
            App = MainActivity.Start(endPoint);
        }

        public App App { get; }
        public DeviceScreen.Screen Screen { get; } = new DeviceScreen.Screen();

        public Page Top => DeviceScreen.Screen.Top;

        /// <summary>Runs a screen command on the numbered element whose line holds <paramref name="what"/>.</summary>
        public void Do(string command, string what, string text = null)
        {
            // The number between "[" and "]" addresses the element, e.g. "[3] button LOGIN" gives
            // "tap 3". If no line matches, First throws.
            var line = Screen.Render().Split('\n').First(l => l.StartsWith("[") && l.Contains(what));
            Screen.Do(command + " " + line.Substring(1, line.IndexOf(']') - 1) + (text == null ? "" : " " + text));
        }

        /// <summary>The list row that holds <paramref name="what"/> and the line of its button under it.</summary>
        public string Row(string what)
        {
            var lines = Screen.Render().Split('\n').ToList();
            var row = lines.FindIndex(l => l.StartsWith("[") && l.Contains(what));
            // Assumes the button's line comes right after the row's line.
            return row < 0 ? "" : lines[row] + "\n" + lines[row + 1].Trim();
        }

        /// <summary>Taps the button in the list row that holds <paramref name="what"/>.</summary>
        public void TapIn(string what)
        {
            // A missing row gives "", and the [1] then throws.
            var button = Row(what).Split('\n')[1];
            Screen.Do("tap " + button.Substring(1, button.IndexOf(']') - 1));
        }

        public void Login(string user, string password)
        {
            Do("type", "entry User Name", user);
            Do("type", "entry Password", password);
            Do("tap", "button LOGIN");
        }

        /// <summary>Waits for the alert, checks its message and answers it.</summary>
        public void Answer(string message, string button = null)
        {
            Until(() => Alert.Pending != null);
            var alert = Alert.Pending;
            Assert.Equal(message, alert.Message);
            // Without a button given, the last one is pressed.
            alert.Answer(button ?? alert.Buttons.Last());
        }

        public static void Until(Func<bool> condition, int seconds = 20)
        {
            // Polls every 50 ms and throws TimeoutException once the given seconds have passed.
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(50))
                if (DateTime.Now > end)
                    throw new TimeoutException("The app did not get there in time");
        }

        /// <summary>Starts an API stand-in on <paramref name="url"/> on its own copy of the data; answers the copy's path.</summary>
        public static string StartApiOnOwnData(string url)
        {
            var dataFile = Path.GetTempFileName();
            // GetTempFileName already creates the file, so Copy must overwrite it.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), dataFile, true);
            StartApi(url, "--data", dataFile);
            return dataFile;
        }

        /// <summary>Starts an API stand-in on <paramref name="url"/> (more arguments: e.g. its own --data file).</summary>
        public static void StartApi(string url, params string[] args)
        {
            var api = Assembly.Load("DataEntryApi");
            // Runs the API's Main with --urls on a background thread so it does not keep the test
            // process alive.
            new Thread(() => api.EntryPoint.Invoke(null, new object[] { new[] { "--urls", url }.Concat(args).ToArray() })) { IsBackground = true }.Start();
            // Waits up to 60 seconds for the port to accept a connection.
            Until(() =>
            {
                try { using (new TcpClient("127.0.0.1", new Uri(url).Port)) return true; }
                catch (SocketException) { return false; }
            }, 60);
        }
    }
}
