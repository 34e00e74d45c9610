/*
 * Drives the risk and health assessment screens end to end through the phone host. Each test logs
 * in, opens the care page, then taps an assessment list and one of its rows to reach the tabbed
 * assessment page. It changes switches, score pickers and comments on the tabs, saves, and checks
 * the alert, the page left on screen and the rows read back with SQL. Line finds an item by its
 * label on the page as it stands, so ShowTab has to come first for items on another tab.
 */
using System.Linq;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class AssessmentTests : CareWorkTest
    {
        /// <summary>
        /// An expression-bodied property, so it reads RiskAssessments.ras afresh on each use; after
        /// a save and reopen it gives the page shown then.
        /// </summary>
        static RiskAssessments Tabs => RiskAssessments.ras;

        /// <summary>carepage → Risk / Health Assessments → the assessment tapped (the tabbed page).</summary>
        void OpenAssessment(string list, string name)
        {
            Tap(list);
            Pump();
            TapRow(name);
            Pump();
            // Fails at once if the two taps did not end on the tabbed RiskAssessmentTab, so later
            // Line calls never search the wrong page.
            Assert.IsType<RiskAssessmentTab>(Screen);
        }

        /// <summary>
        /// The index counts from 0; in these tests index 2 is the untitled third tab holding the
        /// Editor.
        /// </summary>
        void ShowTab(int i) => Input(() => Tabs.CurrentPage = Tabs.Children[i]);

        /// <summary>The list row of an item on the current tab: its switch, score picker and comment entry (if any).</summary>
        (Switch on, Picker score, Entry comment) Line(string item)
        {
            // The row is matched on Label.Text with plain equality, so the item name must be the
            // label's exact text.
            Grid row = Find<Grid>(g => g.Children.OfType<Label>().Any(l => l.Text == item));
            var views = PhoneHost.Screen.Walk(row);
            // First throws if the row has no Switch or Picker, while a missing comment Entry comes
            // back null, as the Moving and Handling test asserts.
            return (views.OfType<Switch>().First(), views.OfType<Picker>().First(), views.OfType<Entry>().FirstOrDefault());
        }

        [Fact]
        public void RiskAssessment_TabsAnswersSave_ComeBack_AndAssessmentText()
        {
            LogInAs();
            OpenCarePage();
            OpenAssessment("Risk Assessments", "Falls");
            // A null tab title becomes "" here, so the untitled third tab compares equal to the
            // last entry.
            Assert.Equal(new[] { "Environment", "Person", "" }, Tabs.Children.Select(c => c.Title ?? ""));
            var floor = Line("Floor hazards");
            Assert.True(floor.on.IsToggled);
            Assert.Equal("Medium", floor.score.SelectedItem);
            Assert.Equal("Rug in hall", floor.comment.Text);
            Pick(floor.score, "High");
            Type(floor.comment, "Loose rug");
            ShowTab(1);
            var falls = Line("History of falls");
            Assert.False(falls.on.IsToggled);
            Pick(falls.score, "One");
            // Picking a score on an item whose switch was off turns the switch on.
            Assert.True(falls.on.IsToggled);
            Toggle(Line("Walking aid").on);
            ShowTab(2);
            Assert.Equal("Reviewed with family", Find<Editor>().Text);
            Type(Find<Editor>(), "Reviewed with Mary");
            Tap("Save");
            Pump();
            ExpectAlert("Review", "Record Saved Successfully");
            Assert.IsType<RiskAssessmentList>(Screen);
            // Rows come back in insert order: section 5 holds the first tab's items and section 6
            // the second's. The untouched Lighting item is saved too, and an item with no comment
            // stores an empty one.
            Assert.Equal(new[] { "5|Floor hazards|High|Loose rug", "5|Lighting|Adequate|", "6|History of falls|One|", "6|Walking aid|Frame|" },
                Db("SELECT section_id || '|' || item || '|' || score || '|' || comment FROM assessment_record_items WHERE client_id = 101 AND assessment_id = 21 ORDER BY rowid").Select(r => r[0]));
            // The record row keeps the logged-in staff name and the Editor's text as its comment.
            Assert.Equal(new[] { "Manager", "Reviewed with Mary" }, Db("SELECT staff, comment FROM assessment_records WHERE client_id = 101 AND assessment_id = 21")[0]);

            // The save left the list on screen, so the same row reopens the saved answers.
            TapRow("Falls");
            Pump();
            Assert.Equal("High", Line("Floor hazards").score.SelectedItem);
            ShowTab(1);
            Assert.True(Line("Walking aid").on.IsToggled);
            Tap("Assessment");
            Pump();
            Assert.IsType<AssessmentText>(Screen);
            // Each heading and its text are joined with CRLF, and each of the four sections ends
            // with a blank line.
            Assert.Equal("Hazard\r\nTrips on the hall rug and the step to the kitchen\r\n\r\nWho is at risk\r\nMary, and carers helping her walk\r\n\r\n" +
                "Existing controls\r\nWalking frame; night light in the hall\r\n\r\nFurther action\r\nAsk the family to remove the hall rug\r\n\r\n",
                PhoneHost.Screen.LabelText(Label("Hazard")));
        }

        [Fact]
        public void RiskAssessment_ProblemWithAmpersand_GetsItsWording()
        {
            Start();
            // The assessment name and the client's wording problem are both given an ampersand
            // before login; the enabled button and the hazard text below show the wording is still
            // found.
            Db("UPDATE assessments SET name = @p0 WHERE id = 21", "Falls & Trips");
            Db("UPDATE assessment_wording SET problem = @p0 WHERE client_id = 101", "Falls & Trips");
            LogInAs();
            OpenCarePage();
            OpenAssessment("Risk Assessments", "Falls & Trips");
            Assert.True(Button("Assessment").IsEnabled);
            Tap("Assessment");
            Pump();
            Assert.Contains("Trips on the hall rug", PhoneHost.Screen.LabelText(Label("Hazard")));
        }

        [Fact]
        public void HealthAssessment_SaveAndReopen()
        {
            LogInAs();
            OpenCarePage();
            OpenAssessment("Health Assessments", "Nutrition");
            // Health assessments are expected to have no Assessment button.
            Assert.DoesNotContain(All<Button>(), b => b.Text == "Assessment");
            var appetite = Line("Appetite");
            Pick(appetite.score, "Poor");
            Type(appetite.comment, "Only ate half");
            Tap("Save");
            Pump();
            ExpectAlert("Review", "Record Saved Successfully");
            TapRow("Nutrition");
            Pump();
            appetite = Line("Appetite");
            Assert.True(appetite.on.IsToggled);
            Assert.Equal("Poor", appetite.score.SelectedItem);
            Assert.Equal("Only ate half", appetite.comment.Text);
        }

        [Fact]
        public void SaveWhileServerStopped_IsHeld_ThenSendNowSendsIt()
        {
            LogInAs();
            OpenCarePage();
            OpenAssessment("Health Assessments", "Nutrition");
            Pick(Line("Appetite").score, "Good");
            // The test expects this address to refuse the save, so the record is held on the
            // phone.
            SetServer("127.0.0.1:1");
            Tap("Save");
            Pump();
            ExpectAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page");
            Assert.Empty(Db("SELECT * FROM assessment_records WHERE assessment_id = 31"));
            SetServer(Server);
            // Three Back taps, then a logout without syncing, so the held record is still waiting
            // for Send Now.
            Tap("Back");
            Tap("Back");
            Tap("Back");
            LogOut(sync: false);
            Assert.True(Button("Send Now").IsEnabled);
            Tap("Send Now");
            Pump();
            ExpectAlert("Success", "All your clocked visits have been uploaded successfully to your rota.");
            Assert.Equal("Good", Db("SELECT score FROM assessment_record_items WHERE client_id = 101 AND assessment_id = 31")[0][0]);
            // Once everything held has been sent, Send Now is disabled again.
            Assert.False(Button("Send Now").IsEnabled);
        }

        [Fact]
        public void SectionText_GivesChoicesAndColours_NoWordingDisablesAssessment()
        {
            LogInAs();
            OpenCarePage();
            OpenAssessment("Risk Assessments", "Moving and Handling");
            var bed = Line("Bed to chair");
            Assert.Equal(new[] { "Independent", "One carer", "Two carers" }, bed.score.Items);
            Pick(bed.score, "Two carers");
            // A Two carers score turns the picker text red.
            Assert.Equal(Color.Red, bed.score.TextColor);
            Assert.Null(bed.comment);
            Assert.Equal(new[] { "No", "Yes" }, Line("Hoist needed").score.Items);
            // The Assessment button is expected to be disabled here, unlike Falls, whose wording
            // the client has.
            Assert.False(Button("Assessment").IsEnabled);
        }
    }
}
