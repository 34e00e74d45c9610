/*
 * A Xamarin.Forms page that shows a comment box for a risk assessment and sends a save request for
 * it to the server. The constructor stores the passed context, hides the navigation bar and back
 * button, and fills the box from the fourth field of the first client row. BrandPage then applies
 * the colours held by App.mp to the three buttons and hides or disables the assessment button.
 * Saving builds a query string and passes HandleSave and HandleSendFail as the callbacks for the
 * reply and for a failed send.
 */
namespace HomeCareLogger.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentComments : ContentPage {
        
        private bool m_bOffline;
        private int m_risk;
        private int m_nEvalID;
        private string[][] m_szAssessmentItems;
        private string[][] m_szClientItems;
        private string m_szSite = "";
        private string m_szID = "";
        private string m_szProblem = "";
        
        public RiskAssessmentComments(string szID, string szSite, bool bOffline, int risk, int nEvalID, string[][] szClientItems, string[][] szAssessmentItems, string szProblem) {
            InitializeComponent();
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
            m_risk = risk;
            m_nEvalID = nEvalID;
            m_szProblem = szProblem;
            m_szAssessmentItems = szAssessmentItems;
            m_szClientItems = szClientItems;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            // At least one client row with four or more fields is needed; otherwise the box keeps
            // its default text.
            if (m_szClientItems.Length != 0 && m_szClientItems[0].Length > 3) {
                tbComments.Text = m_szClientItems[0][3];
            }
            BrandPage();
        }
        
        public void BrandPage() {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAssessment.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAssessment.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            // A risk of 1 hides the button, while a null or empty item array only disables it, so
            // both checks can apply together.
            if (m_risk == 1) {
                btnAssessment.IsVisible = false;
            }
            if (m_szAssessmentItems == null || m_szAssessmentItems.Length == 0) {
                btnAssessment.IsEnabled = false;
            }
        }
        
        private void btnBack_Clicked(object sender, EventArgs e) {
            Navigation.PopAsync();
        }
        
        /// <summary>
        /// Shows a fixed alert and returns true, and the page stays open.
        /// </summary>
        public bool HandleFail(FailData fd) {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        
        /// <summary>
        /// The failed request is added to App.fds and written out through SaveFailData before the
        /// alert, so it can be resent later from the home page. The page is then closed.
        /// </summary>
        public bool HandleSendFail(FailData fd) {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            App.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            App.ip.WriteMessage(0);
            Navigation.PopAsync();
            return true;
        }
        
        public bool HandleSave(string szIn) {
            // The length check keeps Substring from throwing on replies shorter than two
            // characters. Any reply that does not start with "OK" leaves the page open so the user
            // can try again.
            if (szIn.Length >= 2 && szIn.Substring(0, 2) == "OK") {
                DisplayAlert("Review", "Record Saved Successfully", "OK");
                Navigation.PopAsync();
            } else {
                DisplayAlert("Review", "Record Not Saved - Please try again", "OK");
            }
            return true;
        }
        
        private void btnSave_Clicked(object sender, EventArgs e) {
            string szComment = "";
            // GetItems returns the items string and sets szComment through its ref parameter.
            string szItems = RiskAssessments.GetItems(ref szComment);
            // Every value except nID and CardRef goes through App.Encrypt before it is appended.
            // The date uses a 24-hour yyyy-MM-dd HH:mm:ss format.
            App.mp.CallServerFunctionRetryOff(this, "AndroidRASave?nID=" + m_szID + "&CardName=" + App.Encrypt(m_szProblem) + "&CardRef=" + m_nEvalID.ToString() + "&StaffName=" + App.Encrypt(App.mp.m_szLastUser) + "&Date=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "&Items=" + App.Encrypt(szItems) + "&Comment=" + App.Encrypt(szComment), false, new Func<string, bool>(HandleSave), new Func<FailData, bool>(HandleSendFail), true, "SavedRecord", m_bOffline);
        }
        
        public string GetComments() {
            return tbComments.Text;
        }
        
        private void btnAssessment_Clicked(object sender, EventArgs e) {
            // Opens AssessmentText on top of this page with the same assessment item array.
            Navigation.PushAsync(new AssessmentText(m_szAssessmentItems));
        }
    }
}
