/*
 * Drives the login and activation screens through a Device: each test types into and taps the
 * rendered elements, then waits for a page to reach the top or answers the alert the app raises.
 * Every test begins with new Device(), which gives the app a fresh data folder and starts it
 * again. The remember-me test is the one exception: its second Device passes freshData false, so
 * it keeps the first run's data. Alert texts come from the app's Resources, so the checks follow
 * the app's own strings. Waits go through Device.Until, which polls every 50 ms and throws after
 * 20 seconds.
 */
using System.Linq;
using DataEntryApp.Data;
using DataEntryApp.Interface;
using DataEntryApp.Models;
using DataEntryApp.Properties;
using DataEntryApp.Views;
using Xamarin.Forms;
using Xunit;

namespace DataEntryApp.Tests
{
    public class LoginAndActivationTests
    {
        [Fact]
        public void Login_opens_the_combines_of_the_right_user_and_refuses_the_others()
        {
            var device = new Device();
            // With both entries still empty, LOGIN must raise the blank-field alert; Answer fails
            // the test if any other message is shown.
            device.Do("tap", "button LOGIN");
            device.Answer(Resources.UsernamePasswordBlankAlert);
            device.Login("coach", "wrong");
            device.Answer(Resources.UsernamePasswordIncorrectAlert);

            // The test waits for CombinePage to be on top and then for the DENVER row to render,
            // so the screen is not read only once.
            device.Login("coach", "combine1");
            Device.Until(() => device.Top is CombinePage);
            Device.Until(() => device.Screen.Render().Contains("DENVER | Spring Combine"));
            // App.UserName and App.userToken are static, so they are read from the App type rather
            // than from device.App.
            Assert.Equal("coach", App.UserName);
            Assert.False(string.IsNullOrEmpty(App.userToken));
        }

        [Fact]
        public void Login_with_the_server_down_says_there_is_no_connection()
        {
            // These tests never start an API on port 5099, so the login cannot connect and the app
            // must stay on LoginPage after the no-connection alert.
            var device = new Device("http://127.0.0.1:5099");
            device.Login("coach", "combine1");
            device.Answer(Resources.NoInternetAlert);
            Assert.IsType<LoginPage>(device.Top);
        }

        [Fact]
        public void Remember_me_keeps_the_user_name_and_another_user_wipes_the_local_data()
        {
            var device = new Device();
            // The switch is tapped before logging in so that the user name is kept for the next
            // start.
            device.Do("tap", "switch");
            device.Login("coach", "combine1");
            Device.Until(() => device.Top is CombinePage);
            device.Screen.Settle();
            // A queued mail row with AthleteId 999 is written after the first login. The second
            // user's login must remove it, which the last assertion checks.
            new DataEntryDatabase<MailModel>().InsertItem(new MailModel { AthleteId = 999, EmailAddress = "queued@example.com" });

            // freshData false leaves XDG_DATA_HOME on the first run's folder, so the restarted app
            // sees the stored user name and the queued mail.
            var next = new Device(freshData: false);
            Assert.Contains("entry User Name: coach", next.Screen.Render());
            Assert.Contains("switch on", next.Screen.Render());
            next.Do("type", "entry User Name", "staff");
            next.Do("type", "entry Password", "combine2");
            next.Do("tap", "button LOGIN");
            Device.Until(() => next.Top is CombinePage);
            Assert.DoesNotContain(new DataEntryDatabase<MailModel>().GetItems(), m => m.AthleteId == 999);
        }

        [Fact]
        public void Activation_code_opens_the_players_page_with_his_transcript()
        {
            var device = new Device();
            device.Do("tap", "Go To Activation");
            Device.Until(() => device.Top is ActivationPage);
            device.Do("tap", "button ACTIVATE");
            device.Answer(Resources.ActivatioCodeBlankAlert);
            device.Do("type", "entry Enter Activation Code", "NOPE");
            device.Do("tap", "button ACTIVATE");
            device.Answer(Resources.ActivationCodeIncorrectAlert);

            device.Do("type", "entry Enter Activation Code", "ACT101");
            device.Do("tap", "button ACTIVATE");
            Device.Until(() => device.Top is PlayerDetailPage);
            var page = (PlayerDetailPage)device.Top;
            // The termListView header being set is the sign that the transcript has loaded; the
            // assertions below read the screen only after that.
            Device.Until(() => page.FindByName<ListView>("termListView").Header != null);
            Assert.Contains("Sam Reed", device.Screen.Render());
            Assert.Contains("row: Ht. | 70.5 | 1 | 70.5 | 0%", device.Screen.Render());
            Assert.Contains("MATH-101\nBIO-120", device.Screen.Render());

            device.Screen.Do("back");
            Device.Until(() => device.Top is ActivationPage);
            device.Do("type", "entry Enter Activation Code", "ACT102");
            device.Do("tap", "button ACTIVATE");
            // The wait requires a PlayerDetailPage that is a different instance from the one kept
            // in page.
            Device.Until(() => device.Top is PlayerDetailPage && device.Top != page);
            Device.Until(() => device.Top.FindByName<ListView>("termListView").Header != null);
            Assert.Contains("Alex Moore", device.Screen.Render());
        }

        /// <summary>
        /// The count lives in a static field so the test can read it without holding the instance
        /// that DependencyService creates.
        /// </summary>
        sealed class Finisher : IFinishApp
        {
            public static int Closed;
            public void CloseApp() => Closed++;
        }

        [Fact]
        public void Back_on_login_asks_the_exit_question_and_yes_ends_the_app()
        {
            var device = new Device();
            // Registering Finisher here means the exit answer reaches a class whose calls the test
            // can count.
            DependencyService.Register<IFinishApp, Finisher>();
            device.Screen.Do("back");
            // Answering No must leave Closed at zero; Yes must then raise it to exactly one.
            device.Answer(Resources.ExitMessage, Resources.ExitNoOption);
            Assert.Equal(0, Finisher.Closed);
            device.Screen.Do("back");
            device.Answer(Resources.ExitMessage, Resources.ExitYesOption);
            Device.Until(() => Finisher.Closed == 1);
        }
    }
}
