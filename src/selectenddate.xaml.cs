using HomeCareLogger.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class selectenddate : ContentPage
    {
        public selectenddate()
        {
            InitializeComponent();
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        bool m_bLeave;
        public DateTime m_st;
        public DateTime m_en;
        /// <summary>
        /// Show creates a second page and waits on a worker thread, checking m_bLeave every 200 ms,
        /// until Save, Cancel or the back button pops that page. The returned task yields the last day.
        /// </summary>
        public Task<DateTime> Show(DateTime st, DateTime en, Page parent, string btntext)
        {
            selectenddate asel = new selectenddate();
            asel.DateTo.Date = en.Date;
            asel.DateFrom.Date = st.Date;
            parent.Navigation.PushAsync(asel);
            asel.btnSave.Text = btntext;

            return Task.Run(() =>
            {
                while (asel.m_bLeave == false)
                {
                    Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();
                }
                // The range is copied into the instance that Show was called on, not into the
                // pushed page, so callers read m_st and m_en from that instance after awaiting.
                m_st = asel.DateFrom.Date;
                m_en = asel.DateTo.Date;
                return asel.DateTo.Date;

            });
        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
                // Dates are compared without time, so an equal first and last day passes as a
                // one-day range.
                if(DateTo.Date < DateFrom.Date)
                {
                    DisplayAlert("Incorrect Date", "Please select an end date after the start date", "Close");
                    return;
                }
                m_bLeave = true;
                Navigation.PopAsync();
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Setting the last day before the first day makes a cancelled selection return an
            // empty range, so the callers send nothing.
            DateTo.Date = DateFrom.Date.AddDays(-1);
            m_bLeave = true;
            Navigation.PopAsync();
        }

        // The back button leaves as Cancel does.
        protected override bool OnBackButtonPressed()
        {
            Cancel_Tapped(this, EventArgs.Empty);
            return true;
        }
    }
}
