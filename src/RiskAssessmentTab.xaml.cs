/*
 * Shows one risk-assessment section as a list of rows and sends the chosen answers to the server.
 * Each row has a switch, a name, a colour-coded picker of score options and, when the section
 * enables it, a comment box. The constructor stores the section data and the earlier answers, then
 * BrandPage styles and gates the buttons. FillList then parses each section line through SplitText
 * into an AreaDisplay row and preselects any earlier answer. The cells bind to those rows, and the
 * switch, picker and entry bindings write the user's edits back into the same objects that
 * GetItems reads. Saving hands the request to App.mp.CallServerFunctionRetryOff together with
 * HandleSave and HandleSendFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;


namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentTab : ContentPage
    {
        /// <summary>
        /// Picker that also carries a bindable list of colours, one per item, so the selection
        /// handler can recolour the text to match the chosen option.
        /// </summary>
        private class MyPicker : Picker
        {
            /// <summary>
            /// Registered with a null default, so clr stays null until the ScoreColour binding
            /// supplies a list.
            /// </summary>
            public static readonly BindableProperty ColourProperty =
                BindableProperty.Create("ColourProperty", typeof(List<Color>), typeof(List<Color>), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);

            public List<Color> clr
            {
                get => (List<Color>)GetValue(ColourProperty);
                set => SetValue(ColourProperty, value);
            }

        }

        /// <summary>
        /// Row cell without a comment box: a 1:2:2 star grid holding the switch, the item name and
        /// the score picker, all bound to an AreaDisplay.
        /// </summary>
        private class CustomCell : ViewCell
        {


            Switch checkedText;
            Label nameText;
            MyPicker scoreText;

            Label ID;
            public CustomCell()
            {
                ID = new Label();
                ID.TextColor = Color.Black;
                ID.SetBinding(Label.TextProperty, "ID");

                checkedText = new Switch();
                // Switch.IsToggled binds two-way by default, so toggling writes back to
                // AreaDisplay.Checked, which decides whether GetItems includes the row.
                checkedText.SetBinding(Switch.IsToggledProperty, "Checked");
                nameText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = 20.0 };
                nameText.SetBinding(Label.TextProperty, "Name");

                scoreText = new MyPicker();
                scoreText.TextColor = Color.Black;
                scoreText.BackgroundColor = Color.White;
                scoreText.FontSize = 20.0;
                scoreText.SetBinding(Picker.ItemsSourceProperty, "Score");
                scoreText.SetBinding(MyPicker.ColourProperty, "ScoreColour");
                // SelectedIndex also binds two-way by default, so a new choice is written back to
                // ScoreIndex; a ScoreIndex of -1 leaves the picker blank.
                scoreText.SetBinding(Picker.SelectedIndexProperty, "ScoreIndex");
                scoreText.SelectedIndexChanged += ScoreText_SelectedIndexChanged;

                

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.Children.Add(checkedText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                grid.Children.Add(scoreText, 2, 0);
                View = grid;
            }

            private void ScoreText_SelectedIndexChanged(object sender, EventArgs e)
            {
                MyPicker p = (MyPicker)sender;
                // The range check keeps the colour lookup inside the list. SplitText fills the
                // options and colours in step, so clr has one entry per item. An index of -1
                // (nothing chosen) leaves the current colour unchanged.
                if (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count)
                {
                    p.TextColor = p.clr[p.SelectedIndex];
                }
                // Choosing from two or more options marks the row as answered. A single-option
                // row, which FillList preselects at index 0, is not switched on by that automatic
                // selection.
                if (p.Items.Count > 1)
                {
                    checkedText.IsToggled = true;
                }
            }
        }

        /// <summary>
        /// Same row as CustomCell plus a comment entry in a fourth column; FillList uses it when
        /// the section has comments enabled.
        /// </summary>
        private class CustomCellComments : ViewCell
        {

            Switch checkedText;
            Label nameText;
            MyPicker scoreText;
            Entry commentText;
            Label ID;

            public CustomCellComments()
            {
                ID = new Label();
                ID.TextColor = Color.Black;
                ID.SetBinding(Label.TextProperty, "ID");

                checkedText = new Switch();
                checkedText.SetBinding(Switch.IsToggledProperty, "Checked");
                nameText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontSize = 20.0 };
                nameText.SetBinding(Label.TextProperty, "Name");

                scoreText = new MyPicker();
                scoreText.TextColor = Color.Black;
                scoreText.BackgroundColor = Color.White;
                scoreText.FontSize = 20.0;
                scoreText.SetBinding(Picker.ItemsSourceProperty, "Score");
                scoreText.SetBinding(MyPicker.ColourProperty, "ScoreColour");
                scoreText.SetBinding(Picker.SelectedIndexProperty, "ScoreIndex");
                scoreText.SelectedIndexChanged += ScoreText_SelectedIndexChanged;

                commentText = new Entry();
                commentText.TextColor = Color.Black;
                commentText.BackgroundColor = Color.White;
                commentText.VerticalTextAlignment = TextAlignment.Center;
                commentText.HorizontalTextAlignment = TextAlignment.Start;
                commentText.FontSize = 20.0;
                // Entry text binds two-way by default, so typed text lands in AreaDisplay.Comments
                // for GetItems.
                commentText.SetBinding(Entry.TextProperty, "Comments");
                // Label.IsVisibleProperty is the shared VisualElement property, so it works on the
                // Entry and hides it when CommentVisible is false.
                commentText.SetBinding(Label.IsVisibleProperty, "CommentVisible");

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                grid.Children.Add(checkedText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                // Wrapping the white picker in a black StackLayout with one unit of padding leaves
                // a thin black edge showing around it; the comment entry gets the same treatment.
                grid.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(1.0, 1.0), BackgroundColor = Color.Black, Children = { scoreText } }, 2, 0);
                grid.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(1.0, 1.0), BackgroundColor = Color.Black, Children = { commentText } }, 3, 0);


                View = grid;
            }


            private void ScoreText_SelectedIndexChanged(object sender, EventArgs e)
            {
                MyPicker p = (MyPicker)sender;
                if (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count)
                {
                    p.TextColor = p.clr[p.SelectedIndex];
                }
                if (p.Items.Count > 1)
                {
                    checkedText.IsToggled = true;
                }
            }

        }

        /// <summary>
        /// Data behind one row. It raises no change notifications, so values flow into the cells
        /// when they are bound, and edits flow back only through the two-way control bindings.
        /// </summary>
        private class AreaDisplay
        {
            public string ID
            {
                get;
                set;
            }

            public bool Checked
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            /// <summary>
            /// Score and ScoreColour are parallel lists: the colour at an index belongs to the
            /// option at the same index.
            /// </summary>
            public List<string> Score
            {
                get;
                set;
            }
            public List<Color> ScoreColour
            {
                get;
                set;
            }
            /// <summary>
            /// -1 means no option is selected.
            /// </summary>
            public int ScoreIndex
            {
                get;
                set;
            }

            public string Comments
            {
                get;
                set;
            }

            public bool CommentVisible
            {
                get;
                set;
            }


        }

        string m_szSite = "";
        string m_szID = "";
        string m_szProblem = "";

        bool m_bOffline;
        List<AreaDisplay> areas = new List<AreaDisplay>();
        int m_risk;
        int m_nEvalID;
        /// <summary>
        /// Section data: element 0 is the page title, element 1 holds the newline-separated row
        /// lines, element 2 equal to "1" turns on comments, and element 3 is the ID given to every
        /// row.
        /// </summary>
        string[] m_szItems;
        /// <summary>
        /// Earlier answers, read from index 1 onward: [0] row ID, [1] row name, [2] saved score
        /// text, [3] saved comment.
        /// </summary>
        string[][] m_szClientItems;
        string[][] m_szAssessmentItems;

        public RiskAssessmentTab(string szID, string szSite, bool bOffline, int risk, int nEvalID, string[] szItems, string[][] szClientItems, string[][] szAssessmentItems, string szProblem)
        {
            InitializeComponent();

            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
            m_risk = risk;
            m_nEvalID = nEvalID;
            m_szItems = szItems;
            m_szProblem = szProblem;
            m_szClientItems = szClientItems;
            m_szAssessmentItems = szAssessmentItems;




            // The title comes straight from element 0 of the section data.
            Title = szItems[0];

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            FillList();
        }


        /// <summary>
        /// Applies the colours held as hex strings in App.mp to the three buttons, then decides
        /// whether the assessment button can be used.
        /// </summary>
        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAssessment.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAssessment.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

            // A risk value of 1 hides the assessment button. Otherwise it stays visible but is
            // disabled when there are no assessment items or the page is offline.
            if (m_risk == 1)
            {
                btnAssessment.IsVisible = false;
            }
            if ((m_szAssessmentItems == null)  || (m_szAssessmentItems.Length == 0))
            {
                btnAssessment.IsEnabled = false;
            }
            if (m_bOffline)
            {
                btnAssessment.IsEnabled = false;
            }
        }


        /// <summary>
        /// Parses a line such as "Stairs,Score=Low Green;High Red". The text before the first comma
        /// becomes desc. The text after the first '=' is split on ';' into options, and a trailing
        /// colour word picks each option's colour. That example gives desc "Stairs", src
        /// ["Low","High"] and clr [Green, Red].
        /// </summary>
        public void SplitText(string szIn, ref string desc, ref string score, ref List<string>src, ref List<Color>clr)
        {
            Color c = Color.Black;

            string [] x = szIn.Split(',');
            // With no comma, none of the ref outputs are touched; FillList resets desc to "" and
            // so drops the line, while src and clr keep their previous values.
            if (x.Length > 1)
            {
                desc = szIn.Substring(0, szIn.IndexOf(","));
                // Score still starts with the comma here; if there is no '=', that comma stays at
                // the front of the option text.
                score = szIn.Substring(szIn.IndexOf(","));
                if (score.IndexOf("=") > -1)
                {
                    string[] splitScore = score.Split('=');
                    if (splitScore.Length < 2)
                    {
                        score = "";
                    }
                    else
                    {
                        // Keeps only the text between the first and second '=', so anything after
                        // a second '=' is dropped.
                        score = score.Split('=')[1];
                    }
                }
                if (score.IndexOf(';') > -1)
                {
                    string[] src2 = score.Split(';');
                    string[] clr2 = score.Split(';');
                    Color[] cs = new Color[src2.Length];

                    // New lists on every call give each row its own option and colour lists
                    // instead of sharing one.
                    src = new List<string>();
                    clr = new List<Color>();

                    for (int i = 0; i < src2.Length; i++)
                    {
                        src.Add(src2[i]);
                        clr.Add(Color.Black);
                        // The last space-separated word is checked as a colour tag. Only Green,
                        // Red, Orange or Black is stripped from the option text. For example,
                        // "High Red" becomes "High" in red, while "Very high" stays as it is in
                        // black.
                        int j = src2[i].LastIndexOf(" ");
                        if (j != -1)
                        {
                            string colToFind = src2[i].Substring(j + 1, src2[i].Length - j - 1);
                            if (colToFind == "Green" || colToFind == "Red" || colToFind == "Orange" || colToFind == "Black")
                            {
                                src[i] = src2[i].Substring(0, j);
                            }
                            clr[i] = Color.Black;
                            if (colToFind == "Green")
                            {
                                clr[i] = Color.Green;
                            }
                            if (colToFind == "Red")
                            {
                                clr[i] = Color.Red;
                            }
                            if (colToFind == "Orange")
                            {
                                clr[i] = Color.Orange;
                            }
                      
                        }
                    }
                }
                else
                {
                    // A score with no ';' becomes a single option, parsed for a colour tag the
                    // same way.
                    src = new List<string>();
                    clr = new List<Color>();

                    src.Add(score);
                    clr.Add(Color.Black);
                    int j = score.LastIndexOf(" ");
                    if (j != -1)
                    {
                        string colToFind = score.Substring(j + 1, score.Length - j - 1);
                        if (colToFind == "Green" || colToFind == "Red" || colToFind == "Orange" || colToFind == "Black")
                        {
                            src[0] = score.Substring(0, j);
                        }
                        clr[0] = Color.Black;
                        if (colToFind == "Green")
                        {
                            clr[0] = Color.Green;
                        }
                        if (colToFind == "Red")
                        {
                            clr[0] = Color.Red;
                        }
                        if (colToFind == "Orange")
                        {
                            clr[0] = Color.Orange;
                        }

                    }

                }
            }
        }


        public void FillList()
        {
            List<string> src = new List<string>();
            List<Color> clr = new List<Color>();


            areas.Clear();
            if (m_szItems != null)
            {
                // Each newline-separated line of element 1 becomes at most one row.
                string[] split = m_szItems[1].Split(new char[] { '\n' });
                bool bComment = false;

                for (int i = 0; i < split.Length; i++)
                {
                    string desc = "";
                    string score = "";

                    SplitText(split[i], ref desc, ref score, ref src, ref clr);

                    AreaDisplay a = new AreaDisplay { ID = m_szItems[3], Checked = false, Name = desc, Score = src, ScoreIndex = -1, ScoreColour = clr };
                    int nIndex = 0;
                    foreach (string k in src)
                    {
                        if (m_szClientItems != null)
                        {
                            // Starting at 1 skips row 0 of the earlier answers.
                            for (int j = 1; j < m_szClientItems.Length; j++)
                            {
                                string[] clientLine = m_szClientItems[j];
                                if ((m_szItems[3] == clientLine[0]) && (desc == clientLine[1]))
                                {
                                    // This is a substring test. A later option that also matches
                                    // overwrites the earlier one, so the last contained option
                                    // wins. With options "Low" and "Very Low" and saved text "Very
                                    // Low", both match and index 1 is selected.
                                    if (clientLine[2].IndexOf(k) != -1)
                                    {
                                        a.ScoreIndex = nIndex;
                                        a.Checked = true;
                                    }

                                }
                            }
                        }
                        // A row with a single option always has it selected, whether or not an
                        // earlier answer exists.
                        if (src.Count == 1)
                        {
                            a.ScoreIndex = 0;
                        }
                        nIndex++;
                    }

                    // The comment flag comes from the section data, so it is the same for every
                    // row.
                    if (m_szItems[2] == "1")
                    {
                        a.CommentVisible = true;
                        if (m_szClientItems != null)
                        {
                            for (int j = 1; j < m_szClientItems.Length; j++)
                            {
                                string[] clientLine = m_szClientItems[j];
                                if ((m_szItems[3] == clientLine[0]) && (desc == clientLine[1]))
                                {
                                    // If several earlier answers match, the last one's comment is
                                    // used.
                                    a.Comments = clientLine[3];

                                }
                            }
                        }

                    }
                    else
                    {
                        a.CommentVisible = false;
                    }
                    // Ends as the last row's flag, which equals the section-wide flag from element
                    // 2.
                    bComment = a.CommentVisible;
                    // Lines with no comma give an empty desc and are skipped, as is a trailing
                    // blank line.
                    if (desc.Length > 0)
                    {
                        areas.Add(a);
                    }
                }
                
                // A plain List gives the list view no change notifications, so it shows the rows
                // as they are at this point.
                cbItems.ItemsSource = areas;
                DataTemplate d = new DataTemplate(typeof(CustomCell));
                if (bComment)
                {
                    d = new DataTemplate(typeof(CustomCellComments));
                }
                cbItems.ItemTemplate = d;
            }
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Reports that the server could not be reached and returns true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;

        }

        /// <summary>
        /// Only a reply starting with "OK" counts as saved and closes the page. Any other reply
        /// keeps the page open with its edits, so the user can press save again.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if ((szIn.Length >= 2) && (szIn.Substring(0, 2) == "OK"))
            {
                DisplayAlert("Review", "Record Saved Successfully", "OK");
                Navigation.PopAsync();
            }
            else
            {
                DisplayAlert("Review", "Record Not Saved - Please try again", "OK");
            }
            return true;
        }
        /// <summary>
        /// Queues the failed request in App.fds and persists it with SaveFailData before telling
        /// the user, then leaves the page. The alert is raised through App.ip rather than this
        /// page, which is popped right after.
        /// </summary>
        public bool HandleSendFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            App.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            App.ip.WriteMessage(0);
            
            Navigation.PopAsync();
            

            return true;
        }
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            string szComment = "";
            string szResult = RiskAssessments.GetItems(ref szComment);

            // Builds the save request from the record ID, the encrypted problem text, the
            // evaluation ID, the encrypted last user and the current local time. The item string
            // and comment are also passed through App.Encrypt, and m_bOffline is handed on with
            // HandleSave and HandleSendFail.
            App.mp.CallServerFunctionRetryOff(this, "AndroidRASave?nID=" + m_szID + "&CardName=" + App.Encrypt(m_szProblem) + "&CardRef=" + m_nEvalID.ToString() + "&StaffName=" + App.Encrypt(App.mp.m_szLastUser) + "&Date=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "&Items=" + App.Encrypt(szResult) + "&Comment=" + App.Encrypt(szComment), false, HandleSave, HandleSendFail, true, "SavedRecord", m_bOffline);




        }

        /// <summary>
        /// Serialises every checked row as "ID:::Name:::Score:::Comments;;;". For example, ID "7",
        /// name "Stairs", ScoreIndex 1 of ["Low","High"] and no comment give
        /// "7:::Stairs:::High:::;;;".
        /// </summary>
        public string GetItems()
        {
            string szResult = "";
            foreach (AreaDisplay x in areas)
            {
                if (x.Checked)
                {
                    szResult = szResult + x.ID + ":::";
                    szResult = szResult + x.Name + ":::";
                    if (x.ScoreIndex >= 0)
                    {
                        szResult = szResult + x.Score[x.ScoreIndex] + ":::";
                    }
                    else
                    {
                        // An unselected row gets a single space as its score, so every record
                        // keeps four fields.
                        szResult += " :::";
                    }
                    // A null Comments value concatenates as an empty string.
                    szResult = szResult + x.Comments + ";;;";
                }
            }
            return szResult;
        }

        /// <summary>
        /// Opens the assessment text page with the stored assessment items; BrandPage disables this
        /// button when they are null or empty or the page is offline.
        /// </summary>
        private void btnAssessment_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AssessmentText(m_szAssessmentItems));
        }
    }
}
