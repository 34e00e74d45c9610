/*
 * Lets the user pick which areas from App.szAreaRows are selected, showing each as a row with a
 * label and a switch. The page seeds each switch from App.mp.selectedAreas, and every change is
 * written back to that list and saved as a ";;;"-delimited string under the "Areas" key of
 * Application.Current.Properties. Select All and Deselect All rebuild the list and the saved
 * string in one step, while a single switch change goes through CustomCell's handler. The Back
 * button refreshes the Firebase instance ID in the background and pops the page.
 */
#pragma warning disable 1591

namespace HomeCareLogger.Views {
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    
    
    /// <summary>
    /// area
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class area : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Holds the most recently constructed page; each constructor call overwrites it.
        /// </summary>
        private static area ar;
        
        public area() {
            this.InitializeComponent();
            ar = this;
            // Must come after InitializeComponent, since it sets properties on the named controls
            // that call creates.
            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);

            NavigationPage.SetHasBackButton(this, false);

            // Initialise data binding to list
            List<AreaDisplay> allAreas = new System.Collections.Generic.List<AreaDisplay>();
            var renderer = new Xamarin.Forms.DataTemplate(typeof(CustomCell));

            // With no area rows, ItemsSource is never set and the list stays empty.
            if (App.szAreaRows != null)
            {
                for (int i = 0; i < App.szAreaRows.Count; i++)
                {
                    AreaDisplay thisArea = new AreaDisplay();
                    thisArea.Name = App.szAreaRows[i];
                    thisArea.Selected = false;
                    // A row starts switched on if any saved selection has the same name, so saved
                    // names no longer in szAreaRows are simply not shown.
                    foreach (string s in App.mp.selectedAreas)
                    {
                        if (s == App.szAreaRows[i])
                        {
                            thisArea.Selected = true;
                        }
                    }

                    allAreas.Add(thisArea);
                }



                cbAreas.ItemsSource = allAreas;
                cbAreas.ItemTemplate = renderer;
            }
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            // FromHex turns the stored colour string into the Color shared by all three buttons.
            btnSelectAll.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnDeselectAll.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }


        void Back_Tapped(object sender, EventArgs e)
        {
            // Refresh FCM token
            Task.Run(() =>
            {
                var instanceID = Firebase.Iid.FirebaseInstanceId.Instance;
                instanceID.DeleteInstanceId();
                var token = instanceID.Token;
                var token2 = instanceID.GetToken("homecarelogger", "FCM");
            });

            this.Navigation.PopAsync();
        }

        void SelectAll_Tapped(object sender, EventArgs e)
        {
            // Cleared first so that adding every row again leaves exactly one entry per area.
            App.mp.selectedAreas.Clear();
            string areaStr = ";;;";

            List<AreaDisplay> allAreas = new System.Collections.Generic.List<AreaDisplay>();
            var renderer = new Xamarin.Forms.DataTemplate(typeof(CustomCell));

            if (App.szAreaRows != null)
            {
                for (int i = 0; i < App.szAreaRows.Count; i++)
                {
                    AreaDisplay thisArea = new AreaDisplay();
                    thisArea.Name = App.szAreaRows[i];
                    thisArea.Selected = true;
                    App.mp.selectedAreas.Add(App.szAreaRows[i]);
                    allAreas.Add(thisArea);
                    // The string starts and ends with the delimiter, so areas A and B give
                    // ";;;A;;;B;;;".
                    areaStr += App.szAreaRows[i] + ";;;";
                }
            }



            // A new list is assigned because AreaDisplay raises no change notification, so editing
            // the old items would not move the switches.
            cbAreas.ItemsSource = allAreas;
            cbAreas.ItemTemplate = renderer;

            Application.Current.Properties["Areas"] = areaStr;
        }

        void DeselectAll_Tapped(object sender, EventArgs e)
        {
            App.mp.selectedAreas.Clear();

            List<AreaDisplay> allAreas = new System.Collections.Generic.List<AreaDisplay>();
            var renderer = new Xamarin.Forms.DataTemplate(typeof(CustomCell));

            if (App.szAreaRows != null)
            {
                for (int i = 0; i < App.szAreaRows.Count; i++)
                {
                    AreaDisplay thisArea = new AreaDisplay();
                    thisArea.Name = App.szAreaRows[i];
                    thisArea.Selected = false;
                    allAreas.Add(thisArea);
                }
            }



            cbAreas.ItemsSource = allAreas;
            cbAreas.ItemTemplate = renderer;

            // A bare delimiter is the saved form of an empty selection.
            string areaStr = ";;;";
            Application.Current.Properties["Areas"] = areaStr;
        }

        /// <summary>
        /// Row template: a Label bound to Name and a Switch bound to Selected, whose Toggled event
        /// updates the shared selection and the saved string.
        /// </summary>
        class CustomCell : ViewCell
        {
            Label areaText;
            Switch selectedText;


            public void cbAreas_SelectionChanged(object sender, EventArgs e)
            {
                // The cast holds because this handler is only attached to the Switch's Toggled
                // event.
                ToggledEventArgs args = (ToggledEventArgs)e;
                bool newVal = args.Value;

                // A cell let go when Select All / Deselect All refill the list loses its item, which
                // turns its switch off: that is not the user's choice.
                if (BindingContext == null)
                    return;

                // Check to see if existing item
                bool bfound = true;
                // When the switch is now off, the first entry matching the label is removed and
                // bfound becomes false, which stops the add below.
                for(int i=0;i<App.mp.selectedAreas.Count;i++)
                {
                    string s = App.mp.selectedAreas[i];
                    if (s == areaText.Text)
                    {
                        if (!selectedText.IsToggled)
                        {
                            App.mp.selectedAreas.RemoveAt(i);
                            bfound = false;
                            break;
                        }
                    }
                }

                // Add item to list
                if(bfound && areaText.Text != null && areaText.Text != "" && selectedText.IsToggled)
                {
                    App.mp.selectedAreas.Add(areaText.Text);
                }

                // Save areas
                string areaStr = ";;;";
                // Rebuilds the saved string from the whole list, dropping names that are not in
                // szAreaRows. For selectedAreas [A, X, A] with rows [A, B], A is appended, X is
                // removed and i steps back, and the second A is skipped by the IndexOf check,
                // giving ";;;A;;;".
                for(int i=0;i<App.mp.selectedAreas.Count;i++)
                {
                    string s = App.mp.selectedAreas[i];
                    bool bValid = false;
                    for(int j=0;j<App.szAreaRows.Count;j++)
                    {
                        if(App.szAreaRows[j] == s)
                        {
                            bValid = true;
                        }
                    }

                    if (bValid)
                    {
                        // Wrapping the name in delimiters matches only whole names, so "North" is
                        // not taken as already present inside ";;;North East;;;".
                        if (areaStr.IndexOf(";;;" + s + ";;;") == -1)
                        {
                            areaStr += s + ";;;";
                        }
                    }
                    else
                    {
                        App.mp.selectedAreas.Remove(s);
                       // Removing shifts the later items down, so i is stepped back to revisit the
                       // item now at this index.
                       i--;
                    }
                }

                Application.Current.Properties["Areas"] = areaStr;
            }

            public CustomCell()
            {
                areaText = new Label();
                areaText.TextColor = Color.Black;
                areaText.VerticalTextAlignment = TextAlignment.Center;
                areaText.HorizontalTextAlignment = TextAlignment.Center;
                areaText.SetBinding(Label.TextProperty, "Name");

                selectedText = new Switch();
                // The handler is attached before the binding, so when a new item applies Selected
                // = true, Toggled is raised and the handler runs.
                selectedText.Toggled += new EventHandler<ToggledEventArgs>(
                     cbAreas_SelectionChanged);
                selectedText.SetBinding(Switch.IsToggledProperty, "Selected");

                Grid mainCell = new Grid();
                mainCell.RowDefinitions.Add(new RowDefinition());
                mainCell.ColumnDefinitions.Add(new ColumnDefinition());
                mainCell.ColumnDefinitions.Add(new ColumnDefinition());

                // Grid column 1 holds the switch and column 0 the label, in one row with two equal
                // columns.
                mainCell.Children.Add(selectedText, 1, 0);
                mainCell.Children.Add(areaText, 0, 0);


                View = mainCell;
            }
        }

        /// <summary>
        /// Plain item for each row. It raises no change notification, so a switch shows a new
        /// Selected value only when a fresh list is assigned.
        /// </summary>
        class AreaDisplay
        {
            public string Name
            {
                get;
                set;
            }
            public bool Selected
            {
                get;
                set;
            }
        }
    }
}
