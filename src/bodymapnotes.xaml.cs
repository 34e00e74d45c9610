/*
 * Shows the notes of one body map area with their comments, and lets the user comment on each note
 * or add a new note. The constructor asks the server for the area's comments, and
 * HandleReturnComments builds one grid row per note: the note text, its joined comments and an
 * Entry that is stored on the NoteItem. Save_Tapped later reads those entries and sends one
 * request per filled-in entry, while Add_Tapped sends the observation box as a new note. When
 * m_bOffline is set, both instead append the request to a queue string in
 * Application.Current.Properties. Server replies to both actions go to HandleSaveComment, and
 * network failures go to HandleFail.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class bodymapnotes : ContentPage
    {
        /// <summary>
        /// Sent as nID when a new note is added, unlike the area id below.
        /// </summary>
        private string m_szID = "";
        /// <summary>
        /// Area id as a string; used to fetch comments and written into each new note's payload.
        /// </summary>
        private string m_szItemID = "";
        /// <summary>
        /// When true, saves are queued in application properties instead of being sent.
        /// </summary>
        private bool m_bOffline = false;
        private string m_szSite = "";
        private string m_szItem = "";
        private bodymapobject m_bmo;

        /// <summary>
        /// Rows parsed from the comments reply; column 3 holds the note id, and columns 0 and 2
        /// form the displayed comment line.
        /// </summary>
        private string[][] szBodyMapComments = null;
        // Set by the first save reply that pops this page, so the replies to a multi-note save pop it once.
        private bool m_bPopped = false;

        public bodymapnotes(string szID, string szSite, bodymapobject bmo)
        {
            InitializeComponent();
            m_szID = szID;

            m_szSite = szSite;

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // With site "Ward A" and area "Left arm", the header reads "Ward A - Left arm".
            m_szItemID = bmo.getAreaId().ToString();
            m_szItem = bmo.getAreaName();
            lblServiceUser.Text = m_szSite + " - " + m_szItem;

            // The reply is parsed by HandleReturnComments; a failed call shows the HandleFail
            // alert.
            App.mp.CallServerFunctionRetry(this, "AndroidBodyMapCommentsFromItem?nNoteID=" + m_szItemID, false, HandleReturnComments, HandleFail, true);

            m_bmo = bmo;

            // RESTRICTION //
            if (login.UserRows[0].BodyMap < 2)
            {
                // Users whose first row has a BodyMap level below 2 can view the notes but not
                // save comments or add notes.
                btnSave.IsEnabled = false;
                btnAdd.IsEnabled = false;
            }
        }

        /// <summary>
        /// Colours come from App.mp.m_szColour as a hex string parsed by Color.FromHex.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        /// <summary>
        /// Shows the same alert whatever the FailData holds.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return (true);
        }

        public bool HandleReturnComments(string szIn)
        {
            // A null reply leaves the page without note rows.
            if (szIn != null)
            {
                szBodyMapComments = App.mp.getReturnedRows(szIn);

                DateTime utOldest = new DateTime(1900, 1, 1);
                Grid grd = new Grid();

                // Each note gets its own three-column row of equal width: note text, existing
                // comments, new comment entry.
                List<NoteItem> notes = m_bmo.getNoteItems();
                foreach(NoteItem ni in notes)
                {           
                    grd = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
                    grd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Label lbl = new Label { TextColor = Color.Black };
                    lbl.Text = ni.getNote();

                    grd.Children.Add(lbl, 0, 0);

                    Label lblComments = new Label { TextColor = Color.Black };

                    string szComments = "";

                    // Every comment row is scanned for every note; for note id 15, each row whose
                    // fourth column is "15" adds a line "col0 - col2" ending in CRLF.
                    foreach (string[] product in szBodyMapComments)
                    {
                        if (product[3] == ni.getNoteId().ToString())
                        {
                            szComments = szComments + product[0] + " - " + product[2] + "\r\n";
                        }
                    }

                    // The joined comments are also kept on the note item, not only in the label.
                    ni.setLastComment(szComments);
                    lblComments.Text = szComments;
                    grd.Children.Add(lblComments, 1, 0);

                    // A fresh empty Entry is attached to the note so Save_Tapped can read what the
                    // user typed for that note.
                    ni.edt = new Entry { Text = "" };
                    grd.Children.Add(ni.edt, 2, 0);

                    slQuestions.Children.Add(grd);


                }

                if (utOldest > new DateTime(1971, 1, 1))
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem + " - " + utOldest.ToString("dd/MM/yyyy HH:mm");
                }
                else
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem;
                }
            }
            return (true);
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Null or one-character replies do nothing; any longer reply shows an alert chosen by its
        /// "OK" prefix and then pops the page.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if (szIn != null)
            {
                // The length check keeps Substring(0, 2) from throwing on a one-character reply.
                if (szIn.Length >= 2)
                {
                    if (szIn.Substring(0, 2) == "OK")
                    {
                        DisplayAlert("Body Map", "Note successfully downloaded", "Close");
                    }
                    else
                    {
                        DisplayAlert("Communications Problem", "Body map download failed", "Close");
                    }

                    Navigation.PopAsync();
                }
            }
            return (true);
        }

        /// <summary>
        /// Only an "OK" reply refreshes the body map notes. The first reply of two or more
        /// characters pops the page; later replies (one per note saved) do not pop again.
        /// </summary>
        public bool HandleSaveComment(string szIn)
        {
            if (szIn != null)
            {
                if (szIn.Length >= 2)
                {
                    if (szIn.Substring(0, 2) == "OK")
                    {
                        DisplayAlert("Body Map", "Comment successfully downloaded", "Close");

                        bodymap.bdm.RefreshNotes();
                    }
                    else
                    {
                        DisplayAlert("Communications Problem", "Body map download failed", "Close");
                    }

                    if (!m_bPopped)
                        Navigation.PopAsync();
                    m_bPopped = true;
                }
            }
            return (true);
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            // Notes whose entry is null, empty or was never created produce no request.
            List<NoteItem> nList = m_bmo.getNoteItems();

            bool bNoDataToSave = true;

            foreach (NoteItem ni in nList)
            {
                string szComments = "";

                if (ni.edt != null && ni.edt.Text != null)
                {
                    if (ni.edt.Text != "")
                    {
                        DateTime utNow = DateTime.Now;
                        // Each comment is sent as text:::user:::local time in yyyy-MM-dd HH:mm:ss,
                        // ending with ";;;".
                        szComments = szComments + ni.edt.Text + ":::" + App.mp.m_szLastUser + ":::" + utNow.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
                    }
                }

                // Built for every note, but only used when that note has comment text.
                string szMessage = "AndroidBodyMapSaveComments?nID=" + ni.getNoteId().ToString() + "&szComments=" + App.Encrypt(szComments);

                if (szComments != "")
                {
                    if (m_bOffline)
                    {
                        string szToSaveBodyMap = "";

                        // Offline comments pile up under the "SaveBodyMap" key, each ending in
                        // "%%%", so two saves give "msg1%%%msg2%%%".
                        if (Application.Current.Properties.ContainsKey("SaveBodyMap"))
                        {
                            szToSaveBodyMap = Application.Current.Properties["SaveBodyMap"] as string;
                        }

                        szToSaveBodyMap = szToSaveBodyMap + szMessage + "%%%";
                        Application.Current.Properties["SaveBodyMap"] = szToSaveBodyMap;

                        DisplayAlert("Body Map", "Off-line Body Map Comment Saved", "OK");
                        bNoDataToSave = false;
                    }
                    else
                    {
                        // Several notes can each start a request here. Every reply is handled by
                        // HandleSaveComment, and the first one pops the page.
                        App.mp.CallServerFunctionRetry(this, szMessage, false, HandleSaveComment, HandleFail, true);
                        bNoDataToSave = false;
                    }
                }
            }

            // The alert appears only when not one note had text to send or queue.
            if (bNoDataToSave)
            {
                DisplayAlert("Body Map", "No Data to Save", "OK");
            }
        }

        void Add_Tapped(object sender, EventArgs e)
        {
            string szComments = "";
            if (tbObservation.Text != null)
            {
                if (tbObservation.Text != "")
                {
                    // The new note is sent as text:::area id:::position, where the position is the
                    // current note count plus one; with 3 notes it is 4.
                    szComments = szComments + tbObservation.Text + ":::" + m_szItemID + ":::" + (m_bmo.getNoteItems().Count + 1).ToString() + ";;;";
                }
            }

            // The notes payload and the user name are both passed through App.Encrypt before going
            // into the query string.
            string szMessage = "AndroidBodyMapSaveNotesEx?nID=" + m_szID + "&szNotes=" + App.Encrypt(szComments) + "&szUser=" + App.Encrypt(App.mp.m_szLastUser);

            // Null and empty observation text both end here with an alert, and nothing is sent or
            // queued.
            if (tbObservation.Text == null)
            {
                DisplayAlert("Body Map", "No Data to Save", "OK");
            }
            else
            {
                if (tbObservation.Text == "")
                {
                    DisplayAlert("Body Map", "No Data to Save", "OK");
                }
                else
                {
                    if (m_bOffline)
                    {
                        string szToSaveBodyMap = "";

                        // New notes use their own "SaveBodyMapNote" queue, kept apart from the
                        // comment queue.
                        if (Application.Current.Properties.ContainsKey("SaveBodyMapNote"))
                        {
                            szToSaveBodyMap = Application.Current.Properties["SaveBodyMapNote"] as string;
                        }

                        szToSaveBodyMap = szToSaveBodyMap + szMessage + "%%%";
                        Application.Current.Properties["SaveBodyMapNote"] = szToSaveBodyMap;

                        DisplayAlert("Body Map", "Off-line Body Map Note Saved", "OK");
                    }
                    else
                    {

                        // The reply shares HandleSaveComment, so an "OK" reply refreshes the notes
                        // and the page is popped once.
                        App.mp.CallServerFunctionRetry(this, szMessage, false, HandleSaveComment, HandleFail, true);
                    }
                }
            }
        }
    }
}
