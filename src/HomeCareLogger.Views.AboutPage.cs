/*
 * An about screen that fills its labels, two button colours and a logo from fields on App.mp,
 * hides the navigation bar and back button, and opens a web page, a PIN page or an import page
 * when tapped. The constructor has to call InitializeComponent before BrandPage, because branding
 * writes to the controls that call creates.
 */
using System;
using Xamarin.Forms;

namespace HomeCareLogger.Views {
    
    
    /// <summary>
    /// AboutPage
    /// </summary>
    public partial class AboutPage : global::Xamarin.Forms.ContentPage {
        
        public static AboutPage ap;

        public AboutPage() {
            this.InitializeComponent();
            // Each new AboutPage replaces the instance held in this static field.
            ap = this;
            BrandPage();
            this.SetValue(global::Xamarin.Forms.NavigationPage.HasNavigationBarProperty, false);
            this.SetValue(global::Xamarin.Forms.NavigationPage.HasBackButtonProperty, false);
            lblVer.Text = App.mp.m_szID;
        }

        public global::Xamarin.Forms.ImageSource LoadImage()
        {
            // The decoding happens once, and the stream factory wraps the same bytes in a fresh
            // MemoryStream each time the source is read.
            byte[] data = Convert.FromBase64String(App.mp.m_szImage);

            return global::Xamarin.Forms.ImageSource.FromStream(() => new System.IO.MemoryStream(data));
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            this.btnSetting.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
            btnImport.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);

            // A non-empty value is decoded as base64 image data, and an empty one falls back to
            // the bundled image file.
            if (App.mp.m_szImage != "")
            {
                img.Source = this.LoadImage();
            }
            else
            {
                img.Source = Xamarin.Forms.ImageSource.FromFile("SytaVan_transp160x80.png");
            }
        }

        void Web_Tapped(System.Object sender, System.EventArgs e)
        {
            Device.OpenUri(new Uri("http://sytavan.example"));
        }

        void Settings_Tapped(object sender, System.EventArgs e)
        {
            // PushAsync is not awaited, so the handler returns before the navigation finishes.
            Navigation.PushAsync(new PIN());
        }

        void Import_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new import());
        }
    }
}
