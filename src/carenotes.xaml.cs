/*
 * Shows a care-evaluation form for one client and either sends the filled answers to the server or
 * queues them while offline. Control runs as a chain of server callbacks: construction requests
 * the evaluation list, HandleReturn fills the evaluation picker, the picker's selection change
 * requests the item set, HandleGeneral builds one grid per item and then requests care plans, and
 * HandlePlan stores them. Save later reads the answers back out of the built grids by position, so
 * it relies on items and mainPanel staying in step, and on szPlans if they have arrived. The last
 * chosen evaluation id and any queued offline saves are kept in Application.Current.Properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using Rg.Plugins.Popup.Extensions;


namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carenotes : ContentPage
    {
        /// <summary>
        /// When true, Save appends the request to a stored queue instead of calling the server.
        /// </summary>
        bool m_bOffline;
        /// <summary>
        /// Rows from the evaluation list. Column 0 is the display name and column 1 the evaluation
        /// id; the optional flag columns 3, 5, 6 and 7 are read in
        /// cbEvaluations_SelectedIndexChanged. A picker index equals the row index because names
        /// are added in row order.
        /// </summary>
        string[][] szEvaluationsRows;
        /// <summary>
        /// Care-plan rows set by HandlePlan. Save reads only columns 3 and 4 of the first row, and
        /// this stays null until the plan request returns.
        /// </summary>
        string[][] szPlans;
        public string notestaken;
        /// <summary>
        /// Set from column 6 of the selected row. When true, HandleGeneral does not preselect the
        /// last chosen option.
        /// </summary>
        bool bClearDD;
        /// <summary>
        /// Set from column 7 of the selected row. When true, editors start empty instead of holding
        /// the last answer.
        /// </summary>
        bool bClearText;
        /// <summary>
        /// False while HandleGeneral rebuilds the form, so pickers preselected during the build do
        /// not raise the alarm prompt in DropOpts_SelectedIndexChanged. It becomes true once the
        /// build finishes.
        /// </summary>
        bool init;

        string m_szID = "";
        /// <summary>
        /// Evaluation id to lock the page to. When it is non-empty and found, the picker is hidden
        /// and a label shows the evaluation name.
        /// </summary>
        string m_szEval = "";
        /// <summary>
        /// One question of an evaluation, parsed from an ITEM element in HandleGeneral.
        /// </summary>
        class insp
       {
            /// <summary>
            /// Filled only for items shown as a Picker, with one entry per picker item in the same
            /// order, so a picker's SelectedIndex indexes this list. Button rows leave it empty.
            /// </summary>
            public List<opts> options;
            /// <summary>
            /// Position of this item's Grid in mainPanel.Children. Save and
            /// DropOpts_SelectedIndexChanged find the grid by counting children up to this value,
            /// and it is set only for items of the selected evaluation.
            /// </summary>
            public int myID;
        public string description = "";
            /// <summary>
            /// LASTSELECTION value, used either as the option to preselect or as the editor's
            /// starting text.
            /// </summary>
            public string lastOption = "";
            /// <summary>
            /// "1" makes the item a choice list; any other value gives a free-text Editor.
            /// </summary>
            public string dropDown = "";
            public string selectedOption = "";
            public string id = "";
            public string evalid = "";
        }
        /// <summary>
        /// Every ITEM from the last HandleGeneral response, including items of other evaluations;
        /// Save filters them by evalid.
        /// </summary>
        List<insp> items = new List<insp>();


        public carenotes(string szID, string szSite, bool bOffline)
        {
            carenotesIn(szID, szSite, bOffline, "");

        }

        /// <summary>
        /// Opens the page fixed on the evaluation whose id is szEval.
        /// </summary>
        public carenotes(string szID, string szSite, bool bOffline, string szEval)
        {
            carenotesIn(szID, szSite, bOffline, szEval);

        }

        /// <summary>
        /// Shared by both constructors. The date and time pickers and their label twins all start
        /// at the current time, and the evaluation chosen later decides which pair is shown. The
        /// server call at the end starts the load chain that ends in HandleGeneral.
        /// </summary>
        public void carenotesIn(string szID, string szSite, bool bOffline, string szEval)
        {
            m_bOffline = bOffline;
            InitializeComponent();
            BrandPage();
            m_szID = szID;
            m_szEval = szEval;
            lblSite.Text = szSite;
            DateTime calNow = DateTime.Now;
            DateFrom.Date = calNow;


            // Seconds are kept here, but Save sends only hours and minutes, with the seconds
            // written as ":00".
            FromTime.Time = new TimeSpan(calNow.Hour, calNow.Minute, calNow.Second);
            lblDateFrom.Text = calNow.ToString("dd/MM/yyyy");
            lblFromTime.Text = calNow.ToString("HH:mm");
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            App.mp.CallServerFunctionRetry(this, "HCAndroidEvaluations?nID=" + szID, false, HandleReturn, HandleFail, true);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.Transparent;
            btnSaveComments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Shared failure callback for every request on this page. It shows an alert and returns
        /// true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }


        /// <summary>
        /// Fills the evaluation picker. A non-empty m_szEval matching a row id wins and hides the
        /// picker; failing that, the id stored under "Evaluations" at the last visit is used;
        /// failing that, the first row. Each SelectedIndex assignment raises
        /// cbEvaluations_SelectedIndexChanged, which loads the items. Example: ids "4", "7" and "9"
        /// with "7" stored and an empty m_szEval select index 1.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szEvaluationsRows = App.mp.getReturnedRows(szIn);
                int nCount = 0;
                string szHold = "";
                if (Application.Current.Properties.ContainsKey("Evaluations"))
                {
                    szHold = Application.Current.Properties["Evaluations"] as string;
                }

                lblEval.IsVisible = false;
                foreach (var szNext in szEvaluationsRows)
                {
                    cbEvaluations.Items.Add(szNext[0]);
                    if(m_szEval == szNext[1] && m_szEval != "")
                    {
                        cbEvaluations.SelectedIndex = nCount;
                        cbEvaluations.IsVisible = false;
                        lblEval.Text = szNext[0];
                        lblEval.IsVisible = true;
                    }else if(m_szEval == "" && szHold == szNext[1])
                    {
                        cbEvaluations.SelectedIndex = nCount;
                    }
                    nCount++;
                }
                // Falls back to the first evaluation when nothing matched, which includes a
                // non-empty m_szEval found in no row.
                if(cbEvaluations.Items.Count > 0  && cbEvaluations.SelectedIndex < 0)
                {
                    cbEvaluations.SelectedIndex = 0;
                }               
            }
            return true;
        }


        private void Back_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// For one specific customer code, Save runs only through a PasswordPopup that is handed
        /// Save as its callback together with an empty comment. Otherwise Save runs at once.
        /// </summary>
        private async void Save_Tapped(object sender, System.EventArgs e)
        {
            if (App.m_szCustomer == "CysaVik")
            {
                await Navigation.PushPopupAsync(new PasswordPopup(Save, ""), true);
            }
            else
            {
                Save("");
            }
        }

        void SaveComments_Tapped(System.Object sender, System.EventArgs e)
        {
            // Opens the comment page and passes this page to it.
            Navigation.PushAsync(new carecomments(this));
        }

        /// <summary>
        /// Routes through the same optional password step as Save_Tapped, but carries the comment
        /// text into Save.
        /// </summary>
        public async void SaveComments(string szComments)
        {
            if (App.m_szCustomer == "CysaVik")
            {
                await Navigation.PushPopupAsync(new PasswordPopup(Save, szComments), true);
            }
            else
            {
                Save(szComments);
            }
        }


        /// <summary>
        /// Collects the answers for the selected evaluation, builds the
        /// HCAndroidSaveEvalCommentDate query, and either queues it offline or sends it. Every path
        /// returns true.
        /// </summary>
        public bool Save(string szComments)
        {
            // With no evaluation loaded (its request failed or returned none) there is nothing to save.
            if (szEvaluationsRows == null || cbEvaluations.SelectedIndex < 0)
                return true;
            // Each item adds four encrypted fields, joined by ":::" and ended by ";;;":
            // description, answer, item id and note.
            string szSave = "";

            foreach (insp ins in items)
            {
                // Skips items of other evaluations that are still held in items.
                if(ins.evalid == szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                {
                    string szAns = "";
                    string szNote = "";
                    int nCount = 0;
                    // nCount walks mainPanel in order until it reaches the Grid whose position
                    // equals ins.myID. The answer comes from whichever Editor, Picker or button row
                    // that Grid holds, and the last one found wins.
                    foreach (View v in mainPanel.Children)
                        {
                            // nCount counts every child, not only grids. It still lines up with
                            // myID because HandleGeneral puts nothing but item grids into
                            // mainPanel.
                            if (v.GetType() == typeof(Grid) && nCount == ins.myID)
                            {
                                Grid myGrid = (Grid)v;
                                foreach (View gv in myGrid.Children)
                                {
                                    if (gv.GetType() == typeof(StackLayout))
                                    {
                                        foreach (View av in ((StackLayout)gv).Children)
                                        {
                                            if (av.GetType() == typeof(Editor))
                                            {
                                                Editor myEntry = (Editor)av;
                                                szAns = myEntry.Text;
                                            }
                                            if (av.GetType() == typeof(Picker))
                                            {
                                                Picker myPicker = (Picker)av;
                                                // The stored answer is the picker's text, so an
                                                // alarmed option keeps its trailing "*".
                                                szAns = (string)myPicker.SelectedItem;
                                                // Note text is taken only when the chosen option was
                                                // marked RELEVANT. The bounds checks cover an
                                                // unselected picker (index -1) and an options list
                                                // shorter than the picker.
                                                if (ins.options.Count > myPicker.SelectedIndex && myPicker.SelectedIndex != -1 && ins.options[myPicker.SelectedIndex].note)
                                                {
                                                    szNote = ins.options[myPicker.SelectedIndex].notes;
                                                }
                                            }
                                        if (av.GetType() == typeof(Grid))
                                        {                                        
                                        foreach (View gav in ((Grid)av).Children)
                                        {
                                            if (gav.GetType() == typeof(Button))
                                            {
                                                Button mb = (Button)gav;
                                                // Button_Clicked turns every sibling white and
                                                // colours the picked button, so the non-white button
                                                // is the answer. With no button picked, szAns stays
                                                // empty.
                                                if (mb.BackgroundColor != Color.White)
                                                {
                                                    szAns = mb.Text;
                                                }
                                            }
                                        }
                                        }
                                    }
                                    }
                                }
                            }
                            nCount++;
                        }
                        szSave += (App.Encrypt(ins.description) + ":::" + App.Encrypt(szAns) + ":::" + App.Encrypt(ins.id) + ":::" + App.Encrypt(szNote) + ";;;");    
                }
            }

            // The plan id is "0" unless column 4 of the first plan row is not "0", in which case
            // that row's column 3 is used. The loop body always breaks, so only row 0 is read.
            // Example: a first row with "12" in column 3 and "1" in column 4 gives "12"; with "0"
            // in column 4 it gives "0".
            string szPlanID = "0";
            int nP = 0;
            while (szPlans != null && nP < szPlans.Length)
            {
                if (szPlans[nP][4] == "0")
                    break;
                szPlanID = szPlans[nP][3];
                break;
            }


            // Two times are sent. actualtime is the device clock at the moment of saving;
            // phonetime (res) is the date and time the user picked, in the form "yyyy-MM-dd
            // 09:07:00" with the seconds fixed at 00.
            var actualtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var res = DateFrom.Date.ToString("yyyy-MM-dd ") + FromTime.Time.Hours.ToString("D2") + ":" + FromTime.Time.Minutes.ToString("D2") + ":00";
            var szReg = "HCAndroidSaveEvalCommentDate?phonetime=" + res + "&nNameID=" + m_szID + "&name=" + App.Encrypt(App.mp.m_szLastUser) + "&nEvalID=" + szEvaluationsRows[cbEvaluations.SelectedIndex][1] + "&eval=" + App.Encrypt(szEvaluationsRows[cbEvaluations.SelectedIndex][0]) + "&nOptID=" + "0" + "&EvalItems=" + szSave + "&nPlanID=" + szPlanID + "&szComment=" + App.Encrypt(szComments) + "&actualtime=" + actualtime;
            // Offline requests are appended to the "SaveEvaluations" property, each followed by
            // "%%%", so several saves build up into one string for later sending.
            if (m_bOffline)
            {
                string szHold = "";
                if (Application.Current.Properties.ContainsKey("SaveEvaluations"))
                {
                    szHold = Application.Current.Properties["SaveEvaluations"] as string;
                }
                szHold += szReg + "%%%";
                Application.Current.Properties["SaveEvaluations"] = szHold;
                DisplayAlert("Evaluations", "Off-line Evaluations Saved", "OK");
            }
            else
            {
                // HandleSave handles the reply.
                App.mp.CallServerFunctionRetry(this, szReg, false, HandleSave, HandleFail, true);
            }
            return true;
        }

       
        /// <summary>
        /// Reacts to a new evaluation choice: it sets per-evaluation UI flags from optional row
        /// columns, remembers the id, then requests the filled items. A row too short for a column
        /// leaves that column's default: date and time pickers shown, comments button shown,
        /// nothing cleared.
        /// </summary>
        void cbEvaluations_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            if (szEvaluationsRows != null && szEvaluationsRows.Length != 0 && cbEvaluations.SelectedIndex >=0)
            {
                DateFrom.IsVisible = true;
                FromTime.IsVisible = true;
                lblDateFrom.IsVisible = false;
                lblFromTime.IsVisible = false;
                btnSaveComments.IsVisible = true;
                bClearDD = false;
                bClearText = false;
                // When column 3 is "0", read-only labels replace the date and time pickers. Save
                // still reads DateFrom and FromTime, which keep their starting values.
                if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 4 && szEvaluationsRows[cbEvaluations.SelectedIndex][3] == "0")
                {
                    DateFrom.IsVisible = false;
                    FromTime.IsVisible = false;
                    lblDateFrom.IsVisible = true;
                    lblFromTime.IsVisible = true;
                }
                // The comments button shows only when column 5 is "1".
                if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 6 && szEvaluationsRows[cbEvaluations.SelectedIndex][5] != "1")
                {
                    btnSaveComments.IsVisible = false;
                }
                if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 8)
                {
                    if (szEvaluationsRows[cbEvaluations.SelectedIndex][6] == "1")
                    {
                        bClearDD = true;
                    }
                    if (szEvaluationsRows[cbEvaluations.SelectedIndex][7] == "1")
                    {
                        bClearText = true;
                    }
                }
                // The last-entry label is hidden only when both choice and text answers start
                // cleared, since then no previous answer is shown.
                if(bClearDD && bClearText)
                {
                    lblLast.IsVisible = false;
                }
                else
                {
                    lblLast.IsVisible = true;
                }
                // Stored so that HandleReturn reselects this evaluation the next time the page
                // opens without a fixed evaluation.
                Application.Current.Properties["Evaluations"] = szEvaluationsRows[cbEvaluations.SelectedIndex][1];
                App.mp.CallServerFunctionRetry(this, "HCEvaluationsItemsFilled?nID=" + m_szID + "&nEvalID=" + szEvaluationsRows[cbEvaluations.SelectedIndex][1], false, HandleGeneral, HandleFail, true);
            }
        }

        /// <summary>
        /// Judges the server reply by its first two characters. "OK" shows success and leaves the
        /// page; any other reply of two or more characters reports failure; a null or shorter reply
        /// shows nothing. The items request is then repeated, so the form reloads with the latest
        /// saved values.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if (szIn != null && szIn.Length >= 2)
            {
                if (szIn.Substring(0, 2) == "OK")
                {
                    DisplayAlert("Save", "Record successfully saved", "Close");
                    Navigation.PopAsync();
                }
                else
                {
                    DisplayAlert("Communications Problem", "Record was not saved", "Close");
                }
            }

            if (szEvaluationsRows != null && szEvaluationsRows.Length != 0 && cbEvaluations.SelectedIndex >= 0)
            {
                App.mp.CallServerFunctionRetry(this, "HCEvaluationsItemsFilled?nID=" + m_szID + "&nEvalID=" + szEvaluationsRows[cbEvaluations.SelectedIndex][1], false, HandleGeneral, HandleFail, true);
            }
            return true;
        }

        /// <summary>
        /// Makes the tapped button the only coloured one in its row grid, which is how Save detects
        /// the choice. A label ending in "*" marks an alarmed option and raises a reminder.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            foreach (View v in ((Grid)((Button)sender).Parent).Children)
                    {
                        if (v.GetType() == typeof(Button))
                        {
                            ((Button)v).BackgroundColor = Color.White;
                        }
                    }
            ((Button)sender).BackgroundColor = Color.FromHex(App.mp.m_szColour);
            if (((Button)sender).Text.Length >0 && ((Button)sender).Text.Substring(((Button)sender).Text.Length -1, 1) == "*")
            {
                DisplayAlert("Alarm","You have picked an alarmed answer you must explain this in the notes section","Close");               
            }
        }


        /// <summary>
        /// Rebuilds the form from the item XML, then asks for the care plans of the selected
        /// evaluation. init is false during the rebuild so that preselection raises no alarm
        /// prompt.
        /// </summary>
        public bool HandleGeneral(string szIn)
        {
            init = false;
            if (szIn != null)

            {
                mainPanel.Children.Clear();
                // Anything after the closing ITEMS tag is cut off before parsing. The 8 is the
                // tag's length, so the tag itself is kept.
                var nEnd = szIn.IndexOf("</ITEMS>");
                if (nEnd != -1)
                {
                    szIn = szIn.Substring(0, nEnd + 8);
                    var calls = XDocument.Parse(szIn);
                    var sdr = calls.Descendants();
                    // The document's first descendant is its root element. Its attributes carry
                    // LASTDATE and LASTSTAFF, and its descendants include the ITEM elements and
                    // their nested OPTION elements.
                    var top = sdr.ElementAt(0);
                    IEnumerable<XNode> descendants = top.Descendants();
                    items = new List<insp>();
                    string szDate = "";
                    string szStaff = "";
                    // Counts the grids built so far and becomes each shown item's myID.
                    int nCounter = 0;
                    foreach (XElement node in descendants)
                    {
                        foreach (var attribute in top.Attributes())
                        {
                            if (attribute.Name == "LASTDATE")
                            {
                                szDate = attribute.Value;
                            }
                            if (attribute.Name == "LASTSTAFF")
                            {
                                szStaff = attribute.Value;
                            }
                        }
                        // Every ITEM is recorded in items, but only items of the selected
                        // evaluation get a grid.
                        if (node.Name == "ITEM")
                        {
                            insp ins = new insp();
                            ins.options = new List<opts>();
                            items.Add(ins);
                            foreach (var attribute in node.Attributes())
                            {
                                if (attribute.Name == "DESCRIPTION")
                                {
                                    ins.description = attribute.Value;
                                }
                                if (attribute.Name == "ID")
                                {
                                    ins.id = attribute.Value;
                                }
                            if (attribute.Name == "EVALID")
                            {
                                ins.evalid = attribute.Value;
                            }
                            if (attribute.Name == "DROPDOWN")
                                {
                                    ins.dropDown = attribute.Value;
                                }
                                if (attribute.Name == "LASTSELECTION")
                                {
                                    ins.lastOption = attribute.Value;
                                }
                            }


                        if (ins.evalid == szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                        {

                            // Row 0 holds the description label and row 1 a black StackLayout that
                            // holds the answer control.
                            Grid sl = new Grid();
                            sl.Margin = new Thickness(0);
                            sl.ColumnSpacing = 0;
                            for (int i = 0; i < 2; i++)
                            {
                                RowDefinition rd = new RowDefinition();
                                rd.Height = new GridLength(1, GridUnitType.Auto);
                                sl.RowDefinitions.Add(rd);
                            }
                            ColumnDefinition cd = new ColumnDefinition();
                            cd.Width = new GridLength(1, GridUnitType.Star);
                            sl.ColumnDefinitions.Add(cd);
                            Label lbl = new Label();
                            lbl.TextColor = Color.Black;
                            lbl.VerticalTextAlignment = TextAlignment.Center;
                            lbl.HorizontalTextAlignment = TextAlignment.Start;
                            lbl.Text = ins.description;
                            lbl.FontSize = 20;
                            lbl.Margin = new Thickness(5, 0, 5, 0);
                            sl.Children.Add(lbl, 0, 0);
                            StackLayout psl = new StackLayout();
                            psl.Margin = new Thickness(5, 0, 5, 0);
                            psl.Padding = new Thickness(0);
                            psl.BackgroundColor = Color.Black;
                            sl.Children.Add(psl, 0, 1);
                            // More than three OPTION elements give a Picker; three or fewer give a
                            // row of buttons. Example: five options make a Picker, and two options
                            // make two buttons side by side.
                            if (ins.dropDown == "1")
                            {

                                int nOptions = 0;
                                Picker p = new Picker();
                                p.BackgroundColor = Color.White;
                                p.SelectedIndexChanged += (sender2, e2) => { DropOpts_SelectedIndexChanged(sender2, e2); };
                                Grid gv = new Grid();
                                gv.Margin = new Thickness(0);
                                gv.ColumnSpacing = 0;
                                gv.HorizontalOptions = LayoutOptions.CenterAndExpand;
                                RowDefinition rd = new RowDefinition();
                                rd.Height = new GridLength(1, GridUnitType.Star);
                                gv.RowDefinitions.Add(rd);
                                for (int i = 0; i < nOptions; i++)
                                {
                                    ColumnDefinition vcd = new ColumnDefinition();
                                    if (i == 0)
                                    {
                                        vcd.Width = new GridLength(1, GridUnitType.Star);
                                    }
                                    else
                                    {
                                        vcd.Width = new GridLength(1, GridUnitType.Auto);
                                    }
                                    gv.ColumnDefinitions.Add(vcd);
                                }

                                // This first pass only counts the OPTION elements, so the choice
                                // between Picker and buttons is known before the second pass
                                // builds them.
                                foreach (var node2 in node.Descendants())
                                {
                                    if (node2.Name == "OPTIONS")
                                    {
                                        foreach (var node3 in node2.Descendants())
                                        {
                                            if (node3.Name == "OPTION")
                                            {

                                                nOptions++;
                                            }
                                        }
                                    }
                                }
                                int nOptCounter = 0;
                                foreach (var node2 in node.Descendants())
                                {
                                    if (node2.Name == "OPTIONS")
                                    {
                                        foreach (var node3 in node2.Descendants())
                                        {
                                            if (node3.Name == "OPTION")
                                            {
                                                string szDes = "";
                                                string szAlarm = "";
                                                bool bNote = false;
                                                foreach (var attribute in node3.Attributes())
                                                {
                                                    if (attribute.Name == "DESCRIPTION")
                                                    {
                                                        szDes = attribute.Value;
                                                    }
                                                    // ALARM="1" appends "*" to the shown text, which
                                                    // Button_Clicked and DropOpts_SelectedIndexChanged
                                                    // check for. RELEVANT="1" marks the option as
                                                    // needing a note.
                                                    if (attribute.Name == "ALARM" && attribute.Value == "1")
                                                    {
                                                        szAlarm = "*";
                                                    }
                                                    if(attribute.Name == "RELEVANT" && attribute.Value == "1")
                                                    {
                                                        bNote = true;
                                                    }


                                                }
                                                if (nOptions > 3)
                                                {
                                                    p.Items.Add(szDes + szAlarm);
                                                    opts opt = new opts();
                                                // The previous answer is restored only when this
                                                // option's text equals LASTSELECTION and clearing is
                                                // off. The assignment raises
                                                // DropOpts_SelectedIndexChanged while init is still
                                                // false.
                                                if(ins.lastOption == szDes && szDes != "" && bClearDD == false)
                                                    { 
                                                    p.SelectedItem = szDes + szAlarm;
                                                    }
                                                opt.note = bNote;
                                                    ins.options.Add(opt);
                                            }
                                                else
                                                {
                                                    Button mb = new Button();
                                                    mb.BackgroundColor = Color.White;
                                                if(ins.lastOption == szDes && szDes != "" && bClearDD == false)
                                                    {
                                                    mb.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                                                    }

                                                
                                                mb.Text = szDes + szAlarm;
                                                    mb.HorizontalOptions = LayoutOptions.FillAndExpand;
                                                    mb.WidthRequest = 1000;
                                                    mb.BorderWidth = 1;
                                                    mb.BorderColor = Color.Black;
                                                    mb.Clicked += new EventHandler(Button_Clicked);
                                                    // Each button goes in its own column of gv's single
                                                    // row, in option order.
                                                    gv.Children.Add(mb, nOptCounter, 0);

                                                    nOptCounter++;

                                                }

                                            }
                                        }

                                    }
                                }
                                if (nOptions > 3)
                                {
                                    psl.Children.Add(p);
                                }
                                else
                                {
                                    psl.Children.Add(gv);
                                }
                            }
                            else
                            {
                                // For a free-text item, the editor starts with the last answer
                                // unless bClearText is set.
                                Editor e = new Editor();
                                if (bClearText)
                                {
                                    e.Text = "";
                                }
                                else
                                {
                                    e.Text = ins.lastOption;
                                }
                                e.HeightRequest = 100;
                                e.BackgroundColor = Color.White;
                                psl.Children.Add(e);


                            }

                            mainPanel.Children.Add(sl);
                            // Grids are added in the same sequence that nCounter counts, so myID
                            // is this grid's index in mainPanel.
                            ins.myID = nCounter;
                            nCounter++;
                        }
                        }

                    }
                    lblLast.Text = szDate + " - " + szStaff;

                }

           
            }
            // The evaluation name is sent as szProblem (escaped for the query string) with every
            // '/' swapped for '_'. For example, "Mobility/Falls" becomes "Mobility_Falls".
            string szEvalLink = "";
            for (int j = 0; j < szEvaluationsRows[cbEvaluations.SelectedIndex][0].Length; j++)
            {
                if (szEvaluationsRows[cbEvaluations.SelectedIndex][0][j] == '/')
                {
                    szEvalLink += "_";

                }
                else
                {
                    szEvalLink += szEvaluationsRows[cbEvaluations.SelectedIndex][0][j].ToString();

                }
            }
            // The plan request is sent even when szIn was null, using the selected evaluation's
            // name.
            App.mp.CallServerFunctionRetry(this, "AndroidCarePlans?nID=" + m_szID + "&szProblem=" + Uri.EscapeDataString(szEvalLink), false, HandlePlan, HandleFail, true);
            init = true;
            return true;
        }

        /// <summary>
        /// Runs when a Picker changes. For the item whose answer StackLayout is the picker's
        /// parent, it opens the comment page for the chosen option if that option is marked
        /// RELEVANT. After the build (init true), an alarmed choice raises the same reminder as
        /// Button_Clicked.
        /// </summary>
        void DropOpts_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            View currView = (View)sender;
            string szSave = "";

            foreach (insp ins in items)
            {
                if (ins.evalid == szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                {
                    string szAns = "";
                    int nCount = 0;
                    foreach (View v in mainPanel.Children)
                    {
                        if (v.GetType() == typeof(Grid) && nCount == ins.myID)
                        {
                            Grid myGrid = (Grid)v;
                            foreach (View gv in myGrid.Children)
                            {
                                // gv is compared with the picker's parent, which is the answer
                                // StackLayout built in HandleGeneral.
                                if (gv == currView.Parent)
                                {
                                    if (currView.GetType() == typeof(Picker))
                                    {
                                        Picker myPicker = (Picker)currView;
                                        if (ins.options.Count > myPicker.SelectedIndex && ins.options[myPicker.SelectedIndex].note)
                                        {
                                            Navigation.PushAsync(new carecomments(ins.options[myPicker.SelectedIndex]));
                                        }
                        }
                    }
                            }
                        }
                            nCount++;
                        }
                        szSave += (App.Encrypt(ins.description) + ":::" + App.Encrypt(szAns) + ":::" + App.Encrypt(ins.id) + ";;;");
                    }
                }

            if (init)
            {
                Picker p = (Picker)sender;
                string szP = (string)p.SelectedItem;
                if (szP.Length > 0 && szP.Substring(szP.Length - 1, 1) == "*")
                {
                    DisplayAlert("Alarm", "You have picked an alarmed answer you must explain this in the notes section", "Close");
                }
            }
        }
        /// <summary>
        /// Stores the care-plan rows for Save. A null reply leaves the earlier rows in place.
        /// </summary>
        public bool HandlePlan(string szIn)

        {

            if (szIn != null)

            {
                szPlans = App.mp.getReturnedRows(szIn);
            }
            return true;
        }
    }


}
