/*
 * A Xamarin.Forms menu page for one record, identified by an ID and a site, that opens notes, life
 * story, body map, report and assessment pages. The constructor applies branding first. It then
 * disables buttons using the values in the first row of login.UserRows, and hides two buttons when
 * the number parsed from App.m_szServiceVer is below fixed thresholds. Each tap handler pushes a
 * new page and passes on the stored ID and site. Some handlers check the service version first and
 * show an alert instead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carepage : ContentPage
    {
        string m_szID = "";
        string m_szSite = "";
        /// <summary>
        /// Static, so every instance shares it. Each constructor overwrites it, and handlers read
        /// whatever value was set most recently.
        /// </summary>
        public static bool m_bOffline;

        public carepage(string szID, string szSite, bool bOffline)
        {
            InitializeComponent();

            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;

            BrandPage();

            // Requires login.UserRows to have at least one row. Notes need Evaluations of 2 or
            // more, so a value of 1 disables notes but leaves both report buttons enabled.
            if (login.UserRows[0].Evaluations < 2)
            {
                btnNotes.IsEnabled = false;
            }

            if (login.UserRows[0].Evaluations == 0)
            {
                btnReport.IsEnabled = false;
                btnReportLatest.IsEnabled = false;
            }

            if (login.UserRows[0].SocialCare == 0)
            {
                btnLifeStory.IsEnabled = false;
            }

            // Enabling comes from the user row and visibility comes from the service version. The
            // two checks are independent, so a button can be enabled yet hidden.
            if (App.mp.Int32Parse(App.m_szServiceVer) < 1008)
            {
                btnLifeStory.IsVisible = false;
            }

            if (login.UserRows[0].BodyMap == 0)
            {
                btnBodyMap.IsEnabled = false;
            }

            if (App.mp.Int32Parse(App.m_szServiceVer) < 1009)
            {
                btnBodyMap.IsVisible = false;
            }

            if (login.UserRows[0].HealthAssessments == 0)
            {
                btnHealthAssessments.IsEnabled = false;
            }

            if (login.UserRows[0].RiskAssessments == 0)
            {
                btnRiskAssessments.IsEnabled = false;
            }

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Every button gets the same colour from App.mp. A new button added to the page must be
        /// added here to match.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLifeStory.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBodyMap.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReportLatest.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRiskAssessments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnHealthAssessments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Notes_Tapped(object sender, System.EventArgs e)
        {
            // The test is strictly greater than, so version 1012 itself shows the alert and 1013
            // opens the notes.
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1012)
            {
                // PushAsync is not awaited, so the handler returns before navigation finishes.
                Navigation.PushAsync(new carenotes(m_szID, m_szSite, m_bOffline));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void LifeStory_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new lifestory(m_szID, m_szSite));
        }

        void BodyMap_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new bodymap(m_szID, m_szSite));
        }

        void Reports_Tapped(object sender, System.EventArgs e)
        {
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1002)
            {
                // The last argument is the only difference between the two report buttons: 0 here
                // and 1 for the latest-report button.
                Navigation.PushAsync(new carereports(m_szID, m_szSite, 0));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void ReportsLatest_Tapped(object sender, System.EventArgs e)
        {
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1002)
            {
                Navigation.PushAsync(new carereports(m_szID, m_szSite, 1));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void Cancel_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        void btnHealthAssessments_Clicked(object sender, System.EventArgs e)
        {
            // Health and risk assessments use the same list page, chosen by the last argument, 1
            // here and 0 for risk.
            Navigation.PushAsync(new RiskAssessmentList(m_szID, m_szSite, m_bOffline, 1));
        }

        void btnRiskAssessments_Clicked(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new RiskAssessmentList(m_szID, m_szSite, m_bOffline, 0));
        }
    }
}
