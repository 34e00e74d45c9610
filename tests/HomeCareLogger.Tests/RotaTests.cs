/*
 * Tests the carer's rota on the test phone. Each test starts the app, logs in, taps its way to a
 * screen, then checks labels, dialogs or database rows. OpenMyRota and TapImage both end with
 * Pump, so later Find and All calls see the screen after the tap has been handled. Rota() reduces
 * the screen to day headings, visit time cells and the empty-period line, in display order. Some
 * tests change seeded rows or the phone's locale before the rota is opened.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using HomeCareLogger.Tests.Harness;
using HomeCareLogger.Views;
using Xamarin.Forms;
using Xunit;

namespace HomeCareLogger.Tests
{
    public class RotaTests : UserTest
    {
        /// <summary>
        /// The default account is the seeded carer; other credentials let a test log in as a user
        /// with no employee attached.
        /// </summary>
        void OpenMyRota(string user = "john carer", string password = "Carer2024!")
        {
            Start();
            LogIn(user, password);
            Tap("My Rota");
            Pump();
        }

        /// <summary>
        /// Image buttons carry no text, so the button is matched by its FileImageSource file name.
        /// A button with any other kind of image source gives null from the cast and never matches.
        /// </summary>
        void TapImage(string file)
        {
            Tap(Find<Button>(b => (b.ImageSource as FileImageSource)?.File == file));
            Pump();
        }

        /// <summary>The day headings and the visits' time cells, in order.</summary>
        string[] Rota() => All<Label>().Select(l => l.Text)
            .Where(t => t != null && Regex.IsMatch(t, @"^\d\d:\d\d - |/\d{4}$|^No calls")).ToArray();

        [Fact]
        public void MyRota_Today_NextPrev_AndCalendarRange()
        {
            OpenMyRota();
            Assert.True(Shows("My Rota: John Carer"));
            // Headings use the long day name and day/month/year, so the expected text is built
            // from DateTime.Today with the same format string rather than fixed.
            string today = DateTime.Today.ToString("dddd dd/MM/yyyy");
            Assert.Equal(new[] { today, "09:00 - 09:30", "10:00 - 10:45", "12:00 - 12:30", "16:00 - 16:30" }, Rota());
            Assert.Equal(Color.Blue, Find<Label>(l => l.Text == "Cancelled").TextColor);

            TapImage("Next.jpg");
            Assert.Equal(new[] { DateTime.Today.AddDays(1).ToString("dddd dd/MM/yyyy"), "09:00 - 09:30", "13:00 - 13:30" }, Rota());
            Assert.Equal(Color.HotPink, Find<Label>(l => l.Text == "13:00 - 13:30").TextColor);
            TapImage("Prev.jpg");
            TapImage("Prev.jpg");
            TapImage("Prev.jpg");
            // After one Next and three Prev taps the view is at today + 1 - 3 = two days ago. That
            // day has no seeded visits, so only its heading and the empty-period line remain.
            Assert.Equal(new[] { DateTime.Today.AddDays(-2).ToString("dddd dd/MM/yyyy"), "No calls for this period" }, Rota());

            TapImage("Calendar.jpg");
            var dates = All<DatePicker>();
            SetDate(dates[0], DateTime.Today.AddDays(-1));
            SetDate(dates[1], DateTime.Today);
            Tap("Search");
            Pump();
            // Search leaves the calendar and shows the rota page again, now listing both days in
            // the range under their own headings.
            Assert.IsType<shifts>(Screen);
            Assert.Equal(new[] { DateTime.Today.AddDays(-1).ToString("dddd dd/MM/yyyy"), "09:00 - 09:30", today,
                "09:00 - 09:30", "10:00 - 10:45", "12:00 - 12:30", "16:00 - 16:30" }, Rota());
        }

        /// <summary>The date-range check: a To date before From pulls From back to it (and a From after To
        /// pushes To on), so the search never gets a reversed range.</summary>
        [Fact]
        public void Calendar_ReversedRange_IsPulledTogether()
        {
            OpenMyRota();
            TapImage("Calendar.jpg");
            var dates = All<DatePicker>();
            // Setting To three days back first drags From down to match. Setting From to tomorrow
            // then pushes To forward, so both pickers end on tomorrow.
            SetDate(dates[1], DateTime.Today.AddDays(-3));
            Assert.Equal(DateTime.Today.AddDays(-3), dates[0].Date);
            SetDate(dates[0], DateTime.Today.AddDays(1));
            Assert.Equal(DateTime.Today.AddDays(1), dates[1].Date);
            Tap("Search");
            Pump();
            Assert.Equal(DateTime.Today.AddDays(1).ToString("dddd dd/MM/yyyy"), Rota()[0]);
            // The pickers are corrected without raising any dialog.
            Assert.Empty(Phone.Dialogs);
        }

        /// <summary>An older server (version 1024) sends rows without the pay rate, to a US phone: the
        /// visits are listed, and one dated past the 12th opens its details for its own date.</summary>
        [Fact]
        public void MyRota_OlderServer_UsPhone_VisitOpensForItsDate()
        {
            // Day 20 is past 12, so this date cannot be read correctly with day and month swapped.
            DateTime day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 20);
            // The inserted visit runs 1080 to 1110 minutes after midnight: 18 × 60 = 1080 is
            // 18:00, and 1110 is 18:30.
            Db("UPDATE service SET version = 1024");
            Db("INSERT INTO rota_entries (id, day, start_min, end_min, employee_id, client_id, contract_id, group_id) VALUES (9901, @p0, 1080, 1110, 7, 101, 0, 1)",
                day.ToString("yyyy-MM-dd"));
            // Locale is phone-wide state, so the old value is kept and restored in finally even
            // when an assertion fails.
            string locale = PhoneHost.Platform.Locale;
            PhoneHost.Platform.Locale = "en-US";
            try
            {
                OpenMyRota();
                Assert.Equal(new[] { DateTime.Today.ToString("dddd dd/MM/yyyy"), "09:00 - 09:30", "10:00 - 10:45", "12:00 - 12:30", "16:00 - 16:30" }, Rota());
                TapImage("Calendar.jpg");
                // To and From both land on the one day, giving a one-day search that includes the
                // inserted visit.
                SetDate(All<DatePicker>()[1], day);
                SetDate(All<DatePicker>()[0], day);
                Tap("Search");
                Pump();
                Tap(Find<Label>(l => l.Text == "18:00 - 18:30"));
                Pump();
                Assert.IsType<shiftinfo>(Screen);
                Assert.StartsWith("CALL DETAILS\r\n" + day.ToString("dddd dd/MM/yyyy") + " 18:00 - 18:30", PhoneHost.Screen.LabelText(Label("CALL DETAILS")));
            }
            finally
            {
                PhoneHost.Platform.Locale = locale;
            }
        }

        [Fact]
        public void MyRota_UserWithoutEmployee_IsWarned()
        {
            // This account can log in but has no employee linked, so opening the rota gives a
            // warning instead of visits.
            OpenMyRota("visitor", "Visitor2024");
            ExpectAlert("Warning", "An employee name is not attached to this user");
        }

        /// <summary>The headed notes, and only the client's tasks dated today (a later one is hidden).</summary>
        [Fact]
        public void Visit_ShowsNotesAndTodaysTasks()
        {
            OpenMyRota();
            Tap(Find<Label>(l => l.Text == "09:00 - 09:30"));
            Pump();
            Assert.IsType<shiftinfo>(Screen);
            string notes = PhoneHost.Screen.LabelText(Label("CALL DETAILS"));
            // The notes label is one string with CRLF breaks: the heading, the date with the visit
            // time, a further line, then headed sections such as the key safe.
            Assert.StartsWith("CALL DETAILS\r\n" + DateTime.Today.ToString("dddd dd/MM/yyyy") + " 09:00 - 09:30\r\nCarers North - Standard\r\n", notes);
            Assert.Contains("KEY SAFE NUMBER\r\n4321\r\n", notes);
            Assert.True(Label("Daily Tasks").IsVisible);
            // Only tasks due today are listed, each with its due time. There is one Action button
            // per listed task, hence two.
            Assert.Equal(new[] { "Change dressing on left leg - due " + Day(0) + " 09:00", "Check blood sugar - due " + Day(0) + " 12:00" },
                All<Label>().Select(l => l.Text).Where(t => t != null && t.Contains(" - due ")));
            Assert.Equal(2, All<Button>().Count(b => b.Text == "Action"));
        }

        [Fact]
        public void TaskAction_ActionedAndPostponed_AreStored()
        {
            OpenMyRota();
            Tap(Find<Label>(l => l.Text == "09:00 - 09:30"));
            Pump();
            Tap(All<Button>().First(b => b.Text == "Action"));
            Assert.IsType<actioncheck>(Screen);
            Type(Entry(1), "Dressing changed");
            Tap("Save");
            Pump();
            Assert.IsType<shiftinfo>(Screen);

            Tap(All<Button>().Last(b => b.Text == "Action"));
            // With the switch on and 3 picked, the save stores a postponement of three days
            // instead of marking the task done.
            Toggle(Find<Switch>());
            Pick(Find<Picker>(), "3");
            Tap("Save");
            Pump();
            // Rows after id 801 are the two reviews just written, in save order. The first is
            // actioned, with its note and delay 1. The second stays outstanding with delay 3, and
            // its alarm is moved to today + 3. The CASE shows 'actioned' in place of the due date
            // once an alarm is done.
            Assert.Equal(new[] { new[] { "602", "702", "actioned", "1", "Dressing changed", "John Carer", "actioned" },
                    new[] { "601", "701", "outstanding", "3", "", "John Carer", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") } },
                Db(@"SELECT v.care_task_id, v.alarm_id, v.status, v.delay, v.note, v.user, CASE a.status WHEN 'actioned' THEN 'actioned' ELSE a.due END
                    FROM task_reviews v JOIN task_alarms a ON a.id = v.alarm_id WHERE v.id > 801 ORDER BY v.id"));
        }
    }
}
