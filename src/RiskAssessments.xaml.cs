/*
 * Builds a tabbed page for one evaluation through a chain of server calls, each started from the
 * previous call's success handler. The chain fetches the evaluation's items, then the client's
 * saved answers, then, for risk assessments only, the assessment words. After the last of these,
 * one `RiskAssessmentTab` is added per item row, followed by a `RiskAssessmentComments` tab. The
 * static `ras` points at the most recently constructed page, and the static `GetItems` collects
 * entered data from that page's tabs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using ZXing;
using PCLCrypto;
using Xamarin.Essentials;
using HomeCareLogger.Views;
using System.Diagnostics.Tracing;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class RiskAssessments : ScrollableTabbedPage
    {
        bool m_bOffline = false;
        int m_risk = 0;
        int m_nEvalID = 0;

        /// <summary>
        /// Item rows for the evaluation, filled by the first call and read by the later handlers.
        /// Those handlers must not run before it is set.
        /// </summary>
        string[][] szRows;
        string[][] szClientRows;
        string[][] szAssessments;

        string m_szSite = "";
        string m_szID = "";
        string m_szProblem = "";

        /// <summary>
        /// Set by every constructor call, so `GetItems` always reads the newest page's tabs.
        /// </summary>
        public static RiskAssessments ras;

        public RiskAssessments(string szID, string szSite, bool bOffline, int risk, int nEvalID, string szProblem)
        {
            ras = this;
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
            m_risk = risk;
            m_nEvalID = nEvalID;
            m_szProblem = szProblem;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
            BarTextColor = Color.FromHex(App.mp.m_szTextColour);

            App.mp.CallServerFunctionRetryOff(this, "AndroidRAItems?nEvalID=" + nEvalID.ToString(), false, HandleReturn, HandleFail, true, "AssessmentItems" + nEvalID.ToString(), m_bOffline);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szRows = App.mp.getReturnedRows(szIn);
                // Fetches the client's answers for this evaluation. Unlike the other calls, it
                // passes null for the name argument.
                App.mp.CallServerFunctionRetryOff(this, "AndroidRAClientItems?nID=" + m_szID + "&nEvalID=" + m_nEvalID.ToString(), false, HandleReturnClient, HandleFail, true, null, m_bOffline);
            }
            return true;
        }

        public bool HandleReturnClient(string szIn)
        {
            if (szIn != null)
            {
                szClientRows = App.mp.getReturnedRows(szIn);

                // Risk assessments (`m_risk` of 0) need a third request for the assessment words
                // before tabs are built. Otherwise the tabs are built now with no assessment rows.
                if (m_risk == 0)
                {
                    // The problem text is URI-escaped because it is free text in the query string.
                    // The name argument joins client ID and problem with ":::".
                    App.mp.CallServerFunctionRetryOff(this, "AndroidRAAssessments?nID=" + m_szID + "&szProblem=" + System.Uri.EscapeDataString(m_szProblem), false, HandleReturnAssessment, HandleFail, true, "AssessmentWords" + m_szID + ":::" + m_szProblem, m_bOffline);
                }
                else
                {     
                    for (int i = 0; i < szRows.Length; i++)
                    {
                       // An empty client-row array is passed as null, so tabs only ever see null
                       // for "no saved answers".
                       if(szClientRows != null && szClientRows.Length != 0)
                        Children.Add(new RiskAssessmentTab(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], szClientRows,null,m_szProblem));
                        else
                        Children.Add(new RiskAssessmentTab(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], null, null, m_szProblem));
                    }
                    // The comments tab is added last, after all item tabs.
                    Children.Add(new RiskAssessmentComments(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szClientRows, null, m_szProblem));
                }
            }
     
            return true;
        }

        public bool HandleReturnAssessment(string szIn)
        {
            if (szIn != null)
            {
                szAssessments = App.mp.getReturnedRows(szIn);
                // Builds the same tabs as the non-risk branch, but here each tab also receives the
                // assessment words.
                for (int i = 0; i < szRows.Length; i++)
                {
                    if (szClientRows != null && szClientRows.Length != 0)
                        Children.Add(new RiskAssessmentTab(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], szClientRows, szAssessments, m_szProblem));
                    else
                        Children.Add(new RiskAssessmentTab(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], null, szAssessments, m_szProblem));
                }
                Children.Add(new RiskAssessmentComments(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szClientRows, szAssessments, m_szProblem));

            }           
            return true;
        }

        /// <summary>
        /// Concatenates each item tab's `GetItems` string in tab order and returns the comment text
        /// through `comment`. Only exact type matches count. If no comments tab exists, `comment`
        /// keeps its incoming value.
        /// </summary>
        public static string GetItems(ref string comment)
        {
            string szRows = "";
            foreach (var page in ras.Children)
            {
                if (page.GetType() == typeof(RiskAssessmentTab))
                {
                    szRows += ((RiskAssessmentTab)page).GetItems(); ;
                }
                else if (page.GetType() == typeof(RiskAssessmentComments))
                {
                    comment = ((RiskAssessmentComments)page).GetComments(); ;
                }
            }
            return szRows;
        }
    }
}
