/*
 * Shows one care check and lets the user mark it actioned or outstanding, add a note and pick a
 * delay, then sends that review to the server when Back is tapped. The constructor keeps the task,
 * review and alarm ids that Back_Tapped later puts into the request. The delay picker offers 1 to
 * 14 and is enabled only while the actioned switch is off. Cancel closes the page without sending
 * anything.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class actioncheck : ContentPage
    {
        private string m_careTaskId = "";
        private string m_reviewId = "";
        private string m_alarmId = "";

        //************************************************************
        public actioncheck(string careTaskId, string reviewId, string szCheck, string alarmId)
        {
	    InitializeComponent();

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Adds the items "1" to "14", so a picker index maps to its day count by adding one.
            for ( int i = 0; i < 14; i++ )
            {
                cbDays.Items.Add((i + 1).ToString());
            }

            cbDays.SelectedIndex = 0;
            // The page opens with the switch on, so the picker starts disabled, the same state
            // OnToggled sets for an on switch.
            cbDays.IsEnabled = false;
            swActioned.IsToggled = true;

            Task.Text = szCheck;
            m_careTaskId = careTaskId;
            m_reviewId = reviewId;
            m_alarmId = alarmId;
        } // actioncheck

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleTasks(string szIn)
        {
            return true;
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            string szState = "outstanding";

            if ( swActioned.IsToggled )
            {
                szState = "actioned";
            }

            // The delay is the index plus one, so index 0 sends delay=1. Status, note and user go
            // through App.Encrypt, while the ids and the local timestamp are sent as they are.
            string szAddOn = "AndroidTaskReview?careTaskId=" + m_careTaskId + "&reviewId=" + m_reviewId +
                             "&delay=" + (cbDays.SelectedIndex + 1).ToString() + "&status=" + App.Encrypt(szState) +
                             "&note=" + App.Encrypt(ReviewNotes.Text) + "&user=" + App.Encrypt(App.mp.m_szLastUser) +
                             "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&alarmId=" + m_alarmId;
            // HandleTasks ignores the reply text, and HandleFail shows a server-not-found alert;
            // both return true.
            App.mp.CallServerFunctionRetry(this, szAddOn, false, HandleTasks, HandleFail, true);

            shiftinfo.m_this.LatestNotes();

            Navigation.PopAsync();
        }
        void OnToggled(object sender, ToggledEventArgs e)
        {
            // Turning the switch off enables the picker, and turning it back on disables it again.
            if ( swActioned.IsToggled )
                cbDays.IsEnabled = false;
            else
                cbDays.IsEnabled = true;
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
