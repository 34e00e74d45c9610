/*
 * Tests the manager's rota summary: a filter page, a grid with one cell per day and area plus a
 * totals line, the calls behind a cell, and one call's details. Refresh builds the filter text the
 * grid should show from the pickers' current choices and waits for it, so a grid still drawn with
 * the old filters is never read. Cells are found by their date and area fields, not by their text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    /// <summary>Issue 10, the rota summary (rotasummary, summaryrefresh, summaryitems, summaryiteminfo).</summary>
    public class SummaryTests : UserTest
    {
        static readonly DateTime Today = DateTime.Today;

        /// <summary>Log in as the manager, Main → Modify Rota → Summary: the filter page.</summary>
        void OpenSummary()
        {
            Start();
            LogIn("Manager", "Manager2024!");
            WaitUntil(() => Screen is main);
            Tap("Modify Rota");
            Tap("Summary");
            WaitUntil(() => Screen is summaryrefresh);
        }

        Picker Filter(int n) => All<Picker>()[n];

        /// <summary>Refresh on the filter page; waits for the grid drawn with those filters.</summary>
        void Refresh()
        {
            // The pickers sit on the page as pay rate, carer, client and sub area (indices 0 to
            // 3), but the heading lists sub area second, hence the index order here.
            string filters = "Pay Rate - " + Filter(0).SelectedItem + ", Sub Area - " + Filter(3).SelectedItem +
                ", Carer - " + Filter(1).SelectedItem + ", Client - " + Filter(2).SelectedItem;
            Tap("Refresh");
            WaitUntil(() => Screen is rotasummary && Shows(filters));
        }

        /// <summary>The grid cell of a day and area (0 North, 1 South).</summary>
        MySummaryLabel Cell(DateTime day, int area) => All<MySummaryLabel>().Single(l => l.dt == day && l.seg == area);

        string Totals => Label("Total Calls").Text;

        [Fact]
        public void CallsAndHoursPerDayAndArea_FiltersKeptInProperties()
        {
            OpenSummary();
            Pick(Filter(1), "Jane Helper");
            // The switch makes the cells show hours; without it, as in the other tests, they show
            // call counts.
            Toggle(Find<Switch>());
            Refresh();
            // Jane: today the end of last night's sit (8 h), lunch, an extra visit and tonight's
            // sit to midnight (2 h); tomorrow the rest of tonight's sit.
            Assert.Equal("11.00", Cell(Today, 0).Text);
            Assert.Equal("8.00", Cell(Today.AddDays(1), 0).Text);
            Assert.Equal("0.00", Cell(Today, 1).Text);
            // The totals combine both days: 11.00 + 8.00 = 19.00 hours over 5 calls.
            Assert.Equal("Total Calls (Hours) = 5 (19.00)", Totals);
            // The chosen filters are saved in Application.Current.Properties, so reopening the
            // page restores the carer and the switch.
            Assert.Equal("Jane Helper", Application.Current.Properties["SummaryEmployee"]);

            Tap("Back");
            Tap("Summary");
            WaitUntil(() => Screen is summaryrefresh);
            Assert.Equal("Jane Helper", Filter(1).SelectedItem);
            Assert.True(Find<Switch>().IsToggled);
            SetDate(All<DatePicker>()[1], Today.AddDays(28));
            Tap("Refresh");
            // Moving To 28 days on makes the period too long, so Refresh is refused with this
            // alert.
            ExpectAlert("Date Limit", "Please select a period no greater than 28 days");
        }

        [Fact]
        public void CellCalls_ThenCallDetail_WithClientAddressAndCarer()
        {
            OpenSummary();
            Refresh();
            // Double-tapping a cell lists its calls. Double-tapping a call opens its details, and
            // the test waits until the postcode has appeared.
            DoubleTap(Cell(Today, 0));
            Assert.IsType<summaryitems>(Screen);
            Assert.True(Shows("Albert Jones | John Carer | 10:00 | Standard"));
            DoubleTap((View)Items.First(i => i.Kind == "tap" && i.Text.Contains("Albert Jones | John Carer | 10:00")).Element);
            WaitUntil(() => Screen is summaryiteminfo && Shows("NT1 2BB"));
            string info = PhoneHost.Screen.LabelText(Find<Label>());
            foreach (string line in new[] { "2 Mill Lane", "Flat 3", "Northtown", "01234 567891", "John Carer", "01111 111111", "Standard" })
                Assert.Contains(line, info);
        }

        [Fact]
        public void Filters_PayRateJobFunctionAndClient_NarrowTheCalls()
        {
            OpenSummary();
            Pick(Filter(0), "Cancelled");
            Pick(Filter(3), "Seniors North");
            Refresh();
            Assert.Equal("1", Cell(Today, 0).Text);
            Assert.Equal("Total Calls (Hours) = 1 (0.30)", Totals);

            // Refresh on the grid returns to the filter page, where the filters are reset and a
            // client is chosen.
            Tap("Refresh");
            Pick(Filter(0), "All");
            Pick(Filter(3), "All");
            Pick(Filter(2), "Edith Brown");
            Refresh();
            Assert.Equal("0", Cell(Today, 0).Text);
            // Under the client filter today's area 0 cell is 0 and area 1 is 1, so that client's
            // call falls in area 1.
            Assert.Equal("1", Cell(Today, 1).Text);
        }
    }
}
