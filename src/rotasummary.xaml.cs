/*
 * Shows a grid of rota calls for each day and each selected area. Each cell holds either a call
 * count or a total in hours, and the pay-rate, sub-area, carer and client filters persist in
 * Application.Current.Properties. The constructor restores the saved filters and range length,
 * then requests the lookup lists through RefreshPayRates; GetPayRates fills them and opens
 * summaryrefresh with this page. Refresh rebuilds the day buckets and requests calls for the
 * range, padded by a day at each end. GetStructures parses that reply into the buckets and carer
 * records, joins overnight contract halves with JoinNightShifts, and calls HandleReturn to redraw.
 * A group filter other than All only matches once GetPayRates has filled groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Xml.Linq;

namespace HomeCareLogger.Views
{
	public partial class rotasummary : ContentPage
	{
		/// <summary>
		/// m_dtFrom and m_dtTo are the first and last displayed days, inclusive; Refresh derives
		/// m_nDays from their difference.
		/// </summary>
		DateTime m_dtFrom, m_dtTo;
		/// <summary>
		/// Server query bounds, one day wider at each end than the displayed range, so calls on the
		/// neighbouring days reach the padding buckets of lrd.
		/// </summary>
		string m_szFrom = "", m_szTo = "";
        /// <summary>
        /// Absence descriptions from the last GetStructures reply. The list is static, so every
        /// instance of the page shares it, and each parse clears it first.
        /// </summary>
        public static List<string> absences = new List<string>();
		/// <summary>
		/// One RotaDay per day, from the day before m_dtFrom to the day after m_dtTo, each holding
		/// one RotaArea per selected area in App.mp.selectedAreas order; Refresh rebuilds it and
		/// GetStructures fills it.
		/// </summary>
		List<RotaDay> lrd = new List<RotaDay>();
		/// <summary>
		/// Carer records with their calls and matched clock times, rebuilt by GetStructures on each
		/// ROTA reply.
		/// </summary>
		List<EmployeeRecord> ler = new List<EmployeeRecord>();
		/// <summary>
		/// Contract segments read from each client's CONTRACTS element; JoinNightShifts looks up
		/// contract ids and next-segment links in this list.
		/// </summary>
		public List<ContractCall> crn = new List<ContractCall>();
		bool m_bFirst = true;
		/// <summary>
		/// Set on the first redraw so later calls to HandleReturn do not attach the scroll handlers
		/// again.
		/// </summary>
		bool m_bScrollHooked = false;
        /// <summary>
        /// Running totals over the drawn cells, reset at the start of each HandleReturn and shown
        /// in the footer label.
        /// </summary>
        int totalCalls = 0, totalLength = 0;
		/// <summary>
		/// Base cell height; widths and font sizes scale as value*n/20 with integer division, so 20
		/// gives the default layout and 30 makes a 75-wide label 112 wide.
		/// </summary>
		public int nSize = 20;
		int m_nDays = 7;
		/// <summary>
		/// 1 shows each cell's minutes as hours.minutes; any other value shows call counts.
		/// </summary>
		public int showHours = 0;
		/// <summary>
		/// Filter values: "All" matches every call, and any other value must equal the call's pay
		/// rate, carer name, group description or client text exactly.
		/// </summary>
		public string szRate = "";
		public string szEmployee = "";
		public string szClient = "";
		public string szGroup = "";
		/// <summary>
		/// Lookup lists filled by GetPayRates from the MultiRates reply; groups also turns a call's
		/// GROUPID into the description that szGroup is compared with.
		/// </summary>
		public List<StorageType> groups = new List<StorageType>();
		public List<StorageType> employees = new List<StorageType>();
		public List<StorageType> clients = new List<StorageType>();
		public List<StorageType> pay = new List<StorageType>();
		/// <summary>
		/// Restores the saved range length, cell size, filters and display mode, then starts the
		/// pay-rate request; the grid stays empty until a later Refresh reply comes back.
		/// </summary>
		public rotasummary(DateTime dtFrom)
		{
			InitializeComponent ();
			BrandPage();
			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetHasBackButton(this, false);
			// The query starts at the beginning of the day before dtFrom; only the date part is
			// formatted, so any time of day in dtFrom is dropped.
			m_szFrom = dtFrom.AddDays(-1).Date.ToString("yyyy-MM-dd 00:00:00");
			m_dtFrom = dtFrom;
			// Saved values are strings written by Refresh and parsed back here; a missing key
			// leaves the field's default, such as 7 days or size 20.
			if (Application.Current.Properties.ContainsKey("SummaryDays") == true)
			{
				m_nDays = App.mp.Int32Parse((Application.Current.Properties as IDictionary<String, Object>)["SummaryDays"] as string);
			}
			if (Application.Current.Properties.ContainsKey("SummaryRotaSize") == true)
			{
				nSize = App.mp.Int32Parse((Application.Current.Properties as IDictionary<String, Object>)["SummaryRotaSize"] as string);
			}
			if (Application.Current.Properties.ContainsKey("SummaryRate") == true)
			{
				szRate = (Application.Current.Properties as IDictionary<String, Object>)["SummaryRate"] as string;
			}
			if (Application.Current.Properties.ContainsKey("SummaryEmployee") == true)
			{
				szEmployee = (Application.Current.Properties as IDictionary<String, Object>)["SummaryEmployee"] as string;
			}
			if (Application.Current.Properties.ContainsKey("SummaryClient") == true)
			{
				szClient = (Application.Current.Properties as IDictionary<String, Object>)["SummaryClient"] as string;
			}
			if (Application.Current.Properties.ContainsKey("SummaryGroup") == true)
			{
				szGroup = (Application.Current.Properties as IDictionary<String, Object>)["SummaryGroup"] as string;
			}
			if (Application.Current.Properties.ContainsKey("SummaryHours") == true)
			{
				showHours = App.mp.Int32Parse((Application.Current.Properties as IDictionary<String, Object>)["SummaryHours"] as string);
			}
			// With dtFrom on day D and m_nDays 7, m_dtTo is D+6, and m_szTo is the end of D+7, one
			// day past the displayed range.
			m_dtTo = dtFrom.AddDays(m_nDays-1);
			m_szTo = dtFrom.Date.AddDays(m_nDays).ToString("yyyy-MM-dd 23:59:59");
			// The reply goes to GetPayRates, which fills the lookup lists before opening
			// summaryrefresh.
			RefreshPayRates();
			// Opens summaryrefresh with the current range and this page, passing false where
			// GetPayRates passes true.
			btnRefresh.Clicked += async (s, e) => {
                Navigation.PushAsync(new summaryrefresh(m_dtFrom.Date, m_dtTo, this, false));
			};
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            m_bFirst = false;
        }
        public void BrandPage()
        {
			// Both buttons take the app colour from the hex string in App.mp.m_szColour.
			btnRefresh.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
		/// <summary>
		/// Sets the displayed range and widens the query bounds by a day at each end; Refresh must
		/// run afterwards to fetch data and redraw.
		/// </summary>
		public void setdate(DateTime frm, DateTime to)
		{
			m_dtFrom = frm;
			m_dtTo = to;
			m_szFrom = m_dtFrom.AddDays(-1).ToString("yyyy-MM-dd 00:00:00");
			m_szTo = m_dtTo.AddDays(1).ToString("yyyy-MM-dd 23:59:59");
		}
		/// <summary>
		/// Requests the pay rates, carers, clients and groups for the selected areas, and sends the
		/// reply to GetPayRates.
		/// </summary>
		public void RefreshPayRates()
		{
            string szArea = "";
            // Builds a quoted, comma-separated list: areas North and South give 'North','South'
            // once the trailing comma is trimmed, and no selected areas give an empty list.
            foreach (string area in App.mp.selectedAreas)
            {
                szArea += "'" + area + "',";
            }
            if (szArea.Length > 0)
            {
                szArea = szArea.Substring(0, szArea.Length - 1);
            }
			// The area list goes through App.Encrypt before it is put into the query string.
			string szUrl = "MultiRates?area=" + App.Encrypt(szArea);
			App.mp.CallServerFunctionRetry(this, szUrl, false, GetPayRates, HandleFail, true);
		}
        /// <summary>
        /// Recreates the day buckets for the current range, saves the range and filters, and
        /// requests calls, carers and contracts for the padded range; GetStructures handles the
        /// reply.
        /// </summary>
        public void Refresh()
        {
            lrd = new List<RotaDay>();

            // The range is inclusive, so m_dtFrom on day D and m_dtTo on D+6 give 6 whole days and
            // m_nDays 7; the cast drops any part of a day. The new length and the filters are then
            // saved for the next page built.
            TimeSpan tsp = m_dtTo - m_dtFrom;
            m_nDays = (int)tsp.TotalDays+1;

            (Application.Current.Properties as IDictionary<String, Object>)["SummaryDays"] = m_nDays.ToString();
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryRotaSize"] = nSize.ToString();
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryRate"] = szRate;
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryEmployee"] = szEmployee;
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryClient"] = szClient;
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryGroup"] = szGroup;
            (Application.Current.Properties as IDictionary<String, Object>)["SummaryHours"] = showHours.ToString();

            // i runs from -1 to m_nDays, giving m_nDays+2 buckets: index 0 is the day before
            // m_dtFrom and the last is the day after m_dtTo, so 7 days give 9 buckets.
            for (int i = -1; i < m_nDays + 1; i++)
            {
                RotaDay rd = new RotaDay();
                rd.szDescription = m_dtFrom.Date.AddDays(i).ToString("ddd dd/MM");
                // The order of selectedAreas sets each RotaArea's index, and GetStructures and
                // HandleReturn rely on this by walking selectedAreas in the same order.
                foreach (string area in App.mp.selectedAreas)
                {
                    RotaArea ra = new RotaArea();
                    ra.szDescription = area;
                    rd.lra.Add(ra);
                }
                lrd.Add(rd);
            }

            // Same quoted area list as in RefreshPayRates.
            string szArea = "";
            foreach (string area in App.mp.selectedAreas)
            {
                szArea += "'" + area + "',";
            }
            if (szArea.Length > 0)
            {
                szArea = szArea.Substring(0, szArea.Length - 1);
            }

            string szUrl = "MultiClientEmployeeFromTo?from=" + App.Encrypt(m_szFrom) + "&to=" + App.Encrypt(m_szTo) + "&area=" + App.Encrypt(szArea);
            // The reply is handled by GetStructures, and failures by HandleFail.
            App.mp.CallServerFunctionRetry(this, szUrl, false, GetStructures, HandleFail, true);
        }
		/// <summary>
		/// Handles the MultiRates reply. A MESSAGE reply is shown as an alert and stops there. A
		/// ROTA reply refills the four lookup lists. In both that case and a reply with neither
		/// tag, summaryrefresh is opened afterwards.
		/// </summary>
		public bool GetPayRates(string szIn)
		{
			int nPos = szIn.IndexOf("</MESSAGE>");
			if (nPos != -1)
			{
				// Skips the 9 characters of an opening <MESSAGE> tag, taking the reply to begin
				// with it, so only the text between the tags is shown.
				szIn = szIn.Substring(9, nPos - 9);
				DisplayAlert("Information", szIn, "Close");
				return true;
			}
			nPos = szIn.IndexOf("</ROTA>");
			if (nPos != -1)
			{
                ler = new List<EmployeeRecord>();
				// Cuts the reply just after the 7-character </ROTA> tag, so any trailing text is
				// not passed to XDocument.Parse.
				szIn = szIn.Substring(0, nPos+7);
				XDocument lxdoc = XDocument.Parse(szIn);
				var nodes = lxdoc.Elements();
				var firstNode = nodes.ElementAt(0);
				var res = firstNode.Elements();
				// The lists are cleared first, so a repeated request replaces their contents
				// instead of appending to them.
				pay.Clear();
				employees.Clear();
				clients.Clear();
				groups.Clear();
                // Each child of the root element is sorted by element name, and each kind keeps
                // only its DESCRIPTION and ID attributes; an element with neither attribute still
                // adds an entry.
                foreach (var field in res)
				{
					if (field.Name == "PAYRATE")
					{
						StorageType rt = new StorageType();
						foreach (var attr in field.Attributes())
						{
							if (attr.Name == "DESCRIPTION")
							{
								rt.description = attr.Value;
							}
							if (attr.Name == "ID")
							{
								rt.ID = App.mp.Int32Parse(attr.Value);
							}
						}
						pay.Add(rt);
					}
					if (field.Name == "EMPLOYEE")
					{
						StorageType rt = new StorageType();
						foreach (var attr in field.Attributes())
						{
							if (attr.Name == "DESCRIPTION")
							{
								rt.description = attr.Value;
							}
							if (attr.Name == "ID")
							{
								rt.ID = App.mp.Int32Parse(attr.Value);
							}
						}
						employees.Add(rt);
					}
					if (field.Name == "CLIENT")
					{
						StorageType rt = new StorageType();
						foreach (var attr in field.Attributes())
						{
							if (attr.Name == "DESCRIPTION")
							{
								rt.description = attr.Value;
							}
							if (attr.Name == "ID")
							{
								rt.ID = App.mp.Int32Parse(attr.Value);
							}
						}
						clients.Add(rt);
					}
					if (field.Name == "GROUP")
					{
						StorageType rt = new StorageType();
						foreach (var attr in field.Attributes())
						{
							if (attr.Name == "DESCRIPTION")
							{
								rt.description = attr.Value;
							}
							if (attr.Name == "ID")
							{
                                rt.ID = App.mp.Int32Parse(attr.Value);
							}
						}
						groups.Add(rt);
					}
				}
			}
			// Opens summaryrefresh with the current range, this page and true.
			Navigation.PushAsync(new summaryrefresh(m_dtFrom.Date, m_dtTo, this, true));
            return true;
        }
        /// <summary>
        /// Shows the same alert for any failure, whatever FailData holds, and returns true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
		/// <summary>
		/// Parses the MultiClientEmployeeFromTo reply in three passes over the root's children:
		/// absences first, then clients with their contracts and filtered calls placed into lrd,
		/// then carers with their calls and clock records into ler. It returns false when the reply
		/// has no &lt;/ROTA&gt;, leaving the grid as it was.
		/// </summary>
		public bool GetStructures(string szIn)
        {
			int nPos = szIn.IndexOf("</MESSAGE>");
			if (nPos != -1)
            {
				szIn = szIn.Substring(9, nPos - 9);
                DisplayAlert("Information", szIn, "Close");
                return true;
            }
			// Cleared only after the message check, so a MESSAGE reply leaves the previous
			// absences in place.
			absences.Clear();
			DateTime dtNow = DateTime.Now;
			// nNow is the current quarter-hour of the day: at 14:37 it is (840 + 37) / 15 = 58.
			int nNow = (dtNow.Hour * 60 + dtNow.Minute) / 15;
			nPos=szIn.IndexOf("</ROTA>");
			if (nPos != -1)
            {
                ler = new List<EmployeeRecord>();
				szIn = szIn.Substring(0, nPos+7);
				XDocument lxdoc = XDocument.Parse(szIn);
				var nodes = lxdoc.Elements();
				var firstNode = nodes.ElementAt(0);
				var res = firstNode.Elements();
                foreach (var field in res)
                {
					// The first pass collects only the DESCRIPTION attribute of each ABSENCE
					// element.
					if (field.Name == "ABSENCE")
					{
						foreach (var attr in field.Attributes())
						{
							if (attr.Name == "DESCRIPTION")
                            {
                                absences.Add(attr.Value);
                            }
						}
					}
				}
				foreach (var field in res)
				{
					if (field.Name == "CLIENT")
					{
                        // The client filter is compared with field.Value, the element's text
                        // content, which is also used as the client's name.
                        if ((szClient == "All") || (szClient == field.Value))
                        {
                            // This local hides the szClient filter field for the rest of the
                            // block, so cc.szClient below receives the client's name, not the
                            // filter value.
                            string szClient = field.Value;
                            int clientid = -1;
                            string szTel = "", szClientArea = "";
                            foreach (var attr in field.Attributes())
                            {
                                // Client id, telephone and area are kept in locals and copied onto
                                // each call that passes the filters.
                                if (attr.Name == "CLIENTID")
                                {
                                    clientid = App.mp.Int32Parse(attr.Value);
                                }
                                if (attr.Name == "TELEPHONE")
                                {
                                    szTel = attr.Value;
                                }
                                if (attr.Name == "AREA")
                                {
                                    szClientArea = attr.Value;
                                }
                            }
                            // Contracts are read before calls, so JoinNightShifts can already find
                            // this client's contract segments; crn holds the contracts of every
                            // client read so far.
                            foreach (var attr in field.Elements())
                            {
                                if (attr.Name == "CONTRACTS")
                                {
                                    List<XElement> lxe = attr.Elements().ToList();
                                    for (int k = 0; k < lxe.Count; k++)
                                    {
                                        XElement xe = lxe[k];
                                        if (xe.Name == "CONTRACT")
                                        {
                                            // Each CONTRACT gives one ContractCall. Calls refer to
                                            // its nDID through CONTRACTID, and JoinNightShifts
                                            // treats nNextSegment as the id of the contract
                                            // continuing on the following day.
                                            ContractCall cc = new ContractCall();
                                            foreach (var attr2 in xe.Attributes())
                                            {
                                                if (attr2.Name == "DATE")
                                                {
                                                    cc.dtDay = attr2.Value;
                                                }
                                                if (attr2.Name == "CONTRACTSTART")
                                                {
                                                    cc.St = attr2.Value;
                                                }
                                                if (attr2.Name == "CONTRACTEND")
                                                {
                                                    cc.En = attr2.Value;
                                                }
                                                if (attr2.Name == "CONTRACTPOSSTART")
                                                {
                                                    cc.nSt = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CONTRACTDURATIONTIME")
                                                {
                                                    cc.nDur = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CONTRACTREQUIREDNO")
                                                {
                                                    cc.nReq = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CONTRACTDOCID")
                                                {
                                                    cc.nDID = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CONTRACTDESCRIPTION")
                                                {
                                                    cc.szDesc = attr2.Value;
                                                }
                                                if (attr2.Name == "CONTRACTGROUPID")
                                                {
                                                    cc.nGID = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CONTRACTNEXTSEGMENT")
                                                {
                                                    cc.nNextSegment = App.mp.Int32Parse(attr2.Value);
                                                }
                                            }
                                            crn.Add(cc);
                                        }
                                    }
                                }
                            }
                            foreach (var attr in field.Elements())
                            {
                                if (attr.Name == "CALLS")
                                {
                                    foreach (var visdata in attr.Elements())
                                    {
                                        if (visdata.Name == "CALL")
                                        {
                                            int arrive = 0;
                                            int leave = 0;
                                            string szCallGroup = "";
                                            // Each CALL gives one ClientSummaryCall; arrive, leave
                                            // and the group description stay in locals until the
                                            // filters have passed.
                                            ClientSummaryCall cc = new ClientSummaryCall();
                                            foreach (var attr2 in visdata.Attributes())
                                            {
                                                if (attr2.Name == "DATE")
                                                {
                                                    cc.dtDay = attr2.Value;
                                                }
                                                if (attr2.Name == "CALLSTART")
                                                {
                                                    cc.dtSt = attr2.Value;
                                                }
                                                if (attr2.Name == "CALLPOSSTART")
                                                {
                                                    arrive = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "CALLEND")
                                                {
                                                    cc.dtEn = attr2.Value;
                                                }
                                                if (attr2.Name == "CALLPOSEND")
                                                {
                                                    leave = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "EMPLOYEEID")
                                                {
                                                    cc.employeeid = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "EMPLOYEE")
                                                {
                                                    cc.szEmployee = attr2.Value;
                                                }
                                                if (attr2.Name == "CONTRACTID")
                                                {
                                                    cc.contractid = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "GROUPID")
                                                {
                                                    cc.groupid = App.mp.Int32Parse(attr2.Value);
                                                    // The GROUPID is turned into a group description
                                                    // through groups, and the last match wins; if groups
                                                    // is empty or lacks that ID, szCallGroup stays
                                                    // empty.
                                                    foreach (StorageType st in groups)
                                                    {
                                                        if (st.ID == cc.groupid)
                                                        {
                                                            szCallGroup = st.description;
                                                        }
                                                    }
                                                }
                                                if (attr2.Name == "DOCID")
                                                {
                                                    cc.docid = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "TELEPHONE")
                                                {
                                                    cc.szEmployeeTelephone = attr2.Value;
                                                }
                                                if (attr2.Name == "MOBILE")
                                                {
                                                    cc.szMobile = attr2.Value;
                                                }
                                                if (attr2.Name == "COLOUR")
                                                {
                                                    cc.szColour = attr2.Value;
                                                }
                                                if (attr2.Name == "CANT")
                                                {
                                                    cc.nCant = App.mp.Int32Parse(attr2.Value);
                                                }
                                                if (attr2.Name == "PAYRATE")
                                                {
                                                    cc.szPayRate = attr2.Value;
                                                }
                                                if (attr2.Name == "NOTES")
                                                {
                                                    cc.szNotes = attr2.Value;
                                                }
                                            }
                                            // A call is kept only if it passes all three filters;
                                            // rejected calls are neither placed nor counted.
                                            if ((szRate == "All") || (szRate == cc.szPayRate))
                                            {
                                                if ((szEmployee == "All") || (szEmployee == cc.szEmployee))
                                                {
                                                    if ((szGroup == "All") || (szGroup == szCallGroup))
                                                   {
                                                        // Client details come from the enclosing CLIENT
                                                        // element, and every placed call gets nState 1.
                                                        cc.arrive = arrive;
                                                        cc.leave = leave;
                                                        cc.nState = 1;
                                                        cc.szClient = szClient;
                                                        cc.clientid = clientid;
                                                        cc.szClientTelephone = szTel;
                                                        cc.szArea = szClientArea;
                                                        // Times are minutes from midnight, and an end before
                                                        // the start runs past midnight: arrive 1320 and
                                                        // leave 420 give 1440 - 1320 + 420 = 540.
                                                        cc.length = cc.leave - cc.arrive;
                                                        if (arrive > leave)
                                                        {
                                                            cc.length = 1440 - arrive + leave;
                                                        }
                                                        // nDay is the call date's offset from m_dtFrom. It
                                                        // is worked out before JoinNightShifts may change
                                                        // cc.dtDay, so the call stays in the bucket of its
                                                        // own date.
                                                        DateTime nDate = DateTime.Parse(cc.dtDay);
                                                        TimeSpan ts = nDate.Date - m_dtFrom.Date;
                                                        int nDay = (int)ts.TotalDays;
                                                        int j2 = 0;
                                                        // j2 is the area's position in selectedAreas, which
                                                        // matches the RotaArea index built by Refresh; a
                                                        // call whose client area is not selected is never
                                                        // placed.
                                                        foreach (string area in App.mp.selectedAreas)
                                                        {
                                                            if (area == szClientArea)
                                                            {
                                                                // The join runs before the call is added, so it only
                                                                // searches calls already in lrd; whichever half of
                                                                // an overnight pair is read second does the joining.
                                                                JoinNightShifts(cc, lrd, crn);
                                                                // Offsets from -1 to m_nDays are accepted. With
                                                                // m_nDays 7, a call on the day before m_dtFrom goes
                                                                // to lrd[0] and one on D+7 to lrd[8], the last
                                                                // bucket; dates further out are dropped.
                                                                if ((nDay < (m_nDays + 1)) && (nDay >= -1))
                                                                {
                                                                    lrd[nDay + 1].lra[j2].lcr.Add(cc);
                                                                }
                                                            }
                                                            j2++;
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
				// The third pass turns each EMPLOYEE element into one EmployeeRecord, and none of
				// the filters apply here.
				foreach (var field in res)
				{
					if (field.Name == "EMPLOYEE")
					{
						EmployeeRecord er = new EmployeeRecord();
						// The carer name is the element's text content, and the record's call list
						// is emptied before it is filled.
						er.szEmployee = field.Value;
						er.cc.Clear();
                        foreach (var attr in field.Attributes())
						{
							if (attr.Name == "EMPLOYEEID")
							{
								er.employeeid = App.mp.Int32Parse(attr.Value);
							}
							if (attr.Name == "TELEPHONE")
							{
								er.szTelephone = attr.Value;
							}
							if (attr.Name == "MOBILE")
							{
								er.szMobile = attr.Value;
							}
							if (attr.Name == "JOBFUNCTION")
							{
								er.szJobFunction = attr.Value;
							}
							if (attr.Name == "GROUPID")
							{
								er.nGroupID = App.mp.Int32Parse(attr.Value);
							}
						}
						foreach (var attr in field.Elements())
						{
							if (attr.Name == "CALLS")
							{
								// "1" marks a carer whose CALLS element has any child element at
								// all.
								if (attr.Elements().Count() > 0)
								{
									er.hasCalls = "1";
								}
								foreach (var visdata in attr.Elements())
								{
									if (visdata.Name == "CALL")
									{
										int arrive = 0;
										int leave = 0;
										EmployeeCall cc = new EmployeeCall();
                                        cc.employeeid = er.employeeid;
                                        foreach (var attr2 in visdata.Attributes())
										{
											if (attr2.Name == "DATE")
											{
												cc.dtDay = attr2.Value;
											}
											if (attr2.Name == "CALLSTART")
											{
												cc.dtSt = attr2.Value;
											}
											if (attr2.Name == "CALLPOSSTART")
											{
												arrive = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "CALLEND")
											{
												cc.dtEn = attr2.Value;
											}
											if (attr2.Name == "CALLPOSEND")
											{
												leave = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "CLIENTID")
                                            {
                                                    cc.clientid = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "CLIENT")
                                            {
                                                cc.szClient = attr2.Value;
											}
											if (attr2.Name == "CONTRACTID")
											{
												cc.contractid = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "GROUPID")
											{
												cc.groupid = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "DOCID")
											{
												cc.docid = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "TELEPHONE")
											{
												cc.szTelephone = attr2.Value;
											}
											if (attr2.Name == "COLOUR")
											{
												cc.szColour = attr2.Value;
											}
											if (attr2.Name == "TYPE")
											{
                                                cc.szType = attr2.Value;
                                            }
                                            if (attr2.Name == "CANT")
											{
												cc.nCant = App.mp.Int32Parse(attr2.Value);
											}
											if (attr2.Name == "PAYRATE")
											{
												cc.szPayRate = attr2.Value;
											}
										}
										// Each carer call keeps its planned arrive and leave
										// minutes; clock matching below compares against these.
										cc.arrive = arrive;
										cc.leave = leave;
										cc.nState = 1;

                                        er.cc.Add(cc);
                                        // This flags carers with a call today overlapping a window
                                        // of about 30 minutes either side of now. An end before the
                                        // start runs past midnight.
                                        if ((DateTime.Parse(cc.dtDay).Date == dtNow.Date) && ((arrive > leave ? leave + 1440 : leave)/15 >= nNow-2) && (arrive/15 <= nNow+2))
                                        {
                                            // With nNow 58, a call today from 780 to 840 gives
                                            // 840/15 = 56, which is at least 56, and 780/15 = 52,
                                            // which is at most 60, so it sets "2"; a call ending
                                            // at 780 gives 52 and is not flagged.
                                            er.hasCalls = "2";
                                        }
 									}
								}
							}
						}
						// Clock records are matched only against this carer's calls, read just
						// above.
						foreach (var attr in field.Elements())
						{
							if (attr.Name == "CLOCKS")
							{
								List<XElement> lxe = attr.Elements().ToList();
								for (int j = 0; j < lxe.Count; j++)
								{
									XElement xe = lxe[j];
									if (xe.Name == "CLOCK")
									{
										int arrive = 0;
										int leave = 0;
										string szClocked = "";
										string szDir = "";
										string szClockDay = "";
										foreach (var attr2 in xe.Attributes())
										{
											if (attr2.Name == "DATE")
											{
												szClockDay = attr2.Value;
											}
											if (attr2.Name == "CALLSTART")
											{
												szClocked = attr2.Value;
											}
											if (attr2.Name == "CALLPOSSTART")
											{
												arrive = App.mp.Int32Parse(attr2.Value);
											}
											// In a clock record, leave holds the client id and
											// arrive holds the clocked time in minutes.
											if (attr2.Name == "CLIENTID")
											{
												leave = App.mp.Int32Parse(attr2.Value);
											}
                                            if (attr2.Name == "DIRECTION")
                                            {
                                                szDir = attr2.Value;
                                            }
										}
										// One clock record can be matched to the first call on its
										// date whose client matches and whose times fall within 60
										// minutes, or failing that 120 minutes. The xe.Parent check
										// stops the same record, once removed, from being assigned
										// to a second call in the same loop.
										foreach (EmployeeCall efc in er.cc)
										{
                                            // Only calls whose DATE string equals the clock's DATE
                                            // string are candidates.
                                            if (efc.dtDay != szClockDay)
                                            {
                                                continue;
                                            }
                                            // An "Undefined" record is tried as an arrival first,
                                            // and it becomes a departure only for a call whose
                                            // dtIn is already filled.
                                            if ((szDir == "In") || (szDir == "Undefined"))
                                            {
                                                if (efc.dtIn == "")
                                                {
                                                    // For a call from 600 to 660, a clock at 500 misses
                                                    // the 540 to 720 window but falls inside 480 to 780,
                                                    // so the wider test still takes it.
                                                    if ((efc.clientid == leave) && (arrive >= (efc.arrive - 60)) && (arrive <= (efc.leave + 60)))
                                                    {
                                                        if (xe.Parent != null)
                                                        {
                                                            efc.dtIn = szClocked;
                                                            efc.clockarrive = arrive;
                                                            xe.Remove();
                                                            j--;
                                                            // continue skips the departure check for this call
                                                            // once the record has been used as its arrival.
                                                            continue;
                                                        }
                                                    }
                                                    else if ((efc.clientid == leave) && (arrive >= (efc.arrive - 120)) && (arrive <= (efc.leave + 120)))
                                                    {
                                                        if (xe.Parent != null)
                                                        {
                                                            efc.dtIn = szClocked;
                                                            efc.clockarrive = arrive;
                                                            xe.Remove();
                                                            j--;
                                                            continue;
                                                        }
                                                    }
                                                }
                                            }
                                            // Departure records fill dtOut and clockleave, using
                                            // the same client check and the same two windows as
                                            // arrivals.
                                            if ((szDir == "Out") || (szDir == "Undefined"))
                                            {
                                                if (efc.dtOut == "")
                                                {
                                                    if ((efc.clientid == leave) && (arrive >= (efc.arrive - 60)) && (arrive <= (efc.leave + 60)))
                                                    {
                                                        if (xe.Parent != null)
                                                        {
                                                            efc.dtOut = szClocked;
                                                            efc.clockleave = arrive;
                                                            xe.Remove();
                                                            j--;
                                                        }
                                                    }
                                                    else if ((efc.clientid == leave) && (arrive >= (efc.arrive - 120)) && (arrive <= (efc.leave + 120)))
                                                    {
                                                        if (xe.Parent != null)
                                                        {
                                                            efc.dtOut = szClocked;
                                                            efc.clockleave = arrive;
                                                            xe.Remove();
                                                            j--;
                                                        }
                                                    }
                                                }
                                            }
										}
									}
								}
							}
						}
						// The record is added whether or not any call or clock was found for the
						// carer.
						ler.Add(er);
					}
				}
				// Redraws the grid from lrd; the carer records in ler are not used by this redraw.
				HandleReturn();
				return true;
            }
            return false;
        }

        /// <summary>
        /// Links the two halves of an overnight contract. For each contract whose nDID equals the
        /// new call's contractid, it scans every call already in lrd. If a placed call's contract
        /// names the new one as next segment and lies a day earlier, the new call takes the earlier
        /// start and day and the earlier call the later end. If the new contract names the placed
        /// call's contract and that call lies a day later, the roles swap. Both calls are then
        /// marked bOvrngt.
        /// </summary>
        private void JoinNightShifts(ClientSummaryCall ccc, List<RotaDay> lrd, List<ContractCall> crn)
        {
            DateTime dtCurr = DateTime.Parse(ccc.dtDay);
            foreach (ContractCall cc in crn)
            {
                if (ccc.contractid == cc.nDID)
                {
                    foreach (RotaDay rd in lrd)
                    {
                        foreach (RotaArea ra in rd.lra)
                        {
                            foreach (string az in App.mp.selectedAreas)
                            {
                                if (az == ra.szDescription)
                                {
                                    foreach (ClientSummaryCall cs in ra.lcr)
                                    {
										DateTime dtVis = DateTime.Parse(cs.dtDay);
                                        foreach (ContractCall cc2 in crn)
                                        {
                                            if (cs.contractid == cc2.nDID)
                                            {
                                                if (cc2.nNextSegment == cc.nDID)
                                                {
                                                    // Dates are compared as full DateTime values, so the
                                                    // two DATE strings must parse to the same time of
                                                    // day for a match.
                                                    if (dtVis.AddDays(1) == dtCurr)
                                                    {
                                                        // length is left unchanged, so the day totals in
                                                        // HandleReturn still count each half's own minutes.
                                                        cs.dtEn = ccc.dtEn;
                                                        ccc.dtSt = cs.dtSt;
                                                        cs.leave = ccc.leave;
                                                        ccc.arrive = cs.arrive;
                                                        ccc.dtDay = cs.dtDay;
														ccc.bOvrngt = true;
														cs.bOvrngt = true;
                                                    }
                                                }
                                                if (cc.nNextSegment == cc2.nDID)
                                                {
                                                    if (dtCurr.AddDays(1) == dtVis)
                                                    {
                                                        ccc.dtEn = cs.dtEn;
                                                        cs.dtSt = ccc.dtSt;
                                                        ccc.leave = cs.leave;
                                                        cs.arrive = ccc.arrive;
														cs.dtDay = ccc.dtDay;
														ccc.bOvrngt = true;
														cs.bOvrngt = true;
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

        /// <summary>
        /// Rebuilds all four views from lrd: area names down the left, days across the top, an
        /// empty corner label, and a body with one column per displayed day and one cell per area.
        /// It also fills the two summary labels. It reads only lrd and the filter fields, so it can
        /// be called again without a new request.
        /// </summary>
        public bool HandleReturn()
        {
            // One double-tap recognizer is shared by every cell; the sender identifies the tapped
            // cell, and summaryitems receives that label with its date, area index and calls.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.NumberOfTapsRequired = 2;
            tgr.Tapped += async (s, e) =>
            {
                MySummaryLabel lab = (MySummaryLabel)s;
                await Navigation.PushAsync(new summaryitems(lab));
            };

			// The header day row and the body cells scroll horizontally in separate views. Each
			// view mirrors the other's offset so the columns stay aligned. The first redraw hooks
			// the pair; later redraws keep it.
			if (!m_bScrollHooked)
			{
				m_bScrollHooked = true;
				scrollInner2.Scrolled += (sender, e) =>
				{
					scrollInner3.ScrollToAsync(e.ScrollX, e.ScrollY, false);
				};
				scrollInner3.Scrolled += (sender, e) =>
				{
					scrollInner2.ScrollToAsync(e.ScrollX, e.ScrollY, false);
				};
			}

            // Totals restart at zero, and the four views are cleared before anything is added, so
            // nothing from the previous range stays on screen.
            totalCalls = 0;
            totalLength = 0;
            StackLayout st = new StackLayout()
            {
                Margin = new Thickness(0.5),
                Padding = new Thickness(0.5),
                BackgroundColor = Color.Black,
                Spacing = 1,
                Orientation = StackOrientation.Vertical
            };
            StackLayout st2 = new StackLayout()
            {
                Margin = new Thickness(0.5),
                Padding = new Thickness(0.5),
                BackgroundColor = Color.Black,
                Spacing = 1,
                Orientation = StackOrientation.Vertical
            };

            viewInner1.Children.Clear();
            viewInner2.Children.Clear();
            viewInner3.Children.Clear();
            viewInner4.Children.Clear();

            // st is the area-name column in viewInner1, and st2 holds the day header row in
            // viewInner3.
            viewInner1.Children.Add(st, 0, 0);
            viewInner3.Children.Add(st2, 0, 0);

            StackLayout sX = new StackLayout()
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0.5),
                BackgroundColor = Color.Black,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };
            st2.Children.Add(sX);

			// Blank corner label, as wide and tall as an area-name label, so the header row lines
			// up with the body.
			Label nm = new Label
			{
				TextColor = Color.Black,
				Margin = new Thickness(0.5),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				WidthRequest = 75*nSize/20,
				HeightRequest = nSize,
				BackgroundColor = Color.White,
				FontSize = 15*nSize/20
			};
			viewInner4.Children.Add(nm, 0, 0);

			Label[] lb = new Label[24 * 4];

			// lrd.Count-2 equals m_nDays, so only the displayed days get a header, starting at
			// m_dtFrom; the two padding days are skipped.
			for (int k = 0; k < lrd.Count-2; k++)
			{
				lb[k] = new Label
				{
					TextColor = Color.Black,
					Margin = new Thickness(1),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Start,
					FontSize = 8*nSize/20,
					BackgroundColor = Color.White
				};
				// Header widths follow the same rule as the body cells, so each day label sits
				// over its column: 45 scaled in hours mode and 25 otherwise, for example 45*30/20
				// = 67 at size 30.
				if(showHours == 1)
				{
				    lb[k].WidthRequest = 45*nSize/20;
                }
                else
				{
				    lb[k].WidthRequest = 25*nSize/20;
                }
				lb[k].HeightRequest = nSize;
				lb[k].Text = m_dtFrom.Date.AddDays(k).ToString("ddd dd/MM");
                sX.Children.Add(lb[k]);
			}

			// One name label per selected area, in the same order as the cells in each day column.
			foreach (string area in App.mp.selectedAreas)
			{
				Label lb2 = new Label
				{
					TextColor = Color.Black,
					Margin = new Thickness(0.5),
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Start,
					WidthRequest = 75*nSize/20,
					HeightRequest = nSize,
					FontSize = 8*nSize/20,
					Text = area,
					BackgroundColor = Color.Silver
				};
				st.Children.Add(lb2);
			}

            StackLayout sX2 = new StackLayout()
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = Color.Black,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };

            // k1 indexes lrd. Index 0 and the last index are padding days holding calls just
            // outside the range, which JoinNightShifts can pair with calls inside it, but they are
            // not drawn.
            int k1 = 0;
            foreach (RotaDay rd in lrd)
            {
                if (k1 == 0)
                {
                    k1++;
                }
                else if (k1 == (lrd.Count - 1))
                {
                    k1++;
                }
                else
                {
					StackLayout sX3 = new StackLayout()
					{
						Margin = new Thickness(0),
						Padding = new Thickness(0.5),
						BackgroundColor = Color.Black,
						Spacing = 1,
						Orientation = StackOrientation.Vertical
					};
                    sX2.Children.Add(sX3);
					MySummaryLabel[] tx = new MySummaryLabel[App.mp.selectedAreas.Count];

                    int k = 0;

                    foreach (RotaArea ra in rd.lra)
                    {
						tx[k] = new MySummaryLabel();
						// The cell date is k1-1 days after m_dtFrom, so lrd[1] shows m_dtFrom
						// itself.
						tx[k].dt = m_dtFrom.Date.AddDays(k1 - 1);
						tx[k].GestureRecognizers.Add(tgr);
						tx[k].Margin = new Thickness(0.5);
						tx[k].BackgroundColor = Color.LightGoldenrodYellow;
						// savedColor keeps the yellow set just before it, even if an empty cell is
						// turned white further down.
						tx[k].savedColor = tx[k].BackgroundColor;
						if(showHours == 1)
						{
						    tx[k].WidthRequest = 45*nSize/20;
						}
						else
						{
						    tx[k].WidthRequest = 25*nSize/20;
						}
                        tx[k].HeightRequest = nSize;
                        tx[k].FontSize = 15*nSize/20;
  						int nLen = 0;
                        // nLen sums the minutes of the cell's calls, and both grand totals grow
                        // with every drawn cell.
                        foreach (ClientSummaryCall cc2 in ra.lcr)
                        {
                            nLen+=cc2.length;
						}
						totalLength += nLen;
						totalCalls += ra.lcr.Count;
						// Hours mode prints whole hours, a dot, then two-digit minutes: 135
						// minutes give 2.15, meaning 2 hours 15 minutes, not a decimal.
						int nHours = nLen/60;
						int nMins = nLen-nHours*60;
						if(showHours == 1)
						{
						    tx[k].Text = (nHours).ToString()+"."+(nMins).ToString("00");
						    if(nLen == 0)
							{
							    tx[k].BackgroundColor = Color.White;
                            }
						}
                        else
						{
						    tx[k].Text = (ra.lcr.Count).ToString();
						    if(ra.lcr.Count == 0)
							{
							    tx[k].BackgroundColor = Color.White;
                            }
                        }
						tx[k].HorizontalTextAlignment = TextAlignment.Center;
                        // seg holds the area index and Tags the cell's call list, which
                        // summaryitems reaches through the tapped label.
                        tx[k].seg = k;
                        tx[k].Tags = ra.lcr;
					    sX3.Children.Add(tx[k]);
                        k++;
                    }
                    k1++;
                }
            }

            viewInner2.Children.Add(sX2, 0, 0);

            // The grand total uses the same hours.minutes format, so 605 minutes show as 10.05.
            int nHoursT = totalLength/60;
            int nMinsT = totalLength-nHoursT*60;
            string szInfo = "(Showing Calls), Pay Rate - ";
            if(showHours == 1)
			{
			    szInfo = "(Showing Hours), Pay Rate - ";
            }
			// The header line names the display mode and the four current filter values.
			lblInformation.Text = "Summary View "+szInfo+szRate+", Sub Area - "+szGroup+", Carer - "+szEmployee+", Client - "+szClient;
			// The totals cover only calls that passed the filters and lie in drawn cells; padding
			// days are left out.
			lblInformationEmp.Text = "Total Calls (Hours) = "+totalCalls.ToString()+" ("+nHoursT.ToString()+"."+nMinsT.ToString("00")+")";
			return true;
    }
    }
}
