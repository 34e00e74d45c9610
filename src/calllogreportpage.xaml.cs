/*
 * Shows a call-log report: the constructor sends the selected areas, date range, employee and
 * client to the server, and HandleReturn turns each HTML table in the reply into a grid of text
 * cells inside mainPanel. HandleFail reports a failed request with an alert. BrandPage applies the
 * company name and colour held on App.mp.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace HomeCareLogger.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class calllogreportpage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// The areas, from and to values go through App.Encrypt before joining the query string,
        /// while range and criteria are only shown on the page.
        /// </summary>
        public calllogreportpage(string areas, string from, string to, string empid, string clientid, string range, string criteria) {
            this.InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            // BrandPage writes to named XAML controls, so it must run after InitializeComponent
            // has created them.
            BrandPage();

            lblRange.Text = range;
            lblCriteria.Text = criteria;

            // HandleReturn and HandleFail are passed as callbacks, so the report is drawn only
            // when the server call finishes.
            App.mp.CallServerFunctionRetry(this, "MultiCallLogWithAreaClientEmp?area=" + App.Encrypt(areas) + "&from=" + App.Encrypt(from) +
            "&to=" + App.Encrypt(to) + "&empid=" + (empid) + "&clientid=" + clientid,
            false, HandleReturn, HandleFail, true);
        }
        #region NORMALPROCS
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        void Back_Tapped(System.Object sender, System.EventArgs e)
        {   
            // PopAsync is not awaited, so the handler returns before the page leaves the stack.
            Navigation.PopAsync();
        }
        public bool HandleFail(FailData fd)
        {
            // DisplayAlert is not awaited; the method returns true right after showing it.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        /// <summary>
        /// A null reply, or one with no closing body tag, leaves the panel as it was; every path
        /// returns true.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szLine = szIn;
                int n = szLine.IndexOf("</body>");
                if (n != -1)
                {
                    // The 7 added to n keeps the tag itself: if "</body>" starts at index 500, the
                    // substring has 507 characters and ends on its '>'. What is kept must be
                    // well-formed XML, or XDocument.Parse throws.
                    szLine = szLine.Substring(0, n + 7);
                    System.Xml.Linq.XDocument myDocument = System.Xml.Linq.XDocument.Parse(szLine);
                    IEnumerable<System.Xml.Linq.XNode> allnodes = myDocument.Descendants();

                    // The first descendant of the document is its root element, and the tables are
                    // searched at any depth below it.
                    var body = allnodes.ElementAt(0);
                    IEnumerable<System.Xml.Linq.XNode> tabnodes = ((System.Xml.Linq.XElement)body).Descendants();

                    // Clearing first means a new reply replaces the previous report rather than
                    // adding to it.
                    mainPanel.Children.Clear();
                    foreach (System.Xml.Linq.XElement easytab in tabnodes)
                    {
                        if (easytab.Name == ("table"))
                        {
                            int row = 0;
                            Grid reportGrid = new Grid();
                            // Each cell is white, so the black background shows through the 2-unit
                            // spacing and 1-unit padding as grid lines.
                            reportGrid.BackgroundColor = Color.Black;
                            reportGrid.Margin = new Thickness(0);
                            reportGrid.RowSpacing = 2;
                            reportGrid.ColumnSpacing = 2;
                            reportGrid.Padding = new Thickness(1);
                            reportGrid.HorizontalOptions = LayoutOptions.Start;

                            // Descendants also finds tr elements nested inside tbody or other
                            // wrappers.
                            foreach (System.Xml.Linq.XElement rowElement in easytab.Descendants())
                            {
                                if (rowElement.Name == ("tr"))
                                {
                                    RowDefinition rowDef = new RowDefinition();
                                    // Star rows share any spare height equally.
                                    rowDef.Height = new GridLength(1, GridUnitType.Star);    //star = *
                                    reportGrid.RowDefinitions.Add(rowDef);
                                    int col = 0;
                                    // Only td elements become cells, so th header cells are not
                                    // drawn.
                                    foreach (System.Xml.Linq.XElement colDetail in rowElement.Descendants())
                                    {
                                        if (colDetail.Name == ("td"))
                                        {
                                            // Create a tile for each cell in the table
                                            StackLayout colStack = new StackLayout();
                                            colStack.BackgroundColor = Color.White;
                                            Label colLabel = new Label();
                                            colLabel.TextColor = Color.Black;
                                            colLabel.BackgroundColor = Color.White;
                                            colLabel.Margin = new Thickness(2);

                                            foreach (System.Xml.Linq.XAttribute xAttribute in colDetail.Attributes())
                                            {
                                                // A cell is bold only when it has an attribute named
                                                // Column whose value is also "Column".
                                                if (xAttribute.Name == ("Column") && (xAttribute.Value == "Column"))
                                                {
                                                    colLabel.FontAttributes = FontAttributes.Bold;
                                                }
                                            }

                                            // Column widths are set only from the first tr, so the
                                            // number of defined columns matches that row's cell
                                            // count. With eight cells the grid is 7 × 100 + 300 =
                                            // 1000 wide, plus 14 for seven gaps and 2 for padding.
                                            if (row == 0)
                                            {
                                                // this is the first row, so configure the columns to fit the data                                            
                                                ColumnDefinition colDef = new ColumnDefinition();
                                                if (col == 0)
                                                {
                                                    colDef.Width = new GridLength(100, GridUnitType.Absolute);
                                                }
                                                else if (col == 1)
                                                { 
                                                    colDef.Width = new GridLength(100, GridUnitType.Absolute); 
                                                }                                                
                                                else if (col == 6)
                                                {
                                                    colDef.Width = new GridLength(300, GridUnitType.Absolute);
                                                }
                                                else
                                                { 
                                                    colDef.Width = new GridLength(100, GridUnitType.Absolute); 
                                                }
                                                reportGrid.ColumnDefinitions.Add(colDef);
                                            }

                                            colLabel.VerticalTextAlignment = TextAlignment.Center;
                                            colLabel.HorizontalTextAlignment = TextAlignment.Start;
                                            colLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                                            colLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                                            // Value joins the text of all nodes inside the cell,
                                            // so any markup in it is flattened to plain text.
                                            colLabel.Text = (colDetail.Value);

                                            colStack.Children.Add(colLabel);
                                            // Grid.Children.Add takes the column before the row.
                                            reportGrid.Children.Add(colStack, col, row);
                                            col++;
                                        }
                                    }
                                    // The row count advances only on tr elements, so row 0 is the
                                    // first tr of this table.
                                    row++;
                                }
                            }
                            mainPanel.Children.Add(reportGrid);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds a fixed XHTML document string that has only a head and title and holds no report
        /// data.
        /// </summary>
        string GetHtmlShell()
        {
            string szHTML = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
                          "<html xmlns=\"http://www.w3.org/1999/xhtml\" >" +
                          "<head>" +
                          "    <title>Timesheet Report</title>" +
                          "</head>" +
                      "</html>";
            return szHTML;
        }
        #endregion
    }
}
