/*
 * Shows a modal-style choice page over a parent page and hands back the user's pick as a string.
 * Show pushes the page and builds one grid row per RotaException, with the text on the left and an
 * optional button on the right. It returns a task that polls m_out until something sets it. Row
 * buttons, the two footer buttons and the back button all set m_out and pop the page. The returned
 * string is the clicked row's message, or the ok or cancel text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// A Button that carries a string tag; Show stores each row's message in it and OnClicked
    /// returns that tag as the result.
    /// </summary>
    class MyButton : Button
    {
        public string szTag = "";

        public MyButton()
        { }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class actionselect : ContentPage
    {
        /// <summary>
        /// m_out stays null until a handler sets it, and the wait in Show ends on any non-null
        /// value, including an empty string; m_ok and m_cancel are the strings the footer buttons
        /// return.
        /// </summary>
        string m_ok = "", m_cancel = "",    m_out         = null;
        public actionselect()
        {
            InitializeComponent();

            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            // Black at alpha 0.4 lets the parent page show through, so the page reads as an
            // overlay.
            BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.4);
        }

        public static Task<string>Show(string title, string cancel, string ok, Page parent, List<RotaException> buttons)
        {
            actionselect asel = new actionselect();

            parent.Navigation.PushAsync(asel);
            asel.Title           = title;
            asel.btnSave.Text    = ok;
            // An empty caption hides the footer button, so that answer can only come from
            // elsewhere.
            if (ok == "")
                       asel.btnSave.IsVisible = false;
            asel.btnCancel.Text  = cancel;
            if (cancel == "")
                asel.btnCancel.IsVisible = false;

            // s is the grid row of the current item: the first exception goes in row 0, the second
            // in row 1, and so on.
            int                      s          = 0;
            asel.m_ok               = ok;
            asel.m_cancel           = cancel;
            // Column 0 takes the remaining width for the text, and column 1 sizes itself to the
            // buttons.
            ColumnDefinition    c       = new ColumnDefinition();
                c.Width             = new GridLength(1, GridUnitType.Star);
            asel.MainGrid.ColumnDefinitions.Add(c);
                 c                  = new ColumnDefinition();
            c.Width                 = GridLength.Auto;
            asel.MainGrid.ColumnDefinitions.Add(c);

            foreach (RotaException ex in buttons)
            {
                RowDefinition   r   = new RowDefinition();
                                r.Height = GridLength.Auto;
                asel.MainGrid.RowDefinitions.Add(r);
                StackLayout     sl  = new StackLayout();
                                sl.BackgroundColor = Color.White;
                                sl.Padding   = 1;
                                sl.Orientation = StackOrientation.Vertical;
                Grid.SetRow(sl, s);
                Grid.SetColumn(sl, 0);
                asel.MainGrid.Children.Add(sl);
                // With no formatted spans the plain message is shown; otherwise the formatted text
                // is. In both cases a non-empty standOutMessage is added underneath in hot pink.
                if (ex.szDisplayText.Spans.Count == 0)
                {
                    Label l         = new Label();
                          l.Padding = 5;
                          l.Text    = ex.message;
                          l.TextColor = Color.Black;
                          l.FontSize  = 15;
                          l.BackgroundColor = Color.White;
                    sl.Children.Add(l);
                    if (ex.standOutMessage.Length > 0)
                    {
                        l               = new Label();
                        l.Padding       = 5;
                        l.Text          = ex.standOutMessage;
                        l.BackgroundColor = Color.White;
                        l.TextColor     = Color.HotPink;
                        l.FontSize      = 15;
                        sl.Children.Add(l);
                    }
                }
                else
                {

                    Label l             = new Label();
                    l.Padding           = 5;
                    l.FormattedText     = ex.szDisplayText;
                    l.BackgroundColor = Color.White;
                    l.TextColor         = Color.Black;
                    sl.Children.Add(l);
                    if (ex.standOutMessage.Length > 0)
                    {
                        l           = new Label();
                        l.Padding   = 5;
                        l.Text      = ex.standOutMessage;
                        l.BackgroundColor = Color.White;
                        l.TextColor = Color.HotPink;
                        l.FontSize  = 15;
                        sl.Children.Add(l);
                    }
                }
                MyButton t = new MyButton();
                Grid.SetRow(t, s);
                Grid.SetColumn(t, 1);
                t.BorderColor = Color.White;
                t.BorderWidth = 1;
                t.BackgroundColor = Color.FromHex  (App.mp.m_szColour);
                t.VerticalOptions= LayoutOptions.Start;
                t.Text           = ex.button;
                // A row with no button text gets a hidden button, so that row cannot be picked.
                if (t.Text == "")
                    t.IsVisible = false;
                // The caller receives the row's message text, not the button caption.
                t.szTag = ex.message;
                t.Clicked += asel.OnClicked;
                asel.MainGrid.Children.Add(t);
                s++;
            }

            return Task.Run(() =>
            {
                // Poll on a thread-pool thread every 200 ms until a click handler or the back
                // button sets m_out, so the UI thread stays free to run those handlers.
                while (asel.m_out == null)
                {
                    Task.Delay(TimeSpan.FromMilliseconds(200)).Wait();
                }
                return asel.m_out;
            });
        }

        /// <summary>
        /// Footer buttons take the app's hex brand colour, the same one Show gives the row buttons.
        /// </summary>
        public void BrandPage()
        {
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.BackgroundColor   = Color.FromHex(App.mp.m_szColour);
        }

        void OnClicked(object sender, EventArgs e)
        {
            // OnClicked is attached only to MyButton instances in Show, so the cast finds a szTag.
            m_out = (sender as MyButton).szTag;
            Navigation.PopAsync();
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            m_out = m_ok;
            Navigation.PopAsync();
        }


        void Cancel_Tapped(object sender, EventArgs e)
        {
            m_out = m_cancel;
            Navigation.PopAsync();

        }

        // The back button answers as the cancel footer does.
        protected override bool OnBackButtonPressed()
        {
            Cancel_Tapped(this, EventArgs.Empty);
            // Returning true stops the default back navigation; Cancel_Tapped has already popped
            // the page.
            return true;
        }
    }
}
