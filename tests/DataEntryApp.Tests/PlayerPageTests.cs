/*
 * Exercises the player detail page: selecting athletes, entering and checking scores, changing
 * bibs, filtering, searching, the benchmark panel, sync, reset, email and going back to the
 * combines list. Most tests start from Opened, which logs in with LoggedIn from CombinePageTests,
 * runs Download for a combine, taps its row and waits until the page's PlayerDetailVeiwModel has a
 * selected player. The checks then read three sources: the rendered screen text, the view model's
 * lists and properties, and the local DataEntryDatabase tables. Tests that need a failing server
 * change the EndPoint property of the running app in the middle of the test.
 */
using System.Linq;
using DataEntryApp.Data;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.ViewModels;
using DataEntryApp.Views;
using DataEntryApp.Views.PopUps;
using Xamarin.Forms;
using Xunit;
using static DataEntryApp.Tests.CombinePageTests;

namespace DataEntryApp.Tests
{
    public class PlayerPageTests
    {
        /// <summary>Logs in, downloads the combine and opens its player page.</summary>
        static (Device, PlayerDetailVeiwModel) Opened(string combine = "DENVER", string button = "StartTestBtn", string endPoint = Device.Api)
        {
            var device = LoggedIn(endPoint);
            Download(device, combine, button);
            device.TapIn(combine);
            Device.Until(() => device.Top is PlayerDetailPage page && ((PlayerDetailVeiwModel)page.BindingContext).SelectedPlayer != null);
            return (device, (PlayerDetailVeiwModel)device.Top.BindingContext);
        }

        /// <summary>
        /// Reads the stored athlete by ID straight from the local table, so assertions see what was
        /// saved rather than what the page shows. First throws if no athlete has that ID.
        /// </summary>
        static AthleteModel Athlete(int id) => new DataEntryDatabase<AthleteModel>().GetItems().First(m => m.ID == id);

        /// <summary>
        /// Opens the score popup for the test named after "tap: ", types into the entry whose line
        /// holds ".", then saves.
        /// </summary>
        static void EnterScore(Device device, string test, string score)
        {
            device.Do("tap", "tap: " + test);
            device.Do("type", "entry .", score);
            device.Do("tap", "button SAVE");
        }

        [Fact]
        public void The_first_athlete_is_selected_and_a_tapped_one_shows_his_results()
        {
            var (device, model) = Opened();
            // The first athlete in the list, Jo Park, is already selected when Opened returns.
            Assert.Equal("Jo Park", model.SelectedPlayer.AthleteName);
            device.Do("tap", "Sam Reed");
            // Selecting Sam Reed swaps the text colors: the new selection gets the selected color
            // and the first row goes back to the unselected color.
            Assert.Equal(Resources.PlayerListViewSelectedTextColor, model.SelectedPlayer.SelectedTextColor);
            Assert.Equal(Resources.PlayerListViewUnselectedTextColor, model.PlayerList[0].SelectedTextColor);
            var screen = device.Screen.Render();
            Assert.Contains("tap: Ht. | 70.5", screen);
            Assert.Contains("tap: Vert. | 24.25", screen);
            // The first child of HeightStack must carry the height-reach color taken from
            // Resources.
            var label = (Label)((PlayerDetailPage)device.Top).FindByName<StackLayout>("HeightStack").Children[0];
            Assert.Equal(Color.FromHex(Resources.HeightReachColor), label.TextColor);
        }

        [Fact]
        public void A_combine_without_athletes_shows_that_there_is_none()
        {
            var device = LoggedIn();
            Download(device, "DENVER", "StartTestBtn");
            // The combine's athletes are deleted after the download but before its row is tapped,
            // so the page opens with an empty list.
            new DataEntryDatabase<AthleteModel>().DeleteAllPerCombine(Denver);
            device.TapIn("DENVER");
            Device.Until(() => device.Top is PlayerDetailPage && device.Screen.Render().Contains("No athlete found"));
        }

        [Fact]
        public void A_saved_score_is_stored_shown_and_puts_the_combine_in_progress()
        {
            var (device, model) = Opened();
            device.Do("tap", "tap: Vert.");
            Assert.Contains("entry " + Resources.hintTextForInches + ": ", device.Screen.Render());
            // 25.123456 is cut to four decimals as it is typed. The entry shows 25.1234, and that
            // same value is stored as a float on athlete 103.
            device.Do("type", "entry .", "25.123456");
            Assert.Contains(": 25.1234", device.Screen.Render());
            device.Do("tap", "button SAVE");
            Assert.Contains("tap: Vert. | 25.1234", device.Screen.Render());
            Assert.Equal(25.1234f, Athlete(103).Vertical);
            // The first saved score moves the stored combine to InProgress, and the bound
            // combine's button image changes to match.
            Assert.Equal((int)CombineState.InProgress, Stored(Denver).CombineState);
            Assert.Equal(Resources.InProgressButtonImagePath, model.SelectedCombine.ButtonImgSrc);
        }

