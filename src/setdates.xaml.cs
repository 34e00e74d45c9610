/*
 * A Xamarin.Forms page lets the user choose a date-time range, an employee, a client, an
 * orientation and an expand flag for the rotaspread it is given, then writes those choices back
 * into it. The constructor fills the controls from the rotaspread's current state. The pickers are
 * built either from its employee and client lists, restoring indexes saved in
 * Application.Current.Properties, or by copying rotaspread's static pickers. Save, the two zoom
 * buttons and a first-time Cancel each check that the range spans 0 to 27 days. They then pop the
 * page, call setdatec, copy orientation and expand across, persist orientation and call Refresh.
 */
using System;
using Xamarin.Forms;


namespace HomeCareLogger.Views
{
    public partial class setdates : ContentPage
    {
        /// <summary>
        /// The rota view being configured; every handler that applies settings writes into it and
        /// then calls its Refresh.
        /// </summary>
        rotaspread m_rs;
        /// <summary>
        /// True selects the path that builds the pickers from m_rs's lists, and makes Cancel apply
        /// the settings exactly as Save does instead of only closing.
        /// </summary>
        bool m_bFirst;

        /// <summary>
        /// Assigned at the end of the constructor, so these point at the pickers of the most
        /// recently built page.
        /// </summary>
        public static Picker m_cbEmployees;
        public static Picker m_cbClients;

        public setdates(DateTime st, DateTime en, rotaspread rs, bool bFirst)
        {
            InitializeComponent();

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            m_rs = rs;
            m_bFirst = bFirst;
            // Only the date parts go into the date pickers; the time of day goes into
            // FromTime/ToTime, and the handlers recombine them as Date + Time.
            DateFrom.Date = st.Date;
            DateTo.Date = en.Date;

            // Milliseconds are dropped, e.g. 09:45:30.500 becomes 9:45:30.
            FromTime.Time = new TimeSpan(st.Hour, st.Minute, st.Second);
            ToTime.Time = new TimeSpan(en.Hour, en.Minute, en.Second);

            // nSize moves in steps of 10, so at 20 zoom out is disabled and at 40 zoom in is
            // disabled. At 30 both checks fail and both buttons stay enabled.
            if (m_rs.nSize <= 20)
            {
                btnZoomOut.IsEnabled = false;
            }
            if (m_rs.nSize >= 40)
            {
                btnZoomIn.IsEnabled = false;
            }
            // Orientation 1 maps to the switch off and any other value to on. The handlers write
            // back 0 for on and 1 for off, so a stored 2 becomes 0 after applying.
            if (m_rs.orientation == 1)
            {
                swOrientation.IsToggled = false;
            }
            else
            {
                swOrientation.IsToggled = true;
            }
            swExpand.IsToggled = m_rs.expand;

            if (bFirst)
            {
                cbEmployees.SelectedIndex = 0;
                int nCnt = 0;

                int nEmp = 0;
                // Saved indexes are stored as strings; a missing key leaves 0, which matches the
                // first item in the loop below.
                if( Application.Current.Properties.ContainsKey("RotaEmployee"))
                {
                    nEmp = App.mp.Int32Parse(Application.Current.Properties["RotaEmployee"] as string);
                }
                int nCli = 0;
                if (Application.Current.Properties.ContainsKey("RotaClient"))
                {
                    nCli = App.mp.Int32Parse(Application.Current.Properties["RotaClient"] as string);
                }
                foreach (StorageType st1 in m_rs.employees)
                {
                    cbEmployees.Items.Add(st1.description);
                    // The saved index is matched by position, e.g. a stored "2" selects the third
                    // employee. An index past the end of the list never matches, so the selection
                    // stays as set earlier.
                    if (nEmp == nCnt)
                    {
                        cbEmployees.SelectedIndex = nCnt;
                    }
                    nCnt++;
                }
                cbClients.SelectedIndex = 0;
                nCnt = 0;
                foreach (StorageType st2 in m_rs.clients)
                {
                    cbClients.Items.Add(st2.description);
                    if( nCli == nCnt)
                    {
                        cbClients.SelectedIndex = nCnt;
                    }
                    nCnt++;
                }
            }
            else
            {
                // Copies items and selection from rotaspread's static pickers, so a reopened page
                // shows the same lists and choices as before.
                cbEmployees.Items.Clear();
                for( int nIndex = 0; nIndex < rotaspread.m_cbEmployees.Items.Count; nIndex++)
                {
                    cbEmployees.Items.Add(rotaspread.m_cbEmployees.Items[nIndex]);
                }
                cbEmployees.SelectedIndex = rotaspread.m_cbEmployees.SelectedIndex;
                cbClients.Items.Clear();
                for (int nIndex = 0; nIndex < rotaspread.m_cbClients.Items.Count; nIndex++)
                {
                    cbClients.Items.Add(rotaspread.m_cbClients.Items[nIndex]);
                }
                cbClients.SelectedIndex = rotaspread.m_cbClients.SelectedIndex;

            }
            m_cbEmployees = cbEmployees;
            m_cbClients = cbClients;
        }

