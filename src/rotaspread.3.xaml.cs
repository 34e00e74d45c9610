/*
 * Turns a server reply into the page's client and employee records and fills the client and
 * employee pickers from it. A reply holding a MESSAGE element is shown as an alert instead.
 * Otherwise the text up to the closing ROTA tag is parsed and walked in three passes: absences and
 * pay rates, then clients, then employees. For each client and employee the calls are read first,
 * and only then are contracts counted against them and clock records matched onto them. The result
 * goes to HandleReturn or HandleReturnClient, chosen by m_nView, and blockSave stays raised during
 * the rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Xamarin.Essentials;
using System.Net.Http;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace HomeCareLogger.Views
{
    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// Returns true when the reply was a MESSAGE that has been shown, or a ROTA that was loaded
        /// and passed to the view handler. Returns false when the reply holds neither closing tag,
        /// or when the client view finds no selected client or staff row. Malformed XML or an
        /// unreadable contract date throws out of the method, because neither parse is wrapped in a
        /// try.
        /// </summary>
        public bool GetStructures(string szIn)
        {
            // A MESSAGE reply takes precedence: if the closing MESSAGE tag appears anywhere, the
            // rota is not read, even if the text also holds one.
            int n = szIn.IndexOf("</MESSAGE>");
            if (n != -1)
            {
                // Start index 9 is the length of the opening MESSAGE tag, so this keeps only the
                // text between the tags, provided the reply begins with that tag. For the reply
                // <MESSAGE>Busy</MESSAGE>, n is 13 and the length is 13 - 9 = 4, which leaves the
                // word Busy.
                szIn = szIn.Substring(9, n - 9);
                InsertMode(0);
                DisplayAlert("Information", szIn, "Close");
                // Lowered on this path as well, so a message reply never leaves the flag set from
                // an earlier call.
                blockSave = false;
                try
                {
                    // Closes any popup pages still shown over this page. Errors thrown straight
                    // from the call are swallowed, so the method still returns.
                    Navigation.PopAllPopupAsync();
                }
                catch
                {

                }
                return true;
            }
            // The lists and pickers below are emptied before the code knows whether a ROTA is
            // present, so a reply with neither tag leaves the pickers empty. xref is rebuilt
            // further down so that each employee picker row maps to its record's index in ler.
            xref = new List<int>();

            absences.Clear();
            payrates.Clear();

            // Stays raised while the lists and pickers are rebuilt. Each return statement in this
            // method lowers it again.
            blockSave = true;


            DateTime t = DateTime.Now;
            // The current time as a 15-minute slot of the day, from 0 to 95. At 14:30 this is (14
            // * 60 + 30) / 15 = 870 / 15 = 58. It is the reference for marking calls near the
            // present, and it is passed on to the view handlers.
            int x = (t.Hour * 60 + t.Minute) / 15;
            cbClients.Items.Clear();
            cbEmployees.Items.Clear();
            cbEmployeesC.Items.Clear();

            // Only a ROTA reply is parsed. lcr and ler are replaced only inside this branch, so
            // the previous record lists stay in place when the tag is missing.
            n = szIn.IndexOf("</ROTA>");

            if (n != -1)
            {
                // These are fresh lists, so records from an earlier rota are dropped rather than
                // merged.
                lcr = new List<ClientRecord>();
                ler = new List<EmployeeRecord>();

                // Keeps the text up to and including the 7-character closing ROTA tag and drops
                // anything after it, because XDocument.Parse rejects content that follows the root
                // element.
                szIn = szIn.Substring(0, n + 7);

                // Throws XmlException on malformed text, and the exception is not caught here.
                XDocument doc = XDocument.Parse(szIn);


                var v = doc.Elements();
                // This is the root element. Its direct children are the CLIENT, EMPLOYEE, ABSENCE
                // and PAYRATE entries that the passes below look for.
                XNode eM = v.ElementAt(0);

                // Only direct children of the root are read, so elements of those names nested any
                // deeper are not seen.
                IEnumerable<XNode> all = ((XElement)eM).Elements();
                IEnumerable<XAttribute> at = ((XElement)eM).Attributes();

                int nc = 0;

                // The first pass collects absence descriptions and pay rates, which do not depend
                // on any client or employee.
                foreach (XElement all2 in all)
                {
                    if (all2.Name == "CLIENT")
                    {
                        nc++;
                    }
                    if (all2.Name == "ABSENCE")
                    {
                        IEnumerable<XAttribute> at2 = all2.Attributes();
                        foreach (XAttribute all3 in at2)
                        {
                            if (all3.Name == "DESCRIPTION")
                            {
                                // Each ABSENCE adds its DESCRIPTION once. An ABSENCE without that
                                // attribute adds nothing, and repeated descriptions are kept as
                                // separate entries.
                                absences.Add(all3.Value);
                            }
                        }
                    }
                    if (all2.Name == "PAYRATE")
                    {
                        // A PayRate is added for every PAYRATE element, even one without
                        // DESCRIPTION or ID; those fields then keep whatever the constructor gave
                        // them.
                        PayRate pr = new PayRate();

                        IEnumerable<XAttribute> at2 = all2.Attributes();
                        foreach (XAttribute all3 in at2)
                        {
                            if (all3.Name == "DESCRIPTION")
                            {
                                pr.description = all3.Value;
                            }
                            if (all3.Name == "ID")
                            {
                                pr.ID = Int32Parse(all3.Value);
                            }
                        }
                        payrates.Add(pr);
                    }
                }



                // The second pass builds one ClientRecord per CLIENT, in document order. nc now
                // counts clients, so a first selection can be made after the loop.
                nc = 0;
                foreach (XElement eC in all)
                {
                    if (eC.Name == "CLIENT")
                    {
                        ClientRecord cr = new ClientRecord();
                        // XElement.Value joins all descendant text. The name is therefore just the
                        // CLIENT's own text only while its child elements carry their data in
                        // attributes.
                        cr.szClient = eC.Value;
                        cr.cc.Clear();
                        IEnumerable<XAttribute> at2 = eC.Attributes();
                        foreach (XAttribute all2 in at2)
                        {
                            if (all2.Name == "CLIENTID")
                            {
                                cr.clientid = Int32Parse(all2.Value);
                            }
                            if (all2.Name == "TELEPHONE")
                            {
                                cr.szTelephone = all2.Value;
                            }
                            if (all2.Name == "OPTIONALJF")
                            {
                                cr.nGroupID = Int32Parse(all2.Value);
                            }
                        }

                        // The client's child elements are walked once per section. The CALLS walk
                        // must come first, because contract counting and clock matching below both
                        // search cr.cc.
                        IEnumerable<XNode> all2x = ((XElement)eC).Elements();
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "CALLS")
                            {
                                // hasCalls becomes 1 when the CALLS block has any child element.
                                // It is raised to 2 below for a call near the current time, and
                                // once it is 2 later calls do not lower it.
                                if (all2.Elements().Count() > 0)
                                {
                                    cr.hasCalls = "1";
                                }
                                // Only CALL children become calls, but other children still count
                                // toward the hasCalls value of 1 above.
                                foreach (XElement all3 in all2.Elements())
                                {
                                    if (all3.Name == "CALL")
                                    {
                                        // Both positions default to 0 when CALLPOSSTART or
                                        // CALLPOSEND is missing. They are minutes from midnight,
                                        // as the slot test below divides them by 15.
                                        int st = 0;
                                        int en = 0;
                                        ClientCall cc = new ClientCall();

                                        // Each attribute is matched by name. Attributes not listed
                                        // here are ignored, and a missing one leaves its field
                                        // unset by this loop.
                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                cc.dtDay = all4.Value;
                                            }
                                            if (all4.Name == "CALLSTART")
                                            {
                                                cc.dtSt = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSSTART")
                                            {
                                                st = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CALLEND")
                                            {
                                                cc.dtEn = all4.Value;
                                            }
                                            if (all4.Name == "NIGHTSTART")
                                            {
                                                cc.dtStNight = all4.Value;
                                            }
                                            if (all4.Name == "NIGHTEND")
                                            {
                                                cc.dtEnNight = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSEND")
                                            {
                                                en = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "EMPLOYEEID")
                                            {
                                                cc.employeeid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "EMPLOYEE")
                                            {
                                                cc.szEmployee = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTID")
                                            {
                                                cc.contractid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "GROUPID")
                                            {
                                                cc.groupid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "DOCID")
                                            {
                                                cc.docid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "TELEPHONE")
                                            {
                                                cc.szTelephone = all4.Value;
                                            }
                                            if (all4.Name == "MOBILE")
                                            {
                                                cc.szMobile = all4.Value;
                                            }
                                            if (all4.Name == "COLOUR")
                                            {
                                                cc.szColour = all4.Value;
                                            }
                                            if (all4.Name == "CANT")
                                            {
                                                cc.nCant = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "PAYRATE")
                                            {
                                                cc.szPayRate = all4.Value;
                                            }
                                            if (all4.Name == "NOTES")
                                            {
                                                cc.szNotes = all4.Value;
                                            }
                                        }
                                        // The minute positions become arrive and leave, which both
                                        // the near-now test and the clock matching compare
                                        // against.
                                        cc.arrive = st;
                                        cc.leave = en;
                                        // An end position of 0 is read as midnight at the close of
                                        // the day. A call from 1380 to 0 thus becomes 1380 to
                                        // 1440, so its end does not come before its start in the
                                        // window tests.
                                        if (cc.leave == 0)
                                        {
                                            cc.leave = 1440;
                                        }

                                        cc.nState = 1;
                                        cr.cc.Add(cc);

                                        // Flags a call that overlaps the window of now plus or
                                        // minus two slots (30 minutes). It uses the end after the
                                        // rewrite above, so an end of 0 counts as 1440. With x = 58,
                                        // a call from 840 to 870 gives 58 >= 56 and 56 <= 60, so it
                                        // is flagged.
                                        if ((cc.leave / 15) >= (x - 2) && (st / 15) <= (x + 2))
                                        {
                                            cr.hasCalls = "2";
                                        }
                                    }
                                }
                            }
                        }

                        // Running total of unfilled places over all of this client's contracts,
                        // shown after the client's name in the picker.
                        int nnp = 0;
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "CONTRACTS")
                            {
                                List<XElement> cx = all2.Elements().ToList();
                                for (int i = 0; i < cx.Count; i++)
                                {
                                    XElement all3 = cx[i];
                                    if (all3.Name == "CONTRACT")
                                    {
                                        ContractCall ca = new ContractCall();

                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                ca.dtDay = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTSTART")
                                            {
                                                ca.St = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTEND")
                                            {
                                                ca.En = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTPOSSTART")
                                            {
                                                ca.nSt = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTDURATIONTIME")
                                            {
                                                ca.nDur = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTREQUIREDNO")
                                            {
                                                ca.nReq = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTDOCID")
                                            {
                                                ca.nDID = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTDESCRIPTION")
                                            {
                                                ca.szDesc = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTGROUPID")
                                            {
                                                ca.nGID = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTLOCKCALL")
                                            {
                                                ca.nLock = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CONTRACTNEXTSEGMENT")
                                            {
                                                ca.nNextSegment = Int32Parse(all4.Value);
                                            }
                                        }

                                        // Counts this client's calls on the same DATE whose
                                        // contractid equals the contract's CONTRACTDOCID. The
                                        // dates are compared as strings, so both must use the same
                                        // text form.
                                        int nc1 = 0;
                                        // DateTime.Parse throws on an unreadable contract DATE,
                                        // and the exception is not caught here.
                                        DateTime tt = DateTime.Parse(ca.dtDay).Date;
                                        foreach (ClientCall cc in cr.cc)
                                        {
                                            if ((ca.dtDay == cc.dtDay && ca.nDID == cc.contractid))
                                            {
                                                nc1++;
                                            }
                                        }

                                        // Only a shortfall is added. With CONTRACTREQUIREDNO 3 and
                                        // one matching call, nnp grows by 2. With more matching
                                        // calls than required it grows by 0, so it never goes
                                        // negative.
                                        if (nc1 < ca.nReq)
                                        {
                                            nnp += (ca.nReq - nc1);
                                        }
                                        // Every CONTRACT is kept on the record, whether it is
                                        // filled or not.
                                        cr.cn.Add(ca);
                                    }
                                }
                            }
                        }
                        // Added once per CLIENT and in the same order as lcr.Add below, so picker
                        // row i shows lcr[i]. With nnp = 2 the row reads the client's name
                        // followed by (2).
                        cbClients.Items.Add(cr.szClient + " (" + nnp.ToString() + ")");

                        // Respite entries are copied onto cr.cr attribute by attribute. In this
                        // method they take no part in the counts or the clock matching.
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "RESPITES")
                            {
                                List<XElement> cx = all2.Elements().ToList();
                                for (int i = 0; i < cx.Count; i++)
                                {
                                    XElement all3 = cx[i];
                                    if (all3.Name == "RESPITE")
                                    {
                                        RespiteCall ca = new RespiteCall();

                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                ca.dtDay = all4.Value;
                                            }
                                            if (all4.Name == "START")
                                            {
                                                ca.St = all4.Value;
                                            }
                                            if (all4.Name == "END")
                                            {
                                                ca.En = all4.Value;
                                            }
                                            if (all4.Name == "POSSTART")
                                            {
                                                ca.nSt = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "POSEND")
                                            {
                                                ca.nEn = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "LOCATION")
                                            {
                                                ca.szLoc = all4.Value;
                                            }
                                            if (all4.Name == "DESCRIPTION")
                                            {
                                                ca.szDesc = all4.Value;
                                            }
                                        }

                                        cr.cr.Add(ca);
                                    }
                                }
                            }
                        }

                        // FUNDERS and CLOCKS are handled in one walk, after CALLS, so clockings
                        // can be matched against calls that have already been read.
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "FUNDERS")
                            {
                                List<XElement> cx = all2.Elements().ToList();

                                for (int i = 0; i < cx.Count; i++)
                                {
                                    XElement all3 = cx[i];
                                    if (all3.Name == "FUNDER")
                                    {
                                        string szDesc = "";
                                        int nID = 0;
                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DESCRIPTION")
                                            {
                                                szDesc = all4.Value;
                                            }
                                            if (all4.Name == "ID")
                                            {
                                                nID = Int32Parse(all4.Value);
                                            }
                                        }
                                        
                                        // A FUNDER without DESCRIPTION or ID is still added, with
                                        // an empty description or an ID of 0.
                                        Funder cp = new Funder();
                                        cp.description = szDesc;
                                        cp.ID = nID;
                                        cr.cf.Add(cp);
                                    }
                                }

                                // After the listed funders, one Non-Chargeable entry with ID -1 is
                                // appended for each FUNDERS element. A client with no FUNDERS
                                // element gets no funder entries at all.
                                Funder cp2 = new Funder();
                                cp2.description = "Non-Chargeable";
                                cp2.ID = -1;
                                cr.cf.Add(cp2);
                            }

                            if (all2.Name == "CLOCKS")
                            {
                                // The children are copied with ToList, so a matched CLOCK can be
                                // removed from the XML tree without disturbing the list this loop
                                // walks.
                                List<XElement> cx = all2.Elements().ToList();

                                for (int i = 0; i < cx.Count; i++)
                                {
                                    XElement all3 = cx[i];
                                    if (all3.Name == "CLOCK")
                                    {
                                        // Fields missing from a CLOCK keep these defaults:
                                        // position 0, employee 0 and empty strings. A CLOCK
                                        // without DIRECTION therefore matches none of the branches
                                        // below.
                                        int st = 0;
                                        int stn = 0;
                                        int empid = 0;

                                        string szD = "";
                                        string szSt = "";
                                        string szStn = "";
                                        string szDir = "";

                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                szD = all4.Value;
                                            }
                                            if (all4.Name == "CALLSTART")
                                            {
                                                szSt = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSSTART")
                                            {
                                                st = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CALLNIGHT")
                                            {
                                                szStn = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSNIGHT")
                                            {
                                                stn = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "EMPLOYEEID")
                                            {
                                                empid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "DIRECTION")
                                            {
                                                szDir = all4.Value;
                                            }
                                        }

                                        // Each call of the client is tested in list order. The
                                        // first call that accepts the clocking removes it from the
                                        // tree, and the Parent check then stops any later call
                                        // from taking the same CLOCK.
                                        foreach (ClientCall cc in cr.cc)
                                        {
                                            DateTime d1;
                                            DateTime dd;
                                            try
                                            {
                                                // The call's DATE and the clocking's DATE are parsed
                                                // so that whole days can be compared. If either
                                                // parse fails, both become the default DateTime,
                                                // which are equal, so the day test then passes for
                                                // this call.
                                                d1 = DateTime.Parse(cc.dtDay);
                                                dd = DateTime.Parse(szD);
                                                // An Out clocking at position 1439, one minute
                                                // before midnight, is compared as if it were dated
                                                // the day before. A clocking dated day D at 1439 is
                                                // therefore tested against calls dated day D-1.
                                                if (st == 1439 && szDir == "Out")
                                                {
                                                    dd = dd.AddDays(-1);
                                                }
                                            }
                                            catch
                                            {
                                                d1 = new DateTime();
                                                dd = new DateTime();
                                            }

                                            // An In clocking is taken as an arrival while the call
                                            // has no leave time, even when an arrival already
                                            // exists, which it then replaces. An Undefined
                                            // clocking counts as an arrival only when none is
                                            // recorded yet.
                                            if ((szDir == "In" && cc.dtOut == "") || (szDir == "Undefined" && cc.dtIn == ""))
                                            {
                                                // A match needs the same employee, the same day and
                                                // a position within 60 minutes of the call, or
                                                // failing that within 120. For a call from 540 to
                                                // 600, a clocking at 500 passes the first test, one
                                                // at 430 passes only the second, and one at 410
                                                // matches neither.
                                                if ((cc.employeeid == empid && st >= cc.arrive - 60 && st <= cc.leave + 60 && d1 == dd))
                                                {
                                                    // A CLOCK that has already been removed has no
                                                    // parent, so one clocking is never written onto two
                                                    // calls.
                                                    if (all3.Parent != null)
                                                    {
                                                        // Stores the clocking's day, its text time, its
                                                        // minute position and its night fields as the call's
                                                        // arrival.
                                                        cc.dtClockDay = szD;
                                                        cc.dtIn = szSt;
                                                        cc.clockarrive = st;
                                                        cc.dtInNight = szStn;
                                                        cc.nightarrive = stn;
                                                        all3.Remove();
                                                        i--;
                                                    }
                                                }
                                                else if ((cc.employeeid == empid && st >= cc.arrive - 120 && st <= cc.leave + 120 && d1 == dd))
                                                {
                                                    if (all3.Parent != null)
                                                    {
                                                        cc.dtClockDay = szD;
                                                        cc.dtIn = szSt;
                                                        cc.clockarrive = st;
                                                        cc.dtInNight = szStn;
                                                        cc.nightarrive = stn;
                                                        all3.Remove();
                                                        i--;
                                                    }
                                                }
                                            }
                                            else if (szDir == "Out" || szDir == "Undefined")
                                            {
                                                // Reached by Out clockings, and by Undefined ones
                                                // when the call already has an arrival. A leave time
                                                // is written only if the call has none yet, so the
                                                // first qualifying clocking wins and later ones stay
                                                // free for other calls.
                                                if (cc.dtOut == "")
                                                {
                                                    if ((cc.employeeid == empid && st >= cc.arrive - 60 && st <= cc.leave + 60 && d1 == dd))
                                                    {
                                                        if (all3.Parent != null)
                                                        {
                                                            cc.dtClockDay = szD;
                                                            cc.dtOut = szSt;
                                                            cc.clockleave = st;
                                                            cc.dtOutNight = szStn;
                                                            cc.nightleave = stn;
                                                            all3.Remove();
                                                            i--;
                                                        }
                                                    }
                                                    else if ((cc.employeeid == empid && st >= cc.arrive - 120 && st <= cc.leave + 120 && d1 == dd))
                                                    {
                                                        if (all3.Parent != null)
                                                        {
                                                            cc.dtClockDay = szD;
                                                            cc.dtOut = szSt;
                                                            cc.clockleave = st;
                                                            cc.dtOutNight = szStn;
                                                            cc.nightleave = stn;
                                                            all3.Remove();
                                                            i--;
                                                        }
                                                    }
                                                }
                                            }


                                            // Called for every call each time a CLOCK is tried,
                                            // whether or not that CLOCK matched, with the client
                                            // record as the last argument.
                                            JoinNightClockings(cc, d1, cr);
                                        }
                                    }
                                }
                            }
                        }
                        // The record is stored only after all its sections are read, and nc counts
                        // clients for the selection below.
                        lcr.Add(cr);
                        nc++;
                    }
                }
                // The first client is selected when at least one was read.
                if (nc > 0)
                {
                    cbClients.SelectedIndex = 0;
                }

                // A client row saved as text in the app properties under RotaClient replaces that
                // selection when its value is below the number of rows.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("RotaClient") && (App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaClient"] as String) < cbClients.Items.Count))
                {
                    cbClients.SelectedIndex = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaClient"] as String);
                }

                // The third pass builds one EmployeeRecord per EMPLOYEE. Here nc is the index the
                // record will have in ler.
                nc = 0;
                foreach (XElement eE in all)
                {
                    if (eE.Name == "EMPLOYEE")
                    {
                        EmployeeRecord cr = new EmployeeRecord();
                        cr.szEmployee = eE.Value;
                        cr.cc.Clear();
                        IEnumerable<XAttribute> at2 = eE.Attributes();
                        foreach (XAttribute all2 in at2)
                        {
                            if (all2.Name == "EMPLOYEEID")
                            {
                                cr.employeeid = Int32Parse(all2.Value);
                            }
                            if (all2.Name == "TELEPHONE")
                            {
                                cr.szTelephone = all2.Value;
                            }
                            if (all2.Name == "MOBILE")
                            {
                                cr.szMobile = all2.Value;
                            }
                            if (all2.Name == "JOBFUNCTION")
                            {
                                cr.szJobFunction = all2.Value;
                            }
                            if (all2.Name == "GROUPID")
                            {
                                cr.nGroupID = Int32Parse(all2.Value);
                            }
                        }

                        // The pickers keep employee names sorted and without repeats. a marks that
                        // no append is needed: the name is empty, already present, or has been
                        // inserted before the first larger name. For rows Ann and Cy, Bob goes in
                        // at row 1, and xref gets the ler index at that same row, so xref at a row
                        // gives the record shown there.
                        bool a = false;
                        if (cr.szEmployee == "")
                        {
                            a = true;
                        }
                        for (int i = 0; i < cbEmployees.Items.Count; i++)
                        {
                            if ((cbEmployees.Items[i] == cr.szEmployee) ||(cr.szEmployee == ""))
                            {
                                a = true;
                                break;
                            }
                            // string.CompareTo uses the current culture's ordering, so the sort
                            // order can differ between device languages.
                            if (cr.szEmployee.CompareTo(cbEmployees.Items[i]) < 0)
                            {
                                cbEmployees.Items.Insert(i, cr.szEmployee);
                                cbEmployeesC.Items.Insert(i, cr.szEmployee);
                                xref.Insert(i, nc);
                                a = true;
                                break;
                            }
                        }
                        // A name larger than every existing row is appended, together with its ler
                        // index.
                        if (!a)
                        {
                            cbEmployees.Items.Add(cr.szEmployee);
                            cbEmployeesC.Items.Add(cr.szEmployee);
                            xref.Add(nc);
                        }
                        // As for clients, CALLS must be read before CLOCKS so that clockings can
                        // be matched against cr.cc.
                        IEnumerable<XNode> all2x = ((XElement)eE).Elements();
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "CALLS")
                            {
                                if (all2.Elements().Count() > 0)
                                {
                                    cr.hasCalls = "1";
                                }
                                foreach (XElement all3 in all2.Elements())
                                {
                                    if (all3.Name == "CALL")
                                    {
                                        int st = 0;
                                        int en = 0;
                                        EmployeeCall cc = new EmployeeCall();

                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                cc.dtDay = all4.Value;
                                            }
                                            if (all4.Name == "CALLSTART")
                                            {
                                                cc.dtSt = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSSTART")
                                            {
                                                st = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CALLEND")
                                            {
                                                cc.dtEn = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSEND")
                                            {
                                                en = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "NIGHTSTART")
                                            {
                                                cc.dtStNight = all4.Value;
                                            }
                                            if (all4.Name == "NIGHTEND")
                                            {
                                                cc.dtEnNight = all4.Value;
                                            }
                                            if (all4.Name == "CLIENTID")
                                            {
                                                cc.clientid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CLIENT")
                                            {
                                                cc.szClient = all4.Value;
                                            }
                                            if (all4.Name == "CONTRACTID")
                                            {
                                                cc.contractid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "GROUPID")
                                            {
                                                cc.groupid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "DOCID")
                                            {
                                                cc.docid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "TELEPHONE")
                                            {
                                                cc.szTelephone = all4.Value;
                                            }
                                            if (all4.Name == "COLOUR")
                                            {
                                                cc.szColour = all4.Value;
                                            }
                                            if (all4.Name == "NOACTION")
                                            {
                                                cc.szNoAction = all4.Value;
                                            }
                                            if (all4.Name == "TYPE")
                                            {
                                                cc.szType = all4.Value;
                                            }
                                            if (all4.Name == "CANT")
                                            {
                                                cc.nCant = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "PAYRATE")
                                            {
                                                cc.szPayRate = all4.Value;
                                            }
                                            if (all4.Name == "NOTES")
                                            {
                                                cc.szNotes = all4.Value;
                                            }
                                        }
                                        // A call flagged with NOACTION 1 has its client name
                                        // replaced by Client NA and its notes and telephone
                                        // cleared, so those details are not kept on the employee's
                                        // record.
                                        if (cc.szNoAction == "1")
                                        {
                                            cc.szClient = "Client NA";
                                            cc.szNotes = "";
                                            cc.szTelephone = "";
                                        }
                                        cc.arrive = st;
                                        cc.leave = en;
                                        if (cc.leave == 0)
                                        {
                                            cc.leave = 1440;
                                        }

                                        cc.nState = 1;
                                        cr.cc.Add(cc);

                                        // This is the same near-now test as for client calls, and
                                        // it uses the end after the rewrite from 0 to 1440.
                                        if ((cc.leave / 15) >= (x - 2) && (st / 15) <= (x + 2))
                                        {
                                            cr.hasCalls = "2";
                                        }
                                    }
                                }
                            }
                        }



                        // Employee clockings go through the same matching as client ones, keyed by
                        // CLIENTID instead of the employee ID. These CLOCK elements sit under this
                        // EMPLOYEE, so removals here do not touch the client clockings handled
                        // earlier.
                        foreach (XElement all2 in all2x)
                        {
                            if (all2.Name == "CLOCKS")
                            {
                                List<XElement> cx = all2.Elements().ToList();

                                for (int i = 0; i < cx.Count; i++)
                                {
                                    XElement all3 = cx[i];
                                    if (all3.Name == "CLOCK")
                                    {
                                        int st = 0;
                                        int stn = 0;
                                        int clientid = 0;

                                        string szD = "";
                                        string szSt = "";
                                        string szStn = "";
                                        string szDir = "";

                                        IEnumerable<XAttribute> at3 = all3.Attributes();
                                        foreach (XAttribute all4 in at3)
                                        {
                                            if (all4.Name == "DATE")
                                            {
                                                szD = all4.Value;
                                            }
                                            if (all4.Name == "CALLSTART")
                                            {
                                                szSt = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSSTART")
                                            {
                                                st = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CALLNIGHT")
                                            {
                                                szStn = all4.Value;
                                            }
                                            if (all4.Name == "CALLPOSNIGHT")
                                            {
                                                stn = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "CLIENTID")
                                            {
                                                clientid = Int32Parse(all4.Value);
                                            }
                                            if (all4.Name == "DIRECTION")
                                            {
                                                szDir = all4.Value;
                                            }
                                        }

                                        // Every call of the employee is tried against this CLOCK
                                        // in list order, and the first call that accepts it
                                        // removes it from the tree.
                                        foreach (EmployeeCall cc in cr.cc)
                                        {
                                            DateTime d1;
                                            DateTime dd;
                                            try
                                            {
                                                // As for clients, a date that fails to parse makes
                                                // both values the default DateTime, and an Out
                                                // clocking at 1439 is checked against the previous
                                                // day.
                                                d1 = DateTime.Parse(cc.dtDay);
                                                dd = DateTime.Parse(szD);
                                                if (st == 1439 && szDir == "Out")
                                                {
                                                    dd = dd.AddDays(-1);
                                                }
                                            }
                                            catch
                                            {
                                                d1 = new DateTime();
                                                dd = new DateTime();
                                            }

                                            if ((szDir == "In" && cc.dtOut == "") || (szDir == "Undefined" && cc.dtIn == ""))
                                            {
                                                // A match needs the call's client to equal the
                                                // CLOCK's CLIENTID, the same day, and a position
                                                // within 60 minutes of the call, or failing that
                                                // within 120.
                                                if ((cc.clientid == clientid && st >= cc.arrive - 60 && st <= cc.leave + 60 && d1 == dd))
                                                {
                                                    if (all3.Parent != null)
                                                    {
                                                        cc.dtClockDay = szD;
                                                        cc.dtIn = szSt;
                                                        cc.clockarrive = st;
                                                        cc.dtInNight = szStn;
                                                        cc.nightarrive = stn;
                                                        all3.Remove();
                                                        i--;
                                                    }
                                                }
                                                else if ((cc.clientid == clientid && st >= cc.arrive - 120 && st <= cc.leave + 120 && d1 == dd))
                                                {
                                                    if (all3.Parent != null)
                                                    {
                                                        cc.dtClockDay = szD;
                                                        cc.dtIn = szSt;
                                                        cc.clockarrive = st;
                                                        cc.dtInNight = szStn;
                                                        cc.nightarrive = stn;
                                                        all3.Remove();
                                                        i--;
                                                    }
                                                }
                                            }
                                            else if (szDir == "Out" || szDir == "Undefined")
                                            {
                                                // The first qualifying leave clocking wins, with the
                                                // same rules as for client calls.
                                                if (cc.dtOut == "")
                                                {
                                                    if ((cc.clientid == clientid && st >= cc.arrive - 60 && st <= cc.leave + 60 && d1 == dd))
                                                    {
                                                        if (all3.Parent != null)
                                                        {
                                                            cc.dtClockDay = szD;
                                                            cc.dtOut = szSt;
                                                            cc.clockleave = st;
                                                            cc.dtOutNight = szStn;
                                                            cc.nightleave = stn;
                                                            all3.Remove();
                                                            i--;
                                                        }
                                                    }
                                                    else if ((cc.clientid == clientid && st >= cc.arrive - 120 && st <= cc.leave + 120 && d1 == dd))
                                                    {
                                                        if (all3.Parent != null)
                                                        {
                                                            cc.dtClockDay = szD;
                                                            cc.dtOut = szSt;
                                                            cc.clockleave = st;
                                                            cc.dtOutNight = szStn;
                                                            cc.nightleave = stn;
                                                            all3.Remove();
                                                            i--;
                                                        }
                                                    }
                                                }
                                            }

                                            // Here the whole client list lcr is passed, whereas
                                            // the client pass hands over its single record.
                                            JoinNightClockings(cc, d1, lcr);
                                        }
                                    }
                                }
                            }
                        }


                        // Every employee is stored, including ones with empty or repeated names
                        // that got no picker row, so ler can hold more entries than the pickers
                        // have rows.
                        ler.Add(cr);
                        nc++;
                    }
                }



                // Both employee pickers hold the same rows, so they are given the same index.
                if (nc > 0)
                {
                    cbEmployees.SelectedIndex = 0;
                    cbEmployeesC.SelectedIndex = 0;
                }

                // A row saved under RotaEmployee replaces the first selection in both pickers when
                // it is below the row count.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("RotaEmployee") && (App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaEmployee"] as String) < cbEmployees.Items.Count))
                {
                    cbEmployees.SelectedIndex = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaEmployee"] as String);
                    cbEmployeesC.SelectedIndex = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaEmployee"] as String);
                }
                // Views 0 and 2 get the trimmed rota text and the time slot, while view 1 gets
                // only the slot. Any other value skips all the handlers, and the method still
                // returns true.
                if (m_nView == 0)
                {
                    HandleReturn(szIn, x);
                }
                else if (m_nView == 1)
                {
                    HandleReturnClient(x);
                    // The client view needs a selected row in both pickers. If either has none,
                    // the alert is shown, both the popups and this page are closed, and false is
                    // returned.
                    if (cbClients.SelectedIndex == -1 || cbEmployees.SelectedIndex == -1)
                    {
                        DisplayAlert("Information", "The areas selected must have at least one member of staff and at least one client", "Close");
                        blockSave = false;
                        try
                        {
                            Navigation.PopAllPopupAsync();
                            Navigation.PopAsync();
                        }
                        catch
                        {

                        }
                        return false; ;
                    }
                }
                else if (m_nView == 2)
                {
                    HandleReturn(szIn, x);
                }

                // Normal end of a loaded rota: the flag is lowered, the popups are closed and true
                // is returned.
                blockSave = false;
                try
                {
                    Navigation.PopAllPopupAsync();
                }
                catch
                {

                }
                return true;
            }

            // Reached when the reply holds neither a MESSAGE nor a ROTA closing tag. By this point
            // the pickers, absences and pay rates have already been cleared.
            blockSave = false;
            try
            {
                Navigation.PopAllPopupAsync();
            }
            catch
            {

            }
            return false;
        }
    }
}
