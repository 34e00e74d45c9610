/*
 * Loads a list of items for one ID from the server and builds one row per item. Each row has a
 * heading and a pair of "Use" / "Do not use" buttons, and the item's current setting is shown by
 * colouring one button in the brand colour. The choice is kept only in those button colours. On
 * save, the code walks the layout tree back down to read the colours and sends the ids of the
 * items marked "Use". The constructor starts the load through HandleReturn, Save_Tapped sends
 * through HandleSave, and HandleFail serves both requests.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace HomeCareLogger.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class carefilter : global::Xamarin.Forms.ContentPage {
        private bool m_bOffline;
        
        /// <summary>
        /// ID given to the constructor; it is sent as nID when loading and as nNameID when saving.
        /// </summary>
        private string m_szID = "";

        /// <summary>
        /// Parsed entries, replaced by a new list on each reply that contains "&lt;/ITEMS&gt;".
        /// </summary>
        private System.Collections.Generic.List<insp> items = new System.Collections.Generic.List<insp>();
        
        /// <summary>
        /// Attribute values of one ITEM element; any attribute missing from the element stays an
        /// empty string.
        /// </summary>
        private class insp
        {
            public string description = "";
            public string id = "";
            public string filter = "";
        }

        /// <summary>
        /// Button that carries its item's id, so Save_Tapped can tell which item a highlighted
        /// button belongs to; both buttons of a row get the same id.
        /// </summary>
        private class MyButton : Xamarin.Forms.Button
        {
            public string id;
        }

        /// <summary>
        /// BrandPage runs after InitializeComponent because it sets named controls from the XAML;
        /// szID is concatenated into the query as given.
        /// </summary>
        public carefilter (string szID, string szSite, bool bOffline){
            m_bOffline = bOffline;
            
            InitializeComponent ();
            
            BrandPage();

            m_szID = szID;
            lblSite.Text = szSite;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            App.mp.CallServerFunctionRetry(this, "HCEvaluationsFilter?nID=" + szID, false, HandleReturn, HandleFail, true);
        }

        /// <summary>
        /// Shared failure callback for both the load and the save request; it shows one fixed alert
        /// whichever call failed.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// A null reply changes nothing. Any other reply clears the panel first, so a reply without
        /// "&lt;/ITEMS&gt;" leaves the page empty.
        /// </summary>
        public bool HandleReturn(string szIn) { 
            if (szIn != null)
            {
                // remove any items
                mainPanel.Children.Clear();

                // chop off anything after 
                int i = szIn.IndexOf("</ITEMS>");

                if (i != -1)
                {
                    // Adding 8, the length of "</ITEMS>", keeps the closing tag and drops whatever
                    // follows it. For example, "<ITEMS>…</ITEMS>trailer" is cut just after the
                    // '>'. Malformed XML makes Parse throw here; it is not caught in this method.
                    szIn = szIn.Substring(0, i + 8);

                    var r = System.Xml.Linq.XDocument.Parse(szIn);

                    var ds = r.Descendants();

                    // Element 0 of the document's descendants is the root element, so descs is
                    // every element below the root at any depth.
                    var itm = ds.ElementAt(0);

                    var descs = itm.Descendants();

                    items = new System.Collections.Generic.List<insp>();

                    foreach (var type in descs)
                    {
                        // Only elements named exactly ITEM become rows; attribute names are
                        // matched case-sensitively.
                        if (type.Name == "ITEM")
                        {
                            insp o = new insp();
                            items.Add(o);

                            foreach (var attribute in type.Attributes())
                            {
                                if (attribute.Name == "DESCRIPTION") o.description = attribute.Value;
                                if (attribute.Name == "ID") o.id = attribute.Value;
                                if (attribute.Name == "FILTER") o.filter = attribute.Value;
                            }

                            // create the visual controls
                            // uppermengine grid to hold everything
                            var ug = new Xamarin.Forms.Grid();
                            // Two star rows give the heading and the button strip equal shares of
                            // the row's height.
                            ug.Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0);
                            ug.ColumnSpacing = 0;

                            // row definition grid for two rows
                            for (int j = 0; j < 2; j++)
                            {
                                var rd = new Xamarin.Forms.RowDefinition();
                                rd.Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star);
                                ug.RowDefinitions.Add(rd);
                            }

                            // define one column
                            var cd = new Xamarin.Forms.ColumnDefinition();
                            cd.Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star);
                            ug.ColumnDefinitions.Add(cd);

                            // label for the heading
                            var l = new Xamarin.Forms.Label();
                            l.TextColor = Xamarin.Forms.Color.Black;
                            l.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                            l.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
                            l.Text = o.description;
                            l.FontSize = 20;
                            l.Margin = new Xamarin.Forms.Thickness(5, 0, 5, 0);
                            // Heading goes in row 0; the StackLayout holding the buttons goes in
                            // row 1.
                            ug.Children.Add(l, 0, 0);

                            // stacklayout below the description to hold options
                            var s = new Xamarin.Forms.StackLayout();
                            s.Margin = new Xamarin.Forms.Thickness(5, 0, 5, 0);
                            s.Padding = 0;
                            s.BackgroundColor = Xamarin.Forms.Color.Black;
                            ug.Children.Add(s, 0, 1);

                            var cg = new Xamarin.Forms.Grid();
                            cg.Margin = new Xamarin.Forms.Thickness(0, 0, 0, 0);
                            cg.ColumnSpacing = 0;
                            cg.HorizontalOptions = Xamarin.Forms.LayoutOptions.CenterAndExpand;

                            var rdc = new Xamarin.Forms.RowDefinition();
                            rdc.Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star);
                            cg.RowDefinitions.Add(rdc);

                            var wb = new MyButton();
                            wb.BackgroundColor = Xamarin.Forms.Color.White;

                            // A filter of "1" highlights "Use" and "0" highlights "Do not use".
                            // Any other value leaves both buttons white, and Save_Tapped then
                            // sends nothing for that item.
                            if (o.filter == "1")
                            {
                                wb.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
                            }

                            wb.Text = "Use";
                            wb.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                            wb.WidthRequest = 1000;
                            wb.BorderWidth = 1;
                            wb.BorderColor = Xamarin.Forms.Color.Black;

                            // Both buttons of a row share Button_Clicked and the item id; only
                            // their Text tells them apart.
                            wb.Clicked += Button_Clicked;
                            wb.id = o.id;

                            cg.Children.Add(wb, 0, 0);

                            wb = new MyButton();
                            wb.BackgroundColor = Xamarin.Forms.Color.White; 
                            if (o.filter == "0")
                            {
                                wb.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
                            }

                            wb.Text = "Do not use";
                            wb.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                            wb.WidthRequest = 1000;
                            wb.BorderWidth = 1;
                            wb.BorderColor = Xamarin.Forms.Color.Black;

                            wb.Clicked += Button_Clicked;
                            wb.id = o.id;

                            // Placed in column 1 of the same inner grid as "Use", which makes them
                            // siblings for Button_Clicked and Save_Tapped.
                            cg.Children.Add(wb, 1, 0);

                            // Nesting is mainPanel → item Grid → StackLayout → button Grid →
                            // MyButton. Save_Tapped relies on exactly this shape.
                            s.Children.Add(cg);                           
                            // give the item grid to the main panel
                            mainPanel.Children.Add(ug);
                        }
                    }
                }
            }
            return true;
        }

        private void Button_Clicked(object sender, EventArgs e) 
        {
            // The sender's parent is the two-button grid. Resetting every MyButton in it to white,
            // then colouring the sender, makes the pair act as a single choice.
            foreach (var item in ((Xamarin.Forms.Grid)((Xamarin.Forms.Button)sender).Parent).Children)
            {
                if (item.GetType() == typeof(MyButton))
                {
                    ((MyButton)item).BackgroundColor = Xamarin.Forms.Color.White;
                }
            }

            ((Xamarin.Forms.Button)sender).BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);

            // show warning
            if (((MyButton)sender).Text.Length > 0)
            {
                // The length check keeps Substring from failing on empty text. A label ending in
                // "*" raises the alarm alert after the colour change.
                if (((MyButton)sender).Text.Substring(((MyButton)sender).Text.Length - 1, 1) == "*")
                {
                    DisplayAlert("Alarm", "You have picked an alarmed answer you must explain this in the notes section", "Close");
                }
            }
        }
       
        /// <summary>
        /// Sets the company name from App.mp and gives the save and back buttons transparent
        /// backgrounds.
        /// </summary>
        public void BrandPage (){
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.Transparent;
            btnBack.BackgroundColor = Color.Transparent;
        }

        private void Back_Tapped(object sender, EventArgs e) {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The result is a comma-separated list of ids, each followed by a comma. For example,
        /// items 12 and 15 set to "Use" give "12,15,", and with none set it is "".
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e) {
            // uppermost object is the stacklayout inside the scrollview 
            // get all the children which are a grid we need to iteratre through the grids
            string filter = "";

            foreach (var outer1 in mainPanel.Children)
            {
                // The checks use exact types rather than "is", so subclasses of Grid or
                // StackLayout would be skipped.
                if (outer1.GetType() == typeof(Xamarin.Forms.Grid))
                {
                    var g = (Xamarin.Forms.Grid)outer1;

                    foreach (var outer2 in g.Children)
                    {
                        // look for the stacklayout
                        if (outer2.GetType() == typeof(Xamarin.Forms.StackLayout))
                        {
                            // iterate through its children which are grids 
                            foreach (var outer3 in ((Xamarin.Forms.StackLayout)outer2).Children)
                            {
                                if (outer3.GetType() == typeof(Xamarin.Forms.Grid))
                                {
                                    // iterate through children which are buttons
                                    foreach (var outer4 in ((Xamarin.Forms.Grid)outer3).Children)
                                    {
                                        if (outer4.GetType() == typeof(MyButton))
                                        {
                                            var b = (MyButton)outer4;

                                            if (b.Text == "Use")
                                            {
                                                // Any non-white "Use" button counts as selected,
                                                // whichever colour it has; "Do not use" buttons are
                                                // never read.
                                                if (((Xamarin.Forms.Button)b).BackgroundColor != Xamarin.Forms.Color.White)
                                                {
                                                    filter = filter + b.id + ",";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            

            // The user name and the filter list go through App.Encrypt, while m_szID is sent as it
            // stands.
            string sz = "HCSaveFilters?nNameID=" + m_szID + "&name=" + App.Encrypt(App.mp.m_szLastUser) + "&FilterItems=" + App.Encrypt(filter);

            // we will have a return
            App.mp.CallServerFunctionRetry(this, sz, false, HandleSave, HandleFail, true);
        }

        /// <summary>
        /// Only a reply starting with "OK" confirms the save and leaves the page. A different reply
        /// of two or more characters shows the failure alert, and a null or one-character reply
        /// shows nothing.
        /// </summary>
        public bool HandleSave(string szIn) { 
            if (szIn != null)
            {
                if (szIn.Length >= 2) 
                { 
                    if (szIn.Substring(0,2) == "OK") 
                    {
                        DisplayAlert("Save", "Record successfully saved", "Close");
                        // PopAsync is not awaited, so the callback returns true while the
                        // navigation is still running.
                        Navigation.PopAsync();
                    }
                    else
                    {
                        DisplayAlert("Communications Problem", "Record was not saved", "Close");
                    }
                }
            } 
            return true;
        }
    }
}
