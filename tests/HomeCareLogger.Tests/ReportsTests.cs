/*
 * Checks, as the seeded manager, the Carer v Client report, the call log and its report, and the
 * alarms and care tasks lists. LogIn starts the app and asserts the main menu. CreateReport opens
 * Reports, sets both dates, creates the report and asserts reportpage. ReportRows flattens each
 * report table into one string per row, which most assertions match by content or prefix. Several
 * tests change the saved areas or the server address mid-test and rely on later screens reading
 * the new value.
 */
using System;
using System.Linq;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    /// <summary>Jobs 26-29 as the seeded manager: the Carer v Client report, the call log and its report,
    /// alarms and care tasks.</summary>
    public class ReportsTests : UserTest
    {
        /// <summary>
        /// Same dd/MM/yyyy form as the report cells, so rows can be matched by prefix.
        /// </summary>
        static readonly string Today = DateTime.Today.ToString("dd/MM/yyyy");
        static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");

        void LogIn()
        {
            Start();
            LogIn("Manager", "Manager2024!");
            Assert.IsType<main>(Screen);
        }

        /// <summary>The report's cells, row by row, each row's cells joined by " | ".</summary>
        string[] ReportRows()
        {
            Pump();
            // Report tables are the grids with a black background. Children are grouped by grid
            // row, and each cell is either a Label or a StackLayout whose first child is the
            // Label.
            return All<Grid>().Where(g => g.BackgroundColor == Color.Black)
                .SelectMany(g => g.Children.GroupBy(Grid.GetRow).Select(r => string.Join(" | ", r.Select(c =>
                    PhoneHost.Screen.LabelText(c as Label ?? (Label)((StackLayout)c).Children[0]))))).ToArray();
        }

        void CreateReport(DateTime from, DateTime to)
        {
            Tap("Reports");
            SetDate(All<DatePicker>()[0], from);
            SetDate(All<DatePicker>()[1], to);
            Tap("Create");
            Pump();
            Assert.IsType<reportpage>(Screen);
        }

        [Fact]
        public void CarerVClientReportShowsWhoVisitedWhomToday()
        {
            LogIn();
            CreateReport(DateTime.Today, DateTime.Today);
            string[] rows = ReportRows();
            Assert.Contains("Carer | Client | Visits | Hours", rows);
            // 0.75 hours is one 45-minute visit. The 0.50 for Pat below is a 30-minute one.
            Assert.Contains("John Carer | Albert Jones | 1 | 0.75", rows);
            Assert.Contains(Today + " | 17:00 | 17:30 | Pat South | Edith Brown | South", rows);
            // A one-day period must include no row from the day before.
            Assert.DoesNotContain(rows, r => r.StartsWith(Yesterday));
        }

        [Fact]
        public void ReportKeepsToThePeriodAndTheSelectedAreas()
        {
            LogIn();
            CreateReport(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(-1));
            string[] rows = ReportRows();
            Assert.Contains(Yesterday + " | 09:00 | 09:30 | John Carer | Mary Smith | North", rows);
            Assert.DoesNotContain(rows, r => r.Contains(Today) || r.Contains("Edith Brown"));

            Tap("Close");
            Tap("Back");
            Tap("Areas");
            Input(() => All<Switch>()[0].IsToggled = false);   // North off, South stays on
            Tap("Save");
            CreateReport(DateTime.Today.AddDays(-1), DateTime.Today);
            rows = ReportRows();
            Assert.Contains("Pat South | Edith Brown | 1 | 0.50", rows);
            // With only South selected, no North visit or North client appears in either day.
            Assert.DoesNotContain(rows, r => r.Contains("North") || r.Contains("Mary Smith"));
        }

        [Fact]
        public void CallLogEntryIsSavedAndListedInTheReport()
        {
            LogIn();
            Tap("Call Log");
            Pump();
            // The first image opens the search; typing "edith" and tapping Select picks Edith
            // Brown.
            Tap(All<Image>()[0]);                               // magnifier by the client picker
            Type(Find<Entry>(), "edith");
            Tap("Select");
            Pick(All<Picker>()[1], "Pat South");
            Input(() => Find<TimePicker>().Time = new TimeSpan(8, 5, 0));
            Pick(All<Picker>()[2], "Missed call");
            Type(Find<Entry>(), "No carer by 08:05");
            Toggle(Find<Switch>());
            Tap("Save");
            ExpectAlert("Call Log", "Entry Saved Successfully");

            Tap("Report");
            Pump();
            // The report's client picker is the one whose first item is "All Clients". It opens on
            // the client just logged.
            Assert.Equal("Edith Brown", Find<Picker>(p => p.SelectedIndex > 0 && p.Items[0] == "All Clients").SelectedItem);
            Tap("Create");
            Assert.Contains(ReportRows(), r => r.StartsWith(Today + " 08:05 |")
                && r.EndsWith("| Edith Brown | Pat South | Missed call | Yes | No carer by 08:05 | Manager"));
        }

        [Fact]
        public void CallLogReportFiltersByAreaPeriodClientAndStaff()
        {
            LogIn();
            Tap("Call Log");
            Pump();
            Tap("Report");
            Pump();
            SetDate(All<DatePicker>()[0], DateTime.Today.AddDays(-2));
            Pick(All<Picker>()[0], "North");
            Pump();
            Assert.Equal(new[] { "All Clients", "Albert Jones", "Mary Smith" }, All<Picker>()[1].Items);
            Tap("Create");
            string[] rows = ReportRows();
            // A header and one entry: only Mary's late call matches North from two days back.
            Assert.Equal(2, rows.Length);
            Assert.Contains("| Mary Smith | John Carer | Late call | Yes | Carer arrived 40 minutes late | manager", rows[1]);

            Tap("Back");
            Pick(All<Picker>()[0], "All Areas");
            Pump();
            Pick(All<Picker>()[2], "Jane Helper");
            Tap("Create");
            // Only one row remains once Jane Helper is the chosen staff.
            Assert.Single(ReportRows());
        }

        [Fact]
        public void CallLogReport_ListsNotLoaded_CreateReportsAll()
        {
            LogIn();
            Tap("Call Log");
            Pump();
            SetServer("127.0.0.1:1");
            Tap("Report");
            Pump();
            // Both list loads fail, and each raises its own alert.
            ExpectAlert("Communications Problem", "Server not found");
            ExpectAlert("Communications Problem", "Server not found");
            SetServer(Server);
            SetDate(All<DatePicker>()[0], DateTime.Today.AddDays(-2));
            Tap("Create");
            Pump();
            Assert.IsType<calllogreportpage>(Screen);
            // The unloaded client and staff lists leave their parts of the heading blank, yet
            // Create still reports every entry.
            Assert.True(Shows("All Areas :  : "));
            Assert.Contains(ReportRows(), r => r.Contains("| Mary Smith | John Carer | Late call |"));
        }

        [Fact]
        public void AlarmsAndCareTasksOfTheAreas()
        {
            LogIn();
            Tap("Alarms / Tasks");
            Pump();
            // Items gives each screen entry a kind and text. Alarm rows give carer, client, alarm,
            // status and action, then the date.
            Assert.Contains(Items, i => i.Kind == "row" && i.Text.StartsWith("John Carer | Mary Smith | Mood - Low* | Open | Call family | " + Today + " 09:00"));
            Assert.Contains(Items, i => i.Kind == "row" && i.Text.StartsWith("Pat South | Edith Brown | Skin - Red mark* | Closed"));
            Tap("Care Tasks");
            Pump();
            var tasks = Items.Where(i => i.Kind == "row").Select(i => i.Text).ToList();
            Assert.Contains("Mary Smith | Check blood sugar | " + Today + " 12:00", tasks);
            Assert.Contains("Edith Brown | Apply skin cream | " + Today + " 17:00", tasks);
            Assert.DoesNotContain(tasks, t => !t.Contains(Today));       // none yet to come, none actioned
        }
    }
}
