/*
 * Shows a picker of clients and the notes for the chosen one. The constructor turns
 * App.mp.selectedAreas into a quoted list and requests the clients in those areas. HandleReturn
 * fills the picker and reselects the client saved under the "Client" property. Each selection
 * change saves that client and requests general notes, and HandleGeneral then requests medical
 * notes, so the two requests run one after the other. In offline mode the flag is passed to every
 * server call, the header turns red and care notes are disabled.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HomeCareLogger.Models;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class clients : ContentPage
    {
        /// <summary>
        /// Rows returned by the area query, in the same order as the picker items, so SelectedIndex
        /// indexes it directly; column 0 is the shown name and column 1 is the ID. It stays null
        /// until HandleReturn runs.
        /// </summary>
        string[][] szClientRows;
        bool m_bOffline;

        public clients(Boolean bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            BrandPage();

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // Example: areas A and B build "'A','" then "'A','B','", and cutting the last two
            // characters gives "'A','B'". With no areas the string stays a single quote, because
            // its length of 1 skips the trim.
            string szAreas = "'";
            foreach(string sz in App.mp.selectedAreas)
            {
                szAreas = szAreas + sz + "','";
            }
            if (szAreas.Length > 2)
            {
                szAreas = szAreas.Substring(0, szAreas.Length - 2);
            }

            // HandleReturn receives the reply; HandleFail shows an alert.
            App.mp.CallServerFunctionRetryOff(this, "AndroidDataInArea?szAreas=" + szAreas, false, HandleReturn, HandleFail, true, "Clients", m_bOffline);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnContracts.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCareNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);

            // Offline, the header shows the saved "ClientsTime" value when one exists, and care
            // notes cannot be opened.
            if (m_bOffline)
            {
                lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";
                if (Application.Current.Properties.ContainsKey("ClientsTime"))
                {
                    lblCompany.Text += " Last Sync: " + Application.Current.Properties["ClientsTime"]?.ToString();
                }
                lblCompany.TextColor = Color.Red;
                btnCareNotes.IsEnabled = false;
            }
        }

        public Boolean HandleFail(FailData fd)
        {
            // Shows the same message whatever the FailData holds, then returns true.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public Boolean HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // The picker is filled here and nowhere else, so nothing appears until this reply
                // arrives.
                szClientRows = App.mp.getReturnedRows(szIn);
                string szName = "";
                int i = 0;
                // The saved value is a client ID from column 1, written by
                // cbClients_SelectedIndexChanged.
                if (Application.Current.Properties.ContainsKey("Client"))
                {
                    szName = Application.Current.Properties["Client"] as string;
                }
                foreach (string[] rows in szClientRows)
                {
                    cbClients.Items.Add(rows[0]);
                    // If several rows match the saved ID, the last match is selected. Setting
                    // SelectedIndex raises SelectedIndexChanged, which loads that client's notes.
                    if (szName == rows[1])
                    {
                        cbClients.SelectedIndex = i;
                    }
                    i++;
                }
                // With no saved match the first client is selected, so notes load for it.
                if (cbClients.Items.Count > 0 && cbClients.SelectedIndex < 0)
                {
                    cbClients.SelectedIndex = 0;
                }
            }
            return true;
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Contracts_Tapped(object sender, EventArgs e)
        {
            // The bounds check skips navigation while nothing is selected (index -1).
            if (cbClients.SelectedIndex >= 0 && cbClients.SelectedIndex < cbClients.Items.Count)
            {
                Navigation.PushAsync(new Views.contracts(szClientRows[cbClients.SelectedIndex][1], m_bOffline));
            }
        }

        private void CareNotes_Tapped(object sender, EventArgs e)
        {
            if (cbClients.SelectedIndex >= 0 && cbClients.SelectedIndex < cbClients.Items.Count)
            {
                // Passes the ID, the name and a literal false. This button is disabled in offline
                // mode, so the tap only acts online.
                Navigation.PushAsync(new Views.carepage(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], false));
            }
        }

        /// <summary>
        /// Rebuilds lblMedical from column 0 of each returned row, one line per row, and skips
        /// blank rows.
        /// </summary>
        public Boolean HandleMedical(string szIn)
        {
            if (szIn != null)
            {
                lblMedical.Text = "";
                string[][] szRows;
                szRows = App.mp.getReturnedRows(szIn);
                FormattedString formattedString = new FormattedString();
                foreach (string[] rows in szRows)
                {
                    if (rows[0].Trim() != "")
                    {
                        Xamarin.Forms.Span span = new Xamarin.Forms.Span();
                        // Rows that exactly match one of these headings after trimming are bold at
                        // size 16; all others are plain at size 12.
                        if (rows[0].Trim() == "CONTRACT" || rows[0].Trim() == "MEDICAL" || rows[0].Trim() == "CONTACT" ||
                            rows[0].Trim() == "SERVICE USER DETAILS" || rows[0].Trim() == "ACCESS NOTES" || rows[0].Trim() == "KEY SAFE NUMBER" || rows[0].Trim() == "DOCTOR")
                        {
                            span.FontAttributes = FontAttributes.Bold;
                            span.FontSize = 16;
                        }
                        else
                        {
                            span.FontAttributes = FontAttributes.None;
                            span.FontSize = 12;
                        }
                        span.Text = rows[0] + "\r\n";
                        formattedString.Spans.Add(span);
                    }
                }
                lblMedical.FormattedText = formattedString;
            }
            return true;
        }

        public Boolean HandleGeneral(string szIn)
        {
            if (szIn != null)
            {
                lblNotes.Text = "";
                string[][] szRows;
                szRows = App.mp.getReturnedRows(szIn);
                FormattedString formattedString = new FormattedString();
                foreach (string[] rows in szRows)
                {
                    if (rows[0].Trim() != "")
                    {
                        Xamarin.Forms.Span span = new Xamarin.Forms.Span();
                        // Same styling as HandleMedical, except that "MEDICAL" is not treated as a
                        // heading here.
                        if (rows[0].Trim() == "CONTRACT" || rows[0].Trim() == "CONTACT" ||
                            rows[0].Trim() == "SERVICE USER DETAILS" || rows[0].Trim() == "ACCESS NOTES" || rows[0].Trim() == "KEY SAFE NUMBER" || rows[0].Trim() == "DOCTOR")
                        {
                            span.FontAttributes = FontAttributes.Bold;
                            span.FontSize = 16;
                        }
                        else
                        {
                            span.FontAttributes = FontAttributes.None;
                            span.FontSize = 12;
                        }
                        span.Text = rows[0] + "\r\n";
                        formattedString.Spans.Add(span);
                    }
                }
                lblNotes.FormattedText = formattedString;
            }
            // The medical request is sent only after the general reply, even if that reply was
            // null, and uses the ID of the client selected at that moment.
            if (szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetryOff(this, "WindowsCEMedical?nID=" + szClientRows[cbClients.SelectedIndex][1], false, HandleMedical, HandleFail, true, "Medical" + szClientRows[cbClients.SelectedIndex][1], m_bOffline);
            }
            return true;
        }

        private void cbClients_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Guards against a selection change before rows arrive or when the selection is
            // cleared to -1.
            if (szClientRows != null && szClientRows.Length > 0 && cbClients.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetryOff(this, "WindowsCEGeneralHC?nID=" + szClientRows[cbClients.SelectedIndex][1], false, HandleGeneral, HandleFail, true, "General" + szClientRows[cbClients.SelectedIndex][1], m_bOffline);
                // Saved so that HandleReturn reselects this client the next time the page opens.
                Application.Current.Properties["Client"] = szClientRows[cbClients.SelectedIndex][1];
            }
        }
    }
}
