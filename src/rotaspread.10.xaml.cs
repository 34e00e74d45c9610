/*
 * Turns a tap on a rota grid cell into a confirmed server request that schedules, moves,
 * unallocates or cancels calls, or into an absence entry. In insert mode, the tap picks the target
 * for a move or allocation started by an earlier tap. That earlier tap stored the source label in
 * rotaMove, its tag index in rotaSel and its start and end segments. Otherwise the tap lists the
 * cell's own entries and offers actions on the one chosen. Each request encrypts every query value
 * with App.Encrypt, is sent behind a WaitPopup, and names GetStructures and HandleFail as its
 * callbacks. InsertMode(2) follows each request, InsertMode(1) starts a pending move, and
 * InsertMode(0) follows a refusal.
 */
using PCLCrypto;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class rotaspread : ContentPage
    {

        /// <summary>
        /// Tap handler for a grid label. s must be a MyLabel whose Parent is a StackLayout, because
        /// both casts are unchecked and throw on any other type. Being async void, it returns to
        /// the caller at its first await, and later exceptions are not seen by the caller.
        /// </summary>
        public async void ShowMyCode(object s, EventArgs e)
        {

            // Read-only view: every tap is ignored, so no dialog opens and no request is sent.
            if (m_bRead)
            {
                return;
            }


            // Insert mode only takes effect in modes 0 and 1. With any other m_nMode value the tap
            // falls through to the normal action menus below, even while bInsertMode is set.
            if (this.bInsertMode && (this.m_nMode == 0 || this.m_nMode == 1))
            {
                // l is the target cell the user tapped. s1 is its parent container, which the mode
                // 0 availability check needs.
                MyLabel l = (MyLabel)s;
                StackLayout s1 = (StackLayout)l.Parent;

                // rotaSel indexes the tag chosen on rotaMove when insert mode began. An index at
                // or past the end of Tags makes the tap do nothing.
                if (this.rotaSel < this.rotaMove.Tags.Count)
                {
                    // In mode 1 the target employee comes from cbEmployeesC's selected index,
                    // mapped through xref into ler, not from the tapped cell. This lookup runs in
                    // both modes, so the selected index must be valid for xref here.
                    EmployeeRecord l1 = this.ler[this.xref[this.cbEmployeesC.SelectedIndex]];
                    // Tag types 2, 3 and 4 are moved as existing allocations by their rotaid. Type
                    // 0, handled further down, is scheduled by its contractid. Any other type
                    // leaves the tap with no effect.
                    if (this.rotaMove.Tags[this.rotaSel].type == 4 || this.rotaMove.Tags[this.rotaSel].type == 3 || this.rotaMove.Tags[this.rotaSel].type == 2)
                    {
                        // actionselect.Show takes a list of RotaException entries as its lines.
                        // Here a single entry carries the confirmation text and the caption of its
                        // button.
                        List<RotaException> messages = new List<RotaException>();

                        RotaException r1 = new RotaException();
                        messages.Add(r1);

                        // Segments are quarter hours counted from midnight. The hour is seg / 4,
                        // and the minute is seg * 15 less the whole hours in minutes. For seg 37
                        // that gives 9 and 555 - 540 = 15, shown as 9:15. The source time comes
                        // from rotaMove.segSt, the target time from the tapped cell's seg.
                        int hs = rotaMove.segSt / 4;
                        int ms = rotaMove.segSt * 15 - hs * 60;
                        int he = l.seg / 4;
                        int me = l.seg * 15 - he * 60;

                        // A call whose standOutMessage is Time Critical Call may only move to a
                        // cell at the same time of day. A different hour or minute shows a warning
                        // and stops before any confirmation is asked.
                        if (this.rotaMove.Tags[this.rotaSel].standOutMessage == "Time Critical Call")
                        {
                            if (hs != he || ms != me)
                            {
                                await DisplayAlert("Time Critical Call", "A time critical call must take place at the time specified in the contract.", "Close");
 
                                return;

                            }

                            
                        }

                        // Mode 0 names the tapped cell's employee as the new carer; mode 1 names
                        // the employee chosen in cbEmployeesC.
                        if (this.m_nMode == 0)
                        {
                             r1.message = "Move the call at " + hs.ToString() + ":" + ms.ToString("00") + " currently covered by " + this.rotaMove.szEmployee + " to " + l.szEmployee + " at " + he.ToString() + ":" + me.ToString("00");
                        }
                        else
                        {
                             r1.message = "Move the call at " + hs.ToString() + ":" + ms.ToString("00") + " currently covered by " + this.rotaMove.szEmployee + " to " + l1.szEmployee + " at " + he.ToString() + ":" + me.ToString("00");
                        }
                        r1.button = "Yes";


                        // The result is compared with No only, so any other answer carries on to
                        // the request. On No the tap ends and insert mode stays as it is.
                        string r = await actionselect.Show("Confirm", "No", "Yes", this, messages);
                        if (r == "No")
                        {
                            return;
                        }

                        // Selected areas are joined as quoted, comma-separated values, e.g. North
                        // and South give 'North','South'. The trailing comma is cut only when at
                        // least one area was added, so no areas gives an empty string.
                        string areaString = "";
                        foreach (string area in App.mp.selectedAreas)
                        {
                            areaString = areaString + "'" + area + "',";
                        }
                        if (areaString.Length > 0)
                        {
                            areaString = areaString.Substring(0, areaString.Length - 1);
                        }



                        // The index is checked again after the awaited confirmation. If it no
                        // longer fits, nothing is sent and areaString is simply cleared.
                        if (this.rotaSel < this.rotaMove.Tags.Count)
                        {
                            if (this.m_nMode == 0)
                            {
                                // Mode 0 checks availability against the tapped cell and its
                                // container. Only when IsUnavailable returns false is the wait
                                // popup shown and the reallocation sent; otherwise the tap ends
                                // with no request.
                                if ((await this.IsUnavailable(s1, l)) == false)
                                {
                                    await Navigation.PushPopupAsync(new WaitPopup(), true);

                                    // Sends the tag's rotaid with the target employee's id and
                                    // name, the target segment as at, the page's date range and
                                    // the areas. The call is not awaited, so InsertMode(2) runs as
                                    // soon as it has been started, not when the server answers.
                                    App.mp.CallServerFunctionRetry(null, "MultiReallocateClientEmployeeFromTo?id=" + App.Encrypt(this.rotaMove.Tags[this.rotaSel].rotaid.ToString()) + "&emp=" + App.Encrypt(l.employeeid.ToString()) + "&szEmp=" + App.Encrypt(l.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                    this.InsertMode(2);
                                }
                            }
                            else
                            {
                                // Mode 1 uses the other IsUnavailable overload, passing the
                                // employee record from ler, the tapped cell and m_szFrom.
                                if ((await this.IsUnavailable(l1, l, this.m_szFrom)) == false)
                                {
                                    await Navigation.PushPopupAsync(new WaitPopup(), true);

                                    // Same reallocation as in mode 0, but with the ler employee's
                                    // id and name as the carer. The at segment still comes from
                                    // the tapped cell.
                                    App.mp.CallServerFunctionRetry(null, "MultiReallocateClientEmployeeFromTo?id=" + App.Encrypt(this.rotaMove.Tags[this.rotaSel].rotaid.ToString()) + "&emp=" + App.Encrypt(l1.employeeid.ToString()) + "&szEmp=" + App.Encrypt(l1.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                    this.InsertMode(2);
                                }
                            }
                        }
                        areaString = null;
                    }
                    else if (this.rotaMove.Tags[this.rotaSel].type == 0)
                    {
                        // Type 0 goes through the same steps as a move: time check, confirmation,
                        // area list and availability check. The final request, however, allocates
                        // a contract rather than moving a rota entry.
                        List<RotaException> messages = new List<RotaException>();

                        RotaException r1 = new RotaException();
                        messages.Add(r1);
                        

                        int hs = rotaMove.segSt / 4;
                        int ms = rotaMove.segSt * 15 - hs * 60;
                        int he = l.seg / 4;
                        int me = l.seg * 15 - he * 60;

                        // The time-critical rule also holds when a contract is first scheduled:
                        // the target segment must give the same hour and minute as rotaMove.segSt.
                        if (this.rotaMove.Tags[this.rotaSel].standOutMessage == "Time Critical Call")
                        {
                            if (hs != he || ms != me)
                            {
                                await DisplayAlert("Time Critical Call", "A time critical call must take place at the time specified in the contract.", "Close");

                                return;

                            }


                        }

                        if (this.m_nMode == 0)
                        {
                            r1.message = "Schedule the contract at " + hs.ToString() + ":" + ms.ToString("00") + " to " + l.szEmployee + " at " + he.ToString() + ":" + me.ToString("00");
                        }
                        else
                        {
                            r1.message = "Schedule the contract at " + hs.ToString() + ":" + ms.ToString("00") + " to " + l1.szEmployee + " at " + he.ToString() + ":" + me.ToString("00");
                        }
                        r1.button = "Yes";


                        // Answering No ends the tap without calling InsertMode, so the pending
                        // allocation stays in place for another tap.
                        string r = await actionselect.Show("Confirm", "No", "Yes", this, messages);
                        if (r == "No")
                        {
                            return;
                        }

                        string areaString = "";
                        foreach (string area in App.mp.selectedAreas)
                        {
                            areaString = areaString + "'" + area + "',";
                        }
                        if (areaString.Length > 0)
                        {
                            areaString = areaString.Substring(0, areaString.Length - 1);
                        }


                        // Checked again after the awaits, as in the move path above.
                        if (this.rotaSel < this.rotaMove.Tags.Count)
                        {

                            if (this.m_nMode == 0)
                            {
                                if ((await this.IsUnavailable(s1, l)) == false)
                                {
                                    await Navigation.PushPopupAsync(new WaitPopup(), true);

                                    // The allocation request passes the tag's contractid as id,
                                    // where the move request passes the rotaid.
                                    App.mp.CallServerFunctionRetry(null, "MultiAllocateClientEmployeeFromTo?id=" + App.Encrypt(this.rotaMove.Tags[this.rotaSel].contractid.ToString()) + "&emp=" + App.Encrypt(l.employeeid.ToString()) + "&szEmp=" + App.Encrypt(l.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                    this.InsertMode(2);
                                }
                            }
                            else
                            {
                                if ((await this.IsUnavailable(l1, l, this.m_szFrom)) == false)
                                {
                                    await Navigation.PushPopupAsync(new WaitPopup(), true);

                                    // Mode 1 form of the allocation, with the ler employee as the
                                    // carer and the tapped cell's segment as the time.
                                    App.mp.CallServerFunctionRetry(null, "MultiAllocateClientEmployeeFromTo?id=" + App.Encrypt(this.rotaMove.Tags[this.rotaSel].contractid.ToString()) + "&emp=" + App.Encrypt(l1.employeeid.ToString()) + "&szEmp=" + App.Encrypt(l1.szEmployee) + "&at=" + App.Encrypt(l.seg.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                    this.InsertMode(2);
                                }
                            }
                        }
                        areaString = null;
                    }

                }
            }
            else
            {
                // Outside insert mode the tapped label decides the menu. A cell with a White or
                // LemonChiffon background offers absence entry; any other cell lists its entries.
                MyLabel l = (MyLabel)s;
                if (l.BackgroundColor == Color.White || l.BackgroundColor == Color.LemonChiffon)
                {
                    // Absence entry needs a service version above 1000. With an older service, a
                    // tap on such a cell does nothing. The version string is parsed again on each
                    // check.
                    if (App.mp.Int32Parse(App.m_szServiceVer) > 1000) {

                        // Close is the cancel button and OK the destructive one; only OK goes on
                        // to the absence form.
                        string r = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Add absence, training or unavailability", "Close", "OK");

                        if (r == "OK")
                        {
                            string areaString = "";
                            foreach (string area in App.mp.selectedAreas)
                            {
                                areaString = areaString + "'" + area + "',";
                            }
                            if (areaString.Length > 0)
                            {
                                areaString = areaString.Substring(0, areaString.Length - 1);
                            }


                            // absence.Show receives the cell's employee id and name, its segment,
                            // the date range and the area list. Its returned string is not acted
                            // on here.
                            string r2 = await absence.Show(this, l.employeeid.ToString(), l.szEmployee, l.seg, this.m_szFrom, this.m_szFrom, this.m_szTo, areaString);

                        }

                    }


                }
                else
                {
                    // Lists every entry of the cell. The returned text is matched against each
                    // tag's message in the loop below to find the chosen entry.
                    string r2 = await actionselect.Show("Information", "", "Close", this, l.Tags);

                    // i tracks the position of r3 in l.Tags so it can be stored as rotaSel. Every
                    // continue inside the loop raises i itself, because continue skips the
                    // increment at the loop's end.
                    int i = 0;
                    foreach (RotaException r3 in l.Tags)
                    {
                        // Mode 0 first checks the tag's calltype; other modes go by the tag's type
                        // alone.
                        if (this.m_nMode == 0)
                        {
                            if (r3.calltype == 0)
                            {
                                // In mode 0, only calltype 0 tags of type 4 get the action menu. A
                                // match on another type does nothing.
                                if (r2 == r3.message && r3.type == 4)
                                {

                                    string[] actions = { "Reallocate", "Unallocate", "Unallocate / Delete All Tagged", "Cancel" };
                                    if (this.m_nMode == 1)

                                    {
                                        actions = new string[1];
                                        actions[0] = "Unallocate";
                                    }


                                    // Close, or any result outside the listed actions, matches no
                                    // branch, so the tag is left as it is.
                                    string result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", actions);

                                    // Reallocate sends nothing yet. It enters insert mode and
                                    // records the source label, its segment span and the tag
                                    // index, so the next tap on a target cell completes the move
                                    // in the insert branch above.
                                    if (result == "Reallocate")
                                    {
                                        this.InsertMode(1);
                                        l.segSt = r3.segSt;
                                        l.segEn = r3.segEn;
                                        this.rotaSel = i;
                                        this.rotaMove = l;


                                    }
                                    else if (result == "Unallocate")
                                    {

                                        string areaString = "";
                                        foreach (string area in App.mp.selectedAreas)
                                        {
                                            areaString = areaString + "'" + area + "',";
                                        }
                                        if (areaString.Length > 0)
                                        {
                                            areaString = areaString.Substring(0, areaString.Length - 1);
                                        }


                                        await Navigation.PushPopupAsync(new WaitPopup(), true);


                                        // Unallocate removes just this entry by its rotaid,
                                        // without any further confirmation.
                                        App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                        this.InsertMode(2);
                                        areaString = null;
                                    }

                                    else if (result == "Unallocate / Delete All Tagged")
                                    {


                                        // Collects the rotaIDs of every tagged label in the grid.
                                        // The list starts with a comma and each id is followed by
                                        // one, so searching for ,id, finds repeats; e.g. tagged
                                        // ids 12, 34, 12 give ,12,34,.
                                        string szIds = ",";

                                        // The typed foreach loops expect viewInner2's children,
                                        // their children and the labels below them to be
                                        // StackLayout, StackLayout and MyLabel. A child of any
                                        // other type throws an invalid cast.
                                        foreach (StackLayout s2 in this.viewInner2.Children)
                                        {
                                            foreach (StackLayout s3 in s2.Children)
                                            {
                                                foreach (MyLabel l1 in s3.Children)
                                                {
                                                    if (l1.tagged)
                                                    {
                                                        if (szIds.IndexOf("," + l1.rotaID.ToString() + ",", 0) == -1)
                                                        {
                                                            szIds = szIds + l1.rotaID.ToString() + ",";
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                        // A length above 2 means at least one id was added. The
                                        // leading comma is then dropped, e.g. 12,34, with its
                                        // trailing comma kept. With no tagged labels, nothing is
                                        // sent.
                                        if (szIds.Length > 2)
                                        {
                                            szIds = szIds.Remove(0, 1);
                                            string areaString = "";
                                            foreach (string area in App.mp.selectedAreas)
                                            {
                                                areaString = areaString + "'" + area + "',";
                                            }
                                            if (areaString.Length > 0)
                                            {
                                                areaString = areaString.Substring(0, areaString.Length - 1);
                                            }


                                            await Navigation.PushPopupAsync(new WaitPopup(), true);

                                            App.mp.CallServerFunctionRetry(null, "MultiDeleteTaggedClientEmployeeFromTo?ids=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                            this.InsertMode(2);
                                            areaString = null;


                                        }
                                        szIds = null;

                                    }

                                    else if (result == "Cancel")
                                    {
                                        // The chosen cancel wording is sent as the action value.
                                        // Pressing Close leaves the call as it is.
                                        string[] cancelActions = { "Cancelled", "Cancelled (Chargeable)", "Cancelled (Payable and Chargeable)" };
                                        string result2 = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", cancelActions);
                                        // Array.IndexOf also returns -1 for a null result. i is
                                        // raised by hand before continue so rotaSel stays in step
                                        // with later tags.
                                        if (Array.IndexOf(cancelActions, result2) < 0) { i++; continue; }

                                        // Despite its name, szIds here holds the chosen cancel
                                        // wording, which is sent as the action parameter.
                                        string szIds = result2;

                                        string areaString = "";
                                        foreach (string area in App.mp.selectedAreas)
                                        {
                                            areaString = areaString + "'" + area + "',";
                                        }
                                        if (areaString.Length > 0)
                                        {
                                            areaString = areaString.Substring(0, areaString.Length - 1);
                                        }


                                        bool added = false;



                                        // Services above version 1023 first ask for a rota
                                        // message, prefilled with the tag's notes. The message and
                                        // the cancel are then sent in one request.
                                        if (App.mp.Int32Parse(App.m_szServiceVer) > 1023)
                                        {

                                            string szNotesIn = await messageinput.Show("Type Rota Message", this, r3.notes);

                                            // When the input returns (Cancel), added stays false,
                                            // so the plain cancel below is still sent without a
                                            // message; the cancel itself is not abandoned.
                                            if (szNotesIn != "(Cancel)")
                                            {

                                                added = true;
                                                await Navigation.PushPopupAsync(new WaitPopup(), true);


                                                App.mp.CallServerFunctionRetry(null, "MultiAddMessageCancelClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&message=" + App.Encrypt(szNotesIn) + "&action=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                                this.InsertMode(2);

                                            }


                                        }


                                        // Runs for services at 1023 or below, or when the message
                                        // input was cancelled. Either way, exactly one cancel
                                        // request is sent for the chosen wording.
                                        if (!added)
                                        {
                                            await Navigation.PushPopupAsync(new WaitPopup(), true);
                                            App.mp.CallServerFunctionRetry(null, "MultiCancelClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&action=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                            this.InsertMode(2);
                                        }
                                        szIds = null;
                                        areaString = null;
                                    }

                                    result = null;
                                }
                            }
                            else if (r3.calltype == 1)
                            {
                                // A calltype 1 tag in mode 0 is removed as soon as it is picked
                                // from the list, with no action menu or confirmation.
                                if (r2 == r3.message)
                                {

                                    string areaString = "";
                                    foreach (string area in App.mp.selectedAreas)
                                    {
                                        areaString = areaString + "'" + area + "',";
                                    }
                                    if (areaString.Length > 0)
                                    {
                                        areaString = areaString.Substring(0, areaString.Length - 1);
                                    }


                                    await Navigation.PushPopupAsync(new WaitPopup(), true);


                                    // Same single-entry removal as Unallocate, keyed by the tag's
                                    // rotaid.
                                    App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                    this.InsertMode(2);
                                    areaString = null;
                                }

                            }
                        }
                        else
                        {
                            // Outside mode 0, the message is matched first and the type then
                            // decides. Type 0 offers allocation; type 4 offers the same menu as
                            // mode 0, without the calltype check.
                            if (r2 == r3.message)
                            {
                                if (r3.type == 0)
                                {
                                    // A type 0 entry can be allocated one at a time through insert
                                    // mode, or together with all tagged entries to the employee
                                    // chosen in cbEmployeesC.
                                    string[] actions = { "Allocate", "Allocate all selected calls" };

                                    string result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", actions);

                                    if (result == "Allocate")
                                    {
                                        // Starts insert mode with this label as rotaMove and the
                                        // tag's span and index, so the next tap on a cell
                                        // schedules it through the type 0 path of the insert
                                        // branch.
                                        this.InsertMode(1);

                                        this.rotaMove = l;
                                        this.rotaMove.segSt = r3.segSt;
                                        this.rotaMove.segEn = r3.segEn;
                                        this.rotaSel = i;
                                    }
                                    else if (result == "Allocate all selected calls")
                                    {
                                        // Bulk allocation needs a service version above 1001. With
                                        // an older service, a version message is shown and insert
                                        // mode is reset to 0.
                                        if (App.mp.Int32Parse(App.m_szServiceVer) > 1001)
                                        {
                                            // With no employee selected in cbEmployeesC, choosing
                                            // bulk allocation does nothing.
                                            if (this.cbEmployeesC.SelectedIndex >= 0)
                                            {
                                                EmployeeRecord l1 = this.ler[this.xref[this.cbEmployeesC.SelectedIndex]];
                                                List<RotaException> messages = new List<RotaException>();

                                                RotaException r1 = new RotaException();
                                                messages.Add(r1);
                                             
                                                r1.message = "Schedule all the selected contracts";
                                                r1.button = "Yes";


                                                // Answering No moves on to the next tag, raising i
                                                // by hand before continue.
                                                string r = await actionselect.Show("Confirm", "No", "Yes", this, messages);
                                                if (r == "No")
                                                {
                                                    i++;
                                                    continue;
                                                }

                                                string areaString = "";
                                                foreach (string area in App.mp.selectedAreas)
                                                {
                                                    areaString = areaString + "'" + area + "',";
                                                }
                                                if (areaString.Length > 0)
                                                {
                                                    areaString = areaString.Substring(0, areaString.Length - 1);
                                                }


                                                // segCount counts tagged entries in each of the 96
                                                // quarter-hour segments of a day. szPublicDays
                                                // gathers the contract ids to send as 0:id pairs
                                                // wrapped in commas, skipping repeats; e.g.
                                                // contracts 5 and 8 give ,0:5,0:8,.
                                                string szPublicDays = ",";
                                                int[] segCount = new int[96];
                                                int k;
                                                for (k = 0; k < 96; k++)
                                                {
                                                    segCount[k] = 0;
                                                }

                                                foreach (StackLayout s2 in this.viewInner2.Children)
                                                {
                                                    foreach (StackLayout s3 in s2.Children)
                                                    {
                                                        foreach (MyLabel l2 in s3.Children)
                                                        {

                                                            // The count rises once for each tag of a tagged
                                                            // label. Two tagged labels in one segment, or one
                                                            // tagged label with two tags, therefore push that
                                                            // segment above 1. A label whose seg falls outside 0
                                                            // to 95 is left out of the count, but its contracts
                                                            // are still collected.
                                                            foreach (RotaException r4 in l2.Tags)
                                                            {
                                                                if (l2.tagged)
                                                                {
                                                                    if (l2.seg >= 0 && l2.seg < 96)
                                                                    {
                                                                        segCount[l2.seg]++;
                                                                    }
                                                                    if (szPublicDays.IndexOf(",0:" + r4.contractid.ToString() + ",") == -1)
                                                                    {
                                                                        szPublicDays = szPublicDays + "0:" + r4.contractid.ToString() + ",";
                                                                    }
                                                                }
                                                            }




                                                        }
                                                    }

                                                }

                                                // A segment with more than one tagged entry is a
                                                // clash. The request is then refused and insert mode
                                                // reset to 0.
                                                bool conflict = false;

                                                for (k = 0; k < 96; k++)
                                                {
                                                    if (segCount[k] > 1)
                                                    {
                                                        conflict = true;
                                                    }
                                                }

                                                if (conflict)
                                                {
                                                    await DisplayAlert("Shift Clash", "It is not possible to add more than one call for a carer at the same time", "Close");
                                                    this.InsertMode(0);
                                                }
                                                else
                                                {

                                                    if (i < l.Tags.Count)
                                                    {
                                                        await Navigation.PushPopupAsync(new WaitPopup(), true);
                                                        // Sends the chosen employee's id and name with the
                                                        // collected contract list, the date range and the
                                                        // areas, then switches to InsertMode(2).
                                                        App.mp.CallServerFunctionRetry(null, "MultiAllocateSelectedClientEmployeeFromTo?emp=" + App.Encrypt(l1.employeeid.ToString()) + "&szEmp=" + App.Encrypt(l1.szEmployee) + "&days=" + App.Encrypt(szPublicDays) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                                        this.InsertMode(2);

                                                    }

                                                 }
                                                areaString = null;
                                                szPublicDays = null;

                                            }
                                        }
                                        else
                                        {
                                            await DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
                                            this.InsertMode(0);

                                        }

                                        
                                       

                                    }




                                }
                                else if (r3.type == 4)
                                {
                                    // Same four actions as in mode 0. Here any type 4 tag reaches
                                    // the menu, whatever its calltype.
                                    string[] actions = { "Reallocate", "Unallocate", "Unallocate / Delete All Tagged", "Cancel" };

                                    string result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", actions);

                                    // Records the source label, its span and the tag index for a
                                    // later move tap, as in mode 0.
                                    if (result == "Reallocate")
                                    {
                                        this.InsertMode(1);
                                        l.segSt = r3.segSt;
                                        l.segEn = r3.segEn;
                                        this.rotaSel = i;
                                        this.rotaMove = l;


                                    }
                                    else if (result == "Unallocate")
                                    {
                                        string areaString = "";
                                        foreach (string area in App.mp.selectedAreas)
                                        {
                                            areaString = areaString + "'" + area + "',";
                                        }
                                        if (areaString.Length > 0)
                                        {
                                            areaString = areaString.Substring(0, areaString.Length - 1);
                                        }


                                        await Navigation.PushPopupAsync(new WaitPopup(), true);


                                        // Removes this single entry by its rotaid, without further
                                        // confirmation.
                                        App.mp.CallServerFunctionRetry(null, "MultiDeleteClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                        this.InsertMode(2);
                                        areaString = null;
                                    }

                                    else if (result == "Unallocate / Delete All Tagged")

                                    {

                                        // Builds the same comma-wrapped list of tagged rotaIDs as
                                        // in mode 0, skipping repeats.
                                        string szIds = ",";

                                        foreach (StackLayout s2 in this.viewInner2.Children)
                                        {
                                            foreach (StackLayout s3 in s2.Children)
                                            {
                                                foreach (MyLabel l1 in s3.Children)
                                                {
                                                    if (l1.tagged)
                                                    {
                                                        if (szIds.IndexOf("," + l1.rotaID.ToString() + ",", 0) == -1)
                                                        {
                                                            szIds = szIds + l1.rotaID.ToString() + ",";
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                        // Only sends when at least one id was found, after
                                        // dropping the leading comma.
                                        if (szIds.Length > 2)
                                        {
                                            szIds = szIds.Remove(0, 1);
                                            string areaString = "";
                                            foreach (string area in App.mp.selectedAreas)
                                            {
                                                areaString = areaString + "'" + area + "',";
                                            }
                                            if (areaString.Length > 0)
                                            {
                                                areaString = areaString.Substring(0, areaString.Length - 1);
                                            }



                                            await Navigation.PushPopupAsync(new WaitPopup(), true);

                                            App.mp.CallServerFunctionRetry(null, "MultiDeleteTaggedClientEmployeeFromTo?ids=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);

                                            this.InsertMode(2);
                                            areaString = null;
                                        }
                                        szIds = null;
                                    }

                                    else if (result == "Cancel")

                                    {
                                        // Same three cancel wordings as in mode 0; the chosen one
                                        // travels as the action value.
                                        string[] cancelActions = { "Cancelled", "Cancelled (Chargeable)", "Cancelled (Payable and Chargeable)" };
                                        string result2 = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Perform Action", "", "Close", cancelActions);
                                        // Pressing Close leaves the call as it is.
                                        if (Array.IndexOf(cancelActions, result2) < 0) { i++; continue; }

                                        string szIds = result2;

                                        string areaString = "";
                                        foreach (string area in App.mp.selectedAreas)
                                        {
                                            areaString = areaString + "'" + area + "',";
                                        }
                                        if (areaString.Length > 0)
                                        {
                                            areaString = areaString.Substring(0, areaString.Length - 1);
                                        }


                                        bool added = false;


                                        // Above version 1023 a message is asked for and sent with
                                        // the cancel. Otherwise, or when the input returns
                                        // (Cancel), the plain cancel request below is used.
                                        if (App.mp.Int32Parse(App.m_szServiceVer) > 1023)
                                        {

                                            string szNotesIn = await messageinput.Show("Type Rota Message", this, r3.notes);

                                            if (szNotesIn != "(Cancel)")
                                            {

                                                added = true;
                                                await Navigation.PushPopupAsync(new WaitPopup(), true);


                                                App.mp.CallServerFunctionRetry(null, "MultiAddMessageCancelClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&message=" + App.Encrypt(szNotesIn) + "&action=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                                this.InsertMode(2);

                                            }


                                        }


                                        if (!added)
                                        {
                                            await Navigation.PushPopupAsync(new WaitPopup(), true);
                                            // The plain cancel carries only the rotaid, the chosen
                                            // wording, the date range and the areas.
                                            App.mp.CallServerFunctionRetry(null, "MultiCancelClientEmployeeFromTo?id=" + App.Encrypt(r3.rotaid.ToString()) + "&action=" + App.Encrypt(szIds) + "&from=" + App.Encrypt(this.m_szFrom) + "&to=" + App.Encrypt(this.m_szTo) + "&area=" + App.Encrypt(areaString), false, this.GetStructures, this.HandleFail);
                                            this.InsertMode(2);
                                        }
                                        szIds = null;
                                        areaString = null;
                                    }

                                    result = null;

                                }
                            }

                        }
                        // Advances the tag index in step with the foreach over l.Tags, so rotaSel
                        // always names the matched tag's position.
                        i++;
                    }
                    r2 = null;
                }
            }
        }
    }

}
