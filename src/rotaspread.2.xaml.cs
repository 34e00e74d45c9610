/*
 * Part of the rota page: it colours shift cells by clocking state and the current time, redraws
 * the grid when it enters or leaves shift-placing and updating modes, and links overnight shifts
 * that are split into a segment ending at 23:59 and one starting at 00:00. GetStateColor reads the
 * page's m_szFrom date. InsertMode is the shared reset that HandleFail uses after a server
 * failure. The two JoinNightClockings overloads copy missing clock-in and clock-out times between
 * the two halves of a night shift, so each half shows the complete times.
 */
using HomeCareLogger.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
	public partial class rotaspread : ContentPage
	{
        /// <summary>
        /// Works out a cell colour from nState, the shift's start minute (min), the clock-in and
        /// clock-out strings, and the colour the cell already has. Priority runs IndianRed, then
        /// DarkOrange, then Green, then White.
        /// </summary>
        Color GetStateColor(int nState, int min, string szIn, string szOut, Color In)
        {
            // An IndianRed cell stays IndianRed, whatever the new state is.
            if (In == Color.IndianRed)
                return In;

            // Only a call with no clock-in and no clock-out can be escalated by time. m_szFrom is
            // parsed as a date, so it must be in a form DateTime.Parse accepts.
            if ((szIn == "") && (szOut == ""))
            {
                DateTime now = DateTime.Now;
                DateTime ccc = DateTime.Parse(this.m_szFrom).Date;
                DateTime ccc2 = DateTime.Parse(this.m_szFrom);

                // Escalation by minute applies only when the view starts at midnight today.
                // Example at 10:30 (nMins 630): a state-1 shift at 09:20 (min 560) is below 570
                // and becomes state 3. One at 10:00 (600) is below 610 and becomes state 2. Views
                // of past days turn state 3 outright.
                if ((now.Date == ccc) && ccc2.Hour == 0 && ccc2.Minute == 0 && ccc2.Second == 0)
                {
                    int nMins = now.Hour * 60 + now.Minute;
                    if ((min < (nMins - 60)) && (nState == 1))
                        nState = 3;
                    else
                    if ((min < (nMins - 20)) && (nState == 1))
                        nState = 2;
                }
                else if (now.Date > ccc)
                    nState = 3;
            }
    
            // State 3 is checked before the DarkOrange test, so a late shift can move an orange
            // cell up to red, but nothing moves it back down.
            if (nState == 3)
			    return Color.IndianRed;

            // An orange cell keeps its orange even if the state is now 1.
            if (In == Color.DarkOrange)
                return In;

            if (nState == 2)
                return Color.DarkOrange;

            if (nState == 1)
				return Color.Green;
			return Color.White;
		}

        /// <summary>
        /// Handles a failed server call. It closes any open popups, leaves insert mode and tells
        /// the user the server could not be found.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            try
            {
                // Any exception from closing the popups is swallowed, so the mode reset and the
                // alert still run.
                Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(this.Navigation);
            }
            catch { }
            InsertMode(0);
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

		/// <summary>
		/// The name stacks lie horizontally only when width is strictly greater than height. A
		/// square size gives the vertical layout.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			if (width > height)
			{
				sNames.Orientation = StackOrientation.Horizontal;
				sNamesC.Orientation = StackOrientation.Horizontal;
			}
			else
			{
				sNames.Orientation = StackOrientation.Vertical;
				sNamesC.Orientation = StackOrientation.Vertical;
			}
			base.OnSizeAllocated(width, height);
		}

		/// <summary>
		/// nMode 2 means updating (light blue), nMode 1 means placing a shift (red), and any other
		/// value returns to normal display (black). The labels and every nested row background
		/// change together, so the mode shows on the whole grid.
		/// </summary>
		public void InsertMode(int nMode)
		{
			if (nMode == 2)
			{
				bInsertMode = true;
				lblInformationEmp.Text = "Updating...";
				lblInformationEmpC.Text = "Updating...";
				lblInformationCC.Text = "Client / Carer View - Updating...";
				lblInformationEmp.TextColor = Color.LightBlue;
				lblInformationEmpC.TextColor = Color.LightBlue;
				lblInformationCC.TextColor = Color.LightBlue;
				// Goes down two levels below each StackLayout in viewInner2 and recolours every
				// StackLayout it finds there.
				foreach (View cv in viewInner2.Children)
				{
					if (cv is StackLayout)
					{
						StackLayout si = cv as StackLayout;
						foreach (View cv2 in si.Children)
						{

							if (cv2 is StackLayout)
							{
								StackLayout sin = cv2 as StackLayout;
                                sin.BackgroundColor = Color.LightBlue;
                            }
	
							foreach (View cv3 in (cv2 as StackLayout).Children)
							{
								if (cv3 is StackLayout)
								{
									StackLayout sin = cv3 as StackLayout;

                                    sin.BackgroundColor = Color.LightBlue;
                                 }
							}
						}
					}
				}
            }
			else
		    if (nMode == 1)
			{
				bInsertMode = true;
				lblInformationEmp.Text = "Double tap on correct segment to place shift";
				lblInformationEmpC.Text = "Double tap on correct segment to place shift";
				lblInformationCC.Text = "Client / Carer View - Double tap on correct segment to place shift";
				lblInformationEmp.TextColor = Color.Red;
				lblInformationEmpC.TextColor = Color.Red;
				lblInformationCC.TextColor = Color.Red;
				foreach (View cv in viewInner2.Children)
				{
					if (cv is StackLayout)
					{
						StackLayout si = cv as StackLayout;
						foreach (View cv2 in si.Children)
						{
							if (cv2 is StackLayout)
							{
								StackLayout sin = cv2 as StackLayout;
                                sin.BackgroundColor = Color.Red;
                            }
							foreach (View cv3 in (cv2 as StackLayout).Children)
							{
								if (cv3 is StackLayout)
								{
									StackLayout sin = cv3 as StackLayout;
                                    sin.BackgroundColor = Color.Red;
                                }
							}
						}
					}
				}
            }
			else
			{
				// Leaving insert mode shows the count in nExceptions again in place of the
				// instruction text.
				bInsertMode = false;
                lblInformationEmp.Text = "Exceptions: " + nExceptions.ToString();
                lblInformationEmpC.Text = "Exceptions: " + nExceptions.ToString();
                lblInformationCC.Text = "Client / Carer View";
                lblInformationEmp.TextColor = Color.Black;
				lblInformationEmpC.TextColor = Color.Black;
				lblInformationCC.TextColor = Color.Black;
				foreach (View cv in viewInner2.Children)
				{
					if (cv is StackLayout)
					{
						StackLayout si = cv as StackLayout;
						foreach (View cv2 in si.Children)
						{
							if (cv2 is StackLayout)
							{
								StackLayout sin = cv2 as StackLayout;
                                sin.BackgroundColor = Color.Black;
                            }
							foreach (View cv3 in (cv2 as StackLayout).Children)
							{
								if (cv3 is StackLayout)
								{
									StackLayout sin = cv3 as StackLayout;
                                    sin.BackgroundColor = Color.Black;
                                 }
							}
						}
					}
				}
            }
         }

        /// <summary>
        /// Links a client call on a night-bounded segment (one that starts at 00:00 or ends at
        /// 23:59) with its matching other half among all of cr's calls. Segments are linked through
        /// nNextSegment, which holds the nDID of the segment that follows. A time is copied only
        /// into an empty string, so clock times that are already recorded are never overwritten.
        /// </summary>
        void JoinNightClockings ( ClientCall ccc, DateTime dtDay, ClientRecord cr )
        {
            foreach (ContractCall cn in cr.cn)
            {
                if (cn.St == "00:00" || cn.En == "23:59")
                {
                        if ( ccc.contractid == cn.nDID)
                        {
                            foreach (ClientCall cc in cr.cc)
                            {
                                DateTime dtClientCallDay = DateTime.Parse(cc.dtDay);
                                foreach (ContractCall cn2 in cr.cn)
                                {
                                    if (cn2.St == "00:00" || cn2.En == "23:59")
                                    {
                                        if (cc.contractid == cn2.nDID)
                                        {
                                            // Here cc is the earlier half, on the day before
                                            // dtDay. Example: cc on Monday, clocked in at 22:05
                                            // with no clock-out; ccc on Tuesday at 00:00, clocked
                                            // out at 07:02 with no clock-in. Monday gets the out
                                            // time 07:02 and Tuesday gets the in time 22:05, and
                                            // each Night field is set to the same value.
                                            if (cn2.nNextSegment == cn.nDID && dtClientCallDay.AddDays(1) == dtDay)
                                            {
                                                if (cc.dtOut == "" && ccc.dtOut != "")
                                                    cc.dtOutNight = cc.dtOut = ccc.dtOut;
                                                if (ccc.dtIn == "" && cc.dtIn != "")
                                                    ccc.dtInNight = ccc.dtIn = cc.dtIn;
                                            }
                                            // This is the mirror case: ccc is the earlier half and
                                            // cc falls on the following day.
                                            if (cn.nNextSegment == cn2.nDID && dtDay.AddDays(1) == dtClientCallDay)
                                            {
                                                if (ccc.dtOut == "" && cc.dtOut != "")
                                                    ccc.dtOutNight = ccc.dtOut = cc.dtOut;
                                                if (cc.dtIn == "" && ccc.dtIn != "")
                                                    cc.dtInNight = cc.dtIn = ccc.dtIn;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                }
            }
        }


        /// <summary>
        /// The employee version works the same way. It first finds the client record whose clientid
        /// matches the call, then pairs the EmployeeCall with that client's calls. Times copied
        /// from the employee side therefore also change the client's ClientCall objects.
        /// </summary>
        void JoinNightClockings(EmployeeCall ccc, DateTime dtDay, List<ClientRecord> lcr)
        {
            foreach (ClientRecord crr in lcr)
            {
                // Only records for the call's own client are searched. A clientid with no match
                // leaves the call unchanged.
                if (ccc.clientid == crr.clientid)
                {
                    foreach (ContractCall cn in crr.cn)
                    {
                        if (cn.St == "00:00" || cn.En == "23:59")
                        {
                            if (ccc.contractid == cn.nDID)
                            {
                                foreach (ClientCall cc in crr.cc)
                                {
                                    DateTime dtClientCallDay = DateTime.Parse(cc.dtDay);
                                    foreach (ContractCall cn2 in crr.cn)
                                    {
                                        if (cn2.St == "00:00" || cn2.En == "23:59")
                                        {
                                            if (cc.contractid == cn2.nDID)
                                            {
                                                if (cn2.nNextSegment == cn.nDID && dtClientCallDay.AddDays(1) == dtDay)
                                                {
                                                    if (cc.dtOut == "" && ccc.dtOut != "")
                                                        cc.dtOutNight = cc.dtOut = ccc.dtOut;
                                                    if (ccc.dtIn == "" && cc.dtIn != "")
                                                        ccc.dtInNight = ccc.dtIn = cc.dtIn;
                                                }
                                                if (cn.nNextSegment == cn2.nDID && dtDay.AddDays(1) == dtClientCallDay)
                                                {
                                                    if (ccc.dtOut == "" && cc.dtOut != "")
                                                        ccc.dtOutNight = ccc.dtOut = cc.dtOut;
                                                    if (cc.dtIn == "" && ccc.dtIn != "")
                                                        cc.dtInNight = cc.dtIn = ccc.dtIn;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
	}
}
