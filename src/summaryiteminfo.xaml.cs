/*
 * Shows the details of one care call. The constructor sends an encrypted query for the client's
 * address and telephone fields to the server through App.mp.CallServerFunctionRetry. HandleGeneral
 * then builds lblNotes from the returned first row plus the times, carer, call type and notes
 * already held in the ClientSummaryCall. HandleFail shows an alert, and Back_Tapped pops the page.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class summaryiteminfo : ContentPage
    {
        /// <summary>
        /// Call passed in by the caller; HandleGeneral reads its day, start and end times,
        /// overnight flag, carer, pay rate and notes.
        /// </summary>
        ClientSummaryCall m_csc;

        public summaryiteminfo(ClientSummaryCall csc)
        {
            InitializeComponent();
            m_csc = csc;

            // btnBack is created by InitializeComponent, so BrandPage must run after it.
            BrandPage();

            // With the navigation bar hidden, the page's own Back button is the way off it.
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // The query selects six contact columns for the client id, so the returned row holds
            // at most six values, each shown on its own line.
            string szSQL = "select DORTALIAContact1Address1, DORTALIAContact1Address2, DORTALIAContact1Town, "
            + "DORTALIAContact1County, DORTALIAContact1Postcode, DORTALIAContact1Telephone from TEMPLATE_1005 where DOC_ID="
                + m_csc.clientid.ToString();

            // The SQL text is encrypted with App.Encrypt before it is appended as the szSQL
            // parameter.
            string pars = "TID=1005&szSQL=" + App.Encrypt(szSQL);
            string szMess = "GetSQLData?" + pars;

            // A server reply goes to HandleGeneral and a failure goes to HandleFail.
            App.mp.CallServerFunctionRetry(this, szMess, false, this.HandleGeneral, this.HandleFail, true);
        }

        public void BrandPage()
        {
            btnBack.BackgroundColor = Color.FromHex( App.mp.m_szColour );
        }

        /// <summary>
        /// DisplayAlert is not awaited, and the method returns true in every case.
        /// </summary>
        public Boolean HandleFail( FailData fd )
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// A null reply leaves lblNotes unchanged; otherwise the label is rebuilt from bold
        /// 16-point headings separated by blank lines, with values beneath.
        /// </summary>
        public Boolean HandleGeneral( String szIn )
        {
            if (szIn != null)
            {
                lblNotes.Text = "";
                string[][] aRows = App.mp.getReturnedRows(szIn);

                FormattedString fs = new FormattedString();
                Span sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;

                // The end date repeats the start day unless bOvrngt is set, so a call from 22:00
                // to 07:00 marked overnight shows the end on the following day.
                string szT = DateTime.Parse(m_csc.dtDay).ToString("ddd, dd/MM/yyyy") + " " + m_csc.dtSt + " - "
                    + DateTime.Parse(m_csc.dtDay).ToString("ddd, dd/MM") + " " + m_csc.dtEn;
                if (m_csc.bOvrngt)
                    szT = DateTime.Parse(m_csc.dtDay).ToString("ddd, dd/MM/yyyy") + " " + m_csc.dtSt + " - " 
                        + DateTime.Parse(m_csc.dtDay).AddDays(1).ToString("ddd, dd/MM") + " " + m_csc.dtEn;


                sp.Text = szT + "\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "Client\r\n";

                fs.Spans.Add(sp);

                // Only the first row is used, and empty columns are skipped so that missing
                // address lines leave no blank lines; client details use the smaller 12-point
                // font.
                if (aRows.Length > 0)
                {
                    foreach (string szC in aRows[0])
                    {
                        if (szC != "")
                        {
                            Span spC = new Span();
                            spC.FontAttributes = FontAttributes.None;
                            spC.FontSize = 12;
                            spC.Text = szC + "\r\n";

                            fs.Spans.Add(spC);
                        }
                    }
                }

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "Carer\r\n";

                fs.Spans.Add(sp);


                // Carer name and telephone come from the call object, not from the server reply.
                sp = new Span();

                sp.FontAttributes = FontAttributes.None;
                sp.FontSize = 16;
                sp.Text = m_csc.szEmployee + "\r\n";

                fs.Spans.Add(sp);


                sp = new Span();

                sp.FontAttributes = FontAttributes.None;
                sp.FontSize = 16;
                sp.Text = m_csc.szEmployeeTelephone + "\r\n";

                fs.Spans.Add(sp);


                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "Call Type\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.None;
                sp.FontSize = 16;
                sp.Text = m_csc.szPayRate + "\r\n";

                fs.Spans.Add(sp);


                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "\r\n";

                fs.Spans.Add(sp);

                sp = new Span();

                sp.FontAttributes = FontAttributes.Bold;
                sp.FontSize = 16;
                sp.Text = "Notes\r\n";

                fs.Spans.Add(sp);

                sp = new Span();
                sp.FontAttributes = FontAttributes.None;
                sp.FontSize = 16;
                sp.Text = m_csc.szNotes + "\r\n";
                
                fs.Spans.Add(sp);


                // Assigning FormattedText replaces the text cleared at the top of the method.
                lblNotes.FormattedText = fs;

            }
            return true;
        }
    }

}