        /// <summary>
        /// The name and the hex colour string both come from App.mp; the same colour is used for
        /// all four buttons.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnZoomIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnZoomOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Save_Tapped(Object sender, EventArgs e)
        {
            // Only dates are compared and times are ignored. From the 1st to the 28th is 27 days
            // and is accepted; the 1st to the 29th is 28 and rejected. A To date before From gives
            // a negative count and is rejected.
            TimeSpan ts1 = DateTo.Date - DateFrom.Date;
            if(ts1.Days < 0 ||
                ts1.Days >= 28)
            {
                DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
                return;
            }
            // setdatec receives the combined date-times, then the client index, then the employee
            // index.
            Navigation.PopAsync();
            m_rs.setdatec(DateFrom.Date + FromTime.Time, DateTo.Date + ToTime.Time, cbClients.SelectedIndex, cbEmployees.SelectedIndex);
            // Switch on stores orientation 0; off stores 1.
            if (swOrientation.IsToggled)
            {
                m_rs.orientation = 0;
            }
            else
            {
                m_rs.orientation = 1;
            }
            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }
            // Only orientation is persisted here. Size is persisted by the zoom handlers, and
            // picker indexes by the selection handlers.
            Application.Current.Properties["Orientation"] = m_rs.orientation.ToString();
            m_rs.Refresh();
        }

        void ZoomIn_Tapped(Object sender, EventArgs e)
        {
            TimeSpan ts1 = DateTo.Date - DateFrom.Date;
            if (ts1.Days < 0 ||
                ts1.Days >= 28)
            {
                DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
                return;
            }
            // Size grows by 10 and is saved as a string under "RotaSize" before the page is popped
            // and the rota updated.
            m_rs.nSize += 10;
            Application.Current.Properties["RotaSize"] = m_rs.nSize.ToString();
            Navigation.PopAsync();
            m_rs.setdatec(DateFrom.Date + FromTime.Time, DateTo.Date + ToTime.Time, cbClients.SelectedIndex, cbEmployees.SelectedIndex);
            if (swOrientation.IsToggled)
            {
                m_rs.orientation = 0;
            }
            else
            {
                m_rs.orientation = 1;
            }
            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }
            Application.Current.Properties["Orientation"] = m_rs.orientation.ToString();
            m_rs.Refresh();
        }

        void ZoomOut_Tapped(Object sender, EventArgs e)
        {
            TimeSpan ts1 = DateTo.Date - DateFrom.Date;
            if (ts1.Days < 0 ||
                ts1.Days >= 28)
            {
                DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
                return;
            }
            // Size shrinks by 10 and is saved under "RotaSize"; the rest matches Save.
            m_rs.nSize -= 10;
            Application.Current.Properties["RotaSize"] = m_rs.nSize.ToString();
            Navigation.PopAsync();
            m_rs.setdatec(DateFrom.Date + FromTime.Time, DateTo.Date + ToTime.Time, cbClients.SelectedIndex, cbEmployees.SelectedIndex);
            if (swOrientation.IsToggled)
            {
                m_rs.orientation = 0;
            }
            else
            {
                m_rs.orientation = 1;
            }
            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }
            Application.Current.Properties["Orientation"] = m_rs.orientation.ToString();
            m_rs.Refresh();
        }

        void Cancel_Tapped(Object sender, EventArgs e)
        {
            // On a first-time page, Cancel still validates and applies the chosen settings.
            // Otherwise it closes without touching m_rs.
            if( m_bFirst)
            {
                TimeSpan ts1 = DateTo.Date - DateFrom.Date;
                if (ts1.Days < 0 ||
                    ts1.Days >= 28)
                {
                    DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
                    return;
                }
                Navigation.PopAsync();
                m_rs.setdatec(DateFrom.Date + FromTime.Time, DateTo.Date + ToTime.Time, cbClients.SelectedIndex, cbEmployees.SelectedIndex);
                if (swOrientation.IsToggled)
                {
                    m_rs.orientation = 0;
                }
                else
                {
                    m_rs.orientation = 1;
                }
                if (swExpand.IsToggled == false)
                {
                    m_rs.expand = false;
                }
                else
                {
                    m_rs.expand = true;
                }
                Application.Current.Properties["Orientation"] = m_rs.orientation.ToString();
                m_rs.Refresh();
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Both indexes are saved whichever picker changed. A -1 (no selection) is skipped, so the
        /// stored value is kept rather than overwritten.
        /// </summary>
        void cbClients_SelectedIndexChanged(object sender, EventArgs e)
        {
            DateTime dt = DateTime.Now;
            // Minutes since midnight divided into 15-minute slots, e.g. 10:37 gives 637 / 15 = 42.
            int nNow = ((dt.Hour * 60) + dt.Minute) / 15;
            if(cbClients.SelectedIndex >= 0)
            {
                Application.Current.Properties["RotaClient"] = cbClients.SelectedIndex.ToString();
            }
            if (cbEmployees.SelectedIndex >= 0)
            {
                Application.Current.Properties["RotaEmployee"] = cbEmployees.SelectedIndex.ToString();
            }
        }

        /// <summary>
        /// Behaves the same as the client handler, storing both current indexes and skipping -1.
        /// </summary>
        void cbEmployees_SelectedIndexChanged(object sender, EventArgs e)
        {
            DateTime dt = DateTime.Now;
            int nNow = ((dt.Hour * 60) + dt.Minute) / 15;
            if (cbClients.SelectedIndex >= 0)
            {
                Application.Current.Properties["RotaClient"] = cbClients.SelectedIndex.ToString();
            }
            if (cbEmployees.SelectedIndex >= 0)
            {
                Application.Current.Properties["RotaEmployee"] = cbEmployees.SelectedIndex.ToString();
            }
        }
    }
}
