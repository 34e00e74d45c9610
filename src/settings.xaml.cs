/*
 * Settings screen that fills its entries and method picker from App.mp, and on Back copies the
 * edited values into App.mp and Application.Current.Properties. Cancel pops to the root page
 * without writing anything back.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class settings : ContentPage
	{
        /// <summary>
        /// Set by the constructor, so it refers to the most recently built settings page.
        /// </summary>
        public static settings m_this;
		public settings ()
		{
			InitializeComponent ();
            m_this = this;

            BrandPage();
            tbIP.Text = App.mp.m_szServer;
            tbProduct.Text = App.mp.m_nProject.ToString();
            tbPIN.Text = App.mp.m_szPIN;
            tbTimeOut.Text = App.mp.m_nTimeOut.ToString();
            // Picker positions 0, 1 and 2 are stored as the method index, so this add order must
            // match m_nMethod values.
            cbMethod.Items.Add("Geolocation");
            cbMethod.Items.Add("QR Code");
            cbMethod.Items.Add("Both");
            cbMethod.SelectedIndex = App.mp.m_nMethod;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            App.mp.CreateUniqueIdentifier();
            // The main page is set before the edited values are copied below.
            App.SetMainPage();

            App.mp.m_szServer = tbIP.Text;
            App.mp.m_nProject = App.mp.Int32Parse(tbProduct.Text);
            App.mp.m_nTimeOut = App.mp.Int32Parse(tbTimeOut.Text);
            App.mp.m_szPIN = tbPIN.Text;

            Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
            // Properties keep the entry text as typed, while the App.mp fields receive the
            // Int32Parse results.
            Application.Current.Properties["Project"] = tbProduct.Text;
            Application.Current.Properties["PIN"] = tbPIN.Text;
            Application.Current.Properties["TimeOut"] = tbTimeOut.Text;

            App.mp.m_nMethod = cbMethod.SelectedIndex;
            Application.Current.Properties["Method"] = cbMethod.SelectedIndex.ToString();
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Edits are discarded because App.mp and Properties are only written in Back_Tapped.
            Navigation.PopToRootAsync();
        }
    }
}
