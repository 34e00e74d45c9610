/*
 * Displays a care rota page for one day, a week or a client/carer view, and keeps its time window
 * as quarter-hour segment numbers from 0 to 96. The constructor builds a date range from the view
 * number and the stored TimeFrom/TimeTo segments. OnAppearing then runs once: the week view asks
 * the server for clients and carers with GetPayRates as the callback, and the other views push a
 * refresh page. GetPayRates parses the ROTA reply into the clients and employees lists and then
 * opens a date-setting page, whose setdate or setdatec recompute the range and persist the
 * segments. Refresh resets the totals and sends the same server query again with GetStructures as
 * the callback, showing the layout that matches the view.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Xml.Linq;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;

namespace HomeCareLogger.Views
{
	public partial class rotaspread : ContentPage
	{
        bool bFirst = true;
        bool bFirst1 = true;
        bool m_bRead;
        public bool m_bShowWorking;
        /// <summary>
        /// The constructor sets this to 0 for views 0 and 1 and to 1 for any other view.
        /// </summary>
        int m_nMode;
        int m_nSegSt;
        /// <summary>
        /// Segment 96 is one past the last quarter hour of a day (24 × 4), so the default end
        /// covers the whole day; the constructor and setdate overwrite it.
        /// </summary>
        int m_nSegEn = 96;
        /// <summary>
        /// Default size, which the constructor replaces with the stored RotaSize property when one
        /// exists.
        /// </summary>
        public int nSize = 20;
        /// <summary>
        /// Number of calendar days in the range, counting both ends, so a week view gives 7.
        /// </summary>
        int m_nDays = 1;
        List<int> xref = new List<int>();
        List<ClientRecord> lcr = new List<ClientRecord>();
        List<EmployeeRecord> ler = new List<EmployeeRecord>();
        bool bInsertMode;
        MyLabel rotaMove;
        int rotaSel;
        /// <summary>
        /// Running totals that Refresh sets back to zero before every new request.
        /// </summary>
        int nExceptions;
        int nUnderTot;
        int nOverTot;
        int nExtraTot;
        int nUnacceptTot;
        int nCancelledTot;
        public bool m_bFirst = true;
        public bool m_bFirst1 = true;
        int m_nView;
        public DateTime dtDateFrom;
        public DateTime dtDateTo;
        /// <summary>
        /// Holds the page built most recently; setdate and setdatec write m_nDays through it.
        /// </summary>
        public static rotaspread m_rs;
        bool blockSave = false;
        /// <summary>
        /// Static copies of the pickers, assigned at the end of the constructor so other code can
        /// reach them without holding the page instance.
        /// </summary>
        public static Picker m_cbEmployees;
        public static Picker m_cbClients;
        public static Picker m_cbEmployeesC;
        /// <summary>
        /// Query bounds sent to the server. They always carry whole-day times, so the server range
        /// spans full days whatever the quarter-hour window is.
        /// </summary>
        string m_szFrom = "";
        string m_szTo = "";
        private bool bBlockScroll2 = false;
        private bool bBlockScroll3 = false;
        // Set once the grid rebuilds have hooked the scroll mirroring, so it is hooked only once.
        private bool bScrollHooked = false;
        /// <summary>
        /// The constructor replaces this with the stored Orientation property when one exists.
        /// </summary>
        public int orientation = 1;
        /// <summary>
        /// Filled by GetPayRates: employees stay sorted by name with no duplicates or blanks, and
        /// clients keep reply order with their shortfall count appended.
        /// </summary>
        public List<StorageType> employees = new List<StorageType>();
        public List<StorageType> clients = new List<StorageType>();
        public bool expand = false;

        public rotaspread (DateTime dtFrom, int nView, bool bRead)
        {
			InitializeComponent();
            // Closes any open popups when the page sits on a navigation stack, before the branding
            // and state setup.
            if (Navigation.NavigationStack.Count > 0)
            {
                Navigation.PopAllPopupAsync(true);
            }
            // Runs after InitializeComponent because it colours buttons that the XAML creates.
            BrandPage();
            m_bRead = bRead;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            // By default the window covers the whole day; stored properties replace either end.
            TimeSpan t1 = new TimeSpan(0, 0, 0);
            TimeSpan t2 = new TimeSpan(23, 59, 59);
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TimeFrom"))
            {
                int nTime = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["TimeFrom"] as string);
                // The stored value is a quarter-hour segment. Hours are nTime / 4 and minutes are
                // the remainder times 15, so 38 gives 9 hours and 2 × 15 = 30 minutes, which is
                // 09:30.
                t1 = new TimeSpan(nTime / 4, ((nTime - (nTime / 4 * 4)) * 15), 0);
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TimeTo"))
            {
                int nTime = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["TimeTo"] as string);
                t2 = new TimeSpan(nTime / 4, ((nTime - (nTime / 4 * 4)) * 15), 0);
                // Segment 96 would make 24:00, a full-day TimeSpan that would push the end onto
                // the next date, so it is clamped to 23:59:59.
                if (nTime == 96)
                {
                    t2 = new TimeSpan(23, 59, 59);
                }
            }
            // View 0 is a single day and view 1 spans seven days (the start plus 6). Any other
            // view is a single day in mode 1.
            if (nView == 0)
            {
                m_nMode = 0;
                dtDateFrom = dtFrom + t1;
                dtDateTo = dtFrom + t2;
            }
            else if (nView == 1)
            {
                m_nMode = 0;
                dtDateFrom = dtFrom + t1;
                dtDateTo = dtFrom.AddDays(6) + t2;
            }
            else
            {
                m_nMode = 1;
                dtDateFrom = dtFrom + t1;
                dtDateTo = dtFrom + t2;
            }
            m_szFrom = dtDateFrom.ToString("yyyy-MM-dd 00:00:00");
            m_szTo = dtDateTo.ToString("yyyy-MM-dd 23:59:59");
            // Turns the window back into segments: 09:30 gives 9 × 4 + 30 / 15 = 38. An end of
            // 23:59 gives 92 + 3 = 95, which the next step raises to 96 so the last quarter hour
            // counts.
            m_nSegSt = dtDateFrom.Hour * 4 + dtDateFrom.Minute / 15;
            m_nSegEn = dtDateTo.Hour * 4 + dtDateTo.Minute / 15;
            if (dtDateTo.Hour == 23 && dtDateTo.Minute == 59)
                m_nSegEn++;
            m_nView = nView;
            m_rs = this;
            // Counts calendar days from the dates alone, both ends included, so 1 to 7 March gives
            // 6 + 1 = 7.
            m_nDays = (int)(dtDateTo.Date - dtDateFrom.Date).TotalDays + 1;
            lblInformationEmp.Text = "Carer Day";
            lblInformationEmpC.Text = "Client Day";
            lblInformationCC.Text = "Client / Carer View";

            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("RotaSize"))
            {
                nSize = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["RotaSize"] as string);
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Orientation"))
            {
                orientation = App.mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["Orientation"] as string);
            }
            // Both refresh buttons push the same refresh page as OnAppearing, with the current
            // range, view and working flag, but with false as the last argument.
            btnRefreshEmployee.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new refresh(dtDateFrom, dtDateTo, this, m_nView, m_bShowWorking, false));
            };
            btnRefreshClient.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new refresh(dtDateFrom, dtDateTo, this, m_nView, m_bShowWorking, false));
            };
            m_cbEmployees = cbEmployees;
            m_cbClients = cbClients;
            m_cbEmployeesC = cbEmployeesC;
        }
        /// <summary>
        /// Server callback for the week view. A MESSAGE reply is shown as an alert. Otherwise the
        /// ROTA document is parsed into clients and employees and the date-setting page is pushed.
        /// The method returns true on every path.
        /// </summary>
        public bool GetPayRates(string szIn)
        {
            // A reply with a closing MESSAGE tag is treated as a text notice. Substring(9, ...)
            // skips the nine characters of the opening tag when the reply starts with it, and the
            // method returns before any page is pushed.
            int nPos = szIn.IndexOf("</MESSAGE>");

            if (nPos != -1)
            {
                szIn = szIn.Substring(9, nPos - 9);
                DisplayAlert("Information", szIn, "Close");
                return true;
            }
            nPos = szIn.IndexOf("</ROTA>");
            if (nPos != -1)
            {
                // Cuts off everything after the closing ROTA tag (seven characters) so
                // XDocument.Parse sees one root element.
                szIn = szIn.Substring(0, nPos + 7);
                XDocument doc = XDocument.Parse(szIn);
                var root = doc.Elements();
                XNode xn = root.ElementAt(0);
                // The root's children are enumerated twice below, clients first and employees
                // second; Elements() yields them afresh each time.
                var iter = (xn as XElement).Elements();
                var attr = (xn as XElement).Attributes();
                // Both lists are cleared first so a repeated reply replaces their contents rather
                // than adding to them.
                employees.Clear();
                clients.Clear();
                foreach (XElement xe2 in iter)
                {
                    // This pass handles only CLIENT children; EMPLOYEE children are read in the
                    // second loop.
                    if (xe2.Name == "CLIENT")
                    {
                        StorageType st = new StorageType();
                        st.description = xe2.Value;
                        foreach (XAttribute xa2 in xe2.Attributes())
                        {
                            if (xa2.Name == "CLIENTID")
                            {
                                st.ID = App.mp.Int32Parse(xa2.Value);
                            }
                        }
                        // Calls are gathered here only to count how many of them fill each
                        // contract on each day.
                        List<ClientCall> lcc = new List<ClientCall>();
                        foreach (XElement xe3 in xe2.Elements())
                        {
                            if (xe3.Name == "CALLS")
                            {
                                foreach (XElement xe4 in xe3.Elements())
                                {
                                    if (xe4.Name == "CALL")
                                    {
                                        // Position attributes default to 0 when they are missing
                                        // or cannot be parsed, through the page's Int32Parse.
                                        int nTemp1 = 0, nTemp2 = 0;
                                        ClientCall cc = new ClientCall();
                                        foreach (XAttribute xa3 in xe4.Attributes())
                                        {
                                            if (xa3.Name == "DATE")
                                            {
                                                cc.dtDay = xa3.Value;
                                            }
                                            if (xa3.Name == "CALLSTART")
                                            {
                                                cc.dtSt = xa3.Value;
                                            }
                                            if (xa3.Name == "CALLPOSSTART")
                                            {
                                                nTemp1 = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CALLEND")
                                            {
                                                cc.dtEn = xa3.Value;
                                            }
                                            if (xa3.Name == "NIGHTSTART")
                                            {
                                                cc.dtStNight = xa3.Value;
                                            }
                                            if (xa3.Name == "NIGHTEND")
                                            {
                                                cc.dtEnNight = xa3.Value;
                                            }
                                            if (xa3.Name == "CALLPOSEND")
                                            {
                                                nTemp2 = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "EMPLOYEEID")
                                            {
                                                cc.employeeid = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "EMPLOYEE")
                                            {
                                                cc.szEmployee = xa3.Value;
                                            }
                                            if (xa3.Name == "CONTRACTID")
                                            {
                                                cc.contractid = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "GROUPID")
                                            {
                                                cc.groupid = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "DOCID")
                                            {
                                                cc.docid = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "TELEPHONE")
                                            {
                                                cc.szTelephone = xa3.Value;
                                            }
                                            if (xa3.Name == "MOBILE")
                                            {
                                                cc.szMobile = xa3.Value;
                                            }
                                            if (xa3.Name == "COLOUR")
                                            {
                                                cc.szColour = xa3.Value;
                                            }
                                            if (xa3.Name == "CANT")
                                            {
                                                cc.nCant = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "PAYRATE")
                                            {
                                                cc.szPayRate = xa3.Value;
                                            }
                                            if (xa3.Name == "NOTES")
                                            {
                                                cc.szNotes = xa3.Value;
                                            }
                                        }
                                        cc.arrive = nTemp1;
                                        cc.leave = nTemp2;
                                        cc.nState = 1;
                                        lcc.Add(cc);
                                    }
                                }
                            }
                        }
                        // Shortfall across all of this client's contracts. For each contract, a
                        // call matches when its DATE string equals the contract's and its
                        // CONTRACTID equals the contract's CONTRACTDOCID. If fewer calls match
                        // than CONTRACTREQUIREDNO, the gap is added, so a contract needing 2 with
                        // 1 matching call adds 1.
                        int nUnderTotRecord = 0;
                        foreach (XElement xe3 in xe2.Elements())
                        {
                            if (xe3.Name == "CONTRACTS")
                            {
                                List<XElement> list1 = xe3.Elements().ToList();
                                for (int n = 0; n < list1.Count; n++)
                                {
                                    XElement xe4 = list1[n];
                                    if (xe4.Name == "CONTRACT")
                                    {
                                        ContractCall cc = new ContractCall();
                                        foreach (XAttribute xa3 in xe4.Attributes())
                                        {
                                            if (xa3.Name == "DATE")
                                            {
                                                cc.dtDay = xa3.Value;
                                            }
                                            if (xa3.Name == "CONTRACTSTART")
                                            {
                                                cc.St = xa3.Value;
                                            }
                                            if (xa3.Name == "CONTRACTEND")
                                            {
                                                cc.En = xa3.Value;
                                            }
                                            if (xa3.Name == "CONTRACTPOSSTART")
                                            {
                                                cc.nSt = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTDURATIONTIME")
                                            {
                                                cc.nDur = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTREQUIREDNO")
                                            {
                                                cc.nReq = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTDOCID")
                                            {
                                                cc.nDID = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTDESCRIPTION")
                                            {
                                                cc.szDesc = xa3.Value;
                                            }
                                            if (xa3.Name == "CONTRACTGROUPID")
                                            {
                                                cc.nGID = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTLOCKCALL")
                                            {
                                                cc.nLock = Int32Parse(xa3.Value);
                                            }
                                            if (xa3.Name == "CONTRACTNEXTSEGMENT")
                                            {
                                                cc.nNextSegment = Int32Parse(xa3.Value);
                                            }
                                        }
                                        int nCalls = 0;
                                        DateTime dtDayScan = DateTime.Parse(cc.dtDay).Date;
                                        foreach (ClientCall cc1 in lcc)
                                        {
                                            // Dates are compared as raw attribute strings, so a
                                            // call matches only when both attributes carry the
                                            // same text format.
                                            if (cc.dtDay == cc1.dtDay && cc.nDID == cc1.contractid)
                                                nCalls++;
                                        }
                                        if (nCalls < cc.nReq)
                                            nUnderTotRecord = nUnderTotRecord + cc.nReq - nCalls;
                                    }
                                }
                            }
                        }
                        // The shortfall is added to the display name, for example "Name (1)"; a
                        // client with no shortfall shows " (0)".
                        st.description = st.description + " (" + nUnderTotRecord.ToString() + ")";
                        clients.Add(st);
                    }
                }
                foreach (XElement xe2 in iter)
                {
                    if (xe2.Name == "EMPLOYEE")
                    {
                        StorageType st = new StorageType();
                        st.description = xe2.Value;
                        foreach (XAttribute xa2 in xe2.Attributes())
                        {
                            if (xa2.Name == "EMPLOYEEID")
                            {
                                st.ID = App.mp.Int32Parse(xa2.Value);
                            }
                        }
                        // Keeps the employees list sorted and free of duplicate or blank names by
                        // inserting each name before the first greater one. Adding Bob to [Ann,
                        // Cy]: Ann is neither equal nor greater, Cy is greater, so Bob goes in at
                        // index 1.
                        bool bAdded = false;
                        if (st.description == "")
                            bAdded = true;
                        for (int n1 = 0; n1 < employees.Count; n1++)
                        {
                            // The list is sorted, so an equal name is always reached before any
                            // greater one, and a duplicate is caught before it can be inserted.
                            if (employees[n1].description == st.description || st.description == "")
                            {
                                bAdded = true;
                                break;
                            }
                            if (st.description.CompareTo(employees[n1].description) < 0)
                            {
                                employees.Insert(n1, st);
                                bAdded = true;
                                break;
                            }
                        }
                        // No greater name exists, so the new name goes at the end; this also
                        // covers an empty list.
                        if (!bAdded)
                        {
                            employees.Add(st);
                        }
                    }
                }
            }
            // Also reached when the reply holds neither tag, so the date page opens even with
            // empty lists.
            Navigation.PushAsync(new setdates(dtDateFrom, dtDateTo, this, true));
            return true;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The work runs only on the first appearance. m_bFirst is cleared afterwards, so
            // coming back from pushed pages does not send the query again.
            if (m_bFirst)
            {
                if (m_nView == 1)
                {
                    string szArea = "";
                    // Builds a quoted, comma-separated area list and drops the trailing comma:
                    // areas N and S give 'N','S', and no areas give an empty string.
                    foreach (string sz in App.mp.selectedAreas)
                    {
                        szArea = szArea + "'" + sz + "',";
                    }
                    if (szArea.Length > 0)
                    {
                        szArea = szArea.Substring(0, szArea.Length - 1);
                    }

                    // The request completes later. GetPayRates receives the reply and HandleFail
                    // the failure, and only the people layout is shown for the week view.
                    App.mp.CallServerFunctionRetry(null, "MultiClientEmployeeFromTo?from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetPayRates, HandleFail, true);
                    ButtonLayout.IsVisible = false;
                    PeopleLayout.IsVisible = true;
                    ClientLayout.IsVisible = false;
                }
                else
                {
                    // The other views hand off to the refresh page, with true as its last
                    // argument.
                    Navigation.PushAsync(new refresh(dtDateFrom, dtDateTo, this, m_nView, m_bShowWorking, true));
                }
            }
            m_bFirst = false;
        }
        /// <summary>
        /// Takes a new range and recomputes the query strings and segments the same way the
        /// constructor does. It stores the segments in the application properties, so the next page
        /// built starts from this window. It leaves m_nView and m_nMode unchanged.
        /// </summary>
        public void setdate(DateTime frm, DateTime to)
        {
            dtDateFrom = frm;
            dtDateTo = to;
            m_szFrom = dtDateFrom.ToString("yyyy-MM-dd 00:00:00");
            m_szTo = dtDateTo.ToString("yyyy-MM-dd 23:59:59");
            m_nSegSt = dtDateFrom.Hour * 4 + dtDateFrom.Minute / 15;
            m_nSegEn = dtDateTo.Hour * 4 + dtDateTo.Minute / 15;
            if (dtDateTo.Hour == 23 && dtDateTo.Minute == 59)
                m_nSegEn++;
            Xamarin.Forms.Application.Current.Properties["TimeFrom"] = m_nSegSt.ToString();
            Xamarin.Forms.Application.Current.Properties["TimeTo"] = m_nSegEn.ToString();
            // Written through the static m_rs, which is this page whenever it is the one built
            // most recently.
            m_rs.m_nDays = (int)(to.Date - frm.Date).TotalDays + 1;
        }
        /// <summary>
        /// Does the same as setdate, then selects picker entries by index; the indices must be
        /// valid for the pickers' current items.
        /// </summary>
        public void setdatec(DateTime frm, DateTime to, int client, int employee)
        {
            dtDateFrom = frm;
            dtDateTo = to;
            m_szFrom = dtDateFrom.ToString("yyyy-MM-dd 00:00:00");
            m_szTo = dtDateTo.ToString("yyyy-MM-dd 23:59:59");
            m_nSegSt = dtDateFrom.Hour * 4 + dtDateFrom.Minute / 15;
            m_nSegEn = dtDateTo.Hour * 4 + dtDateTo.Minute / 15;
            if (dtDateTo.Hour == 23 && dtDateTo.Minute == 59)
                m_nSegEn++;
            Xamarin.Forms.Application.Current.Properties["TimeFrom"] = m_nSegSt.ToString();
            Xamarin.Forms.Application.Current.Properties["TimeTo"] = m_nSegEn.ToString();
            m_rs.m_nDays = (int)(to.Date - frm.Date).TotalDays + 1;
            cbClients.SelectedIndex = client;
            cbEmployees.SelectedIndex = employee;
        }
        /// <summary>
        /// Colours the action and back buttons with the app's colour string and sets the client and
        /// employee buttons back to white; Color.FromHex has to accept the stored string.
        /// </summary>
        public void BrandPage()
        {
            btnRefreshEmployee.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRefreshClient.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack2.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack3.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClient.BackgroundColor = Color.White;
            btnEmployee.BackgroundColor = Color.White;
        }
        int rotaRefresh(string action)
        {
            return 1;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it. It shows a wait popup, zeroes the
        /// totals and places the request between InsertMode(0) and InsertMode(2). All three
        /// branches send the same query with GetStructures as the callback and differ only in the
        /// visible layout: buttons for view 0, people for view 1, clients otherwise.
        /// </summary>
        public async void Refresh()
        {
            // Awaited so the popup is pushed before the totals reset and the request starts.
            await Navigation.PushPopupAsync(new WaitPopup(), true);
            nExceptions = 0;
            nUnderTot = 0;
            nOverTot = 0;
            nExtraTot = 0;
            nUnacceptTot = 0;
            nCancelledTot = 0;
            InsertMode(0);

            string szArea = "";
            foreach (string sz in App.mp.selectedAreas)
            {
                szArea = szArea + "'" + sz + "',";
            }
            if (szArea.Length > 0)
            {
                szArea = szArea.Substring(0, szArea.Length - 1);
            }
            if (m_nView == 0)
            {
                App.mp.CallServerFunctionRetry(null, "MultiClientEmployeeFromTo?from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail, true);
                ButtonLayout.IsVisible = true;
                PeopleLayout.IsVisible = false;
                ClientLayout.IsVisible = false;
            }
            else if (m_nView == 1)
            {
                App.mp.CallServerFunctionRetry(null, "MultiClientEmployeeFromTo?from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail, true);
                ButtonLayout.IsVisible = false;
                PeopleLayout.IsVisible = true;
                ClientLayout.IsVisible = false;
            }
            else
            {
                App.mp.CallServerFunctionRetry(null, "MultiClientEmployeeFromTo?from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea), false, GetStructures, HandleFail, true);
                ButtonLayout.IsVisible = false;
                PeopleLayout.IsVisible = false;
                ClientLayout.IsVisible = true;
            }
            InsertMode(2);
        }
        #region grid functions
        /// <summary>
        /// Returns 0 instead of throwing for null, empty, non-numeric or out-of-range text, so a
        /// missing or bad XML attribute becomes 0: "12" gives 12, while "12a" gives 0.
        /// </summary>
        public int Int32Parse(string szIn)
        {
            if (szIn == null)
            {
                return 0;
            }
            if (szIn == "")
            {
                return 0;
            }
            try
            {
                int val = int.Parse(szIn);
                return val;
            }
            catch
            {
                return 0;
            }
        }
        #endregion

    }
}
