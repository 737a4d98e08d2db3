/*
 * Drives the combine list page end to end through a Device that taps screen elements by their
 * printed text, types into entries, answers alerts and polls with Device.Until, then checks both
 * the printed screen and what the app stored through DataEntryDatabase. Most tests start from
 * LoggedIn, and Download taps a row and waits for its button image to change. Some steps change
 * static app state (App.userToken, CombineViewModel.IsAlreadyDownloading, the EndPoint property),
 * which stays changed unless a later step sets it back. Tests that edit server data first start an
 * API on their own data file and port.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DataEntryApp.Data;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.ViewModels;
using DataEntryApp.Views;
using DataEntryApp.Views.PopUps;
using Xamarin.Forms;
using Xunit;

namespace DataEntryApp.Tests
{
    public class CombinePageTests
    {
        /// <summary>
        /// GUIDs of the two combines in the test data; Item, Stored and the message tests look
        /// combines up by them.
        /// </summary>
        internal const string Denver = "6f1c2a54-0b1e-4c1a-9d7e-1a2b3c4d5e01";
        const string Boston = "6f1c2a54-0b1e-4c1a-9d7e-1a2b3c4d5e02";
        /// <summary>
        /// Alert text the app shows when the server rejects the token; the tests pass it to Answer
        /// once App.userToken holds a rejected value.
        /// </summary>
        internal const string Expired = "Your login session has expired. Please login again.";

        /// <summary>
        /// Taps the login screen's switch and logs in, then waits until the combine page prints a
        /// BOSTON row, so callers can tap rows at once; endPoint lets a test point at an API
        /// started on its own data.
        /// </summary>
        internal static Device LoggedIn(string endPoint = Device.Api)
        {
            var device = new Device(endPoint);
            device.Do("tap", "switch");
            device.Login("coach", "combine1");
            Device.Until(() => device.Top is CombinePage && device.Row("BOSTON") != "");
            return device;
        }

        /// <summary>
        /// Reads the combine from the page's view model list, not the database, so it shows what
        /// the page binds to; First throws if the GUID is not listed.
        /// </summary>
        static CombineModel Item(Page page, string guid) =>
            ((CombineViewModel)page.BindingContext).CombineListDataItems.First(m => m.GUID == guid);

        /// <summary>
        /// Opens a new database each call, so it sees what the app has written by then; First
        /// throws if the GUID is not stored.
        /// </summary>
        internal static CombineModel Stored(string guid) => new DataEntryDatabase<CombineModel>().GetItems().First(m => m.GUID == guid);

        /// <summary>
        /// Writes the state into the stored row behind the page's back; the page shows it only
        /// after it reloads, as the bib test forces by tapping FIND and waiting for the row to
        /// change.
        /// </summary>
        static void SetState(string guid, CombineState state)
        {
            var combine = Stored(guid);
            combine.CombineState = (int)state;
            new DataEntryDatabase<CombineModel>().UpdateItem(combine);
        }

        /// <summary>
        /// Taps inside the row, then polls until the row's description holds the given button image
        /// name, such as StartTestBtn for DENVER or ViewTestBtn for BOSTON.
        /// </summary>
        internal static void Download(Device device, string row, string button)
        {
            device.TapIn(row);
            Device.Until(() => device.Row(row).Contains(button));
        }

        [Fact]
        public void First_load_lists_the_combines_newest_first_and_stores_divisions_and_positions()
        {
            var device = LoggedIn();
            var screen = device.Screen.Render();
            // Newest first means DENVER prints above BOSTON, whose row starts with the locked
            // image ahead of its texts.
            Assert.True(screen.IndexOf("DENVER | Spring Combine") < screen.IndexOf("(locked.png) | BOSTON | Winter Showcase"));
            Assert.Contains("(downloadBtn.png)", device.Row("BOSTON"));
            Assert.Equal("MARCH 14, 2026 SATURDAY", Item(device.Top, Denver).DisplayDate);
            // Divisions and positions are still being stored once the list appears, so this polls
            // instead of asserting once.
            Device.Until(() => new DataEntryDatabase<DivisionModel>().GetItems().Count() == 2
                && new DataEntryDatabase<BasePositionModel>().GetItems().Count() == 3);
            device.Do("tap", "tap: (Images/search_combine.png)");
            // The division picker puts a Select Division entry at index 0 ahead of the two stored
            // divisions, and starts on that entry.
            Device.Until(() => device.Screen.Render().Contains("picker 0 of 0=Select Division, 1=Boys 16U, 2=Girls 18U"));
        }

        [Fact]
        public void Combines_changed_on_the_server_go_back_to_download_when_the_page_appears_again()
        {
            // Edits below go to this server's own data file, so they reach only this test's
            // server.
            var dataFile = Device.StartApiOnOwnData("http://127.0.0.1:5092");
            var device = LoggedIn("http://127.0.0.1:5092");
            Download(device, "DENVER", "StartTestBtn");
            device.TapIn("DENVER");
            Device.Until(() => device.Top is PlayerDetailPage);

            // While the player page is open, DENVER gets a lock date and a newer ChangedOn (now,
            // in Unix milliseconds), and a copy of the second combine with a new ID and GUID is
            // inserted at the top as Chicago.
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            var combines = data["Combines"].AsArray();
            var denver = combines[0];
            denver["DateLocked"] = "2026-04-01T00:00:00";
            denver["ChangedOn"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var added = combines[1].DeepClone();
            added["ID"] = 13;
            added["GUID"] = "6f1c2a54-0b1e-4c1a-9d7e-1a2b3c4d5e03";
            added["Location"] = "Chicago";
            added["ChangedOn"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            combines.Insert(0, added);
            File.WriteAllText(dataFile, data.ToJsonString());

            // Going back makes the combine page appear again; the locked DENVER then loses its
            // stored athletes and returns to ToBeDownloaded with the download image.
            device.Do("tap", "← BACK");
            Device.Until(() => device.Row("Chicago") != "" && device.Row("DENVER").Contains("(locked.png)"));
            Assert.Contains("(downloadBtn.png)", device.Row("DENVER"));
            Assert.DoesNotContain(new DataEntryDatabase<AthleteModel>().GetItems(), m => m.CombinesGUID == Denver);
            Assert.Equal((int)CombineState.ToBeDownloaded, Stored(Denver).CombineState);

            // Next start: the server unlocks it again
            denver["DateLocked"] = null;
            // Unlocking also needs a newer ChangedOn; it is checked on a new Device that keeps the
            // stored data (freshData: false) and types only the password before LOGIN.
            denver["ChangedOn"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            File.WriteAllText(dataFile, data.ToJsonString());
            var next = new Device("http://127.0.0.1:5092", freshData: false);
            next.Do("type", "entry Password", "combine1");
            next.Do("tap", "button LOGIN");
            Device.Until(() => next.Top is CombinePage && Stored(Denver).DateLocked == null);
            Device.Until(() => next.Row("DENVER") != "" && !next.Row("DENVER").Contains("(locked.png)"));
        }

        [Fact]
        public void An_empty_division_list_from_the_server_ends_the_division_fetch()
        {
            // The server here sends an empty Divisions array; Wait returns false, failing the
            // assert, if GetDivisionsFromDBAsync is still running after ten seconds.
            var dataFile = Device.StartApiOnOwnData("http://127.0.0.1:5094");
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            data["Divisions"] = new JsonArray();
            File.WriteAllText(dataFile, data.ToJsonString());
            var device = LoggedIn("http://127.0.0.1:5094");
            Assert.True(((CombineViewModel)device.Top.BindingContext).GetDivisionsFromDBAsync().Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Search_panel_finds_combines_by_name_location_or_venue_and_says_when_none_match()
        {
            var device = LoggedIn();
            device.Do("tap", "tap: (Images/search_combine.png)");
            // The term hall must keep BOSTON listed and drop DENVER.
            device.Do("type", "entry Enter Combine", "hall");
            device.Do("tap", "button FIND");
            Device.Until(() => device.Row("DENVER") == "");
            Assert.NotEqual("", device.Row("BOSTON"));

            device.Do("type", "entry Enter Combine", "nowhere");
            device.Do("tap", "button FIND");
            // A term matching nothing prints No Data Found; tapping the search icon again closes
            // the panel, so its entry no longer prints.
            Device.Until(() => device.Screen.Render().Contains("No Data Found"));
            device.Do("tap", "tap: (Images/search_combine.png)");
            Assert.DoesNotContain("entry Enter Combine", device.Screen.Render());
        }

        [Fact]
        public void Search_filters_by_dates_with_their_clear_icons_and_by_division()
        {
            var device = LoggedIn();
            // Both date pickers print today's date at first, so this label finds whichever picker
            // still shows today: the first one here, and the second one once the first is set.
            var today = "date " + DateTime.Today.ToString("yyyy-MM-dd");
            device.Do("tap", "tap: (Images/search_combine.png)");
            device.Do("type", today, "2026-03-01");
            device.Do("tap", "button FIND");
            Device.Until(() => device.Row("BOSTON") == "");

            // The second picker gets an earlier date than the first, so FIND raises the start and
            // end date alert.
            device.Do("type", today, "2026-02-01");
            device.Do("tap", "button FIND");
            device.Answer(Resources.SearchStartEndDateAlert);

            // Tapping the first clear icon removes one date; with the other still set, the search
            // keeps BOSTON and drops DENVER.
            device.Do("tap", "tap: (Images/remove_date.png)");
            device.Do("tap", "button FIND");
            Device.Until(() => device.Row("DENVER") == "" && device.Row("BOSTON") != "");

            device.Do("tap", "tap: (Images/remove_date.png)");
            // With both dates cleared, division index 1, the first real division after Select
            // Division, keeps only DENVER.
            device.Do("pick", "picker", "1");
            device.Do("tap", "button FIND");
            Device.Until(() => device.Row("BOSTON") == "" && device.Row("DENVER") != "");
        }

        [Fact]
        public void Download_stores_the_athletes_and_turns_the_button_to_start_or_view()
        {
            var device = LoggedIn();
            // DENVER stores three athletes with the server's fields, such as athlete 101's VPI and
            // name; BOSTON's download ends with ViewTestBtn and the IsSynced state.
            Download(device, "DENVER", "StartTestBtn");
            var athletes = new DataEntryDatabase<AthleteModel>().GetItems().Where(m => m.CombinesGUID == Denver).ToList();
            Assert.Equal(3, athletes.Count);
            Assert.Equal(71.3f, athletes.First(m => m.ID == 101).VPI);
            Assert.Equal("Sam Reed", athletes.First(m => m.ID == 101).AthleteName);
            Download(device, "BOSTON", "ViewTestBtn");
            Assert.Equal((int)CombineState.IsSynced, Stored(Boston).CombineState);
        }

        [Fact]
        public void Download_refused_offline_or_unauthorised_leaves_the_combine_to_download()
        {
            var device = LoggedIn();
            // With the static flag set, a tap on the row gives AlreadyDownloadingAlert; it is
            // cleared before the next step.
            CombineViewModel.IsAlreadyDownloading = true;
            device.TapIn("DENVER");
            device.Answer(Resources.AlreadyDownloadingAlert);
            CombineViewModel.IsAlreadyDownloading = false;

            // No test starts an API on this endpoint, so the download ends with NoInternetAlert
            // and both the row and the stored state stay at download.
            Application.Current.Properties["EndPoint"] = "http://127.0.0.1:5099";
            device.TapIn("DENVER");
            device.Answer(Resources.NoInternetAlert);
            Assert.Contains("(downloadBtn.png)", device.Row("DENVER"));
            Assert.Equal((int)CombineState.ToBeDownloaded, Stored(Denver).CombineState);

            Application.Current.Properties["EndPoint"] = Device.Api;
            // A rejected token gives the Expired alert and the login popup, keeps the state, and
            // queues a DownloadCombine suspended task whose data is the DENVER GUID.
            App.userToken = "expired";
            device.TapIn("DENVER");
            device.Answer(Expired);
            Device.Until(() => device.Top is LoginPopUpPage);
            Assert.Equal((int)CombineState.ToBeDownloaded, Stored(Denver).CombineState);
            Assert.Contains(new DataEntryDatabase<SuspendedTaskModel>().GetItems(), m => m.TaskName == "DownloadCombine" && m.TaskData == Denver);
        }

        [Fact]
        public void Login_popup_renews_the_token_and_sets_back_combines_stuck_downloading_or_syncing()
        {
            var device = LoggedIn();
            App.userToken = "expired";
            device.TapIn("DENVER");
            device.Answer(Expired);
            Device.Until(() => device.Top is LoginPopUpPage);
            // BOSTON is put in ToBeSynced while the popup is open; after a good login it must be
            // InProgress.
            SetState(Boston, CombineState.ToBeSynced);

            // A blank field and then a wrong password each give their own alert before the right
            // password returns to CombinePage.
            device.Do("tap", "button LOGIN");
            device.Answer(Resources.UsernamePasswordBlankAlert);
            device.Do("type", "entry Password", "wrong");
            device.Do("tap", "button LOGIN");
            device.Answer(Resources.UsernamePasswordIncorrectAlert);
            device.Do("type", "entry Password", "combine1");
            device.Do("tap", "button LOGIN");
            Device.Until(() => device.Top is CombinePage);
            Assert.Equal((int)CombineState.InProgress, Stored(Boston).CombineState);
            // With the renewed token the DENVER download now goes through.
            Download(device, "DENVER", "StartTestBtn");
        }

        [Fact]
        public void A_downloaded_combine_opens_the_player_page_with_its_athletes_in_bib_order()
        {
            var device = LoggedIn();
            Download(device, "DENVER", "StartTestBtn");
            device.TapIn("DENVER");
            Device.Until(() => device.Top is PlayerDetailPage);
            var screen = device.Screen.Render();
            // Rows print as row: followed by the bib, so bib 10 printing after bib 2 shows numeric
            // rather than text order.
            Assert.True(screen.IndexOf("row: 1 |") < screen.IndexOf("row: 2 |") && screen.IndexOf("row: 2 |") < screen.IndexOf("row: 10 |"));
        }

        [Fact]
        public void Bibs_sort_by_their_numbers_and_a_locked_combine_in_progress_does_not_open()
        {
            // Used as a sort key, ToSortBibAlphanumerically puts plain numbers first in numeric
            // order, then prefixed bibs by letter and number: A2, A10, B1.
            Assert.Equal(new[] { "1", "2", "10", "A2", "A10", "B1" },
                new[] { "10", "B1", "A10", "2", "A2", "1" }.OrderBy(CombineViewModel.ToSortBibAlphanumerically));

            var device = LoggedIn();
            Download(device, "BOSTON", "ViewTestBtn");
            // After BOSTON's stored state is changed and FIND reloads the list, its row shows
            // inprogressBtn; since BOSTON is locked, a tap only gives DateLockedAlert and the page
            // stays.
            SetState(Boston, CombineState.InProgress);
            device.Do("tap", "tap: (Images/search_combine.png)");
            device.Do("tap", "button FIND");
            Device.Until(() => device.Row("BOSTON").Contains("inprogressBtn"));
            device.TapIn("BOSTON");
            device.Answer(Resources.DateLockedAlert);
            Assert.IsType<CombinePage>(device.Top);
        }

        [Fact]
        public void User_panel_shows_the_user_closes_on_a_tap_elsewhere_and_logs_out()
        {
            var device = LoggedIn();
            // The user icon opens a panel with the user name; tapping the logo closes it, so its
            // Logout element no longer prints.
            device.Do("tap", "tap: (Images/user_icon_medium.png)");
            Assert.Contains("coach", device.Screen.Render());
            device.Do("tap", "tap: (Images/evvevelLogo.png)");
            Assert.DoesNotContain("tap: Logout", device.Screen.Render());

            device.Do("tap", "tap: (Images/user_icon_medium.png)");
            // Logout returns to LoginPage and empties the static token.
            device.Do("tap", "tap: Logout");
            Device.Until(() => device.Top is LoginPage);
            Assert.Equal("", App.userToken);
        }

        [Fact]
        public void Queued_mails_are_sent_and_deleted_when_the_combines_page_appears()
        {
            // No LoggedIn here: the mails are queued before login so they are waiting when the
            // combine page first appears.
            var device = new Device();
            var mails = new DataEntryDatabase<MailModel>();
            mails.InsertItem(new MailModel { AthleteId = 101, EmailAddress = "coach@example.com" });
            mails.InsertItem(new MailModel { AthleteId = 999, EmailAddress = "nobody@example.com" });
            device.Login("coach", "combine1");
            // Only athlete 101's mail is removed; the mail for athlete 999 stays stored.
            Device.Until(() => mails.GetItems().All(m => m.AthleteId != 101));
            Assert.Single(mails.GetItems(), m => m.AthleteId == 999);
        }

        [Fact]
        public void Messages_from_the_player_page_show_their_alert_and_set_the_combine_button()
        {
            var device = LoggedIn();
            Download(device, "DENVER", "StartTestBtn");
            var page = device.Top;
            // Messages are sent as if from a player page view model built over an empty athlete,
            // with the combine GUID as the argument.
            var sender = new PlayerDetailVeiwModel(new AthleteModel());

            // A failed sync shows SyncUnsuccessfullAlert and sets DENVER's button to the in
            // progress image.
            MessagingCenter.Send(sender, Resources.SyncFailMessage, Denver);
            device.Answer(Resources.SyncUnsuccessfullAlert);
            Device.Until(() => Item(page, Denver).ButtonImgSrc == Resources.InProgressButtonImagePath);

            page.SendAppearing();
            // A successful sync shows SyncAlert and sets the button back to the download image.
            MessagingCenter.Send(sender, Resources.SyncSuccessfullMessage, Denver);
            device.Answer(Resources.SyncAlert);
            Device.Until(() => Item(page, Denver).ButtonImgSrc == Resources.DownloadButtonImagePath);

            page.SendAppearing();
            // A reset sets the listed combine to ToBeDownloaded before Send returns, so this
            // asserts without polling.
            MessagingCenter.Send(sender, Resources.ResetSuccessfullMessage, Denver);
            Assert.Equal((int)CombineState.ToBeDownloaded, Item(page, Denver).CombineState);

            page.SendAppearing();
            // An unauthorised sync gives the Expired alert and the login popup, with DENVER set to
            // InProgress.
            MessagingCenter.Send(sender, Resources.UnauthorisedMessage, Denver);
            device.Answer(Expired);
            Device.Until(() => device.Top is LoginPopUpPage && Item(page, Denver).CombineState == (int)CombineState.InProgress);
        }
    }
}
