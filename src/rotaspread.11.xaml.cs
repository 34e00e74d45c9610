/*
 * Handles a tap on one 15-minute cell of the rota grid as a two-step edit. A first tap on a call
 * picks an action; Reallocate or Allocate stores the label in rotaMove and the tag index in
 * rotaSel, then turns insert mode on, so the next tap on a target cell runs the insert branch.
 * Outside insert mode, white or lemon chiffon cells offer absence or one-off call dialogs, and
 * other cells list their tags and offer actions chosen by call type and tag type. Each change
 * shows a wait popup and then sends a server request whose parameters pass through App.Encrypt,
 * with GetStructures and HandleFail as callbacks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using System.Linq;

namespace HomeCareLogger.Views
{
	public partial class rotaspread : ContentPage
	{
		/// <summary>
		/// The sender is cast to MyLabel and its parent to StackLayout, so the handler must only be
		/// wired to grid cells built that way.
		/// </summary>
		async void ClickAlloc(object s, EventArgs e) {
			// In read-only mode taps are ignored entirely, including the second tap of a move
			// already in progress.
			if (m_bRead) { return; }
			if (bInsertMode) {
				MyLabel l = (MyLabel)s;

				StackLayout sl = (StackLayout)l.Parent;
				// rotaSel was stored when the move began; the bound check stops a stale index from
				// reading past the source label's tags.
				if (rotaSel < rotaMove.Tags.Count)
				{
					// Tag types 4, 3 and 2 are moved as an existing rota entry, identified by
					// rotaid; type 0 below is allocated by contractid instead.
					if (rotaMove.Tags[rotaSel].type == 4 || rotaMove.Tags[rotaSel].type == 3 || rotaMove.Tags[rotaSel].type == 2) {
						List<RotaException> ler = new List<RotaException>();
						RotaException re = new RotaException();
						ler.Add(re);
						// Segments count quarter hours from midnight: the hour is seg/4 and the
						// minutes are the rest of seg*15. For seg 37, 37/4 is 9 and 555 - 540 is
						// 15, giving 9:15.
						int st1 = rotaMove.seg / 4;
						int st1m = rotaMove.seg * 15 - st1 * 60;
						int st2 = l.seg / 4;
						int st2m = l.seg * 15 - st2 * 60;
						// The Carer Day view (0) has no carer picker: its target is the carer of the
						// tapped row.
						EmployeeRecord ce = m_nView == 0 ? this.ler.Find(x => x.employeeid == l.employeeid) : this.ler[xref[cbEmployees.SelectedIndex]];
						// A time-critical call may change carer but not time; any difference in
						// hour or minute between the source and target cells stops the move with
						// an alert.
						if (rotaMove.Tags[rotaSel].standOutMessage == "Time Critical Call" && (st1 != st2 || st1m != st2m)) {
							await DisplayAlert("Time Critical Call", "A time critical call must take place at the time specified in the contract.", "Close");
						}
						else {
							// The single RotaException in ler is the body of the confirm dialog,
							// and its button text is set to Yes.
							re.message = "Move the call at " + st1 + ":" + st1m.ToString("00") + " currently covered by " + rotaMove.szEmployee + " to " + ce.szEmployee + " at " + st2 + ":" + st2m.ToString("00");
							re.button = "Yes";
							// Anything other than "No" counts as confirmation; the back button
							// answers "No".
							if ((await actionselect.Show("Confirm", "No", "Yes", this, ler)) != "No") {
								// Builds a quoted, comma-separated list of the selected areas:
								// North and South give 'North','South', and no areas give an empty
								// string. The trailing comma is trimmed only when something was
								// added.
								string szArea = "";
								foreach (string s1 in App.mp.selectedAreas) {
									szArea = szArea + "'" + s1 + "',";
								}
								if (szArea.Length > 0) {
									szArea = szArea.Substring(0, szArea.Length - 1);
								}
								// The index check is repeated after the awaited confirm, and
								// IsUnavailable looks at the target row and cell; when it returns
								// true, nothing is sent.
								if (rotaSel < rotaMove.Tags.Count && !await IsUnavailable(sl, l))
								{
									// The wait popup goes up before the request starts, and the
									// request itself is not awaited; the page is refreshed or the
									// failure handled through the two callbacks passed in.
									await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
									App.mp.CallServerFunctionRetry(null, "MultiReallocateClientEmployeeFromTo?id=" + App.Encrypt(rotaMove.Tags[rotaSel].rotaid.ToString()) + "&emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
									// InsertMode(2) runs straight after the request is issued,
									// without waiting for the server's answer.
									InsertMode(2);
								}
								szArea = null;
							}
						}
					}
					else if (rotaMove.Tags[rotaSel].type == 0)
					{
						List<RotaException> ler = new List<RotaException>();
						RotaException re = new RotaException();
						ler.Add(re);
						int st1 = rotaMove.seg / 4;
						int st1m = rotaMove.seg * 15 - st1 * 60;
						int st2 = l.seg / 4;
						int st2m = l.seg * 15 - st2 * 60;
						EmployeeRecord ce;
						// An employeeid of -1 on rotaMove is the marker set by the
						// allocate-all-displayed action below; 0 marks a single allocation.
						if (rotaMove.employeeid == -1)
						{
							// This path always takes the carer from the picker, even in the Carer
							// Day view, and does nothing when no carer is selected.
							if (cbEmployees.SelectedIndex >= 0)
							{
								ce = this.ler[xref[cbEmployees.SelectedIndex]];
								re.message = "Schedule all the contracts at " + st1 + ":" + st1m.ToString("00") + " to " + ce.szEmployee + " at " + st2 + ":" + st2m.ToString("00");
								re.button = "Yes";
								if ((await actionselect.Show("Confirm", "No", "Yes", this, ler)) != "No")
								{
									string szArea = "";
									foreach (string s1 in App.mp.selectedAreas)
									{
										szArea = szArea + "'" + s1 + "',";
									}
									if (szArea.Length > 0)
									{
										szArea = szArea.Substring(0, szArea.Length - 1);
									}
									// szDays collects the day offset from m_szFrom of every
									// displayed cell holding this contract, each wrapped in
									// commas. Searching for ",3," rather than "3" stops 3 from
									// matching 13. Cells on the first and fourth day give ",0,3,",
									// with the leading comma kept.
									string szDays = ",";
									// The grid is three StackLayout levels deep with MyLabel cells
									// at the bottom; any other child type would make these casts
									// throw.
									foreach (View v1 in viewInner2.Children)
									{
										StackLayout sl1 = (StackLayout)v1;
										foreach (View v2 in sl1.Children)
										{
											sl1 = (StackLayout)v2;
											foreach (View v3 in sl1.Children)
											{
												sl1 = (StackLayout)v3;
												foreach (View v4 in sl1.Children)
												{
													MyLabel l1 = (MyLabel)v4;
													foreach (RotaException re1 in l1.Tags)
													{
														if (re1.contractid == rotaMove.Tags[rotaSel].contractid)
														{
															TimeSpan ts = l1.dt.Date - DateTime.Parse(m_szFrom).Date;
															if (szDays.IndexOf("," + ts.Days + ",") == -1)
															{
																szDays = szDays + ts.Days + ",";
															}
														}
													}
												}
											}
										}
									}
									// Unlike the single-allocation and reallocation paths, no
									// unavailability check is made before sending.
									if (rotaSel < rotaMove.Tags.Count)
									{
										await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
										App.mp.CallServerFunctionRetry(null, "MultiAllocateAllClientEmployeeFromTo?id=" + App.Encrypt(rotaMove.Tags[rotaSel].contractid.ToString()) + "&emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&days=" + App.Encrypt(szDays) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
										InsertMode(2);
									}
									szArea = null;
									szDays = null;
								}
								ce = null;
							}
						}
						else
						{
							if (cbEmployees.SelectedIndex >= 0)
							{
								// The Carer Day view targets the carer of the tapped row, but a
								// picker selection is still needed to reach this line.
								ce = m_nView == 0 ? this.ler.Find(x => x.employeeid == l.employeeid) : this.ler[xref[cbEmployees.SelectedIndex]];
								if (rotaMove.Tags[rotaSel].standOutMessage == "Time Critical Call" && (st1 != st2 || st1m != st2m))
								{
									await DisplayAlert("Time Critical Call", "A time critical call must take place at the time specified in the contract.", "Close");
								}
								else
								{
									re.message = "Schedule the contract at " + st1 + ":" + st1m.ToString("00") + " to " + ce.szEmployee + " at " + st2 + ":" + st2m.ToString("00");
									re.button = "Yes";
									if ((await actionselect.Show("Confirm", "No", "Yes", this, ler)) != "No")
									{
										string szArea = "";
										foreach (string s1 in App.mp.selectedAreas)
										{
											szArea = szArea + "'" + s1 + "',";
										}
										if (szArea.Length > 0)
										{
											szArea = szArea.Substring(0, szArea.Length - 1);
										}
										if (rotaSel < rotaMove.Tags.Count && !await IsUnavailable(sl, l))
										{
											await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
											// Besides the contract, carer and target segment, the
											// source cell's date is sent, formatted as yyyy-MM-dd
											// HH:mm:ss.
											App.mp.CallServerFunctionRetry(null, "MultiAllocateDateClientEmployeeFromTo?id=" + App.Encrypt(rotaMove.Tags[rotaSel].contractid.ToString()) + "&emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&date=" + App.Encrypt(rotaMove.dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
											InsertMode(2);
										}
										szArea = null;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				MyLabel l = (MyLabel)s;
				// White and lemon chiffon backgrounds count as empty cells, which offer new
				// entries rather than actions on existing tags.
				if (l.BackgroundColor == Color.White || l.BackgroundColor == Color.LemonChiffon)
				{
					if (cbEmployees.SelectedIndex >= 0) {
						EmployeeRecord ce = ler[xref[cbEmployees.SelectedIndex]];
						// Features are gated by the numeric service version: this menu needs more
						// than 1000, and one-off calls need more than 1006.
						if (App.mp.Int32Parse(App.m_szServiceVer) > 1000) {
							string action = await Application.Current.MainPage.DisplayActionSheet("Add absence or one off call", "", "Close", new string[] { "Absence, training or unavailability", "Add one off call" });
							// The area list is built before the choice is checked; if the sheet is
							// closed, neither branch runs and the list goes unused.
							string szArea = "";
							foreach (string s1 in App.mp.selectedAreas)
							{
								szArea = szArea + "'" + s1 + "',";
							}
							if (szArea.Length > 0)
							{
								szArea = szArea.Substring(0, szArea.Length - 1);
							}
							if (action == "Absence, training or unavailability")
							{
								// The dialog gets the carer, cell segment, cell date, loaded range
								// and area list, and its returned string is not used here.
								string ss = await absence.Show(this, ce.employeeid.ToString(), ce.szEmployee, l.seg, l.dt.ToString("yyyy-MM-dd HH:mm:ss"), m_szFrom, m_szTo, szArea);
							}
							else if (action == "Add one off call")
							{
								if (App.mp.Int32Parse(App.m_szServiceVer) > 1006) {
									// The job function group comes from the selected client, or
									// from the carer when the client's is zero or less. For
									// example, client 0 with carer 5 sends 5, while both at 0 show
									// the alert.
									ClientRecord cr = lcr[cbClients.SelectedIndex];
									int nGroupID = cr.nGroupID;
									if (cr.nGroupID <= 0) {
										nGroupID = ce.nGroupID;
									}
									if (nGroupID > 0)
									{
										await noncontractcall.Show(this, ce.employeeid.ToString(), cr.clientid.ToString(), l.seg, l.dt.ToString("yyyy-MM-dd HH:mm:ss"), m_szFrom, m_szTo, szArea, cr.cf, nGroupID.ToString());
									}
									else
									{
										await DisplayAlert("Job Function", "A job function is not selected", "Close");
									}
								}
								else
								{
									await DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
								}
							}
						}
					}
				}
				else
				{
					string[] selection = new string[l.Tags.Count];
					int nI = 0;
					foreach (RotaException re in l.Tags)
					{
						selection[nI] = re.message;
						nI++;
					}
					// actionselect lists each tag's message and returns the chosen text, which the
					// loop below matches against every tag.
					string s1 = await actionselect.Show("Information", "", "Close", this, l.Tags);
					// nI is reset so that it tracks the index of re in l.Tags. It must advance on
					// every pass, including early continues, because rotaSel and l.Tags[nI] depend
					// on it.
					nI = 0;
					// Matching is by message text, so if two tags share the chosen message, each
					// of them runs its action in turn.
					foreach (RotaException re in l.Tags)
					{
						// For calltype 0 only tag type 4 offers actions; for calltype 1 the
						// offered actions depend on type 0, 1 or 4.
						if (re.calltype == 0)
						{
							if (s1 == re.message && re.type == 4)
							{
								string[] actions = new string[] { "Reallocate", "Unallocate", "Unallocate / Delete All Tagged", "Unallocate to Specific Date", "Add Rota Message", "Cancel" };
								// In mode 1 the menu is cut down to Unallocate alone.
								if (m_nMode == 1)
								{
									actions = new string[] { "Unallocate" };
								}
								string action = await Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", actions);
								if (action == "Reallocate")
								{
									// Reallocate sends nothing yet: it records the source label,
									// this tag's segment range and its index, and the next cell
									// tap completes the move in the insert-mode branch above.
									InsertMode(1);
									l.segSt = re.segSt;
									l.segEn = re.segEn;
									rotaSel = nI;
									rotaMove = l;
								}
								else if (action == "Unallocate")
								{
									string szArea = "";
									foreach (string s2 in App.mp.selectedAreas)
									{
										szArea = szArea + "'" + s2 + "',";
									}
									if (szArea.Length > 0)
									{
										szArea = szArea.Substring(0, szArea.Length - 1);
									}
									await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
									App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
									InsertMode(2);
									szArea = null;
								}
								else if (action == "Unallocate / Delete All Tagged")
								{
									// Rota IDs are gathered from every tagged cell across the
									// grid, not just this one, each added once using the same
									// comma-wrapped test as the day list.
									string szIDs = ",";
									foreach (View v1 in viewInner2.Children)
									{
										StackLayout sl1 = (StackLayout)v1;
										foreach (View v2 in sl1.Children)
										{
											sl1 = (StackLayout)v2;
											foreach (View v3 in sl1.Children)
											{
												sl1 = (StackLayout)v3;
												foreach (View v4 in sl1.Children)
												{
													MyLabel l1 = (MyLabel)v4;
													if (l1.tagged == true)
													{
														if (szIDs.IndexOf("," + l1.rotaID.ToString() + ",", 0) == -1)
														{
															szIDs = szIDs + l1.rotaID.ToString() + ",";
														}
													}
												}
											}
										}
									}
									// A length above 2 means at least one ID: ",7," has length 3.
									// Removing the first comma gives "7,", and the trailing comma
									// is sent as is.
									if (szIDs.Length > 2)
									{
										szIDs = szIDs.Remove(0, 1);
										string szArea = "";
										foreach (string s2 in App.mp.selectedAreas)
										{
											szArea = szArea + "'" + s2 + "',";
										}
										if (szArea.Length > 0)
										{
											szArea = szArea.Substring(0, szArea.Length - 1);
										}
										await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
										App.mp.CallServerFunctionRetry(null, "MultiDeleteTaggedClientEmployeeFromTo?ids=" + App.Encrypt(szIDs) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
										InsertMode(2);
										szArea = null;
									}
									szIDs = null;
								}
								else if (action == "Unallocate to Specific Date")
								{
									// This action needs a service version above 1020 and a
									// selected carer; without the carer it silently does nothing.
									if (App.mp.Int32Parse(App.m_szServiceVer) > 1020) {
										if (cbEmployees.SelectedIndex >= 0) {
											string szArea = "";
											foreach (string s2 in App.mp.selectedAreas)
											{
												szArea = szArea + "'" + s2 + "',";
											}
											if (szArea.Length > 0)
											{
												szArea = szArea.Substring(0, szArea.Length - 1);
											}
											EmployeeRecord ce = ler[xref[cbEmployees.SelectedIndex]];
											DateTime d1 = l.dt;
											// The end-date picker spans this cell's date to the
											// date of the loaded range's end; a result with its
											// end before its start sends nothing.
											DateTime d2 = DateTime.Parse(m_szTo).Date;
											selectenddate sed = new selectenddate();
											await sed.Show(d1, d2, this, "Unallocate");
											if (sed.m_en >= sed.m_st)
											{
												await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
												// l.Tags[nI] is the same tag as re here, because nI
												// follows the loop index.
												App.mp.CallServerFunctionRetry(null, "MultiDeleteAllWithEndClientEmployeeFromToEx?emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&rotaid=" + App.Encrypt(l.Tags[nI].rotaid.ToString()) + "&fromstart=" + App.Encrypt(sed.m_st.ToString("yyyy-MM-dd HH:mm:ss")) + "&toend=" + App.Encrypt(sed.m_en.ToString("yyyy-MM-dd HH:mm:ss")) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
												InsertMode(2);
											}
											szArea = null;
											ce = null;
											sed = null;
										}
									}
									else
									{
										await DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
										InsertMode(0);
									}
								}
								else if (action == "Cancel")
								{
									// The chosen cancellation type is sent as the action text, so
									// the server receives the exact option label. Closing the sheet
									// without a type leaves the call as it is.
									string action1 = await Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", new string[] { "Cancelled", "Cancelled (Chargeable)", "Cancelled (Payable and Chargeable)" });
									// Skipping must advance nI itself, because continue bypasses
									// the increment at the end of the loop.
									if (action1 == null || !action1.StartsWith("Cancelled")) { nI++; continue; }
									string szArea = "";
									foreach (string s2 in App.mp.selectedAreas)
									{
										szArea = szArea + "'" + s2 + "',";
									}
									if (szArea.Length > 0)
									{
										szArea = szArea.Substring(0, szArea.Length - 1);
									}
									// bCancel records whether the cancel-with-message request was
									// sent. If the service is too old or the message box returns
									// "(Cancel)", the plain cancel request goes instead, so the
									// call is still cancelled, just without a message.
									bool bCancel = false;
									if (App.mp.Int32Parse(App.m_szServiceVer) > 1023)
									{
										// The message box opens with the tag's existing notes;
										// "(Cancel)" is the value it returns when the entry is
										// abandoned.
										string s3 = await messageinput.Show("Type Rota Message", this, re.notes);
										if (s3 != "(Cancel)")
										{
											bCancel = true;
											await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
											App.mp.CallServerFunctionRetry(null, "MultiAddMessageCancelClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&message=" + App.Encrypt(s3) + "&action=" + App.Encrypt(action1) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
											InsertMode(2);
										}
									}
									if (bCancel == false)
									{
										await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
										App.mp.CallServerFunctionRetry(null, "MultiCancelClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&action=" + App.Encrypt(action1) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
										InsertMode(2);
									}
									szArea = null;
								}
								else if (action == "Add Rota Message")
								{
									// Rota messages need a service version above 1006; on older
									// services this choice does nothing.
									if (App.mp.Int32Parse(App.m_szServiceVer) > 1006)
									{
										string s3 = await messageinput.Show("Type Rota Message", this, re.notes);
										if (s3 != "(Cancel)")
										{

											string szArea = "";
											foreach (string s2 in App.mp.selectedAreas)
											{
												szArea = szArea + "'" + s2 + "',";
											}
											if (szArea.Length > 0)
											{
												szArea = szArea.Substring(0, szArea.Length - 1);
											}
											await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
											App.mp.CallServerFunctionRetry(null, "MultiAddMessageClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&message=" + App.Encrypt(s3) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
											InsertMode(2);
											szArea = null;
										}
									}
								}
							}
						}
						else if (re.calltype == 1 && s1 == re.message)
						{
							if (re.type == 0)
							{
								// Tag type 0 under calltype 1 offers four allocation routes. The
								// first two only arm insert mode, and the last two send at once.
								string action1 = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", new string[] { "Allocate", "Allocate all displayed calls of this contract type", "Allocate calls of this contract type up to a selected end date", "Allocate all selected calls" });
								if (action1 == "Allocate")
								{
									InsertMode(1);
									rotaMove = l;
									// An employeeid of 0 tells the insert branch to allocate this
									// one occurrence. It is written onto the tapped label itself,
									// which rotaMove now refers to.
									rotaMove.employeeid = 0;
									rotaMove.segSt = re.segSt;
									rotaMove.segEn = re.segEn;
									rotaSel = nI;
								}
								if (action1 == "Allocate all displayed calls of this contract type")
								{
									InsertMode(1);
									rotaMove = l;
									// -1 makes the insert branch gather every displayed cell of
									// this contract and allocate them in one request.
									rotaMove.employeeid = -1;
									rotaMove.segSt = re.segSt;
									rotaMove.segEn = re.segEn;
									rotaSel = nI;
								}
								if (action1 == "Allocate calls of this contract type up to a selected end date")
								{
									if (App.mp.Int32Parse(App.m_szServiceVer) > 1021) {
										if (cbEmployees.SelectedIndex >= 0) {
											string szArea = "";
											foreach (string s2 in App.mp.selectedAreas)
											{
												szArea = szArea + "'" + s2 + "',";
											}
											if (szArea.Length > 0)
											{
												szArea = szArea.Substring(0, szArea.Length - 1);
											}
											EmployeeRecord ce = ler[xref[cbEmployees.SelectedIndex]];
											DateTime d1 = l.dt;
											DateTime d2 = DateTime.Parse(m_szTo).Date;
											selectenddate sed = new selectenddate();
											await sed.Show(d1, d2, this, "Allocate");
											if (sed.m_en >= sed.m_st)
											{
												await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
												// The segment sent is the tag's own segSt, so the
												// calls keep their time; the contract comes from
												// l.Tags[nI], which is re.
												App.mp.CallServerFunctionRetry(null, "MultiAllocateAllWithEndClientEmployeeFromToEx?id=" + App.Encrypt(l.Tags[nI].contractid.ToString()) + "&emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&at=" + App.Encrypt(l.Tags[nI].segSt.ToString()) + "&fromstart=" + App.Encrypt(sed.m_st.ToString("yyyy-MM-dd HH:mm:ss")) + "&toend=" + App.Encrypt(sed.m_en.ToString("yyyy-MM-dd HH:mm:ss")) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
												InsertMode(2);
											}
											szArea = null;
											ce = null;
											sed = null;
										}
									}
									else
									{
										await DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
										InsertMode(0);
									}
								}
								if (action1 == "Allocate all selected calls")
								{
									if (App.mp.Int32Parse(App.m_szServiceVer) > 1001)
									{
										if (cbEmployees.SelectedIndex >= 0)
										{
											EmployeeRecord ce = ler[xref[cbEmployees.SelectedIndex]];
											List<RotaException> ler1 = new List<RotaException>();
											RotaException re1 = new RotaException();
											ler1.Add(re1);
											re1.message = "Schedule all the selected contracts";
											re1.button = "Yes";
											if ((await actionselect.Show("Confirm", "No", "Yes", this, ler1)) != "No")
											{
												string szArea = "";
												foreach (string s2 in App.mp.selectedAreas)
												{
													szArea = szArea + "'" + s2 + "',";
												}
												if (szArea.Length > 0)
												{
													szArea = szArea.Substring(0, szArea.Length - 1);
												}
												// Each entry pairs a day offset with a contract ID,
												// for example ",0:12,2:12,2:15,". It covers every
												// tag of every tagged cell, whatever the tag's type.
												string szDays = ",";
												foreach (View v1 in viewInner2.Children)
												{
													StackLayout sl1 = (StackLayout)v1;
													foreach (View v2 in sl1.Children)
													{
														sl1 = (StackLayout)v2;
														foreach (View v3 in sl1.Children)
														{
															sl1 = (StackLayout)v3;
															foreach (View v4 in sl1.Children)
															{
																MyLabel l1 = (MyLabel)v4;
																foreach (RotaException re2 in l1.Tags)
																{
																	if (l1.tagged == true)
																	{
																		TimeSpan ts = l1.dt.Date - DateTime.Parse(m_szFrom).Date;
																		if (szDays.IndexOf("," + ts.Days + ":" + re2.contractid + ",") == -1)
																		{
																			szDays = szDays + ts.Days + ":" + re2.contractid + ",";
																		}
																	}
																}
															}
														}
													}
												}
												if (nI < l.Tags.Count)
												{
													await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
													App.mp.CallServerFunctionRetry(null, "MultiAllocateSelectedClientEmployeeFromTo?emp=" + App.Encrypt(ce.employeeid.ToString()) + "&szEmp=" + App.Encrypt(ce.szEmployee) + "&days=" + App.Encrypt(szDays) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
													InsertMode(2);
												}
												szArea = null;
												szDays = null;
											}
											ce = null;
											ler1 = null;
											re1 = null;
										}
									}
									else
									{
										await DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
										InsertMode(0);
									}
								}
							}
							else if (re.type == 1)
							{
								// Tag type 1 offers only Unallocate, which sends the same request
								// as the calltype 0 Unallocate.
								string action1 = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", new string[] { "Unallocate" });
								if (action1 == "Unallocate")
								{
									string szArea = "";
									foreach (string s2 in App.mp.selectedAreas)
									{
										szArea = szArea + "'" + s2 + "',";
									}
									if (szArea.Length > 0)
									{
										szArea = szArea.Substring(0, szArea.Length - 1);
									}
									await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
									App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
									InsertMode(2);
								}
							}
							else if (re.type == 4)
							{
								// Delete sends the same request as Unallocate for this tag's
								// rotaid; the tagged variant gathers IDs across the grid as above.
								string action = await DisplayActionSheet("Perform Action", "", "Close", new string[] { "Delete", "Unallocate / Delete All Tagged" });
								if (action == "Delete")
								{
									string szArea = "";
									foreach (string s2 in App.mp.selectedAreas)
									{
										szArea = szArea + "'" + s2 + "',";
									}
									if (szArea.Length > 0)
									{
										szArea = szArea.Substring(0, szArea.Length - 1);
									}
									await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
									App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(re.rotaid.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
									InsertMode(2);
									szArea = null;
								}
								if (action == "Unallocate / Delete All Tagged")
								{
									string szIDs = ",";
									foreach (View v1 in viewInner2.Children)
									{
										StackLayout sl1 = (StackLayout)v1;
										foreach (View v2 in sl1.Children)
										{
											sl1 = (StackLayout)v2;
											foreach (View v3 in sl1.Children)
											{
												sl1 = (StackLayout)v3;
												foreach (View v4 in sl1.Children)
												{
													MyLabel l1 = (MyLabel)v4;
													if (l1.tagged == true)
													{
														if (szIDs.IndexOf("," + l1.rotaID.ToString() + ",", 0) == -1)
														{
															szIDs = szIDs + l1.rotaID.ToString() + ",";
														}
													}
												}
											}
										}
									}
									if (szIDs.Length > 2)
									{
										szIDs = szIDs.Remove(0, 1);
										string szArea = "";
										foreach (string s2 in App.mp.selectedAreas)
										{
											szArea = szArea + "'" + s2 + "',";
										}
										if (szArea.Length > 0)
										{
											szArea = szArea.Substring(0, szArea.Length - 1);
										}
										await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Navigation, new WaitPopup());
										App.mp.CallServerFunctionRetry(null, "MultiDeleteTaggedClientEmployeeFromTo?ids=" + App.Encrypt(szIDs) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail);
										InsertMode(2);
										szArea = null;
									}
									szIDs = null;
								}
							}
							else
							{
								// Any other tag type under calltype 1 only gets an information
								// alert.
								await DisplayAlert("Information", "No action to be performed on this contract", "Close");
							}
						}
						// Advancing here keeps nI equal to the index of re for the next pass.
						nI++;
					}
					selection = null;
				}
				l = null;
			}
		}
	}
}
