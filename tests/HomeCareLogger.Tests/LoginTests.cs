/*
 * Drives the app's customer import, login, logout, area and inactivity screens through the phone
 * harness and checks what each seeded user can reach. UserTest gives the test classes three shared
 * helpers: LogIn fills and submits the login form, Db runs SQL on the server's SQLite file, and
 * Day formats a date offset from today. Each test calls Start first. It then reads its results
 * from the screen, from App.mp fields and from Phone.App.Properties. The last test calls
 * getReturnedRows directly to pin down how a reply string is split into rows and columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    /// <summary>A phone test that logs in as a seeded user and reads the server's database.</summary>
    public abstract class UserTest : PhoneTest
    {
        protected void LogIn(string user, string password)
        {
            // The first tap leaves the home screen and the second submits the form.
            // LogIn_ServerDown_CanTryAgain shows that tapping the same button again retries a
            // failed login.
            Tap("Login");
            Type(Entry(0), user);
            Type(Entry("Password"), password);
            Tap("Login");
            Pump();
        }

        /// <summary>Rows of a query on the server stand-in's database.</summary>
        protected List<string[]> Db(string sql, params object[] args)
        {
            // The file sits one folder above DataDir. Pooling is off so the file is released when
            // the connection is disposed, which lets the app's server keep using it between calls.
            using var c = new SqliteConnection("Data Source=" + Path.Combine(DataDir, "..", "gpsservice.db") + ";Pooling=False");
            c.Open();
            return new GPSService.Req("", c).Query(sql, args);
        }

        /// <summary>
        /// Matches the dd/MM/yyyy text the screens show. For example, Day(-1) gives yesterday's
        /// date.
        /// </summary>
        protected static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd/MM/yyyy");
    }

    public class LoginTests : UserTest
    {
        [Fact]
        public void Import_UnknownId_ThenSeededId_SetsServerAndBranding()
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Requests go through the test server's address, and local ones bypass the proxy. The
            // previous proxy is kept and put back in finally, so later tests never inherit this
            // one.
            WebRequest.DefaultWebProxy = new WebProxy("http://" + Server) { BypassProxyOnLocal = true };
            try
            {
                // The app starts without a server address, so it opens on the import screen where
                // the customer ID is typed.
                Start(withServer: false);
                Type(Find<Entry>(), "NOPE");
                Tap("Save");
                ExpectAlert("Customer ID", "This customer ID is not recognised");
                Assert.IsType<import>(Screen);

                Type(Find<Entry>(), "ACME01");
                Tap("Save");
                ExpectAlert("Customer ID", "Customer settings imported successfully");
                Assert.IsType<home>(Screen);
                Assert.True(Shows("Acme Care"));
                // Compares four imported settings in one tuple: server, project, time-out and
                // method.
                Assert.Equal((Server, 1, 300, 2), (App.mp.m_szServer, App.mp.m_nProject, App.mp.m_nTimeOut, App.mp.m_nMethod));
                Assert.Equal(Color.FromHex("#2E86C1"), ((TabbedPage)Phone.App.MainPage).BarBackgroundColor);
                Assert.Equal(Color.FromHex("#2E86C1"), Button("Login").BackgroundColor);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        /// <summary>Both password forms: the encrypted one (over 8 characters and matched in full, so a
        /// prefix is refused) and the legacy sum.</summary>
        [Fact]
        public void LogIn_WrongPasswordRefused_MenuFollowsPermissions()
        {
            // The password is tried three times: Carer202 is refused, Carer2024 is refused, and
            // only Carer2024! logs in.
            Start();
            LogIn("john carer", "Carer202");
            ExpectAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again");
            Type(Entry("Password"), "Carer2024");
            Tap("Login");
            Pump();
            ExpectAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again");
            Type(Entry("Password"), "Carer2024!");
            Tap("Login");
            Pump();
            Assert.IsType<main>(Screen);
            Assert.Equal(new[] { "Areas", "My Rota", "Modify Rota", "Service Users", "Reports", "Call Log", "Alarms / Tasks", "Log Out" },
                All<Button>().Select(b => b.Text));
            Tap("Modify Rota");
            // The modify-rota page for a carer keeps its private read-only flag set. ReadOnly
            // reads that flag.
            Assert.True(ReadOnly(Screen));

            LogOut();
            LogIn("MANAGER", "Manager2024!");
            Tap("Modify Rota");
            Assert.False(ReadOnly(Screen));

            LogOut();
            LogIn("visitor", "Visitor2024");
            Assert.IsType<main>(Screen);
            Assert.Equal(new[] { "Areas", "My Rota", "Service Users", "Log Out" }, All<Button>().Select(b => b.Text));

            // Turns one Messages setting off in the server's settings table, so the next login by
            // the same carer no longer offers Call Log.
            Db("UPDATE set_pda SET value = 0 WHERE set_id = 2 AND name = 'Messages'");
            Tap("Log Out");
            // Answering No logs out without synchronising first.
            Answer("No");
            LogIn("john carer", "Carer2024!");
            Assert.DoesNotContain("Call Log", All<Button>().Select(b => b.Text));
            Tap("Modify Rota");
            Assert.True(ReadOnly(Screen));
        }

        void LogOut()
        {
            Back();
            Tap("Log Out");
            Answer("No");
        }

        /// <summary>
        /// typeof here names the type modifyrota, not the parameter of the same name. The field is
        /// found on that type and read from the given page.
        /// </summary>
        static bool ReadOnly(Page modifyrota) =>
            (bool)typeof(modifyrota).GetField("m_bRead", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(modifyrota);

        /// <summary>The Sync block stores every key the off-line screens read; the off-line login and My
        /// Rota then work from them.</summary>
        [Fact]
        public void LogOut_WithSync_ThenLogInOffline()
        {
            Start();
            LogIn("john carer", "Carer2024!");
            Tap("Log Out");
            // Answering Yes synchronises before logging out, which fills the Properties keys
            // checked below.
            Answer("Yes");
            ExpectAlert("Synchronisation", "Synchronisation Complete");
            Assert.IsType<home>(Screen);
            Assert.Equal(0, App.mp.m_nLoginID);
            var props = Phone.App.Properties;
            // Each of these eight keys has a companion "<key>User" entry naming the user who
            // synced it. General103 must not have been stored.
            foreach (string key in new[] { "Version", "Users", "Shifts", "Clients", "General101", "Medical101", "Contracts101", "Contracts102" })
                Assert.Equal("John Carer", props[key + "User"]);
            Assert.False(props.ContainsKey("General103"));

            Tap("Login");
            Type(Entry("Password"), "Carer2024!");
            Tap("Login Off-line");
            Answer("OK");
            Pump();
            Assert.IsType<main>(Screen);
            // The off-line banner repeats the stored sync time for Users. ScreenText is shown if
            // the check fails.
            Assert.True(Shows(" - OFFLINE MODE Last Sync: " + props["UsersTime"]), ScreenText);
            // Lists the buttons that are disabled in off-line mode.
            Assert.Equal(new[] { "Areas", "Modify Rota", "Reports", "Call Log" }, All<Button>().Where(b => !b.IsEnabled).Select(b => b.Text));
            Tap("My Rota");
            Pump();
            Assert.True(Shows("Mary Smith") && Shows("Albert Jones"));
        }

        [Fact]
        public void LogOut_ServerDown_StaysLoggedIn()
        {
            Start();
            LogIn("john carer", "Carer2024!");
            // No server answers at this address, so the logout sync fails and the user stays
            // logged in with login ID 2.
            SetServer("127.0.0.1:9");
            Tap("Log Out");
            Answer("Yes");
            ExpectAlert("Communications Problem", "Server not found");
            Pump();
            Assert.IsType<main>(Screen);
            Assert.Equal(2, App.mp.m_nLoginID);
        }

        [Fact]
        public void LogIn_ServerDown_CanTryAgain()
        {
            Start();
            SetServer("127.0.0.1:9");
            LogIn("john carer", "Carer2024!");
            ExpectAlert("Communications Problem", "Server not found");
            // After the failed attempt the form is enabled again, so pointing back at the server
            // and tapping Login succeeds.
            Assert.True(Entry(0).IsEnabled && Entry("Password").IsEnabled && Button("Login").IsEnabled);
            SetServer(Server);
            Tap("Login");
            Pump();
            Assert.IsType<main>(Screen);
        }

        [Fact]
        public void Areas_ChoiceIsKept_AndScopesServiceUsers()
        {
            Start();
            LogIn("manager", "Manager2024!");
            Tap("Areas");
            Tap("Deselect All");
            // The Areas property wraps each selected area in ";;;". With none selected it is just
            // ";;;". Selecting North gives ";;;North;;;", and both areas give
            // ";;;North;;;South;;;".
            Assert.Equal(";;;", Phone.App.Properties["Areas"]);
            Toggle(Find<Switch>());
            Assert.Equal(";;;North;;;", Phone.App.Properties["Areas"]);
            Tap("Save");
            Tap("Areas");
            // The saved choice survives reopening: North on, South off.
            Assert.Equal(new[] { true, false }, All<Switch>().Select(s => s.IsToggled));
            Tap("Select All");
            Assert.Equal(";;;North;;;South;;;", Phone.App.Properties["Areas"]);
            // Turning the second (South) switch off leaves only North. The Service Users picker
            // then lists only the two North clients.
            Toggle(All<Switch>()[1]);
            Tap("Save");

            Tap("Service Users");
            Pump();
            Assert.Equal(new[] { "Albert Jones", "Mary Smith" }, Find<Picker>().Items);
        }

        [Fact]
        public void LogIn_NoPermittedArea_DropsLastUsersAreas()
        {
            Start();
            LogIn("manager", "Manager2024!");
            Tap("Log Out");
            Answer("No");
            LogIn("visitor", "Visitor2024");
            Tap("Service Users");
            Pump();
            // The visitor has no permitted area, so the manager's saved areas are dropped and the
            // Service Users list is empty.
            Assert.Empty(Find<Picker>().Items);
        }

        [Fact]
        public void Inactivity_NextActionReturnsHome()
        {
            // A TimeOut property of "1" makes the inactivity log-out fire within the five seconds
            // WaitUntil allows.
            Start(properties: new Dictionary<string, object> { ["TimeOut"] = "1" });
            LogIn("john carer", "Carer2024!");
            Tap("My Rota");
            WaitUntil(() => home.ip.m_bLogOut, 5);
            // An empty input action counts as the next user action. It is what returns the app to
            // home and clears the login ID.
            Input(() => { });
            Assert.IsType<home>(Screen);
            Assert.Equal(0, App.mp.m_nLoginID);
        }

        [Fact]
        public void GetReturnedRows_RowsEndWithMarker_WidthFromFirstRow()
        {
            Start();
            // ";;;" ends each row and ":::" separates columns, and the trailing "tail" has no end
            // marker so it is dropped. The rows are "a:::b" and "c", the width comes from the
            // first row as 2, and so the second row becomes {"c", null}.
            string[][] rows = App.mp.getReturnedRows("a:::b;;;c;;;tail\0\0");
            Assert.Equal(2, rows.Length);
            Assert.Equal(new[] { "c", null }, rows[1]);
            // Here the first row "a" sets the width to 1, so the second row "b:::c" keeps only
            // "b".
            Assert.Equal(new[] { "b" }, App.mp.getReturnedRows("a;;;b:::c;;;")[1]);
            Assert.Throws<IndexOutOfRangeException>(() => App.mp.getReturnedRows("a;;;b:::c:::d;;;"));
            Assert.Empty(App.mp.getReturnedRows(""));
        }
    }
}
