/*
 * Shows the contract lines for one ID. The two-argument constructor asks App.mp for server data.
 * HandleReturn writes the first column of each returned row into lblContracts, one per line, and
 * HandleFail shows an alert instead. BrandPage sets the header, and in offline mode it adds the
 * last sync time stored under "Contracts"+ID+"Time".
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using ZXing;

using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class contracts : ContentPage
    {
        private bool m_bOffline;
        public contracts(bool bOffline)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            BrandPage();
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            if (m_bOffline)
            {

                lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";
                if (Application.Current.Properties.ContainsKey("Contracts" + m_szID + "Time"))
                    lblCompany.Text += " Last Sync: " + Application.Current.Properties["Contracts" + m_szID + "Time"]?.ToString();
                lblCompany.TextColor = Color.Red;
            }
        }


        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // The label is cleared first, so each reply replaces the previous text instead of
                // adding to it.
                lblContracts.Text = "";

                string[][] st = App.mp.getReturnedRows(szIn);

                foreach (string[] data in st)
                    lblContracts.Text += data[0] + "\r\n";
            }

            // Returns true even when szIn is null, which leaves the label unchanged.
            return true;
        }

        private string m_szID = "";
        public contracts(string szID, bool bOffline)
        {
            m_bOffline = bOffline;
            // m_szID must be set before BrandPage runs, because BrandPage builds the sync-time key
            // from it.
            m_szID = szID;
            InitializeComponent();
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // The key "Contracts"+szID passed here matches the prefix BrandPage reads for the last
            // sync time.
            App.mp.CallServerFunctionRetryOff(this, "SymbianHomeCare?nID=" + szID, false, HandleReturn, HandleFail, true, "Contracts" + szID,m_bOffline);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
