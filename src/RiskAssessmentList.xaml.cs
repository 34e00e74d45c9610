/*
 * Shows the list of assessments available for one client and opens the chosen one. The constructor
 * asks the server for the list, and `m_risk` picks between the risk and the health endpoint.
 * `HandleReturn` keeps the reply rows in `szRows` and turns each row's first column into an
 * `AreaDisplay` bound to the list through `CustomCell`. The tap handler reads the tapped row back
 * from `szRows` by index and pushes a `RiskAssessments` page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using ZXing;
using PCLCrypto;
using Xamarin.Essentials;
using HomeCareLogger.Views;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentList : ContentPage
    {
        bool m_bOffline = false;
        int m_risk = 0;

        private List<AreaDisplay> areas = new List<AreaDisplay>();
        /// <summary>
        /// Raw reply rows. Column 0 is the assessment name and column 1 its evaluation ID. They are
        /// kept so the tap handler can read the row behind a list item.
        /// </summary>
        string[][] szRows;

        string m_szSite = "";
        string m_szID = "";

        public RiskAssessmentList(string szID, string szSite, bool bOffline, int risk)
        {
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;    
            InitializeComponent();
            lblSite.Text = szSite;
            m_risk = risk;    
            // A risk value of 0 loads risk assessments. Any other value loads health assessments
            // under a separate cache name, so the two lists never share stored data.
            if (risk == 0)
            {
                App.mp.CallServerFunctionRetryOff(this, "AndroidRiskAssessmentsWithFilter?clientId=" + szID, false, HandleReturn, HandleFail, true, "RiskAssessments" + szID, carepage.m_bOffline);
            }
            else
            {
                App.mp.CallServerFunctionRetryOff(this, "AndroidHealthAssessmentsWithFilter?clientId=" + szID, false, HandleReturn, HandleFail, true, "HealthAssessments" + szID, carepage.m_bOffline);
            }

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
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
            // A null reply leaves the current list untouched.
            if (szIn != null)
            {
                szRows = App.mp.getReturnedRows(szIn);
                // The list is cleared before it is refilled, so a repeated reply replaces the
                // items instead of appending duplicates.
                areas.Clear();  
                var myDataTemplate = new DataTemplate(typeof(CustomCell));

                // With no parsed rows, `ItemsSource` is not assigned and the list keeps whatever
                // it showed before.
                if (szRows != null)
                {
                    // One `AreaDisplay` is added per row, in row order. This keeps list index i
                    // matched to `szRows[i]`, which the tap handler relies on.
                    for (int i = 0; i < szRows.Length; i++)
                    {
                        AreaDisplay ar = new AreaDisplay();
                        ar.Name = szRows[i][0];
                        areas.Add(ar);
                    }
                    cbAssessments.ItemsSource = areas;
                    cbAssessments.ItemTemplate = myDataTemplate;
                }

            }
            return true;

        }

        void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void cbAssessments_ItemTapped(object sender, ItemTappedEventArgs e)
        {           
            // Column 1 of the tapped row is parsed as the evaluation ID and column 0 is passed as
            // the problem name. For example, a row {"Falls", "17"} opens evaluation 17 titled
            // "Falls".
            Navigation.PushAsync(new RiskAssessments(m_szID, m_szSite, m_bOffline, m_risk, App.mp.Int32Parse(szRows[e.ItemIndex][1]),szRows[e.ItemIndex][0]));
      }

        /// <summary>
        /// A single-cell grid holding one label bound to `Name`.
        /// </summary>
        class CustomCell : ViewCell
        {
            Label nameText;
            public CustomCell()
            {
                nameText = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = 20 };
                nameText.SetBinding(Label.TextProperty, "Name");

                var cellWrapper = new Grid();
                cellWrapper.RowDefinitions.Add(new RowDefinition());

                cellWrapper.ColumnDefinitions.Add(new ColumnDefinition());

                cellWrapper.Children.Add(nameText, 0, 0);
                View = cellWrapper;
            }
        }
        class AreaDisplay
        {
            public string Name { get; set; }
        }
    }
}