        [Fact]
        public void A_score_must_be_a_number_and_the_cross_asks_before_dropping_one()
        {
            var (device, _) = Opened();
            device.Do("tap", "tap: HS S.");
            Assert.Contains("entry " + Resources.hintTextForMPH + ": ", device.Screen.Render());
            // Saving with nothing typed raises the empty-score alert. Non-numeric text such as
            // "fast" raises a separate message that is not taken from Resources.
            device.Do("tap", "button SAVE");
            device.Answer(Resources.EmptyScoreAlert);
            device.Do("type", "entry .", "fast");
            device.Do("tap", "button SAVE");
            device.Answer("Please enter a valid score.");

            // The ✕ asks before closing. No keeps the popup and its SAVE button on screen; Yes
            // closes it, and Swing stays null because nothing was saved.
            device.Do("tap", "tap: ✕");
            device.Answer(Resources.CancelPopUpMessage, Resources.ExitNoOption);
            Assert.Contains("button SAVE", device.Screen.Render());
            device.Do("tap", "tap: ✕");
            device.Answer(Resources.CancelPopUpMessage, Resources.ExitYesOption);
            Assert.DoesNotContain("button SAVE", device.Screen.Render());
            Assert.Null(Athlete(103).Swing);
        }

        [Fact]
        public void A_locked_combine_is_view_only()
        {
            // BOSTON is opened through ViewTestBtn; tapping Ht. or the row holding 3 must not
            // bring up a SAVE button.
            var (device, _) = Opened("BOSTON", "ViewTestBtn");
            device.Do("tap", "tap: Ht.");
            device.Do("tap", "tap: 3");
            Assert.DoesNotContain("button SAVE", device.Screen.Render());
        }

        [Fact]
        public void A_new_bib_must_be_a_free_whole_number_and_resorts_the_list()
        {
            var (device, model) = Opened();
            // Tapping bib 1 opens the bib editor. The checks then run in order: empty, not an
            // integer, a bib already taken (10), and finally a free bib.
            device.Do("tap", "tap: 1");
            device.Do("type", "entry BIB", "");
            device.Do("tap", "button SAVE");
            device.Answer(Resources.RequiredBIBAlert);
            device.Do("type", "entry BIB", "x1");
            device.Do("tap", "button SAVE");
            device.Answer(Resources.OnlyIntegerAlert);
            device.Do("type", "entry BIB", "10");
            device.Do("tap", "button SAVE");
            device.Answer(Resources.BIBExistAlert);

            device.Do("type", "entry BIB", "5");
            device.Do("tap", "button SAVE");
            // With bib 5 the list sorts numerically as 2, 5, 10; a text sort would put 10 before 2
            // and 5. The stored BIB is the string "5".
            Assert.Equal(new[] { "2", "5", "10" }, model.PlayerList.Select(m => m.BIB));
            Assert.Equal("5", Athlete(103).BIB);
        }

        [Fact]
        public void A_test_filter_lists_the_athletes_missing_its_result()
        {
            var (device, _) = Opened();
            // Tapping the Ht. row filters the list to the athletes who have no height result, and
            // Alex Moore is the only one left.
            device.Do("tap", "row: Ht.");
            var screen = device.Screen.Render();
            Assert.Contains("row: Alex Moore", screen);
            Assert.DoesNotContain("row: Sam Reed", screen);
            Assert.DoesNotContain("row: Jo Park", screen);
        }

