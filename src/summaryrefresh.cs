/*
 * Lets the user edit the filters and display options of a shared rotasummary object, then closes
 * itself and asks that object to refresh. The constructor copies the summary's dates, size, hours
 * flag and chosen names into the controls, and fills each picker with "All" followed by the
 * summary's lists. Save, both zoom buttons and a first-time Cancel each check the date span, pop
 * the page, write the controls back into the summary and call Refresh.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;


namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class summaryrefresh : ContentPage
    {
		/// <summary>
		/// Shared summary object, read when the page opens and written back when it closes.
		/// </summary>
		private rotasummary m_rs;
		/// <summary>
		/// True when the page is shown before any summary settings have been applied; this changes
		/// what Cancel does.
		/// </summary>
		private bool m_bFirst;

		public summaryrefresh (DateTime st, DateTime en, rotasummary rs, bool bFirst)
        {
            InitializeComponent();

			this.BrandPage();
			NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
			m_rs = rs;
			m_bFirst = bFirst;
			DateFrom.Date = st.Date;
			DateTo.Date = en.Date;
			// Size moves in steps of 10 between 20 and 40, so at 30 both zoom buttons stay
			// visible.
			if(m_rs.nSize <= 20)
			{
				btnZoomOut.IsVisible = false;
			}
			if(m_rs.nSize >= 40)
			{
				btnZoomIn.IsVisible = false;
			}
			if(m_rs.showHours == 1)
			{
				swHours.IsToggled = true;
			}
			else
			{
				swHours.IsToggled = false;
			}

			cbPayRate.Items.Add("All");
			cbPayRate.SelectedIndex = 0;
			// Item 0 is "All", so matches start at index 1; with no matching name "All" stays
			// selected, and with duplicate names the last match wins.
			Int32 i = 1;
			foreach (StorageType sr in m_rs.pay)
			{
				cbPayRate.Items.Add(sr.description);
				if(m_rs.szRate == sr.description)
				{
					cbPayRate.SelectedIndex = i;
				}
				i++;
			}

			cbEmployee.Items.Add("All");
			cbEmployee.SelectedIndex = 0;
			i = 1;
			foreach (StorageType sr in m_rs.employees)
			{
				cbEmployee.Items.Add(sr.description);
				if (m_rs.szEmployee == sr.description)
				{
					cbEmployee.SelectedIndex = i;
				}
				i++;
			}

			cbClient.Items.Add("All");
			cbClient.SelectedIndex = 0;
			i = 1;
			foreach (StorageType sr in m_rs.clients)
			{
				cbClient.Items.Add(sr.description);
				if (m_rs.szClient == sr.description)
				{
					cbClient.SelectedIndex = i;
				}
				i++;
			}

			cbGroup.Items.Add("All");
			cbGroup.SelectedIndex = 0;
			i = 1;
			foreach (StorageType sr in m_rs.groups)
			{
				// Groups with ID 0 or less are left out, and i only advances for added items so it
				// stays in step with picker positions.
				if (sr.ID > 0)
				{
					cbGroup.Items.Add(sr.description);
					if (m_rs.szGroup == sr.description)
					{
						cbGroup.SelectedIndex = i;
					}
					i++;
				}
			}
		}

		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;
			btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnZoomIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnZoomOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		void Save_Tapped(object sender, EventArgs e)
		{
			// From the 1st to the 28th gives 27 days and is accepted; to the 29th gives 28 and is
			// rejected, as is an end date before the start.
			TimeSpan ts = (DateTo.Date - DateFrom.Date);
			if (ts.Days < 0 || ts.Days >= 28)
			{
				DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
				return;
			}
			// PopAsync is not awaited, so the summary is updated and refreshed while the page is
			// still closing.
			this.Navigation.PopAsync();
			m_rs.setdate(DateFrom.Date, DateTo.Date);
			// The picker's text is stored, so choosing "All" saves the literal string "All".
			m_rs.szRate = cbPayRate.Items[cbPayRate.SelectedIndex];
			m_rs.szEmployee = cbEmployee.Items[cbEmployee.SelectedIndex];
			m_rs.szClient = cbClient.Items[cbClient.SelectedIndex];
			m_rs.szGroup = cbGroup.Items[cbGroup.SelectedIndex];
			if (swHours.IsToggled == true)
			{
				m_rs.showHours = 1;
			}
			else
			{
				m_rs.showHours = 0;
			}
			m_rs.Refresh();
		}

		void ZoomIn_Tapped(object sender, EventArgs e)
		{
			TimeSpan ts = (DateTo.Date - DateFrom.Date);
			if (ts.Days < 0 || ts.Days >= 28)
			{
				DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
				return;
			}
			// The size can pass the 20–40 range here, because the zoom buttons are hidden only
			// when the page opens.
			m_rs.nSize = m_rs.nSize + 10;
			this.Navigation.PopAsync();
			m_rs.setdate(DateFrom.Date, DateTo.Date);
			m_rs.szRate = cbPayRate.Items[cbPayRate.SelectedIndex];
			m_rs.szEmployee = cbEmployee.Items[cbEmployee.SelectedIndex];
			m_rs.szClient = cbClient.Items[cbClient.SelectedIndex];
			m_rs.szGroup = cbGroup.Items[cbGroup.SelectedIndex];
			if (swHours.IsToggled == true)
			{
				m_rs.showHours = 1;
			}
			else
			{
				m_rs.showHours = 0;
			}
			m_rs.Refresh();
		}

		void ZoomOut_Tapped(object sender, EventArgs e)
		{
			TimeSpan ts = (DateTo.Date - DateFrom.Date);
			if (ts.Days < 0 || ts.Days >= 28)
			{
				DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
				return;
			}
			m_rs.nSize = m_rs.nSize - 10;
			this.Navigation.PopAsync();
			m_rs.setdate(DateFrom.Date, DateTo.Date);
			m_rs.szRate = cbPayRate.Items[cbPayRate.SelectedIndex];
			m_rs.szEmployee = cbEmployee.Items[cbEmployee.SelectedIndex];
			m_rs.szClient = cbClient.Items[cbClient.SelectedIndex];
			m_rs.szGroup = cbGroup.Items[cbGroup.SelectedIndex];
			if (swHours.IsToggled == true)
			{
				m_rs.showHours = 1;
			}
			else
			{
				m_rs.showHours = 0;
			}
			m_rs.Refresh();
		}

		void Cancel_Tapped(object sender, EventArgs e)
		{
			// On a first showing, Cancel applies the settings just like Save; otherwise it closes
			// the page and changes nothing.
			if (m_bFirst == true)
			{
				TimeSpan ts = (DateTo.Date - DateFrom.Date);
				if (ts.Days < 0 || ts.Days >= 28)
				{
					DisplayAlert("Date Limit", "Please select a period no greater than 28 days", "Close");
					return;
				}
				this.Navigation.PopAsync();
				m_rs.setdate(DateFrom.Date, DateTo.Date);
				m_rs.szRate = cbPayRate.Items[cbPayRate.SelectedIndex];
				m_rs.szEmployee = cbEmployee.Items[cbEmployee.SelectedIndex];
				m_rs.szClient = cbClient.Items[cbClient.SelectedIndex];
				m_rs.szGroup = cbGroup.Items[cbGroup.SelectedIndex];
				if (swHours.IsToggled == true)
				{
					m_rs.showHours = 1;
				}
				else
				{
					m_rs.showHours = 0;
				}
				m_rs.Refresh();
			}
			else
			{
				this.Navigation.PopAsync();
			}
		}

	}
}
