/*
 * Tests the service-user side: picking a client, notes, contracts, care reports, life story, and
 * care-page buttons set by permissions, both online and offline. CareWorkTest holds the navigation
 * steps these tests share, and each step asserts the screen it should reach, so a wrong turn fails
 * at that step. The offline tests follow one pattern: log out with sync, delete the server's rows
 * with Db, log in off-line, and check the data still shows from the phone's copy. Permission tests
 * change set_pda rows while logged out, then log in again so the new values are read.
 */
using System;
using System.Linq;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    /// <summary>Log-in and the service-user record, shared by the care-work tests (care notes, service
    /// users, body map, assessments).</summary>
    public abstract class CareWorkTest : UserTest
    {
        /// <summary>Starts the phone if need be, then Home → Login as the seeded manager (or another user) → main.</summary>
        protected void LogInAs(string user = "Manager", string password = "Manager2024!")
        {
            // Start is skipped when a phone is already running. This lets one test log in, log out
            // and log in as someone else within a single app session.
            if (Phone == null) Start();
            LogIn(user, password);
            Assert.IsType<main>(Screen);
        }

        /// <summary>main → Service Users → the client picked → Care Notes (carepage).</summary>
        protected void OpenCarePage(string client = "Mary Smith")
        {
            Tap("Service Users");
            Pump();
            Pick(Find<Picker>(), client);
            Pump();
            Tap("Care Notes");
            Pump();
            Assert.IsType<carepage>(Screen);
        }

        /// <summary>Taps the first tappable item (a view with a tap recogniser) whose text contains the text.</summary>
        protected void TapText(string contains)
        {
            // Failing with XunitException marks a test failure, and the message includes the whole
            // screen text to show what was there instead.
            PhoneHost.ScreenItem item = Items.FirstOrDefault(i => i.Kind == "tap" && i.Text.Contains(contains))
                ?? throw new Xunit.Sdk.XunitException("No tap " + contains + "\n" + ScreenText);
            Input(() => PhoneHost.Screen.Tap(item));
        }

        /// <summary>Log Out, answering the sync question (Yes waits for "Synchronisation Complete").</summary>
        protected void LogOut(bool sync)
        {
            Tap("Log Out");
            // The sync question is answered either way. Only Yes is followed by the completion
            // alert, which must be dismissed before the home screen check.
            Answer(sync ? "Yes" : "No");
            Pump();
            if (sync) ExpectAlert("Synchronisation", "Synchronisation Complete");
            Assert.IsType<home>(Screen);
        }

        /// <summary>Home → Login → Login Off-line (the last user's name is filled in) → main.</summary>
        protected void LogInOffline(string password = "Manager2024!")
        {
            Tap("Login");
            // Only the password is typed, so the off-line user is whoever last logged in; OK
            // answers the prompt that follows.
            Type(Entry("Password"), password);
            Tap("Login Off-line");
            Answer("OK");
            Pump();
            Assert.IsType<main>(Screen);
        }

        /// <summary>The button showing an image file (the app's Save / Back image buttons).</summary>
        protected Button ImageButton(string file) =>
            Find<Button>(b => b.ImageSource is FileImageSource f && f.File == file);
    }

    public class ServiceUserTests : CareWorkTest
    {
        [Fact]
        public void ServiceUsers_ShowNotes_RememberClient_AndWorkOfflineFromSync()
        {
            LogInAs();
            Tap("Service Users");
            Pump();
            Picker clients = Find<Picker>();
            // The picker lists the clients in name order.
            Assert.Equal(new[] { "Albert Jones", "Edith Brown", "Mary Smith" }, clients.Items);
            Pick(clients, "Mary Smith");
            Pump();
            Assert.True(Shows("Use the back door; ring twice"));
            Assert.True(Shows("Type 2 diabetes; check sugar level before lunch"));
            // Going back and reopening Service Users shows the picker still holds the client
            // chosen before.
            Tap("Back");
            Tap("Service Users");
            Pump();
            Assert.Equal("Mary Smith", Find<Picker>().SelectedItem);
            Tap("Back");

            LogOut(sync: true);
            // The notes are deleted on the server after the sync, so anything shown off-line must
            // come from the phone's stored copy.
            Db("DELETE FROM client_notes");
            LogInOffline();
            Tap("Service Users");
            Pump();
            Assert.Contains("OFFLINE MODE Last Sync:", Label("OFFLINE").Text);
            Assert.Equal(Color.Red, Label("OFFLINE").TextColor);
            Assert.Equal("Mary Smith", Find<Picker>().SelectedItem);
            Assert.True(Shows("Use the back door; ring twice"));
            Assert.True(Shows("Type 2 diabetes"));
            // Care Notes is disabled in offline mode.
            Assert.False(Button("Care Notes").IsEnabled);
        }

        [Fact]
        public void Offline_ServiceUsersCachedForAnotherUser_AreNotShown()
        {
            LogInAs();
            LogOut(sync: true);
            // The cache of a log-in is tagged with the user logged in before it, so John logs in twice
            // to have his own log-in cached, while the service users stay the manager's.
            LogInAs("John Carer", "Carer2024!");
            LogOut(sync: false);
            LogInAs("John Carer", "Carer2024!");
            LogOut(sync: false);
            LogInOffline("Carer2024!");
            Tap("Service Users");
            Pump();
            // The off-line login as the carer finds only service users cached under the manager,
            // so the picker is empty.
            Assert.Empty(Find<Picker>().Items);
        }

        [Fact]
        public void Contracts_OnlineAndOffline()
        {
            LogInAs();
            Tap("Service Users");
            Pump();
            Pick(Find<Picker>(), "Mary Smith");
            Pump();
            Tap("Contracts");
            Pump();
            Assert.IsType<contracts>(Screen);
            Assert.True(Shows("Daily 09:00-09:30 Morning call (1 carer)\r\nDaily 12:00-12:30 Lunch call (1 carer)"));
            Tap("Back");
            Tap("Back");
            LogOut(sync: true);
            // As with the notes, the server's contract slots are removed, so the off-line list
            // must come from the synced copy; no client is picked again before Contracts.
            Db("DELETE FROM contract_slots");
            LogInOffline();
            Tap("Service Users");
            Pump();
            Tap("Contracts");
            Pump();
            Assert.True(Shows("Daily 09:00-09:30 Morning call (1 carer)"));
            Assert.True(Shows("OFFLINE MODE Last Sync:"));
        }

        [Fact]
        public void CareReports_OverPeriodAndLatest()
        {
            LogInAs();
            OpenCarePage();
            Tap("Reports (over period)");
            Tap("Create");
            Pump();
            Assert.IsType<carereports>(Screen);
            var cells = All<Label>().Select(l => l.Text).ToList();
            // The period report holds the medication, sleep and night entries.
            Assert.Contains("Medication taken", cells);
            Assert.Contains("Slept well", cells);
            Assert.Contains("Had a good night", cells);
            Assert.Equal(FontAttributes.Bold, Label("Evaluation").FontAttributes);
            Tap("Back");
            Tap("Report (latest)");
            // The latest report has no date pickers, and it shows the sleep entry but not the
            // medication one.
            Assert.Empty(All<DatePicker>());
            Tap("Create");
            Pump();
            cells = All<Label>().Select(l => l.Text).ToList();
            Assert.Contains("Slept well", cells);
            Assert.DoesNotContain("Medication taken", cells);
        }

        [Fact]
        public void LifeStory_EditSave_ShownOnReopen()
        {
            LogInAs();
            OpenCarePage();
            Tap("Life Story");
            Pump();
            TapText("Childhood");
            Pump();
            Assert.IsType<lifestorysections>(Screen);
            Assert.Equal("Leeds", Entry(0).Text);
            Type(Entry(1), "Two brothers");
            Tap("Save");
            Pump();
            // After Save and this alert, reopening the section shows the typed text and today's
            // date in the section heading.
            ExpectAlert("Life Story", "Life Story successfully downloaded");
            Tap("Back");
            TapText("Childhood");
            Pump();
            Assert.Equal("Two brothers", Entry(1).Text);
            Assert.Contains(DateTime.Now.ToString("dd/MM/yyyy"), Label("Childhood").Text);
        }

        [Fact]
        public void LifeStory_PicturesOnly_NoDataToSave_AndSocialCare1_CannotSave()
        {
            LogInAs();
            OpenCarePage();
            Tap("Life Story");
            Pump();
            TapText("Photos");
            Pump();
            // The Photos section has no text entries, so Save has nothing to store and says so.
            Assert.Empty(All<Entry>());
            Tap("Save");
            ExpectAlert("LifeStory", "No Data to Save");
            // The four Backs return from the section to the life story, the care page, the client
            // screen, and then main, where Log Out is.
            Tap("Back");
            Tap("Back");
            Tap("Back");
            Tap("Back");
            LogOut(sync: false);
            // Setting Social Care to 1 for set 1 still lets Life Story open, but its Save button
            // is disabled.
            Db("UPDATE set_pda SET value = 1 WHERE set_id = 1 AND name = 'Social Care'");
            LogInAs();
            OpenCarePage();
            Tap("Life Story");
            Pump();
            TapText("Childhood");
            Pump();
            Assert.False(Button("Save").IsEnabled);
        }

        [Fact]
        public void CarePage_ButtonsFollowPermissions()
        {
            Start();
            // The phone is started before the update so that LogInAs reuses it, and the first
            // login reads the changed permission rows.
            Db("UPDATE set_pda SET value = CASE name WHEN 'Evaluations' THEN 1 WHEN 'Social Care' THEN 0 WHEN 'Body Map' THEN 0 " +
                "WHEN 'Risk Assessments' THEN 0 ELSE value END WHERE set_id = 1");
            LogInAs();
            OpenCarePage();
            Assert.False(Button("Notes").IsEnabled);
            Assert.True(Button("Reports (over period)").IsEnabled);
            Assert.False(Button("Life Story").IsEnabled);
            Assert.False(Button("Body Map").IsEnabled);
            Assert.False(Button("Risk Assessments").IsEnabled);
            Assert.True(Button("Health Assessments").IsEnabled);
            Tap("Back");
            Tap("Back");
            LogOut(sync: false);
            // With Evaluations and Health Assessments set to 0, both report buttons and Health
            // Assessments become disabled.
            Db("UPDATE set_pda SET value = 0 WHERE set_id = 1 AND name IN ('Evaluations', 'Health Assessments')");
            LogInAs();
            OpenCarePage();
            Assert.False(Button("Reports (over period)").IsEnabled);
            Assert.False(Button("Report (latest)").IsEnabled);
            Assert.False(Button("Health Assessments").IsEnabled);
        }
    }
}
