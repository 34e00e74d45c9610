/*
 * Lets the user pick a date range, an area, a client and a staff member, then opens
 * calllogreportpage with those filters. Changing the area builds a quoted area list and asks the
 * server for the clients and the staff in it. The two reply handlers refill their pickers and keep
 * the returned rows, so Create_Tapped can turn a picker index back into that row's second column.
 * Picker index 0 means all entries and is sent as "0".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class calllogreport : ContentPage
    {
        /// <summary>
        /// Rows from the client reply: row[0] is the text shown in the picker and row[1] is the
        /// value sent to the report. Picker index i maps to row i-1 because "All Clients" sits at
        /// index 0.
        /// </summary>
        string[][] szClientRows = null;
        /// <summary>
        /// Employee rows, laid out and indexed the same way as szClientRows, with "All Staff" at
        /// index 0.
        /// </summary>
        string[][] szEmpRows = null;

        public calllogreport()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            // Set default date range
            DateFrom.Date = DateTime.Now.Date;
            DateTo.Date = DateTime.Now.Date;

            // Populate Area picker
            cbArea.Items.Add("All Areas");
            cbArea.SelectedIndex = 0;
            foreach (string szAreaName in App.mp.selectedAreas)
            {
                cbArea.Items.Add(szAreaName);
            }
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Create_Tapped(object sender, EventArgs e)
        {
            string szEmployee = "0";
            if (cbEmp.SelectedIndex > 0)
                szEmployee = szEmpRows[cbEmp.SelectedIndex - 1][1];

            string szClient = "0";
            if (cbClient.SelectedIndex > 0)
                szClient = szClientRows[cbClient.SelectedIndex - 1][1];

            // Build Areas string: all areas, or the one chosen in the Area picker
            string szAreasString = "";
            foreach (string szAreaName in App.mp.selectedAreas)
            {
                // With "All Areas" (index 0) every area is kept, otherwise only the one whose name
                // matches the picked item. Example: areas A and B with "All Areas" selected build
                // "'A','B',".
                if (cbArea.SelectedIndex <= 0 || szAreaName == cbArea.Items[cbArea.SelectedIndex])
                    szAreasString = szAreasString + "'" + szAreaName + "',";
            }
            // Drops the trailing comma, so "'A','B'," becomes "'A','B'". If nothing matched, the
            // string stays empty.
            if (szAreasString.Length > 0)
                szAreasString = szAreasString.Substring(0, szAreasString.Length - 1);

            string szDateRange = DateFrom.Date.ToString("dd-MM-yyyy") + " - " + DateTo.Date.ToString("dd-MM-yyyy");
            string szSearchCriteria = cbArea.Items[cbArea.SelectedIndex] + " : " +
                                      cbClient.SelectedItem + " : " +
                                      cbEmp.SelectedItem;

            // The start date gets 00:00:00 and the end date gets 23:59:59, so both whole days fall
            // inside the range.
            Navigation.PushAsync(new calllogreportpage(
                szAreasString,
                DateFrom.Date.ToString("yyyy-MM-dd 00:00:00"),
                DateTo.Date.ToString("yyyy-MM-dd 23:59:59"),
                szEmployee,
                szClient,
                szDateRange,
                szSearchCriteria));
        }

        private void cbArea_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Build Areas string based on selection
            string szAreas = "'";
            // Example: areas A and B build "'A','B','", and the trim below removes the last two
            // characters to leave "'A','B'". A single chosen area X becomes "'X'".
            if (cbArea.SelectedIndex <= 0)
            {
                // All areas
                foreach (string szAreaName in App.mp.selectedAreas)
                {
                    szAreas = szAreas + szAreaName + "','";
                }
            }
            else
            {
                szAreas = szAreas + cbArea.Items[cbArea.SelectedIndex] + "','";
            }

            // With no areas the string is just "'", of length 1, and it is sent unchanged.
            if (szAreas.Length > 2)
                szAreas = szAreas.Substring(0, szAreas.Length - 2);

            // Fetch client list
            App.mp.CallServerFunctionRetry(this, "AndroidDataInArea?szAreas=" + szAreas,
                false, HandleReturnClient, HandleFail, true);

            // Fetch employee list
            App.mp.CallServerFunctionRetry(this, "AndroidStaffDataInArea?szAreas=" + szAreas,
                false, HandleReturnEmp, HandleFail, true);
        }

        public bool HandleFail(FailData fd)
        {
            // Only shows an alert. The pickers and row arrays keep their earlier contents.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturnClient(string szIn)
        {
            // A null reply leaves the client picker and szClientRows unchanged.
            if (szIn != null)
            {
                szClientRows = App.mp.getReturnedRows(szIn);
                int index = 0;
                string szSelection = "";
                // A client id stored earlier under "Client" reselects the matching row by
                // comparing it with row[1]. If nothing matches, "All Clients" stays selected.
                if (Application.Current.Properties.ContainsKey("Client"))
                    szSelection = Application.Current.Properties["Client"] as string;

                cbClient.Items.Clear();
                cbClient.Items.Add("All Clients");
                cbClient.SelectedIndex = 0;

                foreach (string[] szRow in szClientRows)
                {
                    cbClient.Items.Add(szRow[0]);
                    if (szSelection == szRow[1])
                        cbClient.SelectedIndex = index + 1;
                    index++;
                }

                if (cbClient.Items.Count > 0 && cbClient.SelectedIndex < 0)
                    cbClient.SelectedIndex = 0;
            }
            return true;
        }

        /// <summary>
        /// Works like HandleReturnClient, but fills the staff picker and szEmpRows and restores the
        /// selection stored under "Employee".
        /// </summary>
        public bool HandleReturnEmp(string szIn)
        {
            if (szIn != null)
            {
                szEmpRows = App.mp.getReturnedRows(szIn);
                int index = 0;
                string szSelection = "";
                if (Application.Current.Properties.ContainsKey("Employee"))
                    szSelection = Application.Current.Properties["Employee"] as string;

                cbEmp.Items.Clear();
                cbEmp.Items.Add("All Staff");
                cbEmp.SelectedIndex = 0;

                foreach (string[] szRow in szEmpRows)
                {
                    cbEmp.Items.Add(szRow[0]);
                    if (szSelection == szRow[1])
                        cbEmp.SelectedIndex = index + 1;
                    index++;
                }

                if (cbEmp.Items.Count > 0 && cbEmp.SelectedIndex < 0)
                    cbEmp.SelectedIndex = 0;
            }
            return true;
        }
    }
}
