/*
 * Lets a carer confirm or edit their unit ID, then starts clocking in or out for one rota entry.
 * Each button handler first saves the trimmed unit text to App.mp and the app Properties, creating
 * a new unique identifier only when the text changed. Clock in and clock out then pass the rota,
 * no-QR flag and client ID on to clockwait.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;
namespace HomeCareLogger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class clockings : ContentPage
	{
		bool m_bNoQR = false;
		public clockings (int nRotaID, bool bNoQR, string szClientID, string szClient)
		{
			InitializeComponent ();
			m_nRotaID = nRotaID;
			m_bNoQR = bNoQR;
			m_szClientID = szClientID;
			BrandPage();
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
			btnClockIn.IsEnabled = true;
			btnClockOut.IsEnabled = true;

			tbUnit.Text = App.mp.m_szUnit;

			// With no QR, the notes show the client name passed in, in place of other details.
			if (bNoQR)
            {
				lblNotes1.Text = szClient;
				lblNotes2.Text = "Not at the clients house";
            }
		}
		int m_nRotaID = -1;
		string m_szClientID = "";
		public void BrandPage()
		{
			btnBack.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
			btnClockIn.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
			btnClockOut.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);

		}
        private void Back_Tapped(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the unit is still saved below.
            Navigation.PopAsync();

			// change the unit
			if(App.mp.m_szUnit != tbUnit.Text.Trim())
            {
				App.mp.CreateUniqueIdentifier();
            }
			App.mp.m_szUnit = tbUnit.Text.Trim();
			App.Current.Properties["Unit"] = tbUnit.Text.Trim();

		}

		private void ClockIn_Tapped(object sender, EventArgs e)
		{
			// change the unit
			if (App.mp.m_szUnit != tbUnit.Text.Trim())
			{
				App.mp.CreateUniqueIdentifier();
			}
			App.mp.m_szUnit = tbUnit.Text.Trim();
			App.Current.Properties["Unit"] = tbUnit.Text.Trim();

            // The empty value is already stored before this alert blocks navigation.
            if (App.mp.m_szUnit == "")
			{
				DisplayAlert("Clock In / Out", "Please fill in your Carer ID before using this feature", "Close");
				return;
            }

			// "In" or "Out" is the only value that differs between the two handlers.
			Navigation.PushAsync(new clockwait("In", m_nRotaID, m_bNoQR, m_szClientID));
		}
		private void ClockOut_Tapped(object sender, EventArgs e)
		{
			// change the unit
			if (App.mp.m_szUnit != tbUnit.Text.Trim())
			{
				App.mp.CreateUniqueIdentifier();
			}
			App.mp.m_szUnit = tbUnit.Text.Trim();
			App.Current.Properties["Unit"] = tbUnit.Text.Trim();

			if (App.mp.m_szUnit == "")
			{
				DisplayAlert("Clock In / Out", "Please fill in your Carer ID before using this feature", "Close");
				return;
			}

			Navigation.PushAsync(new clockwait("Out", m_nRotaID, m_bNoQR, m_szClientID));
		}
	}
}
