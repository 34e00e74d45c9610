/*
 * Shows one employee's rota for a date range as a day heading per day, followed by either a grid
 * of that day's calls or a "No calls" label. The constructor stores the range and employee ID, and
 * the first OnAppearing calls GetData. GetData asks App.mp to call the server and routes the reply
 * to HandleReturn or the failure to HandleFail. HandleReturn rebuilds ListStack by matching each
 * returned row's date field against each day in the range. Prev and Next move the range by a day
 * and fetch again, and tapping any call cell pushes a shiftinfo page through the static shft.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace HomeCareLogger.Views {
    public partial class shifts : ContentPage {

        /// <summary>
        /// Set to the page in the constructor; the tap handler navigates through this field, not
        /// through the page that owns the tapped cell.
        /// </summary>
        public static shifts shft;
        private bool m_bOffline;
        /// <summary>
        /// Set after the first fetch, so returning to this page from a pushed page does not reload
        /// the data.
        /// </summary>
        private bool bIn;
        /// <summary>
        /// Starts from btnBack.Height in the constructor and only grows, to the tallest "No calls"
        /// label, in Lbl1_SizeChanged.
        /// </summary>
        private double itemHeight;

        /// <summary>
        /// The hex colour string from App.mp is applied to the back and guide buttons.
        /// </summary>
        public void BrandPage() {
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnGuide.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Handles the server reply; szIn is null when no usable reply came back. Returns true on
        /// both paths.
        /// </summary>
        public bool HandleReturn(string szIn) {
            ListStack.Children.Clear();

            // Both bounds are parsed with the current culture and cut to midnight; adding a day to
            // the end makes the range inclusive. For example, Monday 00:00:00 to Wednesday
            // 23:59:59 gives Thursday minus Monday, which is three days and so three headings.
            DateTime dt1 = DateTime.Parse(m_szDateFrom).Date;
            DateTime dt2 = DateTime.Parse(m_szDateTo).Date;
            DateTime dt2a = dt2.AddDays(1);
            TimeSpan ts = dt2a - dt1;

            // One recognizer is shared by every cell; the sender identifies which TapLabel was
            // tapped.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => {
                int nID = ((TapLabel)s).ID;
                string szSU = ((TapLabel)s).ServiceUser;
                string szSUID = ((TapLabel)s).SUID;
                string szDate = ((TapLabel)s).Date;
                DateTime szBefore = DateTime.ParseExact(((TapLabel)s).Date, "dd/MM/yy", CultureInfo.InvariantCulture);
                // Builds the weekday name and dd/MM/yyyy, followed by the Start text, such as
                // "09:00 - 10:00".
                string szTime = szBefore.ToString("dddd dd/MM/yyyy") + " " + ((TapLabel)s).Start;
                DateTime now = DateTime.Now;
                DateTime shiftdate = DateTime.Now;
                try
                {
                    shiftdate = DateTime.ParseExact(szDate, "dd/MM/yy", CultureInfo.InvariantCulture);
                }
                catch
                {
                    // If the date cannot be parsed, the shift is treated as today, so the call
                    // opens enabled.
                    shiftdate = DateTime.Now;
                }
                // The shiftinfo page is enabled only for a shift dated today; every other day gets
                // bDisable true.
                bool bDisable = true;
                if (now.Date == shiftdate.Date)
                {
                    bDisable = false;
                }
                shft.Navigation.PushAsync(new shiftinfo(nID, szSUID, szSU, bDisable, szTime));
            };

            // Truncated to whole days, so it is the number of headings built below.
            int nDays = (int)ts.TotalDays;

            if (szIn != null)
			{
                // Each row is read by position: 0 ID, 1 date as dd/MM/yy, 2 start, 3 end, 4 job
                // function or "Cancelled", 5 service user, and, when the row is long enough, 6
                // SUID, 7 lock flag, 8 pay rate.
                string[][] szRows = App.mp.getReturnedRows(szIn);
                ListStack.Children.Clear();

                for (int y=0; y < nDays; y++)
				{
                    Label lbl1 = null;

                    lbl1 = new Label() { TextColor = Color.Black };
                    lbl1.Text = (dt1 + new TimeSpan(y, 0, 0, 0)).ToString("dddd dd/MM/yyyy");
                    lbl1.HorizontalTextAlignment = TextAlignment.Center;
                    lbl1.FontAttributes = FontAttributes.Bold;

                    // A fresh label is made for every day but is added only when no row matches
                    // that day.
                    Label oops = new Label() { TextColor = Color.Black };
                    oops.Text = "No calls for this period";
                    oops.HorizontalTextAlignment = TextAlignment.Center;
                    oops.FontAttributes = FontAttributes.None;
                    oops.SizeChanged += Lbl1_SizeChanged;

                    ListStack.Children.Add(lbl1);

                    int rowIndex = 0;

                    // One grid per day, with one grid row for each matching reply row.
                    var dtextra = new Grid() { BackgroundColor = Color.White, Margin = new Thickness(8, 0, 3, 0), Padding = new Thickness(0) };
                    dtextra.RowSpacing = 0;
                    dtextra.ColumnSpacing = 0;

                    bool bFound = false;

                    // Every reply row is checked against every day, so the reply rows may come in
                    // any order.
                    foreach (string[] elem in szRows)
                    {
                        DateTime dtNow = dt1 + new TimeSpan(y, 0, 0, 0);
                        String dt;
                        // The day is built as zero-padded dd/MM/yy for an exact string compare, so
                        // a row whose date uses another form never matches.
                        dt = dtNow.Date.ToString("dd") + "/" + dtNow.Date.ToString("MM") + "/" + dtNow.Date.ToString("yy");

                        if (elem[1] == dt)
                        {
                            bFound = true;
                            dtextra.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                            int colIndex = 0;

                            // Each of the four cells carries the whole row's data, so tapping any
                            // cell opens the same call.
                            for (int c = 0; c < 4; c++)
                            {
                                var dt1t = new TapLabel() ;
                                dt1t.GestureRecognizers.Add(tapGestureRecognizer);
                                dt1t.Padding = new Thickness(0);
                                dt1t.Margin = new Thickness(5, 5, 5, 5);
                                // Columns are added only while the first row is filled, giving
                                // four equal star-sized columns.
                                if (rowIndex == 0)
                                    dtextra.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                                dt1t.VerticalTextAlignment = TextAlignment.Center;
                                dt1t.HorizontalTextAlignment = TextAlignment.Start;

                                dt1t.ID = App.mp.Int32Parse(elem[0]);
                                dt1t.Date = elem[1];
                                dt1t.Start = elem[2] + " - " + elem[3];
                                dt1t.End = elem[3];
                                // Truncation to 20 characters plus "..." applies only to the
                                // stored property; the cell text set in the switch uses the full
                                // field.
                                if (elem[5].Length > 20)
                                {
                                    dt1t.ServiceUser = elem[5].Substring(0, 20) + "...";
                                }
                                else
                                {
                                    dt1t.ServiceUser = elem[5];
                                }
                                // A row without index 6 leaves SUID unset, so the tap handler
                                // passes whatever the label holds.
                                if (elem.Length > 6)
                                {
                                    dt1t.SUID = elem[6];
                                }

                                if (elem[4].Length > 20)
                                {
                                    dt1t.JobFunction = elem[4].Substring(0, 20) + "...";
                                }
                                else
                                {
                                    dt1t.JobFunction = elem[4];
                                }

                                // Index 8 is read only for service versions above 1024 and
                                // rows that carry it. Column 3's text is empty for a row
                                // without it.
                                if (App.mp.Int32Parse(App.m_szServiceVer) > 1024 && elem.Length > 8)
                                {
                                    if (elem[8].Length > 20)
                                    {
                                        dt1t.PayRate = elem[8].Substring(0, 20) + "...";
                                    }
                                    else
                                    {
                                        dt1t.PayRate = elem[8];
                                    }
                                }
                                else
                                {
                                    dt1t.PayRate = "";
                                }

                                // Defaults to "0" so that rows without a lock flag are coloured as
                                // unlocked.
                                dt1t.LockCall = "0";
                                
                                if (elem.Length > 7)
                                {
                                    dt1t.LockCall = elem[7];
                                }

                                // Blue for "Cancelled" takes precedence over the lock flag; a
                                // locked call that is also cancelled shows blue.
                                if (elem[4] == "Cancelled")
                                {
                                    dt1t.Colour = Color.Blue;
                                }
                                else if (dt1t.LockCall == "1")
                                {
                                    dt1t.Colour = Color.HotPink;
                                }
                                else
                                {
                                    dt1t.Colour = Color.Black;
                                }


                                // The column order is time range, service user, job function, then
                                // pay rate.
                                switch (c)
                                {
                                    case 0:
                                        dt1t.Text = elem[2] + " - " + elem[3];
                                        break;
                                    case 1:
                                        dt1t.Text = elem[5];
                                        break;
                                    case 2:
                                        dt1t.Text = elem[4];
                                        break;
                                    case 3:
                                        dt1t.Text = elem.Length > 8 ? elem[8] : "";
                                        break;
                                }
                                dt1t.TextColor = dt1t.Colour;
                                dtextra.Children.Add(dt1t, colIndex, rowIndex);
                                colIndex++;
                            }
                            // Advances only for matched rows, so grid rows stay contiguous.
                            rowIndex = rowIndex + 1;
                        }
                    }
                    // Exactly one of the two is added after the heading, so each day shows either
                    // the grid or the message.
                    if (!bFound)
                    {
                        ListStack.Children.Add(oops);
                    }
                    else
                    {
                        ListStack.Children.Add(dtextra);
                    }
                }
            }
            else
            {
                // ListStack was cleared above, so the page is left empty under the alert.
                DisplayAlert("Communications", "Communications Error", "Close");
            }
            return true;
        }

        /// <summary>
        /// Keeps the largest height reported by any "No calls" label.
        /// </summary>
        private void Lbl1_SizeChanged(object sender, EventArgs e) {
            Label o = (Label)sender;
            if (o.Height > itemHeight)
            {
                itemHeight = o.Height;
            }
        }

        private string m_szDateFrom = "";
        private string m_szDateTo = "";
        private string m_szID = "";
        private string m_szName = "";

        /// <summary>
        /// The range is written to application properties only here; later Prev and Next moves do
        /// not update them.
        /// </summary>
        public shifts(string szDateFrom, string szDateTo, string szID, string szName, bool bOffline) {
            Xamarin.Forms.Application.Current.Properties["MyRotaDateFrom"] = szDateFrom;
            Xamarin.Forms.Application.Current.Properties["MyRotaDateTo"] = szDateTo;

            shft = this;
            m_szDateFrom = szDateFrom;
            m_szDateTo = szDateTo;
            m_szID = szID;
            m_szName = szName;

            // btnBack and lblName exist only after this call, so branding and the title must
            // follow it.
            InitializeComponent();

            m_bOffline = bOffline;
            BrandPage();
            lblName.Text = "My Rota: " + m_szName;

            // Height is -1 in Xamarin.Forms until the button has been laid out, so this is the
            // value read before first layout.
            itemHeight = btnBack.Height;

            // Hides the navigation bar; the page's own back button pops instead.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing() {
            if (!bIn)
            {
                GetData(m_szDateFrom, m_szDateTo);
                bIn = true;
            }
        }

        /// <summary>
        /// Stores the range so that Prev, Next and the calendar page work from it, then requests
        /// the rota only when the ID parses to a positive number.
        /// </summary>
        public void GetData(string szDateFrom, string szDateTo) {
            m_szDateFrom = szDateFrom;
            m_szDateTo = szDateTo;

            if (App.mp.Int32Parse(m_szID) > 0)
            {
                // The stored date strings go into the query as they are; the reply is delivered to
                // HandleReturn and a failure to HandleFail.
                App.mp.CallServerFunctionRetryOff(this,
                    "AndroidRotaFromTo?nID=" + m_szID + "&from=" + m_szDateFrom + "&to=" + m_szDateTo, false,

                    HandleReturn, HandleFail, true, "Shifts", m_bOffline);
            }
            else
            {
                DisplayAlert("Warning", "An employee name is not attached to this user", "Close");
            }
        }

        /// <summary>
        /// Shows the same alert whatever fd holds, and returns true.
        /// </summary>
        public bool HandleFail(FailData fd) {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        private void Prev_Tapped(System.Object sender, System.EventArgs e) {
            try
            {
                // Both ends move back a day, with the start set to 00:00:00 and the end set to
                // 23:59:59. A parse failure is swallowed; if only the end fails, the start has
                // already moved.
                m_szDateFrom = DateTime.Parse(m_szDateFrom).AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
                m_szDateTo = DateTime.Parse(m_szDateTo).AddDays(-1).ToString("yyyy-MM-dd 23:59:59");
            }
            catch
            {
            }
            // Fetches even when parsing failed, which reloads the unchanged range.
            GetData(m_szDateFrom, m_szDateTo);
        }

        void Cal_Tapped(System.Object sender, System.EventArgs e)
        {
            // Passes this page and the current range to the rota page.
            Navigation.PushAsync(new rota(App.mp.szLogID, m_bOffline, this, m_szDateFrom, m_szDateTo));
        }

        void Next_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Mirrors Prev_Tapped one day forward, with the same handling of parse failures.
                m_szDateFrom = DateTime.Parse(m_szDateFrom).AddDays(1).ToString("yyyy-MM-dd 00:00:00");
                m_szDateTo = DateTime.Parse(m_szDateTo).AddDays(1).ToString("yyyy-MM-dd 23:59:59");
            }
            catch
            {
            }
            GetData(m_szDateFrom, m_szDateTo);
        }

        void Guide_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new guide());
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            // Pops this page, with no guard against leaving while a fetch is in progress.
            Navigation.PopAsync();
        }
    }
}
