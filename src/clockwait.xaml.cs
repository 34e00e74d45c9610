/*
 * A page shown without a navigation bar or back button that hands its four constructor arguments
 * and itself to home.ip.Clock, and leaves by popping itself off the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class clockwait : ContentPage {

        public clockwait(string szDirn, int nRotaID, bool bNoQR, string szClientID) {
            // Must run before BrandPage, because btnBack only exists once the XAML has been loaded
            // here.
            this.InitializeComponent();

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            home.ip.Clock(szDirn, nRotaID, this, bNoQR, szClientID);
        }

        public void BrandPage()
        {
            // Color.FromHex parses the colour string held on App.mp.
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Public, so code outside the page can close it the same way Back_Tapped does.
        /// </summary>
        public void DropOut()
        {
            Navigation.PopAsync();
        }
    }
}
