/*
 * Shows a guide page branded with the name and hex colour from App.mp, with the navigation bar
 * hidden so its own back button pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// Interaction logic for guide.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class guide : ContentPage
    {
        private string m_szID = "";

        public guide()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates lblCompany and btnBack.
            BrandPage();

            // With the bar hidden, Back_Tapped is the page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Back_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
