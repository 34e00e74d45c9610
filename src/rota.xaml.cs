/*
 * Lets the user choose a date range for a rota, passes it to a shifts object to load, and then
 * returns to the previous page. The constructor fills the two date pickers from the strings it is
 * given and then applies branding. In offline mode the branding step replaces those dates with
 * ones kept in Application.Current.Properties and locks both pickers. The two DateSelected
 * handlers keep the start date on or before the end date.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HomeCareLogger.ViewModels;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class rota : ContentPage
    {
       
        
        
        private bool m_bOffline;
        private string m_szID = "-1";
        shifts m_shft;

        public rota()
        {
            InitializeComponent();
        }


        public rota(string szID,bool bOffline,shifts shft,string szDateFrom,string szDateTo)
        {
            InitializeComponent();

            m_bOffline = bOffline;
            m_shft = shft;


            DateTime now = DateTime.Now;


            // If either string fails to parse, both pickers are reset to today, even if the first
            // string parsed.
            try
            {
                DateFrom.Date = DateTime.Parse(szDateFrom);
                DateTo.Date = DateTime.Parse(szDateTo);
            }
            catch
            {
                DateFrom.Date = now;
                DateTo.Date = now;
            }

            // This must run after the dates are set, because in offline mode it overwrites them
            // with the stored range.
            BrandPage();


            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            m_szID = szID;
          
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSearch.BackgroundColor = Color.FromHex(App.mp.m_szColour);

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);


            if (m_bOffline)
            {
                lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";

                if (Application.Current.Properties.ContainsKey("ShiftsTime"))        
                    lblCompany.Text += " Last Sync: " + Application.Current.Properties["ShiftsTime"]?.ToString();
                
                lblCompany.TextColor = Color.Red;

                // The stored values are read back as strings and parsed, so each must hold a date
                // that DateTime.Parse accepts.
                if (Application.Current.Properties.ContainsKey("MyRotaDateFrom"))
                {
                    DateFrom.Date = DateTime.Parse(Application.Current.Properties["MyRotaDateFrom"] as string);
                }
                if (Application.Current.Properties.ContainsKey("MyRotaDateTo"))
                {
                    DateTo.Date = DateTime.Parse(Application.Current.Properties["MyRotaDateTo"] as string);
                }
                DateFrom.IsEnabled = false;
                DateTo.IsEnabled = false;
            }
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

       

        void Search_Tapped(object sender, EventArgs e)
        {
            string szFrom, szTo;

            // The range covers whole days: from midnight on the start date to the last second of
            // the end date.
            szFrom = DateFrom.Date.ToString("yyyy-MM-dd 00:00:00");
            szTo = DateTo.Date.ToString("yyyy-MM-dd 23:59:59");

            if (DateTo.Date < DateFrom.Date)
            {
                DisplayAlert("Warning", "End date cannot be before start date", "Close");
                return;
            }

            DateTime StartPeriod = DateTime.Now;


            // Loads the shifts into the object the caller passed in, so the caller's own instance
            // holds the results after the pop.
            m_shft.GetData(szFrom, szTo);
            Navigation.PopAsync();

            

            
          

        }

        void DateTo_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            if (DateTo.Date < DateFrom.Date)
            {
                // An end date earlier than the start pulls the start back to match, which leaves a
                // one-day range.
                DateFrom.Date = DateTo.Date;
            }
        }

        void DateFrom_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            if (DateTo.Date < DateFrom.Date)
            {
                DateTo.Date = DateFrom.Date;
            }
        }
        }
}