        [Fact]
        public void Search_finds_athletes_by_bib_or_name_and_closes_the_user_panel()
        {
            var (device, model) = Opened();
            // Searching with an empty entry raises the search-required alert. Typing alone closes
            // the user panel, before search is tapped.
            device.Do("tap", "tap: (Images/search_combine.png)");
            device.Answer(Resources.SearchRequiredAlert);
            model.IsUserProfilePanelVisible = true;
            device.Do("type", "entry Search", "sam");
            Assert.False(model.IsUserProfilePanelVisible);
            device.Do("tap", "tap: (Images/search_combine.png)");
            Assert.Equal(new[] { "Sam Reed" }, model.PlayerList.Select(m => m.AthleteName));
            // Search matches either bib or name: "sam" finds Sam Reed by name, "2" finds Alex
            // Moore by bib, and "nobody" leaves the no-athlete message.
            device.Do("type", "entry Search", "2");
            device.Do("tap", "tap: (Images/search_combine.png)");
            Assert.Equal(new[] { "Alex Moore" }, model.PlayerList.Select(m => m.AthleteName));
            device.Do("type", "entry Search", "nobody");
            device.Do("tap", "tap: (Images/search_combine.png)");
            Assert.Contains("No athlete found", device.Screen.Render());
        }

        [Fact]
        public void Benchmark_slides_in_with_score_rank_average_and_percentile_of_each_test()
        {
            var (device, model) = Opened();
            Assert.DoesNotContain("button CLOSE", device.Screen.Render());
            device.Do("tap", "button BENCHMARK");
            var screen = device.Screen.Render();
            // Each row reads test | score | rank | average | percentile. For the first athlete,
            // Ht. 66 ranks 2 against an average of 68.25 and sits at 0%.
            Assert.Contains("row: Ht. | 66 | 2 | 68.25 | 0%", screen);
            Assert.Contains("row: Reach. | 84 | 1 | 84 | 0%", screen);
            Assert.Equal(Resources.BenchmarkStackDefaultBackgroundColor, model.BenchmarkList[0].StackBackgroundColor);
            Assert.Equal(Resources.BenchmarkStackAlternateBackgroundColor, model.BenchmarkList[1].StackBackgroundColor);

            device.Do("tap", "Sam Reed");
            Assert.DoesNotContain("button CLOSE", device.Screen.Render());
            // Selecting Sam Reed refreshes the benchmark for him: his 70.5 ranks 1 and sits at 50%
            // against the same 68.25 average.
            Assert.Equal(new[] { "70.5", "1", "68.25", "50%" }, new[] { model.BenchmarkList[0].Score, model.BenchmarkList[0].Rank, model.BenchmarkList[0].CollegeAvg, model.BenchmarkList[0].PerccentileCollege });

            // A timed test: the fastest ranks first
            EnterScore(device, "Agility.", "4.9");
            // Row 6 holds Agility. A time of 4.9 must rank 1, because for timed tests a lower
            // value ranks higher.
            Assert.Equal(new[] { "1", "50%" }, new[] { model.BenchmarkList[6].Rank, model.BenchmarkList[6].PerccentileCollege });
        }

        [Fact]
        public void Sync_sends_the_results_to_the_server_and_goes_back_to_download()
        {
            // This test syncs to its own API on port 5093, which runs on a copy of the data file,
            // so the upload does not change what the API on 5091 serves to other tests.
            Device.StartApiOnOwnData("http://127.0.0.1:5093");
            var (device, _) = Opened(endPoint: "http://127.0.0.1:5093");
            device.Do("tap", "button SYNC");
            // With no new results, SYNC raises the nothing-to-sync alert. After one score it
            // confirms, returns to CombinePage with the download button showing, and removes the
            // combine's athletes from the local table.
            device.Answer(Resources.SyncNothingAlert);
            EnterScore(device, "Vert.", "26.5");
            device.Do("tap", "button SYNC");
            device.Answer(Resources.SyncAlert);
            Device.Until(() => device.Top is CombinePage && device.Row("DENVER").Contains("downloadBtn"));
            Assert.DoesNotContain(new DataEntryDatabase<AthleteModel>().GetItems(), m => m.CombinesGUID == Denver);

            // Another tablet downloads the combine with the synced result
            Download(LoggedIn("http://127.0.0.1:5093"), "DENVER", "StartTestBtn");
            // Athlete 103 is read from the second login's download, so the value 26.5 proves the
            // server kept the synced result.
            Assert.Equal(26.5f, Athlete(103).Vertical);
        }

