/*
 * Shows the life story questions for one record, fetched from the server, and posts the edited
 * answers back. The constructor sends the fetch request, and HandleReturn later fills slQuestions
 * with one heading and two-column grid per category. Each answer Entry carries its row's id in
 * ClassId, which lets Save_Tapped copy edited text back into szLifeStoryRows. Save_Tapped then
 * encodes those rows into one request that is either sent to the server or queued in application
 * properties.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class lifestorysections : ContentPage
    {
        private bool m_bOffline = false;
        /// <summary>
        /// Rows parsed from the server reply, kept so that Save_Tapped can update and resend them.
        /// It stays null until HandleReturn runs with a non-null reply.
        /// </summary>
        private string[][] szLifeStoryRows;
        private string m_szID = "";
        private string m_szItemID = "";
        private string m_szSite = "";
        private string m_szItem = "";

        public lifestorysections(string szID, string szSite, string szItemID, string szItem)
        {
            InitializeComponent();
            m_szID = szID; m_szItemID = szItemID; m_szSite = szSite; m_szItem = szItem;
            lblServiceUser.Text = m_szSite + " - " + m_szItem;
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            App.mp.CallServerFunctionRetry(this, "AndroidSocialCareClientSections?nID=" + szID + "&nItemID=" + szItemID,
                                        false, HandleReturn, HandleFail, true);
            // This runs straight after the request is issued, so the Save button is disabled
            // before any reply arrives.
            if (login.UserRows[0].SocialCare < 2)
            {
                btnSave.IsEnabled = false;
            }
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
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
                // Start value that any parsed update date will exceed. The test further down only
                // shows a date later than 1971.
                DateTime dLastUpdateDate = new DateTime(1900, 01, 01);
                szLifeStoryRows = App.mp.getReturnedRows(szIn);
                string szLastQCat = "";
                Grid g = new Grid();
                int nRow = 0;

                foreach (string[] szRow in szLifeStoryRows)
                {
                    // A new heading and grid start only when the category changes from the
                    // previous row, so rows must arrive grouped by category. For categories A, A,
                    // B, A, three grids are built, and the second A gets its own heading.
                    if (szLastQCat != szRow[1])
                    {
                        Label lblSection = new Label();
                        lblSection.TextColor = Color.Black;
                        lblSection.Text = szRow[1];
                        slQuestions.Children.Add(lblSection);

                        g = new Grid();
                        g.HorizontalOptions = LayoutOptions.FillAndExpand;

                        RowDefinition rd = new RowDefinition();
                        g.RowDefinitions.Add(rd);


                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new GridLength(1, GridUnitType.Star);
                        g.ColumnDefinitions.Add(cd);

                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1, GridUnitType.Star);
                        g.ColumnDefinitions.Add(cd);
                        slQuestions.Children.Add(g);

                        // Row numbering restarts in each category grid.
                        nRow = 0;
                    }
                    Label lblQuestion = new Label();
                    lblQuestion.TextColor = Color.Black;
                    lblQuestion.Text = szRow[4];
                    g.Children.Add(lblQuestion, 0, nRow);

                    // Rows with type "1000" show their answer column decoded as a base64 image and
                    // get no Entry. Save_Tapped therefore never changes them.
                    if (szRow[2] == "1000")
                    {
                        try
                        {
                            Xamarin.Forms.Image imgLifeStory = new Xamarin.Forms.Image();
                            // Invalid base64 is caught and ignored, so the question keeps an empty
                            // answer cell.
                            byte[] imgBytes = Convert.FromBase64String(szRow[5]);
                            imgLifeStory.Source = ImageSource.FromStream(() => new MemoryStream(imgBytes));
                            g.Children.Add(imgLifeStory, 1, nRow);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        Entry entAnswer = new Entry();
                        entAnswer.Text = szRow[5];
                        // Save_Tapped uses this id to match the Entry back to its data row.
                        entAnswer.ClassId = szRow[3];
                        g.Children.Add(entAnswer, 1, nRow);
                    }
                    szLastQCat = szRow[1];

                    // Only values longer than two characters are parsed. Unparsable dates are
                    // ignored, and the newest valid one wins.
                    if (szRow[7].Length > 2)
                    {
                        try
                        {
                            DateTime dt = DateTime.Parse(szRow[7]);
                            if (dt > dLastUpdateDate)
                            {
                                dLastUpdateDate = dt;
                            }
                        }
                        catch
                        {
                        }
                    }
                    nRow++;
                }
                if (dLastUpdateDate > new DateTime(1971, 1, 1))
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem + " - " + dLastUpdateDate.ToString("dd/MM/yyyy HH:mm");
                }
                else
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem;
                }
            }
            return true;
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Looks only at the first two characters. A reply starting "OK" shows success, any other
        /// reply of two or more characters shows failure, and null or shorter replies show nothing.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if (szIn != null && szIn.Length >= 2)
            {
                if (szIn.Substring(0,2) == "OK")
                {
                    DisplayAlert("Life Story", "Life Story successfully downloaded", "Close");
                }
                else
                {
                    DisplayAlert("Communications Problem", "Life Story download failed", "Close");
                }
            }
            return true;
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            string szNow = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string szToSave = "";

            // Each data row scans every Entry in every category grid. When several entries share
            // an id, the last one found wins. The edited text is written back into
            // szLifeStoryRows, so it also stays in place for later saves.
            foreach (string[] szRow in szLifeStoryRows ?? new string[0][])
            {
                foreach (View vw in slQuestions.Children)
                {
                    if (vw.GetType() == typeof(Grid))
                    {
                        foreach (View qvw in ((Grid)vw).Children)
                        {
                            if (qvw.GetType() == typeof(Entry) && ((Entry)qvw).ClassId == szRow[3])
                            {
                                szRow[5] = ((Entry)qvw).Text;
                            }
                        }
                    }
                }
                if (szRow[2] != "1000")
                {
                    // Each record is id, answer, user and timestamp joined by ":::" and ended by
                    // ";;;". For example, two text rows with ids 5 and 6 give
                    // "5:::Tom:::user:::szNow;;;6::::::user:::szNow;;;".
                    szToSave = szToSave + szRow[3] + ":::" + szRow[5] + ":::" + App.mp.m_szLastUser + ":::" + szNow + ";;;";
                }
            }
            string szSave = "AndroidSocialCareSave?nID=" + m_szID + "&szAnswers=" + App.Encrypt(szToSave);
            // The string is empty if no reply has arrived yet or if every row is an image row.
            if (szToSave == "")
            {
                DisplayAlert("LifeStory", "No Data to Save", "OK");
                return;
            }
            if (m_bOffline)
            {
                string szPotential = "";
                if (Application.Current.Properties.ContainsKey("SaveLifeStory")) { szPotential = Application.Current.Properties["SaveLifeStory"] as string; }
                // Queued requests are joined under "SaveLifeStory" and separated by "%%%".
                szPotential = szPotential + szSave + "%%%";
                Application.Current.Properties["SaveLifeStory"] = szPotential;
                DisplayAlert("LifeStory", "Off-line LifeStory Saved", "OK");
                return;
            }

            // The reply goes to HandleSave, and a failure shows the same server alert as a failed
            // fetch.
            App.mp.CallServerFunctionRetry(this, szSave, false, HandleSave, HandleFail, true);
        }
    }
}
