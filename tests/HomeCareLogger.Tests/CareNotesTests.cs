/*
 * Tests care notes from start to save: a carer opens a rota visit (shiftinfo), goes to Care Notes
 * (carepage2), picks an evaluation, answers it on carenotes and saves. Each test then checks the
 * alert, the page that follows and the rows in care_notes and care_note_answers. Setup is varied
 * by editing seeded rows through Db before the phone is used. The cases cover a visit without a
 * service user, alarmed answers that force a note, a save-time password check, evaluations that
 * failed to load, the care-plan grid, names containing '&', the care filter, and notes opened from
 * the service user.
 */
using System;
using System.Linq;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class CareNotesTests : CareWorkTest
    {
        /// <summary>The seeded carer → My Rota → today's 09:00 visit to Mary Smith (shiftinfo).</summary>
        void OpenVisit()
        {
            LogInAs("John Carer", "Carer2024!");
            Tap("My Rota");
            Pump();
            // Only the label with a one-tap recogniser is tappable, so the filter passes over any
            // other label with the same time text.
            Tap(Find<Label>(l => l.Text == "09:00 - 09:30" && PhoneHost.Screen.Recognizer(l, 1) != null));
            Pump();
            Assert.IsType<shiftinfo>(Screen);
        }

        /// <summary>shiftinfo → Care Notes → carepage2 → an evaluation's button.</summary>
        void OpenEvaluation(string evaluation)
        {
            Tap("Care Notes");
            Pump();
            Assert.IsType<carepage2>(Screen);
            Tap(evaluation);
            Pump();
        }

        /// <summary>The answers of the client's latest note: description=answer[|note] in order.</summary>
        string[] LastAnswers() => Db(@"SELECT a.description || '=' || a.answer || CASE WHEN a.note <> '' THEN '|' || a.note ELSE '' END
            FROM care_note_answers a WHERE a.note_id = (SELECT MAX(id) FROM care_notes) ORDER BY a.rowid").Select(r => r[0]).ToArray();

        [Fact]
        public void CareNotes_AtVisit_AnswersSaved_AndShownAsLastDone()
        {
            OpenVisit();
            OpenEvaluation("Personal Care");
            Assert.IsType<carenotes>(Screen);
            // The header shows the previous note (yesterday 09:05 by Jane Helper) as the last one
            // done.
            Assert.True(Shows(DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy") + " 09:05 - Jane Helper"));
            Picker mood = Find<Picker>(p => p.Items.Contains("Happy"));
            // The mood picker starts on the previous note's answer, Content.
            Assert.Equal("Content", mood.SelectedItem);
            Pick(mood, "Happy");
            Tap("Independent");
            Type(Find<Editor>(), "Ate breakfast");
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            Assert.IsType<carepage2>(Screen);
            // LastAnswers orders by rowid, so this checks both the saved values and the order they
            // were written in.
            Assert.Equal(new[] { "Mood=Happy", "Washing=Independent", "Notes=Ate breakfast" }, LastAnswers());
            // The note is linked to plan 55, and its comment is empty because the comments page
            // was never used.
            Assert.Equal(new[] { "John Carer", "55", "" }, Db("SELECT staff, plan_id, comment FROM care_notes ORDER BY id DESC LIMIT 1")[0]);

            Tap("Personal Care");
            Pump();
            // Reopening shows the note just saved as the last done, and the picker and editor
            // reload its answers.
            Assert.True(Shows(" - John Carer"));
            Assert.Equal("Happy", Find<Picker>(p => p.Items.Contains("Happy")).SelectedItem);
            Assert.Equal("Ate breakfast", Find<Editor>().Text);
        }

        [Fact]
        public void VisitWithNoServiceUser_CareNotesAndFilter_AreUnassigned()
        {
            Start();
            // With client_id 0 on rota entry 9001, the visit opened below has no service user.
            Db("UPDATE rota_entries SET client_id = 0 WHERE id = 9001");
            OpenVisit();
            Tap("Care Notes");
            ExpectAlert("Unassigned", "This selection only works for a shift where a service user is selected");
            Tap("Care Filter");
            ExpectAlert("Unassigned", "This selection only works for a shift where a service user is selected");
            // Both refusals leave the carer on shiftinfo.
            Assert.IsType<shiftinfo>(Screen);
        }

        [Fact]
        public void AlarmedAnswers_WarnAndAskForANote_SaveWithComments_SendsThem()
        {
            OpenVisit();
            OpenEvaluation("Personal Care");
            // Answers ending in '*' are alarmed: picking one raises the Alarm alert and then opens
            // carecomments.
            Pick(Find<Picker>(p => p.Items.Contains("Happy")), "Low*");
            ExpectAlert("Alarm", "You have picked an alarmed answer you must explain this in the notes section");
            Assert.IsType<carecomments>(Screen);
            // This note is stored with the Mood answer, as 'Low*|Missing her sister' below shows.
            Type(Find<Editor>(), "Missing her sister");
            Tap("Save");
            Tap("Refused*");
            ExpectAlert("Alarm", "You have picked an alarmed answer you must explain this in the notes section");
            // This time the text typed next goes into care_notes.comment, not onto the Washing
            // answer, which is saved with no note.
            Tap("Save with Comments");
            Assert.IsType<carecomments>(Screen);
            Type(Find<Editor>(), "Family informed");
            Tap("Save");
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            // Notes=Slept well is saved even though the test never typed it, so the editor kept
            // the text it opened with.
            Assert.Equal(new[] { "Mood=Low*|Missing her sister", "Washing=Refused*", "Notes=Slept well" }, LastAnswers());
            Assert.Equal("Family informed", Db("SELECT comment FROM care_notes ORDER BY id DESC LIMIT 1")[0][0]);
        }

        [Fact]
        public void PasswordRecheck_WrongRefused_RightSaves()
        {
            Start();
            // With customer set to 'CysaVik', saving asks for the carer's password again on a
            // PasswordPopup.
            Db("UPDATE service SET customer = 'CysaVik'");
            OpenVisit();
            OpenEvaluation("Personal Care");
            Tap(ImageButton("SaveButton2.png"));
            Assert.IsType<PasswordPopup>(Screen);
            Type(Entry("Password"), "wrong");
            Tap(ImageButton("SaveButton2.png"));
            Assert.True(Shows("Password Incorrect"));
            Type(Entry("Password"), "Carer2024");
            Tap(ImageButton("SaveButton2.png"));
            // 'Carer2024' lacks the final '!', so it is refused as well and the count stays at the
            // two seeded notes.
            Assert.Equal("2", Db("SELECT COUNT(*) FROM care_notes")[0][0]);
            Type(Entry("Password"), "Carer2024!");
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            // Only the exact password 'Carer2024!' saves, adding a third note.
            Assert.Equal("3", Db("SELECT COUNT(*) FROM care_notes")[0][0]);
        }

        [Fact]
        public void CareNotes_EvaluationsNotLoaded_SaveSendsNothing()
        {
            LogInAs();
            OpenCarePage();
            // Nothing answers on loopback port 1, so loading the evaluations fails with 'Server
            // not found'.
            SetServer("127.0.0.1:1");
            Tap("Notes");
            Pump();
            ExpectAlert("Communications Problem", "Server not found");
            // The server is restored before saving, yet nothing is sent: the page stays on
            // carenotes and the count stays 2, because no evaluations were loaded.
            SetServer(Server);
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            Assert.IsType<carenotes>(Screen);
            Assert.Equal("2", Db("SELECT COUNT(*) FROM care_notes")[0][0]);
        }

        [Fact]
        public void CarePlan_FromPlanButton_ShowsGridWithHeadings()
        {
            OpenVisit();
            OpenEvaluation("Mobility/Falls");
            Assert.IsType<pccareplan>(Screen);
            var labels = All<Label>().Select(l => l.Text).ToList();
            // The plan's title carries a review date 60 days from today.
            Assert.Contains("Mobility/Falls - Review " + DateTime.Today.AddDays(60).ToString("dd/MM/yyyy"), labels);
            // The grid is read from the 'Problem' heading: four headings, then two rows of four
            // cells (Mobility, then Falls).
            int problem = labels.IndexOf("Problem");
            Assert.Equal(new[] { "Problem", "Need", "Goal", "Action", "Mobility", "Unsteady when standing", "No falls", "Walking frame within reach",
                "Falls", "Fell in the bathroom last year", "Safe bathing", "Use the bath seat" }, labels.Skip(problem).Take(12));
        }

        [Fact]
        public void ProblemsWithAmpersand_CarePlanShown_AndNoteLinkedToItsPlan()
        {
            Start();
            // Db fills @p0 and @p1 from its extra arguments. Evaluation and plan names are renamed
            // together so they still match after gaining '&'.
            Db("UPDATE evaluations SET name = @p0 WHERE id = 9", "Mobility & Falls");
            Db("UPDATE care_plans SET problem = @p0 WHERE problem = @p1", "Mobility & Falls", "Mobility/Falls");
            Db("UPDATE evaluations SET name = @p0 WHERE id = 7", "Personal & Oral Care");
            Db("UPDATE care_plans SET problem = @p0 WHERE id = 55", "Personal & Oral Care");
            OpenVisit();
            OpenEvaluation("Mobility & Falls");
            Assert.IsType<pccareplan>(Screen);
            Assert.True(Shows("Unsteady when standing"));
            Tap(ImageButton("BackButton2.png"));
            Tap("Personal & Oral Care");
            Pump();
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            // With '&' in both names, the saved note still links to plan 55.
            Assert.Equal("55", Db("SELECT plan_id FROM care_notes ORDER BY id DESC LIMIT 1")[0][0]);
        }

        [Fact]
        public void CareFilter_ItemNotUsed_IsLeftOutOfTheEvaluation()
        {
            OpenVisit();
            Tap("Care Filter");
            Pump();
            Assert.IsType<carefilter>(Screen);
            // Searching within this grid ties 'Do not use' to the 'Personal Care - Notes' row, not
            // to the first such button on the page.
            Grid notes = Find<Grid>(g => g.Children.OfType<Label>().Any(l => l.Text == "Personal Care - Notes"));
            Tap(PhoneHost.Screen.Walk(notes).OfType<Button>().First(b => b.Text == "Do not use"));
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            Assert.IsType<shiftinfo>(Screen);
            OpenEvaluation("Personal Care");
            Assert.True(Shows("Mood"));
            // Once filtered out, the Notes question and its Editor are no longer shown.
            Assert.DoesNotContain(All<Label>(), l => l.Text == "Notes");
            Assert.Empty(All<Editor>());
            Tap(ImageButton("BackButton2.png"));
            Tap(ImageButton("BackButton2.png"));
            Tap("Care Filter");
            Pump();
            notes = Find<Grid>(g => g.Children.OfType<Label>().Any(l => l.Text == "Personal Care - Notes"));
            // Reopening the filter reads the saved choice back: the row's Use button has a White
            // background.
            Assert.Equal(Color.White, PhoneHost.Screen.Walk(notes).OfType<Button>().First(b => b.Text == "Use").BackgroundColor);
        }

        [Fact]
        public void CareNotes_FromServiceUser_PickerRemembersEvaluation()
        {
            LogInAs();
            OpenCarePage();
            Tap("Notes");
            Pump();
            Picker evals = Find<Picker>(p => p.Items.Contains("Medication"));
            // Opened from the service user rather than a visit, the evaluation picker starts on
            // Personal Care.
            Assert.Equal("Personal Care", evals.SelectedItem);
            Pick(evals, "Medication");
            Pump();
            // The Medication evaluation shows no date picker and no 'Save with Comments' button.
            Assert.Empty(All<DatePicker>());
            Assert.False(Shows("Save with Comments"));
            Tap("Yes");
            Tap(ImageButton("SaveButton2.png"));
            Pump();
            ExpectAlert("Save", "Record successfully saved");
            // A Notes answer is saved even though it is empty.
            Assert.Equal(new[] { "Medication taken=Yes", "Notes=" }, LastAnswers());
            Tap("Notes");
            Pump();
            // The picker reopens on the evaluation used last.
            Assert.Equal("Medication", Find<Picker>(p => p.Items.Contains("Medication")).SelectedItem);
        }
    }
}
