/*
 * Builds the rich-text detail panels for a rota call, one from a client record and one from a
 * carer record, as alternating bold headings and plain value spans. Both formatters work out the
 * displayed date range the same way from dtDay, arrive and leave. Both then look for a
 * ContractCall whose dtDay and nDID equal the call's dtDay and contractid, and append a note when
 * none matches. The carer formatter first has to find the call's client in the page's lcr list to
 * reach its contract entries. UnblockScroll clears two scroll flags after a one-second wait.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace HomeCareLogger.Views
{
    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// Being async void, it returns to the caller at the first await, and the caller cannot
        /// await it; both flags are set false about one second later, in a single continuation.
        /// </summary>
        private async void UnblockScroll()
        {
            await Task.Delay(1000);
            bBlockScroll2 = false;
            bBlockScroll3 = false;
        }

        /// <summary>
        /// The call text is placed straight after "Details ", so it is passed with any spacing it
        /// needs.
        /// </summary>
        private FormattedString FormatCallInfo(ClientRecord cr, ClientCall cc, string clocks, string call)
        {
            FormattedString fs = new FormattedString();
            Span s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 18;
            s.Text = "Details " + call + ":\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Client:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cr.szClient + "\r\n" + cr.szTelephone + "\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Carer:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cc.szEmployee + "\r\n" + cc.szTelephone + "/" + cc.szMobile + "\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Rota Call Times:\r\n";
            fs.Spans.Add(s);
            // DateTime.Parse uses the current culture and throws if dtDay cannot be parsed; .Date
            // drops any time part so only the day is shown.
            DateTime now = DateTime.Parse(cc.dtDay).Date;         
            DateTime now2 = now;

            // Only one side is ever shifted. For example, with dtDay 05/03 and arrive 0 the range
            // reads 04/03 to 05/03, and with leave 1440 it reads 05/03 to 06/03. When arrive is 0
            // the leave test is skipped even if leave is 1440.
            if (cc.arrive == 0)
                now = now.AddDays(-1);
            else if (cc.leave == 1440)
                now2 = now2.AddDays(1);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            // The start and end times are taken as stored strings and added after each "dd/MM "
            // date without further formatting.
            s.Text = now.ToString("dd/MM ") + cc.dtStNight + " - " + now2.ToString("dd/MM ")+cc.dtEnNight + "\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Actual Call Times:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = clocks + "\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Notes:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cc.szNotes + "\r\n";
            fs.Spans.Add(s);
            bool bMatch = false;
            // A contractid of zero or less skips the search, so bMatch stays false and the
            // ended-contract note is always added.
            if (cc.contractid > 0)
            {
                foreach (ContractCall cd in cr.cn)
                {
                    // dtDay is compared as a string with ordinal equality, so both records must
                    // hold the day in exactly the same text form to match.
                    if (cc.dtDay == cd.dtDay && cc.contractid == cd.nDID)
                    {
                        bMatch = true;
                        break;
                    }
                }
            }
            if(!bMatch)
            {
                s = new Span();
                s.FontAttributes = FontAttributes.None;
                s.FontSize = 15;
                s.Text = "\r\nExtra allocation or the contract has ended\r\n";
                fs.Spans.Add(s);
            }
            return fs;
        }

        /// <summary>
        /// Unlike the client version, the client details come from the call itself. The contract
        /// check searches lcr by clientid rather than using a record passed in.
        /// </summary>
        private FormattedString FormatEmployeeCallInfo(EmployeeRecord cr, EmployeeCall cc, string clocks, string doubleup)
        {
            FormattedString fs = new FormattedString();
            Span s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 18;
            s.Text = "Details:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Carer:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cr.szEmployee  + "\r\n" + cr.szTelephone + "/" + cr.szMobile + "\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            // The test is case-sensitive: any szType other than exactly "Call" is labelled as an
            // absence.
            if (cc.szType != "Call")
                s.Text = "Absence:\r\n";
            else
                s.Text = "Client:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cc.szClient + "\r\n" + cc.szTelephone+"\r\n";
            fs.Spans.Add(s);
            // The doubleup text is added with no trailing line break, so it must end with its own
            // line break for the next heading to start on a new line.
            if (doubleup != "")
            {
                s = new Span();
                s.FontAttributes = FontAttributes.Bold;
                s.FontSize = 15;
                s.Text = "Call with carer/s: \r\n";
                fs.Spans.Add(s);
                s = new Span();
                s.FontAttributes = FontAttributes.None;
                s.FontSize = 15;
                s.Text = doubleup;
                fs.Spans.Add(s);
            }
            else
            {
                // The no-access notice is only reached when doubleup is empty; a call that has
                // both shows the carer list instead.
                if (cc.szNoAction == "1")
                {
                    s = new Span();
                    s.FontAttributes = FontAttributes.None;
                    s.FontSize = 15;
                    s.Text = "\r\nClient information cannot be viewed. You do not have sufficient areas selected\r\n\r\n";
                    fs.Spans.Add(s);
                }
            }
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Rota Call Times:\r\n";
            fs.Spans.Add(s);
            DateTime now = DateTime.Parse(cc.dtDay).Date;
            DateTime now2 = now;

            if (cc.arrive == 0)
                now = now.AddDays(-1);
            else if (cc.leave == 1440)
                now2 = now2.AddDays(1);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = now.ToString("dd/MM ") + cc.dtStNight + " - " + now2.ToString("dd/MM ")+cc.dtEnNight + "\r\n";
            fs.Spans.Add(s);
            // Actual clock times are shown only for calls, so the clocks argument is ignored for
            // absences.
            if (cc.szType == "Call")
            {
                s = new Span();
                s.FontAttributes = FontAttributes.Bold;
                s.FontSize = 15;
                s.Text = "Actual Call Times:\r\n";
                fs.Spans.Add(s);
                s = new Span();
                s.FontAttributes = FontAttributes.None;
                s.FontSize = 15;
                s.Text = clocks + "\r\n";
                fs.Spans.Add(s);
            }
            s = new Span();
            s.FontAttributes = FontAttributes.Bold;
            s.FontSize = 15;
            s.Text = "Notes:\r\n";
            fs.Spans.Add(s);
            s = new Span();
            s.FontAttributes = FontAttributes.None;
            s.FontSize = 15;
            s.Text = cc.szNotes + "\r\n";
            fs.Spans.Add(s);
            bool bMatch = false;
            if (cc.contractid > 0)
            {
                // This is a linear search over every client in lcr. The inner break only leaves
                // the contract loop, so the bMatch check after it is needed to stop the outer loop
                // as well.
                foreach (ClientRecord cx in lcr)
                {
                    if (cx.clientid == cc.clientid)
                    {
                        foreach (ContractCall cd in cx.cn)
                        {
                            if (cc.dtDay == cd.dtDay && cc.contractid == cd.nDID)
                            {
                                bMatch = true;
                                break;
                            }
                        }
                        if (bMatch)
                            break;
                    }
                }
            }
            // The note is left out for absences and for calls the user cannot view, even when no
            // contract entry matched.
            if (!bMatch && cc.szType == "Call" && cc.szNoAction != "1")
            {
                s = new Span();
                s.FontAttributes = FontAttributes.None;
                s.FontSize = 15;
                s.Text = "\r\nExtra allocation or the contract has ended\r\n";
                fs.Spans.Add(s);
            }
            return fs;
        }
    }
}
