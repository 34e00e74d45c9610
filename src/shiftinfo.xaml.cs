/*
 * Shows one shift's notes and today's care tasks, and leads to clocking, care notes, care filter
 * and task action pages. The constructor requests the shift's notes, and HandleGeneral handles the
 * reply. HandleGeneral then requests the client's checks, and HandleTasks handles that reply. So
 * tasks load only after a non-null notes reply. HandleFail alerts on failure of either request,
 * and all buttons take the brand colour from App.mp.m_szColour.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class shiftinfo : ContentPage
    {
        /// <summary>
        /// Rows parsed from the checks reply, read by index: 0 is the text shown and matched
        /// against today's date, and 4, 5 and 8 are ids handed to the task page.
        /// </summary>
        private string[][] szTaskRows;
        /// <summary>
        /// Static, so it refers to whichever shiftinfo page was constructed last.
        /// </summary>
        public static shiftinfo m_this;
        /// <summary>
        /// Shift id used in the notes request and the clocking pages; it stays -1 only until the
        /// constructor sets it.
        /// </summary>
        private int m_nID = -1;
        /// <summary>
        /// Client id kept as text. It is sent in the checks request and parsed as an integer, and a
        /// value of 0 or less marks the shift as unassigned for care notes and care filter.
        /// </summary>
        private string m_szClientID="0";
        private string m_szClient = "";
        /// <summary>
        /// Call text written under the CALL DETAILS and CONTRACT headings in the notes.
        /// </summary>
        private string m_szCall = "";
  

        /// <summary>
        /// Fields are set before LatestNotes runs, because its request uses m_nID and the reply
        /// chain uses the client id and call text.
        /// </summary>
        public shiftinfo(int nID, string szClientID, string szClient, bool hideGeoClock, string call)
        {
            InitializeComponent();
            
            m_this = this;
            m_nID = nID;
            m_szClientID = szClientID;
            m_szClient = szClient;
            m_szCall = call;
        
            // When true, the geolocated clocking button is disabled; the plain clocking button is
            // left enabled.
            if (hideGeoClock)
            {
                btnClockGeo.IsEnabled = false;
            }

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            LatestNotes();
        }

      
        public void LatestNotes()
        {
            // HandleGeneral receives the reply on success and HandleFail runs on failure; the
            // boolean arguments are passed as they stand.
            App.mp.CallServerFunctionRetry(this, "MultiShiftNotes?nID=" + m_nID, false, HandleGeneral,HandleFail, true);
         
        }

        public void BrandPage()
        {
            btnClock.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClockGeo.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCareNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCareFilter.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            
        }

        public bool HandleFail(FailData fd)
        {
            // The alert is not awaited and true is returned straight away.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Clock_Tapped(object sender, EventArgs e)
        {
            // Permissions are checked again on every tap, and the result is stored in the shared
            // App.bGranted flag.
            bool s = await home.GetPermissions();
            App.bGranted = s;
            if (!App.bGranted)
            {
                await DisplayAlert("Permissions", "Camera and geolocation permissions must be granted to allow clockings", "Close");  
                return;
            }
           
            // Plain clocking passes false and empty client id and name.
            await Navigation.PushAsync(new clockings(m_nID, false, "", ""));
        }
        private async void ClockGeo_Tapped(object sender, EventArgs e)
        {
            bool s = await home.GetPermissions();
            App.bGranted = s;
            if (!App.bGranted)
            {
                await DisplayAlert("Permissions", "Camera and geolocation permissions must be granted to allow clockings", "Close");
                return;
            }
              
            // Geolocated clocking passes true with this shift's client id and name.
            await Navigation.PushAsync(new clockings(m_nID, true, m_szClientID, m_szClient));
        }

        private void CareNotes_Tapped(object sender, EventArgs e)
        {
            // The parsed service version must exceed 1012. For example, "1013" passes and "1012"
            // shows the version alert.
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1012)
            {
                // With the default "0" client id this fails, and the unassigned alert is shown.
                if (App.mp.Int32Parse(m_szClientID)>0)
                { 
                    Navigation.PushAsync(new carepage2(m_szClientID, m_szClient, false));
                } 
                else
                {
                    DisplayAlert("Unassigned", "This selection only works for a shift where a service user is selected", "Close");
                }
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        private void CareFilter_Tapped(object sender, EventArgs e)
        {
            // This needs a higher service version than care notes: "1015" passes but "1014" does
            // not.
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1014)
            {
                if (App.mp.Int32Parse(m_szClientID) > 0)
                {
                    Navigation.PushAsync(new carefilter(m_szClientID, m_szClient, false));
                }
                else
                {
                    DisplayAlert("Unassigned", "This selection only works for a shift where a service user is selected", "Close");
                }
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        /// <summary>
        /// A null reply leaves the grid untouched; true is returned in every case.
        /// </summary>
        public bool HandleTasks(string szIn)
        {
            if (szIn != null)
            {
                // Old task views are cleared first, so a repeated reply does not stack duplicate
                // labels and buttons.
                TaskGrid.Children.Clear();
                szTaskRows = App.mp.getReturnedRows(szIn);
                int nRow = 0;
                RowDefinition row0 = new RowDefinition();
                row0.Height = GridLength.Auto;
                TaskGrid.RowDefinitions.Add(row0);
                // The time is captured once, so every row is matched against the same date string
                // in dd/MM/yyyy form.
                DateTime dt = DateTime.Now;

                // The heading label stays hidden unless at least one row mentions today's date.
                taskLabel.IsVisible = false;
                foreach (string[] ar in szTaskRows)
                {
                    Label textBoxDesc = new Label();
                    textBoxDesc.Padding = 5;
                    textBoxDesc.Text = ar[0];

                    // Only rows whose text contains today's date are shown. Other rows are skipped
                    // and use no grid row.
                    if (ar[0].IndexOf(dt.ToString("dd/MM/yyyy"))!= -1)
                    {
                        taskLabel.IsVisible = true; 
                        textBoxDesc.TextColor = Color.Black;
                        textBoxDesc.FontSize = 15;
                        textBoxDesc.BackgroundColor = Color.White;
                        Grid.SetRow(textBoxDesc, nRow);
                        Grid.SetColumn(textBoxDesc, 1);
                        TaskGrid.Children.Add(textBoxDesc);

                    // The button goes in column 0 beside its label and carries the row's ids and
                    // text for Btn_Clicked, so each shown row needs at least nine fields.
                    TaskButton btn = new TaskButton();
                        btn.Padding = 5;
                        btn.Text = "Action";
                        btn.TextColor = Color.Black;
                        btn.FontSize = 15;
                        btn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                        btn.WidthRequest = 100;
                        btn.careTaskId = ar[4];
                        btn.reviewId = ar[5];
                        btn.alarmId = ar[8];
                        btn.check = ar[0];
                        btn.Clicked += Btn_Clicked;
                        Grid.SetRow(btn, nRow);
                        Grid.SetColumn(btn, 0);
                        TaskGrid.Children.Add(btn);
                        // nRow advances only for shown rows: three rows of which the first and
                        // third match fill grid rows 0 and 1.
                        nRow++;
                    }
                }
            }
            return true;
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {
            // Only TaskButtons are wired to this handler, so the cast holds for every shown task.
            TaskButton b = (TaskButton)sender;
            Navigation.PushAsync(new actioncheck(b.careTaskId,b.reviewId,b.check,b.alarmId));
        }

        /// <summary>
        /// A null notes reply ends the chain: no checks request is made and the notes stay
        /// unchanged.
        /// </summary>
        public bool HandleGeneral(string szIn)
        {
            if (szIn != null)
            {
                // The checks request is issued before the notes are rendered, and its reply goes
                // to HandleTasks.
                App.mp.CallServerFunctionRetry(this, "AndroidChecks?nID=" + m_szClientID, false, HandleTasks, HandleFail, true);

                lblNotes.Text = "";
                string[][] szRows;
                szRows = App.mp.getReturnedRows(szIn); 
                FormattedString fs = new FormattedString();

                foreach (string[] ar in szRows)
                {
                    // Rows whose first field is blank or whitespace add nothing.
                    if (ar[0].Trim() != "")
                    {
                        Span spanDate = new Span();

                        // Section headings are bold black at size 16. Time Critical Call and
                        // Cancelled get bold colours, and any other text is plain at size 12.
                        if ((ar[0].Trim() == "MEDICAL") || (ar[0].Trim() == "CALL DETAILS") || (ar[0].Trim() == "CONTRACT") || (ar[0].Trim() == "CONTACT") || (ar[0].Trim() == "SERVICE USER DETAILS") || (ar[0].Trim() == "ACCESS NOTES") || (ar[0].Trim() == "KEY SAFE NUMBER") || (ar[0].Trim() == "DOCTOR"))
                        {
                            spanDate.FontAttributes = FontAttributes.Bold;
                            spanDate.TextColor = Color.Black;
                            spanDate.FontSize = 16;
                        } 
                        else if (ar[0].Trim() == "Time Critical Call")
                        {
                            spanDate.FontAttributes = FontAttributes.Bold;
                            spanDate.TextColor = Color.HotPink;
                            spanDate.FontSize = 16;
                        }
                        else if (ar[0].Trim() == "Cancelled")
                        {
                            spanDate.FontAttributes = FontAttributes.Bold;
                            spanDate.TextColor = Color.Blue;
                            spanDate.FontSize = 16;
                        }
                        else
                        { 
                            spanDate.FontAttributes = FontAttributes.None;
                            spanDate.TextColor = Color.Black;
                            spanDate.FontSize = 12;
                        }
                        // The untrimmed text is shown, and each row ends its own line.
                        spanDate.Text = ar[0] + "\r\n";
                        fs.Spans.Add(spanDate);


                        // The CALL DETAILS heading is followed by the call text passed to the
                        // constructor.
                        if (ar[0].Trim() == "CALL DETAILS")
                        {
                            Span spanURI = new Span();
                            spanURI.FontAttributes = FontAttributes.None;
                            spanURI.TextColor = Color.Black;
                            spanURI.FontSize = 12;
                            spanURI.Text = m_szCall + "\r\n";
                            fs.Spans.Add(spanURI);
                        }

                        if (ar[0].Trim() == "CONTRACT")
                        {
                            Span spanURI = new Span();
                            spanURI.FontAttributes = FontAttributes.None;
                            spanURI.TextColor = Color.Black;
                            spanURI.FontSize = 12;
                            spanURI.Text = m_szCall + "\r\n";
                            fs.Spans.Add(spanURI);
                        }

                    }
                }

                // The label text is replaced as a whole, so the previous notes are gone even when
                // no row has text.
                lblNotes.FormattedText = fs;
            }

         
            return true;
        }
    }
}
