/*
 * Shows a client's evaluations as a grid of coloured buttons fetched from the server, and opens a
 * detail page when one is tapped. The constructor stores the client ID, site name and offline
 * flag, brands the page and starts the server call. HandleReturn then adds grid rows and one
 * button per returned row. Each button opens either the care notes page or the care plan page,
 * passing along the stored ID, site and flag. The fixed buttons are disabled when the first user
 * row's Evaluations value is below 2.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carepage2 : ContentPage
    {
        private bool m_bOffline = false;
        /// <summary>
        /// Filled by HandleReturn from the server reply. Per row, column 0 is the button text,
        /// column 1 its tag, and column 3 picks the tap handler, so each row needs at least four
        /// entries.
        /// </summary>
        String[][] szEvaluationsRows = null;
        private String m_szID = "";
        private String m_szSite = "";

        public carepage2(String szID, String szSite, bool bOffline)
        {
            InitializeComponent();
            m_szID = szID;
            m_szSite= szSite;
            m_bOffline= bOffline;
            lblClient.Text = m_szSite;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            // The reply is handled later by HandleReturn, or by HandleFail if the call fails, so
            // the grid stays empty until then.
            App.mp.CallServerFunctionRetry(this, "HCAndroidEvaluations?nID=" + szID,false, HandleReturn, HandleFail, true);

        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLatestNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCarePlan.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRiskAssessment.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnMedicalBook.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFinancial.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.Transparent;
        }


        /// <summary>
        /// Returns true after showing the alert.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// A null reply leaves the page unchanged but still returns true.
        /// </summary>
        public bool HandleReturn(String szIn)
        {
            if (szIn != null)
            {
                szEvaluationsRows = App.mp.getReturnedRows(szIn);

                String szEvaluations = "";
                if (Application.Current.Properties.ContainsKey("Evaluations"))
                {
                    szEvaluations = Application.Current.Properties["Evaluations"] as String;
                }

                // Counting starts at 5 because buttons fill two-column cells from index 5. For
                // example, 3 rows give nLen 8, so 8/2+1 = 5 rows of height 100 are added.
                int nLen = 5;
                foreach (String[] ss in szEvaluationsRows)
                {
                    nLen++;
                }
                for (int i = 0; i < (nLen / 2) + 1; i++)
                {
                    RowDefinition r = new RowDefinition();
                    r.Height = new GridLength(100);
                    MG2.RowDefinitions.Add(r);
                }

                // Resets to the same start index. Index n goes to column n%2 and row n/2, so index
                // 5 sits at column 1, row 2, and index 6 at column 0, row 3.
                nLen = 5;
                foreach (String[] ss in szEvaluationsRows)
                {
                    MyButton b = new MyButton();
                    b.Text = ss[0];
                    b.szTag = ss[1];
                    b.HorizontalOptions = LayoutOptions.FillAndExpand;
                    b.VerticalOptions = LayoutOptions.FillAndExpand;
                    b.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                    b.BorderColor = Color.White;
                    b.Margin = 1;
                    // Rows with no fourth value open the care plan page; the rest open care notes.
                    if (ss[3] == null)
                    {
                        b.Clicked += PCCarePlan_Tapped;
                    }
                    else
                    {
                        b.Clicked += DailyTasks_Tapped;
                    }
                    MG2.Children.Add(b, nLen % 2, nLen / 2);
                    nLen++;
                }
                if (login.UserRows[0].Evaluations < 2)
                {
                    btnLatestNotes.IsEnabled = false;
                    btnCarePlan.IsEnabled = false;
                    btnRiskAssessment.IsEnabled = false;
                    btnMedicalBook.IsEnabled = false;
                    btnFinancial.IsEnabled = false;
                }
           }
            return true;
        }

        private void DailyTasks_Tapped(object sender, EventArgs e)
        {
            // Care notes open only when the parsed service version is above 1002; otherwise an
            // alert is shown.
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1002) 
            {
                Navigation.PushAsync(new carenotes(m_szID, m_szSite, m_bOffline, ((MyButton)sender).szTag));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }
        private void PCCarePlan_Tapped(object sender, EventArgs e)
        {
            // This passes the button's Text, while DailyTasks_Tapped passes its szTag.
            Navigation.PushAsync(new pccareplan(m_szID, m_szSite, m_bOffline, ((MyButton)sender).Text));
        }

        private void LatestNotes_Tapped(object sender, EventArgs e)
        {

        }

        private void CarePlan_Tapped(object sender, EventArgs e)
        {

        }

        private void RiskAssessment_Tapped(object sender, EventArgs e)
        {

        }

        private void CommsBook_Tapped(object sender, EventArgs e)
        {

        }

        private void MedicalBook_Tapped(object sender, EventArgs e)
        {

        }

        private void Financial_Tapped(object sender, EventArgs e)
        {

        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack.
            Navigation.PopAsync();
        }
    }
}
