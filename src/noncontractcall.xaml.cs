/*
 * Shows a page for adding a non-contracted call. It lets the user pick a date, start and end
 * times, pay rate, funder, notes and optional carers leaving and arriving. Show builds and pushes
 * the page, filling funders and presetting times from a quarter-hour slot index. It returns a task
 * that finishes once m_bOut is set. Save_Tapped validates the times, appends the carer lines to
 * the notes and, on a new enough service, sends everything to the server in one request. It then
 * pops the page and switches the shared rota to insert mode 2.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace HomeCareLogger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class noncontractcall : ContentPage
	{
		/// <summary>
		/// Set by Save, Cancel or the back button; the task returned by Show polls it to know the
		/// page is gone.
		/// </summary>
		public bool m_bOut = false;
		public string m_szFrom, m_szTo, m_szSavedAreas, m_empID, m_clientID, m_groupID; public int m_at;
		public List<Funder> m_lfnd;

		public noncontractcall()
		{
			InitializeComponent();

			BrandPage();

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);

			// The first pay rate is preselected, so the pay picker has a selection whenever any
			// rates exist.
			int n = 0;
			foreach ( PayRate ls in rotaspread.payrates )
			{
				cbPayRate.Items.Add(ls.description);
				if ( n == 0 ) cbPayRate.SelectedIndex = n;
				n++;
			}
			// "Not required" sits at index 0, so employee names start at index 1 in both carer
			// pickers.
			cbCarerOut.Items.Add("Not required");
			cbCarerIn.Items.Add("Not required");
			cbCarerOut.SelectedIndex = 0;
			cbCarerIn.SelectedIndex = 0;
			foreach (string item in rotaspread.m_cbEmployeesC.Items)
			{
				cbCarerOut.Items.Add(item);
				cbCarerIn.Items.Add(item);
			}
		}

		public static Task<string> Show(Page parent, String empID, String clientID, int at, String szDate, String szFrom, String szTo, String szSavedAreas, List<Funder> lfnd, String nGroupID)
		{
			noncontractcall asel = new noncontractcall();
			int n = 0;

			foreach (Funder ls in lfnd)
			{
				asel.cbFunder.Items.Add(ls.description);
				if ( n == 0 ) asel.cbFunder.SelectedIndex = n;
				n++;
			}

			asel.DateFrom.Date = DateTime.Parse(szDate);
			asel.m_szFrom = szFrom;
			asel.m_szTo = szTo;
			asel.m_szSavedAreas = szSavedAreas;
			asel.m_empID = empID;
			asel.m_lfnd = lfnd;
			asel.m_clientID = clientID;
			asel.m_groupID = nGroupID;
			asel.m_at = at;

			int at2 = at + 1;

			// The slot index counts quarter hours from midnight, so at = 37 gives 9 hours and (37
			// - 36) * 15 = 15 minutes, a start of 09:15. The end is one slot later, 09:30.
			asel.FromTime.Time = new TimeSpan(at / 4, (at - (at / 4 * 4)) * 15, 0);
			asel.ToTime.Time = new TimeSpan(at2 / 4, (at2 - (at2 / 4 * 4)) * 15, 0);

			parent.Navigation.PushAsync(asel);

			// Completes only after Save, Cancel or the back button sets m_bOut; it polls every
			// 200 ms on a pool thread and always yields an empty string.
			return Task.Run<String>(() =>
			{
				while (!asel.m_bOut)
					Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();

				return "";
			});
		}

		void Save_Tapped(Object sender, EventArgs e)
		{
			// An end of 00:00 is taken as 24:00, so 23:30 to 00:00 measures 30 minutes.
			TimeSpan t2 = ToTime.Time;
			if ( t2.TotalMinutes == 0 ) 
			{
				t2 = new TimeSpan(1, 0, 0, 0);
			}
			TimeSpan t1 = t2 - FromTime.Time;

			// Compares with t2, so an end of 00:00 counts as midnight at the end of the day.
			if (t2 < FromTime.Time)
			{
				DisplayAlert("Shift Time", "End time must be greater than start time", "OK");
				return;
			}

			// Rejects calls under 15 minutes, such as 09:00 to 09:10.
			if (t1.TotalMinutes < 15)
			{
				DisplayAlert("Minimum Time Period", "Call too short a length to show on the rota. Extend the 'To' time and then 'Save'", "OK");
				return;
			}

			// Integer division drops the remainder, so 07 minutes gives 5 * 5 = 5, which differs
			// from 7 and is rejected.
			if ((ToTime.Time.Minutes / 5) * 5 != ToTime.Time.Minutes)
			{
				DisplayAlert("Time Period", "Times must be multiples of 5 minutes", "OK");
				return;
			}

			if ((FromTime.Time.Minutes / 5) * 5 != FromTime.Time.Minutes)
			{
				DisplayAlert("Time Period", "Times must be multiples of 5 minutes", "OK");
				return;
			}

			// If either picker has no selection, Save does nothing and the page stays open.
			if ( cbPayRate.SelectedIndex >= 0 && cbFunder.SelectedIndex >= 0 )
			{
				// The "c" format writes the time as hh:mm:ss after the date.
				String newAt = DateFrom.Date.ToString("yyyy-MM-dd ") + FromTime.Time.ToString("c");
				String newEt = DateFrom.Date.ToString("yyyy-MM-dd ") + ToTime.Time.ToString("c");

				if ( t2 > FromTime.Time )
				{
					int nPayID = rotaspread.payrates[cbPayRate.SelectedIndex].ID;
					String szFunder = m_lfnd[cbFunder.SelectedIndex].description;
					String szNotes = tbNotes.Text;
					if ( szNotes == null ) szNotes = "";
					// Whichever carer control is hidden decides the source. A visible picker adds
					// its item, even "Not required", and a hidden one means the tbCarerOut text
					// box is used.
					if ( cbCarerOut.IsVisible )
					{
						if ( cbCarerOut.SelectedIndex >= 0 )
							szNotes = szNotes + "\r\nCarer Leaving: " + cbCarerOut.Items[cbCarerOut.SelectedIndex];
					}
					else
						szNotes = szNotes + "\r\nCarer Leaving: " + tbCarerOut.Text;
					if ( cbCarerIn.IsVisible )
					{
						if ( cbCarerIn.SelectedIndex >= 0 )
							szNotes = szNotes + "\r\nCarer Arriving: " + cbCarerIn.Items[cbCarerIn.SelectedIndex];
					}
					else
						szNotes = szNotes + "\r\nCarer Arriving: " + tbCarerIn.Text;

					// Only service versions above 1016 get the request. On older ones the alert
					// shows but the page still closes below.
					if ( App.mp.Int32Parse(App.m_szServiceVer) > 1016 )
						App.mp.CallServerFunctionRetry(this, "MultiAddNonContractedFromToWithNotes?funder=" + App.Encrypt(szFunder) + "&payid=" + App.Encrypt(nPayID.ToString()) + "&groupid=" + App.Encrypt(m_groupID.ToString()) + "&empid=" + App.Encrypt(m_empID) + "&clientid=" + App.Encrypt(m_clientID) + "&at=" + App.Encrypt(newAt) + "&until=" + App.Encrypt(newEt) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(m_szSavedAreas) + "&notes=" + App.Encrypt(szNotes), false, rotaspread.m_rs.GetStructures, rotaspread.m_rs.HandleFail, true);
					else
						DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");

					// Popping and setting m_bOut together let the task from Show complete.
					Navigation.PopAsync();
					m_bOut = true;

					rotaspread.m_rs.InsertMode(2);
				}
				else
					DisplayAlert("Shift Time", "End time must be greater than start time", "Close");
			}
		}

        /// <summary>
        /// Colours all four buttons from the app's hex colour string.
        /// </summary>
        public void BrandPage()
        {
			btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnPlusOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnPlusIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		void Cancel_Tapped(Object sender, EventArgs e)
		{
			Navigation.PopAsync();
			m_bOut = true;
		}

		// The back button leaves as Cancel does.
		protected override bool OnBackButtonPressed()
		{
			Cancel_Tapped(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// Switches between the carer picker and Pad3, and Save reads the text box whenever the
		/// picker is hidden.
		/// </summary>
		void PlusOut_Tapped(Object sender, EventArgs e)
		{
			if ( cbCarerOut.IsVisible )
			{
				Pad3.IsVisible = true;
				cbCarerOut.IsVisible = false;
			}
			else
            {
				Pad3.IsVisible = false;
				cbCarerOut.IsVisible = true;
			}
		}
		/// <summary>
		/// Does the same for the arriving carer, using Pad4 and tbCarerIn.
		/// </summary>
		void PlusIn_Tapped(Object sender, EventArgs e)
        {
			if ( cbCarerIn.IsVisible )
            {
				Pad4.IsVisible = true;
				cbCarerIn.IsVisible = false;
			}
			else
            {
				Pad4.IsVisible = false;
				cbCarerIn.IsVisible = true;
            }
		}
	}
}
