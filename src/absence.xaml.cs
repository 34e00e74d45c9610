/*
 * Records an absence for one employee at one rota slot. Show builds the page, sets its date and
 * time pickers from the slot index, pushes it and returns a task that ends once the page sets
 * m_bOut. Save checks the chosen times, then sends the absence type, times, repeat settings and
 * the values given to Show to the server function MultiAddAbsenceFromTo, each value passed through
 * App.Encrypt. The absence types come from rotaspread.absences, and the callbacks for the server
 * call come from rotaspread.m_rs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using ZXing.Mobile;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class absence : ContentPage
    {
        /// <summary>
        /// Save and Cancel both set this after popping the page; the task from Show loops until it
        /// is true, so any new way out of the page must set it too.
        /// </summary>
        public bool m_bOut = false;
        public string m_szFrom;
        public string m_szTo;
        public string m_szSavedAreas;
        public string m_empID;
        public string m_emp;
        /// <summary>
        /// Slot index of the chosen cell, where each slot is a quarter hour, so slot 37 is 9:15.
        /// </summary>
        public int    m_at;
        public absence()
        {
            InitializeComponent();
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            cbEvery.Items.Add("Day");
            cbEvery.Items.Add("Week");
            cbEvery.Items.Add("2 Weeks");
            cbEvery.Items.Add("3 Weeks");
            cbEvery.Items.Add("4 Weeks");
            cbEvery.SelectedIndex = 0;
            // The repeat fields stay disabled until the repeat switch is turned on, which Toggled
            // handles.
            cbEvery.IsEnabled = false;
            DateUntil.IsEnabled = false;

            int n = 0;
            foreach ( string sz in rotaspread.absences )
            {
                cbAbsence.Items.Add(sz);
                // Only the first type is selected, so SelectedIndex is 0 when the list has
                // entries; an empty list leaves it at -1, and Save then sends nothing.
                if (n == 0)
                    cbAbsence.SelectedIndex = n;
                n++;
            }
        }

        public static Task<string> Show(Page parent, string empID, string emp, int at, string szDate, string szFrom, string szTo, string szSavedAreas)
        {
            var asel = new absence();
            asel.DateFrom.Date = DateTime.Parse(szDate);
            asel.DateUntil.Date = DateTime.Parse(szDate);
            asel.m_szFrom = szFrom;
            asel.m_szTo = szTo;
            asel.m_szSavedAreas = szSavedAreas;
            asel.m_empID = empID;
            asel.m_emp = emp;
            asel.m_at = at;
            // Hours are at/4 and minutes are the remainder times 15, so at=37 gives 9:15.
            asel.FromTime.Time = new TimeSpan((at / 4), (at-((at / 4)*4))*15, 0);
            int n1 = at / 4;
            // The To time is one slot later: at=37 gives 9:30, and at=39 gives TimeSpan(9,60,0),
            // which is 10:00.
            int n2 = (at - ((at / 4) * 4)) * 15 + 15;
            // For the last slot, at=95, 23*60+60 is 1500, so To becomes 0:00, which Save reads as
            // midnight at the end of the day.
            if ((at/4*60 + n2) > 1439)
            {
                n1 = 0;
                n2 = 0;
            }
            asel.ToTime.Time = new TimeSpan(n1, n2, 0);
            parent.Navigation.PushAsync(asel);
            // The returned task polls m_bOut every 200 ms until Save, Cancel or the back button sets
            // it, so a caller awaiting Show resumes after the page is closed. It always yields an
            // empty string.
            return Task.Run(() =>
               {
                   while (!asel.m_bOut)
                       Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();

                   return "";
               });
        }

        private void Toggled(object sender, EventArgs e)
        {
            Switch s = (Switch)sender;
            if ( s.IsToggled )
            {
                cbEvery.IsEnabled = true;
                DateUntil.IsEnabled = true;
            }
            else
            {
                cbEvery.IsEnabled = false;
                DateUntil.IsEnabled = false;
            }
        }
        private void Save_Tapped(Object sender, EventArgs e)
        {
            TimeSpan to = ToTime.Time;
            TimeSpan end = ToTime.Time;
            // A To time of 0:00 means the end of the day: to becomes 24 hours for the length
            // check, and end becomes 23:59 for the value sent.
            if ( to.TotalMinutes == 0 )
            {
                to = new TimeSpan(1, 0, 0, 0);
                end = new TimeSpan(0, 23, 59, 0);
            }
            // For example, From 23:50 to To 0:00 gives 1440-1430=10 minutes, so it is rejected.
            if ( ( to - FromTime.Time ).TotalMinutes < 15 )
            {
                DisplayAlert("Minimum Time Period", "Absence too short a length to show on the rota. Extend the 'To' time and then 'Save'", "OK");
                return;
            }
            // Only the minutes are checked, so 9:07 is rejected; seconds are not checked.
            if ( ( ToTime.Time.Minutes / 5 ) * 5 != ToTime.Time.Minutes )
            {
                DisplayAlert("Time Period", "Times must be multiples of 5 minutes", "OK");
                return;
            }
            if ((FromTime.Time.Minutes / 5) * 5 != FromTime.Time.Minutes)
            {
                DisplayAlert("Time Period", "Times must be multiples of 5 minutes", "OK");
                return;
            }
            if ( cbAbsence.SelectedIndex >= 0 )
            {
                string szRepeat = "";
                // Without repeat, the repeat interval is empty and the repeat-until value is today
                // at 00:00:00.
                string szRepeatUntil = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
                if (swRepeat.IsToggled == true)
                {
                    szRepeat = cbEvery.Items[cbEvery.SelectedIndex];
                    szRepeatUntil = DateUntil.Date.ToString("yyyy-MM-dd 00:00:00");
                }
                // Both times use DateFrom's date, so one absence covers only a single day; "c"
                // formats the time as hh:mm:ss.
                string szFromTime = DateFrom.Date.ToString("yyyy-MM-dd ") + FromTime.Time.ToString("c");
                string szToTime = DateFrom.Date.ToString("yyyy-MM-dd ") + end.ToString("c");
                App.mp.CallServerFunctionRetry(
                    this,
                    "MultiAddAbsenceFromTo?Abs=" + App.Encrypt(cbAbsence.Items[cbAbsence.SelectedIndex]) + "&emp=" + App.Encrypt(m_empID) + "&szEmp=" + App.Encrypt(m_emp) + "&at=" + App.Encrypt(szFromTime) + "&until=" + App.Encrypt(szToTime) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&repeatevery=" + App.Encrypt(szRepeat) + "&repeatuntil=" + App.Encrypt(szRepeatUntil) + "&area=" + App.Encrypt(m_szSavedAreas),
                    false,
                    rotaspread.m_rs.GetStructures,
                    rotaspread.m_rs.HandleFail, true);
            }
            // The page closes even when no absence type was selected; m_bOut then releases Show's
            // waiting task.
            Navigation.PopAsync();
            m_bOut = true;
            rotaspread.m_rs.InsertMode(2);
        }

        public void BrandPage()
        {
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            m_bOut = true;
        }

        // The back button leaves as Cancel does.
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back navigation, since Cancel_Tapped has already
            // popped the page.
            Cancel_Tapped(this, EventArgs.Empty);
            return true;
        }
    }
}
