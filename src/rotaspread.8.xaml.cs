/*
 * Builds one row of a day's rota grid for a designation group: one cell per 15-minute segment from
 * m_nSegSt up to m_nSegEn, coloured and numbered by comparing each client's contract calls (staff
 * required) with the client calls allocated against them in lcr. Each cell keeps its exceptions in
 * Tags. A double tap on a cell lists them, then either starts a move through InsertMode(1),
 * rotaMove and rotaSel, or sends an unallocate request behind a WaitPopup. The picker handlers
 * reload the client view and store the chosen indexes in Application.Current.Properties unless
 * blockSave is set. The two IsUnavailable overloads check the span of the pending rotaMove for
 * unavailability and ask the user to confirm before it is allowed.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// Adds a silver designation label to slv2 and a matching horizontal row of segment cells
        /// to slv, so names and rows stay aligned in two columns. Sizes scale with nSize / 20: at
        /// nSize 20 the name label is 75 wide and each cell 25 wide and 20 high. It also adds this
        /// row's exception totals to the page-level counters.
        /// </summary>
        private void AddDesignationLine(string szDesignation, int nGroupID, StackLayout slv, StackLayout slv2)
        {
            // One recognizer is shared by every cell in the row; the handler works on whichever
            // cell raised it through the sender argument.
            TapGestureRecognizer touch = new TapGestureRecognizer();
            touch.NumberOfTapsRequired = 2;
            touch.Tapped += async (s, e) =>
            {
                // Taps do nothing in read-only mode or while insert mode is on.
                if (m_bRead) return;
                if (bInsertMode)
                {
                    return;
                }
                // The sender is always one of the MyLabel cells built below, because only they get
                // this recognizer.
                MyLabel ml = (MyLabel)s;
                int nPos = 0;

                // Text is empty exactly when Tags is empty, because every exception added below
                // also raises one of the counts that sets Text; blank silver cells therefore open
                // no menu.
                if (ml.Text.Length > 0)
                {
                    string[] szAction = new string[ml.Tags.Count];
                    foreach (RotaException r in ml.Tags)
                    {
                        szAction[nPos] = r.message;
                        nPos++;
                    }
                    // The user picks one exception from the cell's Tags, and the returned text is
                    // matched against each exception's message below.
                    var action = await actionselect.Show("Action Required", "", "Close", this, ml.Tags);
                    int i1 = 0;
                    // Every exception whose message equals the choice is handled in turn, so
                    // identical messages each bring up their own action sheet. i1 tracks the
                    // position in Tags for rotaSel.
                    foreach (RotaException s1 in ml.Tags)
                    {
                        if (action == s1.message)
                        {
                            // Type 0 is an under allocation, type 1 an over allocation, type 2 an
                            // extra allocation and type 3 an unacceptable or cancelled call, as
                            // set when the cell is built.
                            if (s1.type == 0)
                            {
                                string[] s2 = new string[1];
                                s2[0] = "Allocate";
                                string action1 = await Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", s2);
                                if (action1 == "Allocate")
                                {
                                    // Starts a move. rotaMove keeps the source cell and the
                                    // exception's segment span, and IsUnavailable later uses segEn
                                    // - segSt as the length of the slot to check.
                                    InsertMode(1);
                                    rotaMove = ml;
                                    rotaMove.segSt = s1.segSt;
                                    rotaMove.segEn = s1.segEn;
                                    // The allocation is sent for the date of the source cell, the
                                    // one day this view shows.
                                    rotaMove.dt = dtDateFrom.Date;
                                    rotaSel = i1;
                                }
                            }
                            else if (s1.type == 1)
                            {
                                string[] s2 = new string[1];
                                s2[0] = "Unallocate";
                                string action1 = await Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", s2);
                                if (action1 == "Unallocate")
                                {
                                    // Builds a quoted, comma-separated area list: areas A and B
                                    // give 'A','B' once the trailing comma is cut, and no selected
                                    // areas give an empty string.
                                    string szSavedAreas = "";
                                    foreach (string az in App.mp.selectedAreas)
                                    {
                                        szSavedAreas = szSavedAreas + "'" + az + "',";
                                    }
                                    if (szSavedAreas.Length > 0)
                                    {
                                        szSavedAreas = szSavedAreas.Substring(0, szSavedAreas.Length - 1);
                                    }
                                    // The wait popup goes up before the request. The request is
                                    // not awaited, so InsertMode(2) runs as soon as it is sent;
                                    // GetStructures and HandleFail are passed as the success and
                                    // failure callbacks.
                                    await Navigation.PushPopupAsync(new WaitPopup());
                                    // Sends the client call's docid (rotaid), the m_szFrom to
                                    // m_szTo range and the area list, each passed through
                                    // App.Encrypt.
                                    App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(s1.rotaid.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szSavedAreas), false, GetStructures, HandleFail, true);
                                    InsertMode(2);
                                }
                            }
                            else if (s1.type == 2 || s1.type == 3)
                            {
                                // Extra, unacceptable and cancelled calls already have an
                                // employee, so both moving the call and removing it are offered.
                                string[] s2 = new string[2];
                                s2[0] = "Reallocate";
                                s2[1] = "Unallocate";
                                string action1 = await Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", s2);
                                if (action1 == "Reallocate")
                                {
                                    // Unlike Allocate, a reallocation also records which
                                    // employee's call is moving and leaves rotaMove.dt as it is.
                                    InsertMode(1);
                                    rotaMove = ml;
                                    rotaMove.segSt = s1.segSt;
                                    rotaMove.segEn = s1.segEn;
                                    rotaMove.szEmployee = s1.szEmployee;
                                    rotaSel = i1;
                                }
                                else if (action1 == "Unallocate")
                                {
                                    string szSavedAreas = "";
                                    foreach (string az in App.mp.selectedAreas)
                                    {
                                        szSavedAreas = szSavedAreas + "'" + az + "',";
                                    }
                                    if (szSavedAreas.Length > 0)
                                    {
                                        szSavedAreas = szSavedAreas.Substring(0, szSavedAreas.Length - 1);
                                    }
                                    await Navigation.PushPopupAsync(new WaitPopup());
                                    App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(s1.rotaid.ToString()) + "&from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szSavedAreas), false, GetStructures, HandleFail, true);
                                    InsertMode(2);
                                }
                            }
                        }
                        // i1 counts every exception, matched or not, so rotaSel is the chosen
                        // exception's index in ml.Tags.
                        i1++;
                    }
                }
            };
            // The black background shows through the 0.5 padding and the 0.5 cell margins, drawing
            // the grid lines.
            StackLayout sl2 = new StackLayout() { Margin = 0, Padding = 0.5, BackgroundColor = Color.Black, Spacing = 0, Orientation = StackOrientation.Horizontal };
            Label label = new Label { TextColor = Color.Black, Margin = 0.5, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, WidthRequest = 75 * nSize / 20, HeightRequest = nSize, FontSize = 8 * nSize / 20, Text = szDesignation, BackgroundColor = Color.Silver };
            slv2.Children.Add(label);
            // Sized for the 96 quarter-hours of a day and indexed by segment number, so m_nSegEn
            // must not exceed 96; entries outside the shown range stay null.
            MyLabel[] label2 = new MyLabel[96];
            for (int n = m_nSegSt; n < m_nSegEn; n++)
            {
                label2[n] = new MyLabel();
                // The nX1 counts total every exception that covers this cell and set its text. The
                // nXTot1 counts only include exceptions that start here, or that are already
                // running at the first shown cell, so a call spanning several cells adds to the
                // page totals once.
                int nUnder1 = 0;
                int nOver1 = 0;
                int nExtra1 = 0;
                int nUnacceptable1 = 0;
                int nCancelled1 = 0;
                int nUnderTot1 = 0;
                int nOverTot1 = 0;
                int nExtraTot1 = 0;
                int nUnacceptTot1 = 0;
                int nCancelledTot1 = 0;
                bool segUnder = false;
                bool segOver = false;
                bool segUnnaceptable = false;
                bool segExtra = false;
                bool segCancelled = false;
                List<RotaException> l2 = new List<RotaException>();
                foreach (ClientRecord cr in lcr)
                {
                    foreach (ContractCall c in cr.cn)
                    {
                        // End of the contract call in minutes; one extra minute is added when the
                        // call continues into a next segment. For example, a part ending at 1439
                        // becomes 1440, and 1440 / 15 = 96 keeps its last segment, 95, inside the
                        // range below.
                        int nSegOverlap = c.nSt + c.nDur;
                        if (c.nNextSegment > 0)
                        {
                            nSegOverlap++;
                        }
                        // The cell is covered when its segment lies from the start segment up to,
                        // but not including, the end segment. For example, nSt 540 and nDur 30
                        // give 570 / 15 = 38, covering segments 36 and 37 for the matching group
                        // only.
                        if (c.nSt / 15 <= n && nSegOverlap / 15 > n && c.nGID == nGroupID)
                        {
                            int ed1 = c.nSt + c.nDur;
                            // Allocated staff is the number of this client's calls tied to the
                            // contract by contractid, whichever group they belong to.
                            int nCount = 0;
                            foreach (ClientCall c1 in cr.cc)
                            {
                                if (c1.contractid == c.nDID)
                                {
                                    nCount++;
                                }
                            }
                            // For a chained call the message shows the whole span: the end comes
                            // from the part this one continues into, and the start from the part
                            // that continues into this one. Only one link is followed in each
                            // direction.
                            string readableSt = c.St;
                            string readableEd = c.En;
                            foreach (ContractCall c1 in cr.cn)
                            {
                                if (c1.nDID == c.nNextSegment && c.nNextSegment > 0)
                                {
                                    readableEd = c1.En;
                                }
                                if (c.nDID == c1.nNextSegment && c1.nNextSegment > 0)
                                {
                                    readableSt = c1.St;
                                }
                            }
                            // For example, 2 required and 1 allocated add 1 to the cell count and,
                            // at the start cell, to the total.
                            if (nCount < c.nReq)
                            {
                                // The large font and the total are limited to the start cell, or
                                // to the first shown cell when the call began earlier.
                                if (c.nSt / 15 == n || m_nSegSt == n)
                                {
                                    segUnder = true;
                                    nUnderTot1 += c.nReq - nCount;
                                }
                                string szMess = "Under allocation: " + cr.szClient + "\r\n" + c.szDesc + ", " + readableSt + " - " + readableEd + "\r\n" + c.nReq.ToString() + " Required Staff, " + nCount.ToString() + " Actual Staff\r\n";
                                RotaException r1 = new RotaException();
                                r1.segSt = c.nSt / 15;
                                r1.segEn = ed1 / 15;
                                r1.message = szMess;
                                r1.button = "Edit";
                                r1.type = 0;
                                r1.contractid = c.nDID;
                                // Locked calls turn the cell text hot pink, which stays whatever
                                // background is chosen later.
                                if (c.nLock == 1)
                                {
                                    r1.standOutMessage = "Time Critical Call";
                                    label2[n].TextColor = Color.HotPink;
                                }
                                else
                                {
                                    r1.standOutMessage = "";
                                }
                                l2.Add(r1);
                                nUnder1 += c.nReq - nCount;
                            }
                            // Over allocation adds one exception per allocated client call, so the
                            // user can choose which employee's call (rotaid = its docid) to
                            // unallocate.
                            if (nCount > c.nReq)
                            {
                                if (c.nSt / 15 == n || m_nSegSt == n)
                                {
                                    segOver = true;
                                    nOverTot1 += nCount - c.nReq;
                                }
                                string szMess = "Over allocation: " + cr.szClient + ", " + readableSt + " - " + readableEd + "\r\n" + c.nReq.ToString() + " Required Staff, " + nCount.ToString() + " Actual Staff\r\n";
                                foreach (ClientCall c1 in cr.cc)
                                {
                                    if (c1.contractid == c.nDID)
                                    {
                                        RotaException r1 = new RotaException();
                                        r1.szEmployee = c1.szEmployee;
                                        r1.segSt = c.nSt / 15;
                                        r1.segEn = ed1 / 15;
                                        r1.message = szMess + "\r\n" + c1.szEmployee + "\r\n";
                                        r1.button = "Edit";
                                        r1.type = 1;
                                        r1.contractid = c.nDID;
                                        r1.rotaid = c1.docid;
                                        r1.notes = c1.szNotes;
                                        l2.Add(r1);
                                    }
                                }
                                nOver1 += nCount - c.nReq;

                            }
                        }
                    }
                    // Client calls are checked by their own arrive and leave minutes against this
                    // cell, within this group only. One call can raise several exceptions here at
                    // once.
                    foreach (ClientCall c in cr.cc)
                    {
                        if (c.groupid == nGroupID)
                        {
                            if (c.arrive / 15 <= n && c.leave / 15 > n)
                            {
                                // A non-zero nCant of 1 marks the placement as unacceptable.
                                if (c.nCant == 1)
                                {
                                    if (c.arrive / 15 == n || m_nSegSt == n)
                                    {
                                        segUnnaceptable = true;
                                        nUnacceptTot1++;
                                    }
                                    string szMess = "Unacceptable Placement: " + cr.szClient + "\r\n" + c.dtSt + " - " + c.dtEn + ", " + c.szEmployee + "\r\n";
                                    RotaException r1 = new RotaException();
                                    r1.szEmployee = c.szEmployee;
                                    r1.segSt = c.arrive / 15;
                                    r1.segEn = c.leave / 15;
                                    r1.message = szMess;
                                    r1.button = "Edit";
                                    r1.type = 3;
                                    r1.contractid = c.contractid;
                                    r1.rotaid = c.docid;
                                    r1.notes = c.szNotes;
                                    l2.Add(r1);
                                    nUnacceptable1++;

                                }
                                // Cancelled calls share type 3 with unacceptable placements, so
                                // they get the same Reallocate/Unallocate menu.
                                if (c.szPayRate == "Cancelled" || c.szPayRate == "Cancelled (Chargeable)")
                                {
                                    if (c.arrive / 15 == n || m_nSegSt == n)
                                    {
                                        segCancelled = true;
                                        nCancelledTot1++;
                                    }
                                    string szMess = "Cancelled Calls: " + cr.szClient + "\r\n" + c.dtSt + " - " + c.dtEn + ", " + c.szEmployee + ", " + c.szPayRate + "\r\n";
                                    RotaException r1 = new RotaException();
                                    r1.szEmployee = c.szEmployee;
                                    r1.segSt = c.arrive / 15;
                                    r1.segEn = c.leave / 15;
                                    r1.message = szMess;
                                    r1.button = "Edit";
                                    r1.type = 3;
                                    r1.contractid = c.contractid;
                                    r1.rotaid = c.docid;
                                    r1.notes = c.szNotes;
                                    l2.Add(r1);
                                    nCancelled1++;

                                }
                                // A call with no contract id (zero or negative) is counted as an
                                // extra allocation.
                                if (c.contractid <= 0)
                                {
                                    if (c.arrive / 15 == n || m_nSegSt == n)
                                    {
                                        segExtra = true;
                                        nExtraTot1++;
                                    }
                                    string szMess = "Extra allocation: " + cr.szClient + "\r\n" + c.dtSt + " - " + c.dtEn + ", " + c.szEmployee + "\r\n";
                                    RotaException r1 = new RotaException();
                                    r1.szEmployee = c.szEmployee;
                                    r1.segSt = c.arrive / 15;
                                    r1.segEn = c.leave / 15;
                                    r1.message = szMess;
                                    r1.button = "Edit";
                                    r1.type = 2;
                                    r1.contractid = c.contractid;
                                    r1.rotaid = c.docid;
                                    r1.notes = c.szNotes;
                                    l2.Add(r1);
                                    nExtra1++;
                                }
                                else
                                {
                                    // A call whose contract is not among this group's contract
                                    // calls is also counted as extra, with a note that its
                                    // contract is no longer valid.
                                    bool bFound = false;
                                    foreach (ContractCall c1 in cr.cn)
                                    {
                                        if (c1.nGID == nGroupID)
                                        {
                                            if (c.contractid == c1.nDID)
                                            {
                                                bFound = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!bFound)
                                    {
                                        if (c.arrive / 15 == n || m_nSegSt == n)
                                        {
                                            segExtra = true;
                                            nExtraTot1++;
                                        }
                                        string szMess = "Extra allocation: " + cr.szClient + "\r\n" + c.dtSt + " - " + c.dtEn + ", " + c.szEmployee + "\r\nAssigned to contract that is no longer valid\r\n";
                                        RotaException r1 = new RotaException();
                                        r1.szEmployee = c.szEmployee;
                                        r1.segSt = c.arrive / 15;
                                        r1.segEn = c.leave / 15;
                                        r1.message = szMess;
                                        r1.button = "Edit";
                                        r1.type = 2;
                                        r1.contractid = c.contractid;
                                        r1.rotaid = c.docid;
                                        r1.notes = c.szNotes;
                                        l2.Add(r1);
                                        nExtra1++;
                                    }
                                }
                            }
                        }
                    }
                }
                // The same recognizer, which is built once above, is attached to each cell.
                label2[n].GestureRecognizers.Add(touch);
                label2[n].Margin = 0.5;
                // True when n is a multiple of 4, so each hour starts with a thicker left border:
                // n = 36 gives 36 / 4 * 4 = 36, while n = 37 gives 36.
                if (n == n/4*4)
                {
                    label2[n].Margin = new Thickness(1,0.5,0.5,0.5); 
                }
                // seg stores the cell's segment number; the first IsUnavailable overload compares
                // it with the target cell.
                label2[n].seg = n;
                label2[n].FontSize = 15 * nSize / 20;
                // One colour wins, in this order: under (red), unacceptable (purple), over
                // (orange), extra (salmon) and cancelled (yellow). Only the winning count is
                // shown, although Tags holds every exception. A small font marks cells where that
                // exception only continues rather than starts.
                if (nUnder1 > 0)
                {
                    label2[n].BackgroundColor = Color.Red;
                    label2[n].Text = nUnder1.ToString();
                    if (!segUnder)
                    {
                        label2[n].FontSize = 8 * nSize / 20;
                    }
                }
                else if (nUnacceptable1 > 0)
                {
                    label2[n].BackgroundColor = Color.Purple;
                    label2[n].Text = nUnacceptable1.ToString();
                    if (!segUnnaceptable)
                    {
                        label2[n].FontSize = 8 * nSize / 20;
                    }
                }
                else if (nOver1 > 0)
                {
                    label2[n].BackgroundColor = Color.Orange;
                    label2[n].Text = nOver1.ToString();
                    if (!segOver)
                    {
                        label2[n].FontSize = 8 * nSize / 20;
                    }
                }
                else if (nExtra1 > 0)
                {
                    label2[n].BackgroundColor = Color.Salmon;
                    label2[n].Text = nExtra1.ToString();
                    if (!segExtra)
                    {
                        label2[n].FontSize = 8 * nSize / 20;
                    }
                }
                else if (nCancelled1 > 0)
                {
                    label2[n].BackgroundColor = Color.Yellow;
                    label2[n].Text = nCancelled1.ToString();
                    if (!segCancelled)
                    {
                        label2[n].FontSize = 8 * nSize / 20;
                    }
                }
                else
                {
                    label2[n].BackgroundColor = Color.Silver;
                    label2[n].Text = "";
                }
                label2[n].savedColor = label2[n].BackgroundColor;
                label2[n].WidthRequest = 25 * nSize / 20;
                label2[n].HeightRequest = nSize;
                // Tags keeps every exception for this cell, even those whose colour lost above,
                // and the double-tap menu reads it.
                label2[n].Tags = l2;
                sl2.Children.Add(label2[n]);
                // The page-level totals are only ever added to in this method; it never clears
                // them.
                nUnderTot += nUnderTot1;
                nUnacceptTot += nUnacceptTot1;
                nCancelledTot += nCancelledTot1;
                nOverTot += nOverTot1;
                nExtraTot += nExtraTot1;
            }
            slv.Children.Add(sl2);
        }

        /// <summary>
        /// Pops this page off the navigation stack; Back2_Tapped below does the same.
        /// </summary>
        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        void Back2_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        /// <summary>
        /// Opens pickersearch with the picker itself, so the search works on that picker's items.
        /// </summary>
        void Client_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new pickersearch(cbClients));
        }

        void Employee_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new pickersearch(cbEmployees));
        }



        /// <summary>
        /// currentSeg is the quarter-hour of the current time: 14:37 gives (840 + 37) / 15 = 58. In
        /// view 1 the client view is reloaded even when blockSave is set, but then without the wait
        /// popup, and the indexes are not saved.
        /// </summary>
        private async void cbClients_SelectedIndexChanged(object sender, EventArgs e)
        {
            DateTime d = DateTime.Now;
            int currentSeg = (d.Hour * 60 + d.Minute) / 15;
            if (m_nView == 1)
            {
                if (!blockSave)
                {
                    await Navigation.PushPopupAsync(new WaitPopup());
                }
                HandleReturnClient(currentSeg);
                if (!blockSave)
                {
                    await Navigation.PopAllPopupAsync();
                }
            }
            if (!blockSave)
            {
                if (cbClients.SelectedIndex >= 0)
                {
                    // Indexes are stored as strings, and only when an item is selected; -1 leaves
                    // the earlier value in place.
                    Application.Current.Properties["RotaClient"] = cbClients.SelectedIndex.ToString();
                }
                if (cbEmployees.SelectedIndex >= 0)
                {
                    Application.Current.Properties["RotaEmployee"] = cbEmployees.SelectedIndex.ToString();
                }
            }

        }

        /// <summary>
        /// Unlike the client handler, this one does nothing at all while blockSave is set, so no
        /// reload takes place either.
        /// </summary>
        private async void cbEmployees_SelectedIndexChanged(object sender, EventArgs e)
        {
            DateTime d = DateTime.Now;
            int currentSeg = (d.Hour * 60 + d.Minute) / 15;
            if (!blockSave)
            {
                if (m_nView == 1)
                {
                    // Always true here, because the outer check already requires that blockSave is
                    // not set.
                    if (!blockSave)
                    {
                        await Navigation.PushPopupAsync(new WaitPopup());
                    }
                    HandleReturnClient(currentSeg);
                    if (!blockSave)
                    {
                        await Navigation.PopAllPopupAsync();
                    }
                }
                if (cbClients.SelectedIndex >= 0)
                {
                    Application.Current.Properties["RotaClient"] = cbClients.SelectedIndex.ToString();
                }
                if (cbEmployees.SelectedIndex >= 0)
                {
                    Application.Current.Properties["RotaEmployee"] = cbEmployees.SelectedIndex.ToString();
                }
            }
        }

        /// <summary>
        /// Writes to the same RotaEmployee key as cbEmployees, so whichever picker changed last
        /// decides the saved value.
        /// </summary>
        private void cbEmployeesC_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!blockSave)
            {
                if (cbEmployeesC.SelectedIndex >= 0)
                {
                    Application.Current.Properties["RotaEmployee"] = cbEmployeesC.SelectedIndex.ToString();
                }
            }
        }


        /// <summary>
        /// Checks the cells of prnt that the pending move would cover, starting at ml.seg and
        /// running for rotaMove's length. rotaMove must already be set, and every child of prnt
        /// must be a MyLabel for the cast in the loop. For example, segSt 36 and segEn 38 give 2
        /// segments, so target 40 checks cells 40 and 41.
        /// </summary>
        async Task<bool> IsUnavailable(StackLayout prnt, MyLabel ml)
        {
            bool bUnavailable = false;
            foreach (MyLabel ml1 in prnt.Children)
            {
                int nSegs = rotaMove.segEn - rotaMove.segSt;
                if (ml1.seg >= ml.seg && ml1.seg < ml.seg + nSegs)
                {
                    // A cell with calltype 2 marks unavailability.
                    if (ml1.calltype == 2)
                    {
                        bUnavailable = true;
                    }
                }
            }
            if (bUnavailable)
            {
                List<RotaException> l = new List<RotaException>();
                RotaException r = new RotaException();
                l.Add(r);
                r.message = "Employee unavailable for work at this time. Allocate Anyway?";
                r.button = "Yes";
                // Any answer other than "No" counts as agreement. The user is then reminded to
                // confirm with the employee, and the slot is treated as available.
                var action = await actionselect.Show("Confirm", "No", "Yes", this, l);
                if (action != "No")
                {
                    await DisplayAlert("Confirm Call", "You must confirm with the employee that this call is acceptable", "Close");
                    bUnavailable = false;
                }
              }
            // Returns true only when the slot was unavailable and the user declined.
            return bUnavailable;
        }
        /// <summary>
        /// Works like the overload above, but checks the employee's own calls instead of grid
        /// cells. A call overlaps when it leaves at or after the target segment and arrives before
        /// the target plus the move's length, on the day string dt. For example, target 40 with
        /// length 2 matches calls with arrive &lt; 42 and leave &gt;= 40.
        /// </summary>
        async Task<bool> IsUnavailable(EmployeeRecord er1, MyLabel ml, string dt)
        {
            bool bUnavailable = false;
            foreach (EmployeeCall ml1 in er1.cc)
            {
                int nSegs = rotaMove.segEn - rotaMove.segSt;
                if (ml1.leave >= ml.seg && ml1.arrive < ml.seg + nSegs)
                {
                    if (ml1.dtDay == dt)
                    {
                        // Only calls of type "Unavailability" block the move; other overlapping
                        // work does not.
                        if (ml1.szType == "Unavailability")
                        {
                            bUnavailable = true;
                        }
                    }
                }
            }
            if (bUnavailable)
            {
                List<RotaException> l = new List<RotaException>();
                RotaException r = new RotaException();
                l.Add(r);
                r.message = "Employee unavailable for work at this time. Allocate Anyway?";
                r.button = "Yes";
                var action = await actionselect.Show("Confirm", "No", "Yes", this, l);
                if (action != "No")
                {
                    await DisplayAlert("Confirm Call", "You must confirm with the employee that this call is acceptable", "Close");
                    bUnavailable = false;
                }
            }
            return bUnavailable;
        }
    }
}
