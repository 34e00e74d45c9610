/*
 * A page for entering a call log record. On construction it brands the page, sets the occurred
 * date and time to now, and starts three server requests whose callbacks fill the client, employee
 * and call type pickers. Each rows array is filled in the same order as its picker's items, so a
 * picker's SelectedIndex also indexes its array. Saving sends the chosen names and ids, both
 * timestamps, the note, the actioned flag, the user and the type, each encrypted, and reports the
 * outcome. The last saved client and employee ids are kept in Application.Current.Properties and
 * reselected when the lists next load.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Client;
using ZXing;


namespace HomeCareLogger.Views
{
    public partial class calllog : ContentPage
    {    
        /// <summary>
        /// Each new page overwrites these with its own pickers in the constructor, so they refer to
        /// the most recently built page.
        /// </summary>
        public static Picker m_cbEmployees;
        public static Picker m_cbClients;
        /// <summary>
        /// Server rows in which column 0 is the shown name and column 1 is the id, matched to the
        /// picker items by position.
        /// </summary>
        string[][] szClientRows;
        string[][] szEmpRows;
        string[][] szTypeRows;

        public calllog()
        {            
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            m_cbEmployees = cbEmployees;
            m_cbClients = cbClients;
            DateTime x = DateTime.Now;
            DateFrom.Date = x;
            FromTime.Time = new TimeSpan(x.Hour, x.Minute, x.Second);


            // Builds a quoted list for the server call. For areas A and B it goes "'" to
            // "'A','B','", and the trim removes the last two characters to give "'A','B'". With no
            // areas it stays a single quote, because the length is not above 2.
            string szAreasIn = "'";
            foreach (String szA in App.mp.selectedAreas)
            {
                szAreasIn += szA + "','";
            }
            if (szAreasIn.Length > 2)
            {
                szAreasIn = szAreasIn.Substring(0, szAreasIn.Length - 2);
            }
            // All three requests start here without waiting, so the pickers fill in whatever order
            // the replies arrive.
            App.mp.CallServerFunctionRetry(this, "AndroidDataInArea?szAreas=" + szAreasIn, false, HandleReturn, HandleFail);
             App.mp.CallServerFunctionRetry(this, "AndroidStaffDataInArea?szAreas=" + szAreasIn, false, HandleReturnEmp, HandleFail);
            App.mp.CallServerFunctionRetry(this, "GetSQLData?TID=60089&szSQL=" + App.Encrypt("select CallLogCodeDescription from TEMPLATE_60089 order by CallLogCodeDescription"), false, HandleType, HandleFail);

        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            // Saving does nothing until all three pickers have a selection, for example while the
            // replies are still loading.
            if (cbEmployees.SelectedIndex >= 0 && cbClients.SelectedIndex >= 0 && cbType.SelectedIndex >= 0)
            {
                // The ids are stored before the request is sent, so they are reselected next time
                // even if the save fails.
                Application.Current.Properties["Client"] = szClientRows[cbClients.SelectedIndex][1];
                Application.Current.Properties["Employee"] = szEmpRows[cbEmployees.SelectedIndex][1];
                // Gives the date, a space and the time in constant format, such as 09:05:00 for a
                // time of 9:05.
                string szFromDateTime = DateFrom.Date.ToString("yyyy-MM-dd ") + FromTime.Time.ToString("c");
                string szLoggedDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string szActioned = "0";
                if (swActioned.IsToggled) szActioned = "1";
                App.mp.CallServerFunctionRetry(this, "MultiInsertCallLog?client=" + App.Encrypt(szClientRows[cbClients.SelectedIndex][0]) + "&clientid=" + App.Encrypt(szClientRows[cbClients.SelectedIndex][1]) + "&staff=" + App.Encrypt(szEmpRows[cbEmployees.SelectedIndex][0]) + "&staffid=" + App.Encrypt(szEmpRows[cbEmployees.SelectedIndex][1]) + "&dtOccurred=" + App.Encrypt(szFromDateTime) + "&dtLogged=" + App.Encrypt(szLoggedDateTime) + "&note=" + App.Encrypt(tbNotes.Text) + "&actioned=" + App.Encrypt(szActioned) + "&user=" + App.Encrypt(App.mp.m_szLastUser) + "&type=" + App.Encrypt(szTypeRows[cbType.SelectedIndex][0]), false, HandleSave, HandleFail);
            }
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Report_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new calllogreport());
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleSave(string szIn)
        {
            // The length check stops Substring from throwing on replies shorter than two
            // characters. Any reply that does not begin with OK counts as a failure.
            if (szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
            {
                DisplayAlert("Call Log", "Entry Saved Successfully", "OK");
            }
            else
            {
                DisplayAlert("Call Log", "Entry Not Saved - Please try again", "OK");
            }

            return true;

        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szClientRows = App.mp.getReturnedRows(szIn);
                
                int sz = 0;
                string szLastOne = "";
                // The id saved by an earlier Save, if there is one, is used to reselect that
                // client.
                if (Application.Current.Properties.ContainsKey("Client"))
                {
                    szLastOne = Application.Current.Properties["Client"] as string;
                }
                foreach (string[] row in szClientRows)
                {
                    cbClients.Items.Add(row[0]);                    
                    // Ids are compared, not names. If the same id appears on several rows, the
                    // last matching row stays selected.
                    if (szLastOne == row[1])
                    {
                        cbClients.SelectedIndex = sz;
                    }
                    sz++;
                }
                // If no row matches the stored id, the first client is selected, so Save is not
                // blocked.
                if (cbClients.Items.Count > 0 && cbClients.SelectedIndex < 0)
                {
                    cbClients.SelectedIndex = 0;
                }
            }
            return true;
        }

        public bool HandleReturnEmp(string szIn)
        {
            if (szIn != null)
            {
                szEmpRows = App.mp.getReturnedRows(szIn);
                int sz = 0;
                string szLastOne = "";
                if (Application.Current.Properties.ContainsKey("Employee"))
                {
                    szLastOne = Application.Current.Properties["Employee"] as string;
                }
                foreach (string[] row in szEmpRows)
                {
                    cbEmployees.Items.Add(row[0]);
                    // Uses the same id matching and the same fallback to the first entry as the
                    // client list.
                    if (szLastOne == row[1])
                    {
                        cbEmployees.SelectedIndex = sz;
                    }
                    sz++;
                }
                if (cbEmployees.Items.Count > 0 && cbEmployees.SelectedIndex < 0)
                {
                    cbEmployees.SelectedIndex = 0;
                }
            }
            return true;
        }

        public bool HandleType(string szIn)
        {
            if (szIn != null)
            {
                szTypeRows = App.mp.getReturnedRows(szIn);
                int sz = 0;
                foreach (string[] row in szTypeRows)
                {
                    cbType.Items.Add(row[0]);
                    sz++;
                }
                // Call types have no remembered choice, so the first type is always selected once
                // the list loads.
                if (cbType.Items.Count > 0 && cbType.SelectedIndex < 0)
                {
                    cbType.SelectedIndex = 0;
                }
            }
            return true;
        }
    }
}
