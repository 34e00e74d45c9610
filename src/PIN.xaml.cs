/*
 * A PIN entry page, coloured and titled from App.mp, that opens the settings page when the typed
 * PIN equals App.mp.m_szPIN and otherwise alerts and leaves.
 */
namespace HomeCareLogger.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PIN : global::Xamarin.Forms.ContentPage {
        
        public PIN() {
            this.InitializeComponent();
            // Runs after InitializeComponent, which creates the named controls it sets.
            this.BrandPage();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        }
        
        public void BrandPage() {
            this.lblCompany.Text = App.mp.m_szName;
            this.btnLogin.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
            this.btnBack.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
        }
        
        private void Back_Tapped(object sender, global::System.EventArgs e) {
            Navigation.PopAsync();
        }
        
        private async void Login_Tapped(object sender, global::System.EventArgs e) {
            string pin = "";
            
            // Empty entry text can be null; mapping it to "" lets an empty stored PIN match an
            // empty box.
            if(tbPIN.Text == null)
            {
                pin = "";
            }
            else
            {
                pin = tbPIN.Text;
            }
            
                if (App.mp.m_szPIN == pin)
                {
                    await Navigation.PushAsync(new settings());
                }
                else
                {
                    await DisplayAlert("PIN Authority", "PIN incorrect", "OK");
                    // Popping only after the alert is dismissed returns to the previous page, so
                    // no retry is offered here.
                    await Navigation.PopAsync();
                }
        }
    }
}
