/*
 * Shows up to four assessment items, each under a bold label fetched from the server. The
 * constructor stores the item rows, hides the navigation bar, colours the back button and requests
 * the labels. It passes HandleReturn and HandleFail as the callbacks for that request.
 * HandleReturn then builds the page text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentText : ContentPage
    {
        /// <summary>
        /// Only column 0 of each row is read, and only for the first four rows.
        /// </summary>
        string[][] m_szAssessmentItems;
        public AssessmentText(string[][] szAssessmentItems)
        {
            InitializeComponent();
            m_szAssessmentItems = szAssessmentItems;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            App.mp.CallServerFunctionRetryOff(this, "AndroidRALabels", false, HandleReturn, HandleFail, true, "AssessmentLabels", carepage.m_bOffline);
        }

        public void BrandPage()
        {
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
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
                String[][] szInputs = App.mp.getReturnedRows(szIn);
                FormattedString fs = new FormattedString();

                // Label i and item i alternate for i from 0 to 3. For example, 3 label rows and 5
                // items give label0, item0, label1, item1, label2, item2, then item3 alone, and
                // item4 is dropped.
                for (int i = 0; i < 4; i++)
                {
                    if (i < szInputs.Length)
                    {
                        Span span = new Span();
                        span.FontAttributes = FontAttributes.Bold;
                        span.FontSize = 16;
                        span.Text = szInputs[i][0] + "\r\n";
                        fs.Spans.Add(span);
                    }
                    if (i < m_szAssessmentItems.Length)
                    {
                        Span span = new Span();
                        span.FontAttributes = FontAttributes.None;
                        span.FontSize = 12;
                        span.Text = m_szAssessmentItems[i][0] + "\r\n\r\n";
                        fs.Spans.Add(span);
                    }
                }
                // This replaces any earlier text. A null reply skips this step, so the current
                // text stays.
                tbComments.FormattedText=fs;
            }
            return true;
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
