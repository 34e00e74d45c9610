/*
 * A page for editing a notes string whose tail may hold "Carer Leaving: " and "Carer Arriving: "
 * lines. Show pushes the page and splits the notes into body, leaving name and arriving name. It
 * fills two pickers with "Not required" and then the employees in rotaspread.m_cbEmployeesC.Items,
 * and returns a task that completes once closed is set. Each carer row shows either its picker or
 * a free-text box, and the plus buttons switch between them. Save rebuilds the string from
 * whichever control is visible, while Cancel returns "(Cancel)".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using static System.Net.Mime.MediaTypeNames;
using ZXing;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Essentials;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class messageinput : ContentPage
    {
        /// <summary>
        /// The caller's result, read by Show's task; Save or Cancel assign it before setting
        /// closed.
        /// </summary>
        public string m_out = "";
        string leave = "";
        string arrive = "";
        /// <summary>
        /// Volatile because the polling loop reads it on a pool thread while the UI thread writes
        /// it.
        /// </summary>
        volatile bool closed = false;

        public messageinput()
        {
            InitializeComponent();
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            this.BackgroundColor = new Color(0, 0, 0, 0.4);
        }
        public static Task<string> Show(string title, Xamarin.Forms.Page parent, string notes)
        {

            messageinput pg = new messageinput();
            // The push is not awaited, so the controls below are filled after navigation has
            // started.
            parent.Navigation.PushAsync(pg);

            pg.Title = title;
            pg.lblNotes.Text = title;

            // The offsets 17 and 18 are the lengths of these two markers, including the leading
            // CRLF. For "Visit ok\r\nCarer Leaving: Ann\r\nCarer Arriving: Bo", i=8 and j=28, so
            // the body is "Visit ok" and leave is Substring(25, 28-8-17=3), which is "Ann".
            int i = notes.IndexOf("\r\nCarer Leaving: ");
            int j = notes.IndexOf("\r\nCarer Arriving: ");
            if (i != -1 || j != -1) //has shifts
            {
                pg.tbNotes.Text = notes.Substring(0, i != -1 ? i : j);
                // Saving with the leaving carer not required writes the arriving line alone.
                if (i == -1)
                {
                    pg.arrive = notes.Substring(j + 18);
                }
                else if (j != -1)
                {
                    pg.leave = notes.Substring(i + 17, j - i - 17);
                    pg.arrive = notes.Substring(j + 18, notes.Length - j - 18);
                }
                else
                {
                    pg.leave = notes.Substring(i + 17);
                }
            }
            else
            {
                pg.tbNotes.Text = notes;
                // With the rows hidden, Save keeps the body text exactly and appends no carer
                // lines.
                pg.Pad1.IsVisible = false;
                pg.Pad1a.IsVisible = false;
                pg.Pad2.IsVisible = false;
                pg.Pad2a.IsVisible = false;
            }

            //fill the shift pickers and text boxes
            pg.cbCarerOut.Items.Add("Not required");
            pg.cbCarerIn.Items.Add("Not required");
            // Index 0 is "Not required", and Save writes no line for a picker left at index 0.
            pg.cbCarerOut.SelectedIndex = 0;
            pg.cbCarerIn.SelectedIndex = 0;

            pg.tbCarerOut.Text = pg.leave;
            pg.tbCarerIn.Text = pg.arrive;


            // Each row starts on its text box and switches to its picker only when the parsed name
            // exactly matches an employee entry.
            pg.Pad3.IsVisible = true;
            pg.cbCarerOut.IsVisible = false;
            pg.Pad4.IsVisible = true;
            pg.cbCarerIn.IsVisible = false;

            foreach (string empl in rotaspread.m_cbEmployeesC.Items)
            {
                pg.cbCarerOut.Items.Add(empl);
                if (empl == pg.leave)
                {
                    pg.cbCarerOut.SelectedItem = empl;

                    pg.Pad3.IsVisible = false;
                    pg.cbCarerOut.IsVisible = true;
                }

                pg.cbCarerIn.Items.Add(empl);
                if (empl == pg.arrive)
                {
                    pg.cbCarerIn.SelectedItem = empl;

                    pg.Pad4.IsVisible = false;
                    pg.cbCarerIn.IsVisible = true;
                }
            }

            // The caller's task polls every 200 ms on a pool thread until Save, Cancel or the
            // back button sets closed.
            return Task.Run(() =>
            {
                while (!pg.closed)
                {
                    // A blocking wait on the pool thread; the UI thread stays free to handle Save
                    // or Cancel.
                    Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();
                }
                return pg.m_out;
            });
        }
        public void BrandPage()
        {
            // Buttons take the app's brand colour as a hex string from App.mp.m_szColour.
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPlusOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPlusIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        /// <summary>
        /// Whichever control this leaves visible decides where Save takes the leaving carer from.
        /// </summary>
        private void PlusOut_Tapped(object sender, EventArgs e)
        {
            if (cbCarerOut.IsVisible)
            {
                Pad3.IsVisible = true;
                cbCarerOut.IsVisible = false;
            }
            else
            {
                Pad3.IsVisible = false;
                cbCarerOut.IsVisible = true;
            }
        }
        private void PlusIn_Tapped(object sender, EventArgs e)
        {
            if (cbCarerIn.IsVisible)
            {
                Pad4.IsVisible = true;
                cbCarerIn.IsVisible = false;
            }
            else
            {
                Pad4.IsVisible = false;
                cbCarerIn.IsVisible = true;
            }
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
            m_out = tbNotes.Text;
            // Pad1 holds the leaving row, which is hidden when the notes had no markers; then no
            // carer lines are written.
            if (Pad1.IsVisible)
            {
                if (cbCarerOut.IsVisible)
                {
                    // Only a real employee, at index above 0, produces a line.
                    if (cbCarerOut.SelectedIndex > 0)
                    {
                        m_out += "\r\nCarer Leaving: " + cbCarerOut.Items[cbCarerOut.SelectedIndex];
                    }
                }
                else
                {
                    // The text box is always written, so an empty box still yields "Carer Leaving:
                    // " with no name.
                    m_out += "\r\nCarer Leaving: " + tbCarerOut.Text;
                }
                if (cbCarerIn.IsVisible)
                {
                    if (cbCarerIn.SelectedIndex > 0)
                    {
                        m_out += "\r\nCarer Arriving: " + cbCarerIn.Items[cbCarerIn.SelectedIndex];
                    }
                }
                else
                {
                    m_out += "\r\nCarer Arriving: " + tbCarerIn.Text;
                }
            }
            // Set only after m_out is complete, so the polling task never returns a partial
            // string.
            closed = true;

            Navigation.PopAsync();
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // The caller can compare against this fixed string to detect cancellation.
            m_out = "(Cancel)";
            closed = true;
            Navigation.PopAsync();

        }

        // The back button leaves as Cancel does.
        protected override bool OnBackButtonPressed()
        {
            Cancel_Tapped(this, EventArgs.Empty);
            // Returning true stops the default back navigation, because Cancel_Tapped has already
            // popped the page.
            return true;
        }
    }
}
