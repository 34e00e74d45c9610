/*
 * Builds the main menu shown after login. It hides or disables buttons based on the first user
 * row's permission flags, the server's service version and whether the app is offline, and paints
 * every button in the brand colour. Each button pushes another page. On log out the page either
 * pops straight to the root or, when online and the service is new enough, first sends four server
 * requests. Each successful reply counts down nSyncCount, and the last one pops to root, clears
 * the login ID and reports completion.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using HomeCareLogger.Models;

using Xamarin.Forms.Xaml.Diagnostics;

namespace HomeCareLogger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class main : ContentPage
	{
		/// <summary>
		/// Number of sync replies still awaited. Synchronise sets it to 4 and HandleReturn
		/// decrements it.
		/// </summary>
		private int nSyncCount = 0;
		private bool m_bOffline = false;
		/// <summary>
		/// Set when the user's Rota flag is 1, then passed to the modifyrota page.
		/// </summary>
		private bool m_bRead = false;

		public main(bool bOffline)
		{
			// Must be set before BrandPage runs, because BrandPage reads it to apply offline mode.
			m_bOffline = bOffline;
			InitializeComponent ();

			// Runs after InitializeComponent so the named buttons and label already exist.
			BrandPage();

			NavigationPage.SetHasNavigationBar(this,false);
			NavigationPage.SetHasBackButton(this, false);
			
			// Each permission check first tests Length, so an empty user list leaves every button
			// visible.
			if( login.UserRows.Length>0 && login.UserRows[0].Clients==0 )
            {
				btnServiceUsers.IsVisible = false;
            }

			if (login.UserRows.Length > 0 && login.UserRows[0].Rota == 0 )
			{
				btnModifyRota.IsVisible = false;
				btnReports.IsVisible = false;
			}
			if (login.UserRows.Length > 0 && login.UserRows[0].Messages == 0)
			{
				btnCallLog.IsVisible = false;
			}
			if (login.UserRows.Length > 0 && login.UserRows[0].Rota == 1)
            {
				m_bRead = true;
            }

			if (login.UserRows.Length > 0 && login.UserRows[0].Alarms == 0)
			{
				btnAlarms.IsVisible = false;
			}

			if (App.mp.Int32Parse(App.m_szServiceVer) < 1005 )	// For < 1.5 service disable Reports
			{
				btnReports.IsEnabled = false;
			}
			// Versions are compared as integers, so a service reporting 1005 keeps Reports enabled
			// but still disables Call Log.
			if (App.mp.Int32Parse(App.m_szServiceVer) < 1006)
			{
				btnCallLog.IsEnabled = false;
			}
		}

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnAreas.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnRota.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnModifyRota.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnServiceUsers.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnReports.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnCallLog.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnLogOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnAlarms.BackgroundColor = Color.FromHex(App.mp.m_szColour);

			// Offline mode disables four buttons; Rota, Service Users, Alarms and Log Out keep
			// their earlier state.
			if (m_bOffline == true)
			{
				btnAreas.IsEnabled = false;
				btnModifyRota.IsEnabled = false;
				btnReports.IsEnabled = false;
				btnCallLog.IsEnabled = false;

				lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";
				// The last sync time is appended only when a UsersTime value has been stored.
				if (Application.Current.Properties.ContainsKey("UsersTime"))
					lblCompany.Text = lblCompany.Text + " Last Sync: " +  Application.Current.Properties["UsersTime"]?.ToString();
				lblCompany.TextColor = Color.Red;
			}
        }
		// Area Rota
		void Areas_Tapped(object sender, EventArgs e)
		{
			// Send user to Area page
			Navigation.PushAsync( new area());
		}
		// Site Rota
		void Rota_Tapped(object sender, EventArgs e)
		{
			DateTime d = DateTime.Today;
			// The range covers all of today, from 00:00:00 to 23:59:59.
			string szFrom = d.ToString("yyyy-MM-dd 00:00:00");
			string szTo = d.ToString("yyyy-MM-dd 23:59:59");
			// Send user to Rota Page
			Navigation.PushAsync( new shifts( szFrom,szTo, App.mp.szLogID, App.mp.m_szLastUser,m_bOffline));
		}
		void ModifyRota_Tapped(object sender, EventArgs e)
		{
			// Send user to modify shifts page
			Navigation.PushAsync(new modifyrota(m_bRead));
		}


		void ServiceUsers_Tapped(object sender, EventArgs e)
		{
			// Send user to Service User page
			Navigation.PushAsync(new clients(m_bOffline));
		}

		void Reports_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new reports());
		}

		void CallLog_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new calllog());
		}
		private Task<bool> PopToRootAsync()
		{
			// The pop is started but not awaited, and the login ID is cleared at once, so the
			// returned task is already complete.
			Navigation.PopToRootAsync();
			App.mp.m_nLoginID = 0;
			return Task.FromResult(true);
		}

		async void LogOut_Tapped(object sender, EventArgs e)
		{
			// An offline logout skips synchronisation entirely.
			if( m_bOffline == false )
			{
				await Synchronise();
			}
			else
				await PopToRootAsync();
			return;
		}

		private async Task Synchronise()
		{
			// With a service below 1010, logging out never offers a sync.
			if (App.mp.Int32Parse(App.m_szServiceVer) < 1010)
			{
				await PopToRootAsync();
				return;
			}
			// First Ask if Sync before Logout
			string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Synchronise before log out? Store the latest off-line data", "No", "Yes");
			// Only the exact result "No" skips the sync; any other result goes on to synchronise.
			if (action == "No")
			{
				await PopToRootAsync();
				return;
			}
			// Must equal the number of CallServerFunctionRetryOff calls below (Version, Users,
			// Shifts, Clients), since HandleReturn pops only when the count reaches zero.
			nSyncCount = 4;
			// Get Users
			// Get Rota
			// Get Areas
			// Get Clients
			string szAreas = "'";

			foreach( string szArea in App.mp.selectedAreas )
            {
				// szAreas starts as a single quote, so this branch always runs. For areas A and B
				// the result is '','A','B', and with no areas it is ''.
				if (szAreas.Length > 0)
					szAreas = szAreas + "','" + szArea;
				else
					szAreas = szArea;
            }
			szAreas = szAreas + "'";

			// Get Version details
			App.mp.CallServerFunctionRetryOff(null, "GetVersion", false, HandleReturn, HandleFail, true, "Version", false);

			App.mp.CallServerFunctionRetryOff(null, "W8NFCUsersByName?szName=" + App.Encrypt(App.mp.m_szLastUser), false, HandleReturn, HandleFail, true, "Users", false);
			DateTime tTo = DateTime.Today;
			string szFrom = tTo.ToString("yyyy-MM-dd HH:mm:ss");
			// DateTime.Today has no time part, so both ends are 00:00:00, with the end seven days
			// after the start.
			tTo = DateTime.Today; 
			tTo = tTo.AddDays(7);
			string szTo = tTo.ToString("yyyy-MM-dd HH:mm:ss");
			Application.Current.Properties["MyRotaDateFrom"] = szFrom;
			Application.Current.Properties["MyRotaDateTo"] = szTo;
			App.mp.CallServerFunctionRetryOff(null, "AndroidRotaFromTo?nID=" + App.mp.szLogID +"&from="+ szFrom + "&to=" + szTo, false, HandleReturn, HandleFail,true, "Shifts", false);
			App.mp.CallServerFunctionRetryOff(this, "AndroidDataInAreaSync?szAreas="+szAreas, false, HandleReturn, HandleFail, true, "Clients", false);

		}
		public bool HandleFail(FailData fd)
		{
			// A failure shows this alert but leaves nSyncCount unchanged, so that sync run never
			// reaches zero in HandleReturn.
			DisplayAlert("Communications Problem", "Server not found", "Close");
			return true;
		}

		public bool HandleReturn(String szIn)
		{
			// Called once per successful reply; the fourth reply brings the count to zero.
			nSyncCount--;
			if (nSyncCount == 0)
			{
				Navigation.PopToRootAsync();
				App.mp.m_nLoginID = 0;
				DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
			}
			return true;
		}

		private void btnAlarms_Clicked(object sender, EventArgs e)
		{
			// Builds the same quoted area list as Synchronise and hands it to the alarms page.
			string szAreas = "'";
			foreach(string szArea in App.mp.selectedAreas)
            {
				if (szAreas.Length > 0)
					szAreas = szAreas + "','" + szArea;
				else
					szAreas = szArea;
            }
			szAreas = szAreas + "'";
			// Send user to Alarms page
			Navigation.PushAsync(new alarms(szAreas));
		}
	}
}
