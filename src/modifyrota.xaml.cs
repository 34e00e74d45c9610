/*
 * Lets the user pick a date (default today) and open rota views for it. Search and the client and
 * client-day buttons each push a rotaspread page with mode 0, 1 or 2 and the stored read flag;
 * Summary pushes rotasummary; visibility and access depend on the web service version.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Geolocator;

namespace HomeCareLogger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

	public partial class modifyrota : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and passed unchanged to every rotaspread page opened from
		/// here.
		/// </summary>
		bool m_bRead = false;
		public modifyrota(bool  bRead)
		{
			InitializeComponent();
			// BrandPage uses the named controls, so it must run after InitializeComponent.
			BrandPage();

			m_bRead = bRead;

			DateTime dt = System.DateTime.Now;
			DateFrom.Date = dt;

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);


			// At service version 1000 or below, only the Search and Back buttons stay shown.
			if (App.mp.Int32Parse(App.m_szServiceVer) <= 1000)
			{
                btnClientView.IsVisible = false;
                btnClientDayView.IsVisible = false;
                btnSummaryView.IsVisible = false;
			}
		}

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;

			btnSearch.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnClientDayView.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnClientView.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnSummaryView.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		private void Back_Tapped(object sender,EventArgs e)
		{
			Navigation.PopAsync();
		}

		private void Search_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new HomeCareLogger.Views.rotaspread(DateFrom.Date, 0, m_bRead));
		}

		private void ClientView_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new HomeCareLogger.Views.rotaspread(DateFrom.Date,1, m_bRead));
		}
		private void ClientDayView_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new HomeCareLogger.Views.rotaspread(DateFrom.Date, 2, m_bRead));
		}
		private void Summary_Tapped(object sender, EventArgs e)
		{
			// Versions 1001 to 1006 still show this button, but tapping it only shows an alert;
			// above 1006 the summary opens.
			if (App.mp.Int32Parse(App.m_szServiceVer) <= 1006)
			{
				DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
			}
			else
			{
				Navigation.PushAsync(new HomeCareLogger.Views.rotasummary(DateFrom.Date));
			}
		}
	

	}



}
