/*
 * A Xamarin.Forms page that shows one care plan as a grid of labels, filled from two server
 * requests made one after the other. The argument constructor stores the ID and evaluation and
 * starts the labels request. Its callback starts the care-plan request and parses the label rows.
 * The second callback uses those label rows for an optional header row, then adds one grid row per
 * returned evaluation row. HandleFail serves both requests and shows an alert.
 */
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pccareplan : ContentPage
    {
        /// <summary>
        /// Stored from the constructor argument and not read again on this page.
        /// </summary>
        bool m_bOffline;

        /// <summary>
        /// Rows parsed from the care-plan response; each row is read at indexes 0, 1, 2, 5 and 6.
        /// </summary>
        string[][] szEvaluationsRows;
        /// <summary>
        /// Header rows from the labels response; HandleReturn reads their length and first field.
        /// </summary>
        string[][] szLabelRows;

        public string notestaken;

        public void BrandPage()
        {
            this.lblCompany.Text = App.mp.m_szName;
            this.btnBack.BackgroundColor = Color.Transparent;

        }


        /// <summary>
        /// Record ID, sent as nID in both server requests.
        /// </summary>
        string m_szID = "";
        string m_szEval = "";

        /// <summary>
        /// Builds only the XAML controls and issues no server request.
        /// </summary>
        public pccareplan()
        {
            InitializeComponent();
        }

        public pccareplan(string szID,string szSite, bool bOffline, string szEval)
        {
            carenotesIn( szID, szSite, bOffline, szEval);
        }

        /// <summary>
        /// InitializeComponent must run before BrandPage and the label assignments, because those
        /// controls are created by it.
        /// </summary>
        public void carenotesIn(string szID, string szSite, bool bOffline, string szEval)
        {
            m_bOffline = bOffline;

            InitializeComponent();

            this.BrandPage();
            m_szID = szID;
            m_szEval = szEval;

            lblSite.Text = szSite;
            lblLast.Text = m_szEval;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Only the first request starts here; HandleLabels starts the second, so the two never
            // run at once.
            App.mp.CallServerFunctionRetry(this, "WindowsCECarePlanLabels?nID=" + szID, false, HandleLabels, HandleFail, true);
     

        }

        /// <summary>
        /// Returning true reports the failure as handled after the alert is shown.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }

        public bool HandleLabels(String szIn)
        {
       
            // The evaluation text is escaped because it is sent as a query-string value.
            App.mp.CallServerFunctionRetry(this, "AndroidCarePlans?nID=" + m_szID + "&szProblem=" + Uri.EscapeDataString(m_szEval), false, HandleReturn, HandleFail, true);
            if (szIn != null)
            {
                // szLabelRows stays unset if this response is null.
                szLabelRows = App.mp.getReturnedRows(szIn);
            }


            return true;
        }

        /// <summary>
        /// Grid row 0 holds the optional header, so evaluation rows start at row 1 and i counts
        /// them. With four labels and two evaluation rows, rows 0, 1 and 2 are filled.
        /// </summary>
        public bool HandleReturn(String szIn)
        {

            if (szIn != null)
            {

                szEvaluationsRows = App.mp.getReturnedRows(szIn);


                int i = 1;
                int j = 0;


                // The header is drawn only for exactly four label rows, one per column 0 to 3;
                // otherwise row 0 stays empty.
                if (szLabelRows.Length == 4)
                {
                    RowDefinition rd2 = new RowDefinition();
                    rd2.Height = GridLength.Auto;

                    MainUpper.RowDefinitions.Add(rd2);


                    foreach (string[] szRow in szLabelRows)
                    {

                        Label lb = new Label();
                        lb.Padding = 5;
                        lb.Text = szRow[0];
                        lb.TextColor = Color.Black;
                        lb.FontSize = 15;
                        lb.FontAttributes = FontAttributes.Bold;
                        lb.BackgroundColor = Color.White;

                  

                     
                        Grid.SetRow(lb, 0);
                        Grid.SetColumn(lb, j);

                        MainUpper.Children.Add(lb);

                        j = j + 1;

                    }
                }


                // Each row maps field 5 to column 0, field 0 to column 1, field 1 to column 2 and
                // field 2 to column 3.
                foreach (string[] szRow in szEvaluationsRows)
                {

                    // Rewritten on every row, so the suffix shown is field 6 of the last row.
                    lblLast.Text = m_szEval + " - " + szRow[6];

                    RowDefinition rd = new RowDefinition();
                    rd.Height = GridLength.Auto;

                    MainUpper.RowDefinitions.Add(rd);

                    Label l = new Label();
                    l.Padding = 5;
                    l.Text = szRow[5];
                    l.TextColor = Color.Black;
                    l.FontSize = 15;
                    l.BackgroundColor = Color.White;

                    Grid.SetRow(l, i);
                    Grid.SetColumn(l, 0);

                    MainUpper.Children.Add(l);

                    l = new Label();
                    l.Padding = 5;

                    // Removes the literal marker text "{bullet points}" before the text is
                    // displayed.
                    string szText = szRow[0].Replace("{bullet points}","");

                    l.Text = szText;
                    l.TextColor = Color.Black;
                    l.FontSize = 15;
                    l.BackgroundColor = Color.White;

                    Grid.SetRow(l, i);
                    Grid.SetColumn(l, 1);

                    MainUpper.Children.Add(l);

                    l = new Label();
                    l.Padding = 5;
                    l.Text = szRow[1];
                    l.TextColor = Color.Black;
                    l.FontSize = 15;
                    l.BackgroundColor = Color.White;

                    Grid.SetRow(l, i);
                    Grid.SetColumn(l, 2);

                    MainUpper.Children.Add(l);

                    l = new Label();
                    l.Padding = 5;
                    l.Text = szRow[2];
                    l.TextColor = Color.Black;
                    l.FontSize = 15;
                    l.BackgroundColor = Color.White;

                    Grid.SetRow(l, i);
                    Grid.SetColumn(l, 3);

                    MainUpper.Children.Add(l);

                    i = i + 1;
                }
            }

            return true;
        }

        /// <summary>
        /// Pops this page from the navigation stack.
        /// </summary>
        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


    }
}
