/*
 * Walks a manager through the Modify Rota grids (Carer Day, Client Day and Client / Carer) against
 * a seeded day. It checks the exceptions each grid shows and the actions taken from them. Login,
 * CarerDay and ClientCarer do the navigation. Rota waits until rotaspread.m_rs has drawn a fresh
 * grid, and Updates records the current grid before an action so the wait sees the redraw. Grid
 * cells are MyLabel instances whose private fields (seg, Tags, calltype, employeeid, dt) are read
 * by reflection through F. Slot turns a clock time into the quarter-hour index that seg holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    /// <summary>Issue 9, the manager's rota grids (rotaspread and its pages) against the seeded day:
    /// Albert's morning call short by one (10:00), Mary's lunch over-allocated (12:00, John and Jane),
    /// Jane's extra visit to Albert (14:00), cancelled tea calls (16:00), Pat excluded from Edith
    /// (17:00), and Jane's night sits 22:00-08:00.</summary>
    public class ManagerRotaTests : UserTest
    {
        /// <summary>
        /// Read once, so every date cell in a test is compared against the same day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        // ---- journeys ----

        void Login(string user = "Manager", string password = "Manager2024!")
        {
            Start();
            LogIn(user, password);
            WaitUntil(() => Screen is main);
        }

        /// <summary>Main → Modify Rota → Carer Day → Refresh.</summary>
        rotaspread CarerDay(string user = "Manager", string password = "Manager2024!")
        {
            Login(user, password);
            Tap("Modify Rota");
            Tap("Carer Day");
            Tap("Refresh");
            return Rota();
        }

        /// <summary>Main → Modify Rota (from a date) → Client / Carer, with a client and carer → Refresh.</summary>
        rotaspread ClientCarer(string client, string carer, DateTime? from = null)
        {
            Login();
            Tap("Modify Rota");
            if (from != null) SetDate(Find<DatePicker>(), from.Value);
            Tap("Client / Carer");
            WaitUntil(() => Screen is setdates);
            // Client items carry a count after the name, for example "Albert Jones (19)", so the
            // item is matched by its leading name.
            Pick(All<Picker>()[0], All<Picker>()[0].Items.First(i => i.StartsWith(client)));
            Pick(All<Picker>()[1], carer);
            Tap("Refresh");
            return Rota();
        }

        /// <summary>The grid the page shows now (its first StackLayout once drawn).</summary>
        static object Grid => ((Grid)F(rotaspread.m_rs, "viewInner2")).Children.FirstOrDefault();

        /// <summary>Waits for the rota page with a grid drawn after the one given.</summary>
        rotaspread Rota(object before = null)
        {
            // The grid must be a StackLayout, a different object from the one passed in, and not
            // covered by "Updating...". Without the last check a half-finished refresh could be
            // read.
            WaitUntil(() => Screen is rotaspread && Grid is StackLayout && Grid != before && !Shows("Updating..."));
            return (rotaspread)Screen;
        }

        /// <summary>An action that sends a rota change: waits for the redrawn grid.</summary>
        void Updates(Action action)
        {
            // Taken before the action. Otherwise Rota could return at once on the grid that was
            // already drawn.
            object before = Grid;
            action();
            Rota(before);
        }

        // ---- the grid cells (MyLabel) and their tags ----

        static object F(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        /// <summary>
        /// MyLabel is matched by type name because the type is not referenced directly.
        /// </summary>
        List<Label> Cells(Func<Label, bool> match) => All<Label>().Where(l => l.GetType().Name == "MyLabel" && match(l)).ToList();
        static int Seg(Label l) => (int)F(l, "seg");
        static List<RotaException> Tags(Label l) => (List<RotaException>)F(l, "Tags");
        static bool HasTag(Label l, string text) => Tags(l).Any(t => t.message.Contains(text));
        /// <summary>
        /// Four slots per hour, with integer division on the minutes. Slot(10) is 40, Slot(18, 15)
        /// is 73 and Slot(23, 45) is 95, the day's last slot.
        /// </summary>
        static int Slot(int hour, int minute = 0) => hour * 4 + minute / 15;

        /// <summary>A job-function (exception) row cell with a tag that says so.</summary>
        Label ExceptionCell(int seg, string text) => Cells(l => Seg(l) == seg && (int)F(l, "calltype") == -1 && HasTag(l, text)).First();
        /// <summary>A carer row cell of the Carer Day grid.</summary>
        Label CarerCell(int employee, int seg) => Cells(l => Seg(l) == seg && (int)F(l, "employeeid") == employee).First();
        /// <summary>A Client / Carer grid cell of a day, the last (the carer row) when several match.</summary>
        Label DayCell(DateTime day, int seg, Func<Label, bool> match) => Cells(l => Seg(l) == seg && (DateTime)F(l, "dt") == day && match(l)).Last();

        /// <summary>In the open tag list (actionselect), the button beside the tag that says so.</summary>
        void ChooseTag(string text) => Tap(Find<Button>(b => b.GetType().Name == "MyButton" && ((string)F(b, "szTag")).Contains(text)));

        string Exceptions => Label("Exceptions: ").Text;

        /// <summary>The system back button on the open dialog: it pops, and the task its caller awaits
        /// is released (the dialog's flag or result is set).</summary>
        void BackOut(string field, object released)
        {
            // The dialog is captured before Back, because Screen changes to the rota page once it
            // pops.
            Page dialog = Screen;
            Back();
            WaitUntil(() => Screen is rotaspread);
            Assert.Equal(released, F(dialog, field));
        }

        // ---- jobs ----

        [Fact]
        public void CarerDay_RefreshPage_DrawsCarersByJobFunction_WithEachExceptionKind()
        {
            Login();
            Tap("Modify Rota");
            Tap("Carer Day");
            // Sets the grid's start to 08:00 inside Input so the change is made as user input. The
            // switch and Zoom In follow before the grid is awaited.
            Input(() => All<TimePicker>()[0].Time = new TimeSpan(8, 0, 0));
            Toggle(Find<Switch>());
            Tap("Zoom In");
            rotaspread rs = Rota();

            Assert.Equal("08:00", All<Label>().First(l => System.Text.RegularExpressions.Regex.IsMatch(l.Text ?? "", @"^\d\d:\d\d$")).Text);
            Assert.Equal("30", Application.Current.Properties["RotaSize"]);
            string[] names = { "Carers North", "Jane Helper", "John Carer", "Carers South", "Pat South", "Seniors North", "Sam Senior" };
            // Each job function heading is followed by its carers in this order.
            Assert.Equal(names, All<Label>().Select(l => l.Text).Where(names.Contains));
            // Seven is the sum of the totals checked in ExceptionTotals_CountEachKindOnce: 1 + 1 +
            // 2 + 1 + 2.
            Assert.Equal("Exceptions: 7", Exceptions);
            Assert.Equal(Color.Red, ExceptionCell(Slot(10), "Under allocation: Albert Jones").BackgroundColor);
            Assert.Equal(Color.Orange, ExceptionCell(Slot(12), "Over allocation: Mary Smith").BackgroundColor);
            Assert.Equal(Color.Salmon, ExceptionCell(Slot(14), "Extra allocation: Albert Jones").BackgroundColor);
            Assert.Equal(Color.Yellow, ExceptionCell(Slot(16), "Cancelled Calls: Albert Jones\r\n16:00 - 16:30, Sam Senior").BackgroundColor);
            Assert.Equal(Color.Purple, ExceptionCell(Slot(17), "Unacceptable Placement: Edith Brown").BackgroundColor);
        }

        [Fact]
        public void ClientCarer_SevenDays_ThenSetdatesRange_SearchAnd28DayLimit()
        {
            ClientCarer("Albert", "Jane Helper");
            // Client / Carer shows seven days by default, so the last header is today plus six.
            Assert.True(Shows(Today.AddDays(6).ToString("ddd dd/MM") + ", Jane Helper"));

            // On the rota page the Refresh button returns to setdates, where the range and client
            // can be changed.
            Tap(Find<Button>(b => b.Text == "Refresh"));
            Assert.IsType<setdates>(Screen);
            Tap(All<Image>()[0]);
            Type(Find<Entry>(), "edi");
            Tap("Select");
            // An end date 28 days ahead is refused. Today plus one is then accepted and shows
            // exactly two days.
            SetDate(All<DatePicker>()[1], Today.AddDays(28));
            Tap("Refresh");
            ExpectAlert("Date Limit", "Please select a period no greater than 28 days");
            SetDate(All<DatePicker>()[1], Today.AddDays(1));
            Updates(() => Tap("Refresh"));
            Assert.True(Shows(Today.AddDays(1).ToString("ddd dd/MM") + ", Edith Brown"));
            Assert.False(Shows(Today.AddDays(2).ToString("ddd dd/MM")));
        }

        [Fact]
        public void ClientDay_ShowsEachClientsContractsAgainstTheirCarers()
        {
            Login();
            Tap("Modify Rota");
            Tap("Client Day");
            Tap("Refresh");
            Rota();
            // Client Day tags Albert's 10:00 contract with the required and actual carer counts.
            // The 2 against 1 turns the cell red.
            Label albert = Cells(l => Seg(l) == Slot(10) && HasTag(l, "Albert Jones") && HasTag(l, "Required Number: 2, Actual Number: 1")).First();
            Assert.Equal(Color.Red, albert.BackgroundColor);
            Assert.Equal(new[] { "Jane Helper", "John Carer", "Pat South", "Sam Senior" }, Find<Picker>().Items);
        }

        [Fact]
        public void CallPopup_OnDoubleTap_ThenEdit_OpensManualEntry()
        {
            CarerDay();
            // Employee 7 is John Carer, as the Edit page and the reallocation messages confirm.
            // Employee 8 is Jane Helper.
            DoubleTap(CarerCell(7, Slot(9)));
            Assert.IsType<Popup<string>>(Screen);
            Assert.True(Shows("Mary Smith - 01234 567890"));
            Tap("Edit");
            Assert.True(Shows("Manual Entry of Mary Smith 09:00 - 09:30"));
            Assert.True(Shows("John Carer"));
            Tap("Back");
            Tap(Find<Button>(b => b.Text == "Refresh"));
            Updates(() => Tap("Refresh"));
            Assert.Equal("Exceptions: 7", Exceptions);
            // The grid was drawn twice; a sideways scroll of it still moves the time header once.
            var body = (ScrollView)F(rotaspread.m_rs, "scrollInner2");
            int headerScrolls = 0;
            ((IScrollViewController)F(rotaspread.m_rs, "scrollInner3")).ScrollToRequested += (s, e) => headerScrolls++;
            Input(() => ((IScrollViewController)body).SetScrolledPosition(100, 0));
            // Exactly one notification is expected for one scroll, even though the grid was drawn
            // twice.
            Assert.Equal(1, headerScrolls);
        }

        [Fact]
        public void ExceptionRow_Allocate_ThenDoubleTapOnACarer_StoresTheVisit()
        {
            CarerDay();
            DoubleTap(ExceptionCell(Slot(10), "Under allocation: Albert Jones"));
            ChooseTag("Under allocation: Albert Jones");
            Answer("Allocate");
            Assert.True(Shows("Double tap on correct segment to place shift"));
            // After Allocate the grid waits for a carer cell. Double tapping Jane's 10:00 cell
            // produces the confirmation shown below.
            DoubleTap(CarerCell(8, Slot(10)));
            Assert.True(Shows("Schedule the contract at 10:00 to Jane Helper at 10:00"));
            Updates(() => Tap("Yes"));
            // Filling the under-allocation removes one exception, so the count goes from 7 to 6.
            Assert.Equal("Exceptions: 6", Exceptions);
            Assert.True(HasTag(CarerCell(8, Slot(10)), "Albert Jones"));
        }

        [Fact]
        public void ExceptionRow_Reallocate_MovesTheExtraVisitToAnotherCarer()
        {
            CarerDay();
            DoubleTap(ExceptionCell(Slot(14), "Extra allocation: Albert Jones"));
            ChooseTag("Extra allocation: Albert Jones");
            Answer("Reallocate");
            DoubleTap(CarerCell(7, Slot(15)));
            Assert.True(Shows("Move the call at 14:00 currently covered by Jane Helper to John Carer at 15:00"));
            Updates(() => Tap("Yes"));
            Assert.True(HasTag(CarerCell(7, Slot(15)), "Albert Jones"));
            // The move clears Jane's 14:00 cell as well as filling John's 15:00 cell.
            Assert.Empty(Tags(CarerCell(8, Slot(14))));
        }

        [Fact]
        public void ExceptionRow_Unallocate_RemovesOneOfTheOverAllocatedCarers()
        {
            CarerDay();
            DoubleTap(ExceptionCell(Slot(12), "Over allocation: Mary Smith"));
            // Of the two carers on Mary's over-allocated lunch, Jane's tag is chosen, so only
            // John's visit stays.
            ChooseTag("Jane Helper");
            Updates(() => Answer("Unallocate"));
            Assert.Equal("Exceptions: 6", Exceptions);
            Assert.Empty(Tags(CarerCell(8, Slot(12))));
            Assert.True(HasTag(CarerCell(7, Slot(12)), "Mary Smith"));
        }

        /// <summary>Client / Carer (Mary, Jane): double tap Jane's 12:00 visit and take an action on it.</summary>
        void VisitAction(string action, bool open = true)
        {
            if (open) ClientCarer("Mary", "Jane Helper");
            // 9201 is the seeded id of Jane's 12:00 visit to Mary. It picks her carer-row cell.
            DoubleTap(DayCell(Today, Slot(12), l => Tags(l).Any(t => t.rotaid == 9201)));
            ChooseTag("Jane Helper");
            Answer(action);
        }

        RotaException JanesLunch() => Tags(DayCell(Today, Slot(12), l => true)).First(t => t.rotaid == 9201);

        [Fact]
        public void Visit_Cancel_WithRotaMessage()
        {
            VisitAction("Cancel");
            // Close leaves the cancel choice without changing the visit, and the rota page stays.
            Answer("Close");
            Pump();
            Assert.IsType<rotaspread>(Screen);
            VisitAction("Cancel", false);
            Answer("Cancelled (Chargeable)");
            WaitUntil(() => Screen is messageinput);
            Type(Find<Editor>(), "In hospital");
            Updates(() => Tap("Save"));
            // The message typed on messageinput goes to the start of the visit's notes, and the
            // cancel status goes into its tag message.
            Assert.StartsWith("In hospital", JanesLunch().notes);
            Assert.Contains("Cancelled (Chargeable)", JanesLunch().message);
        }

        [Fact]
        public void Visit_AddRotaMessage()
        {
            VisitAction("Add Rota Message");
            WaitUntil(() => Screen is messageinput);
            // Backing out of messageinput must set its closed flag, so the awaiting action
            // finishes.
            BackOut("closed", true);
            VisitAction("Add Rota Message", false);
            WaitUntil(() => Screen is messageinput);
            Type(Find<Editor>(), "Bring the key");
            Updates(() => Tap("Save"));
            Assert.StartsWith("Bring the key", JanesLunch().notes);
        }

        [Fact]
        public void Contract_AllocateToAnEndDate_ThenAllDisplayed()
        {
            ClientCarer("Albert", "Sam Senior");
            string Shortfall() => All<Picker>()[0].SelectedItem.ToString();
            // The client picker shows Albert's shortfall in brackets.
            Assert.Equal("Albert Jones (19)", Shortfall());
            Func<Label, bool> teaCall = l => HasTag(l, "Tea call");

            DoubleTap(DayCell(Today.AddDays(1), Slot(16), teaCall));
            ChooseTag("Tea call");
            Answer("Allocate calls of this contract type up to a selected end date");
            WaitUntil(() => Screen is selectenddate);
            BackOut("m_bLeave", true);
            DoubleTap(DayCell(Today.AddDays(1), Slot(16), teaCall));
            ChooseTag("Tea call");
            Answer("Allocate calls of this contract type up to a selected end date");
            WaitUntil(() => Screen is selectenddate);
            // Cancel on selectenddate allocates nothing, so the shortfall is still 19.
            Tap("Cancel");
            Pump();
            Assert.Equal("Albert Jones (19)", Shortfall());
            DoubleTap(DayCell(Today.AddDays(1), Slot(16), teaCall));
            ChooseTag("Tea call");
            Answer("Allocate calls of this contract type up to a selected end date");
            WaitUntil(() => Screen is selectenddate);
            SetDate(All<DatePicker>()[1], Today.AddDays(2));
            Updates(() => Tap("Allocate"));
            // Allocating to today plus two covers the tea calls of tomorrow and the day after, so
            // 19 falls by 2 to 17.
            Assert.Equal("Albert Jones (17)", Shortfall());

            DoubleTap(DayCell(Today.AddDays(3), Slot(16), teaCall));
            ChooseTag("Tea call");
            Answer("Allocate all displayed calls of this contract type");
            // After "all displayed" is chosen, a double tap on a cell asks for confirmation.
            // Backing out of that question records "No".
            DoubleTap(DayCell(Today.AddDays(3), Slot(16), l => true));
            BackOut("m_out", "No");
            DoubleTap(DayCell(Today.AddDays(3), Slot(16), l => true));
            Updates(() => Tap("Yes"));
            // The displayed week runs to today plus six, so days three to six add four tea calls
            // and 17 falls to 13.
            Assert.Equal("Albert Jones (13)", Shortfall());
        }

        [Fact]
        public void EmptyCell_AddAbsence()
        {
            ClientCarer("Mary", "Jane Helper");
            // A white cell has nothing booked.
            DoubleTap(DayCell(Today.AddDays(1), Slot(18), l => l.BackgroundColor == Color.White));
            Answer("Absence, training or unavailability");
            WaitUntil(() => Screen is absence);
            BackOut("m_bOut", true);
            DoubleTap(DayCell(Today.AddDays(1), Slot(18), l => l.BackgroundColor == Color.White));
            Answer("Absence, training or unavailability");
            WaitUntil(() => Screen is absence);
            Pick(Find<Picker>(), "Holiday");
            // The absence ends at 20:00, so the 19:00 slot of that day is tagged Holiday.
            Input(() => All<TimePicker>()[1].Time = new TimeSpan(20, 0, 0));
            Updates(() => Tap("Save"));
            Assert.True(HasTag(DayCell(Today.AddDays(1), Slot(19), l => true), "Holiday"));
        }

        [Fact]
        public void EmptyCell_AddOneOffCall()
        {
            ClientCarer("Mary", "Jane Helper");
            DoubleTap(DayCell(Today.AddDays(1), Slot(18), l => l.BackgroundColor == Color.White));
            Answer("Add one off call");
            WaitUntil(() => Screen is noncontractcall);
            Input(() => All<TimePicker>()[1].Time = new TimeSpan(18, 30, 0));
            Type(Find<Entry>(), "Shopping");
            Updates(() => Tap("Save"));
            // Single asserts that the 18:15 cell holds only the new call.
            RotaException call = Tags(DayCell(Today.AddDays(1), Slot(18, 15), l => true)).Single();
            Assert.StartsWith("Shopping\r\nCarer Leaving: Not required", call.notes);

            // Its rota message: the leaving carer not required, an arriving carer; then opened again.
            Func<Label, bool> shopping = l => Tags(l).Any(t => t.rotaid == call.rotaid);
            // The first pass adds an arriving carer; the second reopens the message and saves it
            // unchanged. The editor shows only the typed text both times, not the carer lines.
            for (int n = 0; n < 2; n++)
            {
                DoubleTap(DayCell(Today.AddDays(1), Slot(18, 15), shopping));
                ChooseTag("Shopping");
                Answer("Add Rota Message");
                WaitUntil(() => Screen is messageinput);
                if (n == 0)
                {
                    foreach (Button plus in All<Button>().Where(b => b.Text == "+").ToList()) Tap(plus);
                    Pick(All<Picker>()[1], "John Carer");
                }
                Assert.Equal("Shopping", Find<Editor>().Text);
                Updates(() => Tap("Save"));
            }
            string notes = Tags(DayCell(Today.AddDays(1), Slot(18, 15), shopping)).Single(t => t.rotaid == call.rotaid).notes;
            // Split giving two parts means "Carer Arriving" appears once, so saving again did not
            // repeat it.
            Assert.Equal(2, notes.Split("Carer Arriving").Length);
            Assert.EndsWith("\r\nCarer Arriving: John Carer", notes);

            // A visit that ends at midnight.
            DoubleTap(DayCell(Today.AddDays(1), Slot(23), l => l.BackgroundColor == Color.White));
            Answer("Add one off call");
            WaitUntil(() => Screen is noncontractcall);
            // An end time of zero is midnight. The call must reach the 23:45 slot, the last of the
            // day.
            Input(() => All<TimePicker>()[1].Time = TimeSpan.Zero);
            Updates(() => Tap("Save"));
            Assert.NotEmpty(Tags(DayCell(Today.AddDays(1), Slot(23, 45), l => true)));
        }

        [Fact]
        public void ReadOnlyCarer_SeesTheGrid_ButTapsChangeNothing()
        {
            CarerDay("John Carer", "Carer2024!");
            // The same grid read by John Carer shows six exceptions, and his double taps open
            // nothing.
            Assert.Equal("Exceptions: 6", Exceptions);
            DoubleTap(ExceptionCell(Slot(10), "Under allocation: Albert Jones"));
            DoubleTap(CarerCell(7, Slot(9)));
            Assert.IsType<rotaspread>(Screen);
        }

        // ---- rules ----

        [Fact]
        public void GetStructures_ReadsTheServersDocument_ShortfallsAndCarersInOrder()
        {
            rotaspread rs = CarerDay();
            // Each client carries a shortfall count, and carers are listed by name.
            Assert.Equal(new[] { "Albert Jones (1)", "Edith Brown (0)", "Mary Smith (0)" }, ((Picker)F(rs, "cbClients")).Items);
            List<object> ler = List(rs, "ler");
            Assert.Equal(new[] { "Jane Helper", "John Carer", "Pat South", "Sam Senior" }, ler.Select(e => F(e, "szEmployee")));
            // ler[3] is Sam Senior. Exactly one of his entries is not a call, and its client field
            // reads Training.
            object training = List(ler[3], "cc").Single(c => (string)F(c, "szType") != "Call");
            Assert.Equal("Training", F(training, "szClient"));
        }

        static List<object> List(object o, string field) => ((System.Collections.IEnumerable)F(o, field)).Cast<object>().ToList();

        [Fact]
        public void ExceptionTotals_CountEachKindOnce()
        {
            rotaspread rs = CarerDay();
            Assert.Equal(new[] { 1, 1, 2, 1, 2 },
                new[] { "nUnderTot", "nOverTot", "nExtraTot", "nUnacceptTot", "nCancelledTot" }.Select(f => (int)F(rs, f)));
        }

        [Fact]
        public void OvernightVisit_HalvesShareTheirClockings()
        {
            // The range starts yesterday so both halves of the overnight sit, 22:00 to 08:00, are
            // on screen. Id 9203 picks the half in today's first slot.
            ClientCarer("Mary", "Jane Helper", Today.AddDays(-1));
            RotaException after = Tags(DayCell(Today, Slot(0), l => true)).Single(t => t.rotaid == 9203);
            string text = string.Concat(after.szDisplayText.Spans.Select(s => s.Text));
            Assert.Contains(Today.AddDays(-1).ToString("dd/MM") + " 22:00 - " + Today.ToString("dd/MM") + " 08:00", text);
            // The half after midnight still shows the clocking time of the half before it.
            Assert.Contains("22:03", text);
        }

        [Fact]
        public void Reallocate_OntoABusyCarer_ShowsTheServersClashMessage()
        {
            CarerDay();
            DoubleTap(ExceptionCell(Slot(14), "Extra allocation: Albert Jones"));
            ChooseTag("Extra allocation: Albert Jones");
            Answer("Reallocate");
            DoubleTap(CarerCell(7, Slot(10)));
            Tap("Yes");
            // The server refuses the move because John already has a 10:00 call. Jane's 14:00
            // visit stays where it was.
            ExpectAlert("Information", "Shift Clash: John Carer already has a call at Albert Jones from 10:00 to 10:45");
            Assert.True(HasTag(CarerCell(8, Slot(14)), "Albert Jones"));
        }
    }
}