        [Fact]
        public void Sync_offline_unauthorised_or_failed_keeps_the_results()
        {
            var (device, _) = Opened();
            EnterScore(device, "Vert.", "26.5");
            // EndPoint is changed on the running app, so one session meets three failures in turn:
            // no connection, an expired token and a base path the API does not answer with
            // success.
            Application.Current.Properties["EndPoint"] = "http://127.0.0.1:5099";
            device.Do("tap", "button SYNC");
            device.Answer(Resources.NoInternetAlert);

            Application.Current.Properties["EndPoint"] = Device.Api;
            // With the expired token the app shows the Expired message, keeps the combine
            // ToBeSynced, stores a SyncCombine task for Denver and opens the login popup.
            App.userToken = "expired";
            device.Do("tap", "button SYNC");
            device.Answer(Expired);
            Device.Until(() => device.Top is LoginPopUpPage);
            Assert.Equal((int)CombineState.ToBeSynced, Stored(Denver).CombineState);
            Assert.Contains(new DataEntryDatabase<SuspendedTaskModel>().GetItems(), m => m.TaskName == "SyncCombine" && m.TaskData == Denver);
            // Only the password is typed in the popup; logging in there returns to
            // PlayerDetailPage.
            device.Do("type", "entry Password", "combine1");
            device.Do("tap", "button LOGIN");
            Device.Until(() => device.Top is PlayerDetailPage);

            // The /elsewhere base must give the unsuccessful alert; the combine is back at
            // InProgress and the local score of 26.5 is kept.
            Application.Current.Properties["EndPoint"] = Device.Api + "/elsewhere";
            device.Do("tap", "button SYNC");
            device.Answer(Resources.SyncUnsuccessfullAlert);
            Assert.Equal((int)CombineState.InProgress, Stored(Denver).CombineState);
            Assert.Equal(26.5f, Athlete(103).Vertical);
        }

        [Fact]
        public void Reset_asks_then_drops_the_local_athletes()
        {
            var (device, _) = Opened();
            device.Do("tap", "button RESET");
            // No keeps the page open. Yes drops the combine's local athletes, marks the combine
            // ToBeDownloaded and shows its download button again.
            device.Answer(Resources.ResetPopUpMessage, Resources.ExitNoOption);
            Assert.IsType<PlayerDetailPage>(device.Top);
            device.Do("tap", "button RESET");
            device.Answer(Resources.ResetPopUpMessage, Resources.ExitYesOption);
            Device.Until(() => device.Top is CombinePage && device.Row("DENVER").Contains("downloadBtn"));
            Assert.DoesNotContain(new DataEntryDatabase<AthleteModel>().GetItems(), m => m.CombinesGUID == Denver);
            Assert.Equal((int)CombineState.ToBeDownloaded, Stored(Denver).CombineState);
        }

        [Fact]
        public void Email_sends_valid_addresses_and_queues_them_offline()
        {
            var (device, _) = Opened();
            device.Do("tap", "button EMAIL");
            Device.Until(() => device.Top is EmailPopUpPage);
            // An invalid address gets a message that is not taken from Resources, while a
            // comma-separated list of two addresses is accepted.
            device.Do("type", "entry Email", "not an address");
            device.Do("tap", "button SEND");
            device.Answer("Please enter valid email id");
            device.Do("type", "entry Email", "coach@example.com, parent@example.org");
            device.Do("tap", "button SEND");
            device.Answer(Resources.MailSentSuccessfullMessage);
            Assert.IsType<PlayerDetailPage>(device.Top);

            // Offline, the mail is not lost: it is queued in the MailModel table for athlete 103
            // with the typed address.
            Application.Current.Properties["EndPoint"] = "http://127.0.0.1:5099";
            device.Do("tap", "button EMAIL");
            device.Do("type", "entry Email", "coach@example.com");
            device.Do("tap", "button SEND");
            device.Answer(Resources.SendingMailAlert);
            Assert.Contains(new DataEntryDatabase<MailModel>().GetItems(), m => m.AthleteId == 103 && m.EmailAddress == "coach@example.com");
        }

        [Fact]
        public void Back_shows_the_combines_new_state_and_the_user_icon_toggles_the_panel()
        {
            var (device, _) = Opened();
            // The user icon toggles the panel: the first tap shows the user name and Logout, and
            // the second tap hides Logout again.
            device.Do("tap", "tap: (Images/user_icon_medium.png)");
            Assert.Contains("coach", device.Screen.Render());
            device.Do("tap", "tap: Logout");
            device.Answer(Resources.UnspecificAlert);
            device.Do("tap", "tap: (Images/user_icon_medium.png)");
            Assert.DoesNotContain("tap: Logout", device.Screen.Render());

            // A saved score puts the combine in progress, so going back must show its row with the
            // in-progress button.
            EnterScore(device, "Ht.", "67");
            device.Do("tap", "← BACK");
            Device.Until(() => device.Top is CombinePage && device.Row("DENVER").Contains("inprogressBtn"));
        }
    }
}
