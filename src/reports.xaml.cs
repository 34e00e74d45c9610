/*
 * Lets the user pick a date range and report type, then pushes a reportpage for that range. The
 * constructor hides the navigation bar, brands controls from App.mp and defaults both dates to
 * today. Back pops the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class reports : ContentPage
    {
        public reports()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BrandPage();

            DateFrom.Date = DateTime.Now.Date;
            DateTo.Date = DateTime.Now.Date;

            cbReport.Items.Add("Carer v Client");
            cbReport.SelectedIndex = 0;
        }

        public void BrandPage()
        {
            // App.mp must already be set, because the name and colour are read here.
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
            string sz = "";
            foreach (string Area in App.mp.selectedAreas)
            {
                // Each area is quoted and followed by a comma, so areas A and B give 'A','B',.
                sz = sz + "'" + Area + "',";
            }

            // This drops the trailing comma. With no areas selected, sz stays empty.
            if (sz.Length > 0)
            {
                sz = sz.Substring(0, sz.Length - 1);
            }

            Navigation.PushAsync(new reportpage(DateFrom.Date, DateTo.Date));
        }
    }
}
