/*
 * Builds a page listing one day's calls from a MySummaryLabel. The constructor sorts the label's
 * Tags by start time and turns each ClientSummaryCall into a ClientDisplay row with shortened text
 * and a colour. It then binds those rows to the cbRota list through the CustomCell template. Each
 * cell is a five-column grid whose widths match the header grid hdr, so the columns line up. A
 * single tap highlights a row and a double tap opens summaryiteminfo for that call. Cells reach
 * the page and the last tapped row through static fields; smi is set in the constructor, and the
 * double-tap handler depends on it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class summaryitems : ContentPage
    {
        /// <summary>
        /// The most recently constructed page. Cells hold no reference to their page, so the
        /// double-tap handler navigates through this.
        /// </summary>
        public static summaryitems smi;
        public static MySummaryLabel m_ml;
        /// <summary>
        /// The row grid currently highlighted. It is shared by every cell so that only one row
        /// shows the highlight, and it is null until the first single tap.
        /// </summary>
        public static Grid lastTap;

        /// <summary>
        /// Row model bound by CustomCell. It holds display strings that are already shortened, plus
        /// the untouched call in csc for the detail page.
        /// </summary>
        private class ClientDisplay
        {
            public int ID { get; set; }
            public string Client { get; set; }
            public int ClientLen { get; set; }
            public ClientSummaryCall csc { get; set; }
            public string Carer { get; set; }
            public int CarerLen { get; set; }
            public string CallTime { get; set; }
            public int TimeLen { get; set; }
            public string CallType { get; set; }
            public int TypeLen { get; set; }
            public string Notes { get; set; }
            public int NotesLen { get; set; }
            /// <summary>
            /// Bound to every label's text colour in the row; blue marks cancelled calls.
            /// </summary>
            public Color Colour { get; set; }
        }

        /// <summary>
        /// Row view built in code as five labels in a one-row grid. The column widths of 150, 150,
        /// 100, 100 and 200 must stay equal to the header columns added in the constructor.
        /// </summary>
        private class CustomCell : ViewCell
        {
            public CustomCell()
            {
                Label l1 = new Label();
                l1.TextColor = Color.Black;
                l1.LineBreakMode = LineBreakMode.NoWrap;
                l1.VerticalTextAlignment = TextAlignment.End;
                l1.SetBinding(Label.TextProperty, "Client");
                l1.SetBinding(Label.TextColorProperty, "Colour");

                Label l2 = new Label();
                l2.TextColor = Color.Black;
                l2.LineBreakMode = LineBreakMode.NoWrap;
                l2.VerticalTextAlignment = TextAlignment.End;
                l2.SetBinding(Label.TextProperty, "Carer");
                l2.SetBinding(Label.TextColorProperty, "Colour");

                Label l3 = new Label();
                l3.TextColor = Color.Black;
                l3.LineBreakMode = LineBreakMode.NoWrap;
                l3.VerticalTextAlignment = TextAlignment.End;
                l3.SetBinding(Label.TextProperty, "CallTime");
                l3.SetBinding(Label.TextColorProperty, "Colour");

                Label l4 = new Label();
                l4.TextColor = Color.Black;
                l4.LineBreakMode = LineBreakMode.NoWrap;
                l4.VerticalTextAlignment = TextAlignment.End;
                l4.SetBinding(Label.TextProperty, "CallType");
                l4.SetBinding(Label.TextColorProperty, "Colour");

                // Unlike the other four labels, the notes label keeps the default line break mode.
                Label l5 = new Label();
                l5.TextColor = Color.Black;
                l5.VerticalTextAlignment = TextAlignment.End;
                l5.SetBinding(Label.TextProperty, "Notes");
                l5.SetBinding(Label.TextColorProperty, "Colour");

                Grid grRota = new Grid();
                grRota.VerticalOptions = LayoutOptions.StartAndExpand;
                TapGestureRecognizer tgr2 = new TapGestureRecognizer();
                tgr2.NumberOfTapsRequired = 1;
                // Resets the previous row's label backgrounds to white, then greys this row's
                // labels and remembers this row. The exact type comparison skips any child whose
                // type is only derived from Label.
                tgr2.Tapped += (sender, e) => {
                    if (lastTap != null)
                        foreach ( View v in lastTap.Children )
                        {
                            if (v.GetType() == typeof(Label))
                            {
                                ((Label)v).BackgroundColor = Color.White; 
                            }
                        }
                    lastTap = (Grid)sender;
                    foreach (View v in ((Grid)sender).Children)
                    {
                        if (v.GetType() == typeof(Label))
                        {
                            ((Label)v).BackgroundColor = Color.LightGray;
                        }
                    }
                };
                grRota.GestureRecognizers.Add(tgr2);
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.NumberOfTapsRequired = 2;
                // The grid's BindingContext is the row's ClientDisplay, so its csc is the full
                // call that is passed to the detail page.
                tgr.Tapped += (sender, e) =>
                {
                    smi.Navigation.PushAsync(new summaryiteminfo(((ClientDisplay)((Grid)sender).BindingContext).csc));
                };
                grRota.GestureRecognizers.Add(tgr);
                // A fixed 30-unit row height, matching cbRota.RowHeight.
                RowDefinition rd = new RowDefinition();
                rd.Height = new GridLength(30, GridUnitType.Absolute);
                grRota.RowDefinitions.Add(rd);

                ColumnDefinition cd1 = new ColumnDefinition();
                cd1.Width = new GridLength (150, GridUnitType.Absolute);
                cd1.SetBinding(VisualElement.WidthRequestProperty, "ClientLength");
                grRota.ColumnDefinitions.Add(cd1);
                ColumnDefinition cd2 = new ColumnDefinition();
                cd2.Width = new GridLength(150, GridUnitType.Absolute);
                cd2.SetBinding(VisualElement.WidthRequestProperty, "CarerLength");
                grRota.ColumnDefinitions.Add(cd2);
                ColumnDefinition cd3 = new ColumnDefinition();
                cd3.Width = new GridLength(100, GridUnitType.Absolute);
                cd3.SetBinding(VisualElement.WidthRequestProperty, "TimeLength");
                grRota.ColumnDefinitions.Add(cd3);
                ColumnDefinition cd4 = new ColumnDefinition();
                cd4.Width = new GridLength(100, GridUnitType.Absolute);
                cd4.SetBinding(VisualElement.WidthRequestProperty, "TypeLength");
                grRota.ColumnDefinitions.Add(cd4);
                ColumnDefinition cd6 = new ColumnDefinition();
                cd6.Width = new GridLength(200, GridUnitType.Absolute);
                cd6.SetBinding(VisualElement.WidthRequestProperty, "NotesLength");
                grRota.ColumnDefinitions.Add(cd6);
                
                grRota.Children.Add(l1, 0, 0);
                grRota.Children.Add(l2, 1, 0);
                grRota.Children.Add(l3, 2, 0);
                grRota.Children.Add(l4, 3, 0);
                grRota.Children.Add(l5, 4, 0);

                View = grRota;
            }
        }
        /// <summary>
        /// Takes the day's summary, reorders ml.Tags itself by time, and fills the list and its
        /// header.
        /// </summary>
        public summaryitems(MySummaryLabel ml)
        {
            InitializeComponent();
            BrandPage();
            summaryitems.smi = this;
            summaryitems.m_ml = ml;
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            lblDate.Text = ml.dt.ToString("ddd, dd/MM/yyyy");
            ObservableCollection<ClientDisplay> occ = new ObservableCollection<ClientDisplay>();
            DataTemplate dt = new DataTemplate(typeof(CustomCell));
            
            // Sorts in place by start time read as a number with the colons removed, so "09:30"
            // becomes 930. For example, times 10:00, 08:00, 09:00 become 08:00, 10:00, 09:00 after
            // the first swap, and then 08:00, 09:00, 10:00.
            for (int i = 0; i < ml.Tags.Count; i++ )
            {
                ClientSummaryCall c1 = ml.Tags[i];
                int n1 = App.mp.Int32Parse(c1.dtSt.Replace(":", ""));

                for (int j = i+1; j < ml.Tags.Count; j++)
                {
                    ClientSummaryCall c2 = ml.Tags[j];
                    int n2 = App.mp.Int32Parse(c2.dtSt.Replace(":", ""));
                    if (n1 > n2)
                    {
                        // Removes both items and reinserts them. After c1 leaves index i, c2 sits
                        // at j-1. Inserting c2 at i shifts the middle items back, so c1 lands
                        // exactly at j, which makes this a plain swap.
                        ml.Tags.Remove(c1);
                        ml.Tags.Remove(c2);
                        ml.Tags.Insert(i, c2);
                        ml.Tags.Insert(j, c1);
                        // Steps back so the loop re-examines index i with its new, earlier item.
                        // The loop only moves past index i once no later item is earlier.
                        i--;
                        break;
                    }
                }
            }
            foreach( ClientSummaryCall csc in ml.Tags )
            {
                ClientDisplay cd = new ClientDisplay();
                cd.ID = csc.docid;
                // Text over the limit keeps its first 15 characters plus "...", so an 18-character
                // name is shown as 15 characters and the ellipsis.
                if (csc.szClient.Length > 15)
                    cd.Client = csc.szClient.Substring(0, 15) + "...";
                else
                    cd.Client = csc.szClient;
                cd.ClientLen = 150;
                cd.csc = csc;
                if (csc.szEmployee.Length > 15)
                    cd.Carer = csc.szEmployee.Substring(0, 15) + "...";
                else
                    cd.Carer = csc.szEmployee;
                cd.CarerLen = 150;
                if (csc.dtSt.Length > 10)
                    cd.CallTime = csc.dtSt.Substring(0,10)+"...";
                else
                    cd.CallTime = csc.dtSt;
                cd.TimeLen = 100;
                if (csc.szPayRate.Length > 10)
                    cd.CallType = csc.szPayRate.Substring(0, 10) + "...";
                else
                    cd.CallType = csc.szPayRate;
                cd.TypeLen = 100;
                if (csc.szNotes.Length > 20)
                    cd.Notes = csc.szNotes.Substring(0, 20) + "...";
                else
                    cd.Notes = csc.szNotes;
                cd.NotesLen = 200;
                // The length test guards Substring. Pay rates whose first nine characters are
                // exactly "Cancelled" (case-sensitive) turn the whole row blue.
                if (csc.szPayRate.Length >= 9)
                {
                    if (csc.szPayRate.Substring(0, 9) == "Cancelled")
                        cd.Colour = Color.Blue;
                    else
                        cd.Colour = Color.Black;
                }
                else
                    cd.Colour = Color.Black;
                occ.Add(cd);
            }

            cbRota.ItemsSource = occ;
            cbRota.ItemTemplate = dt;
            cbRota.RowHeight = 30;

            // Sizes the list to 35 units per row against a row height of 30, so four calls request
            // 140.
            cbRota.HeightRequest = occ.Count * 35;
            // Header columns use the same widths as CustomCell's columns, which keeps the headings
            // over their data.
            ColumnDefinition cd1 = new ColumnDefinition();
            cd1.Width = new GridLength(150, GridUnitType.Absolute);
            hdr.ColumnDefinitions.Add(cd1);
            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(150, GridUnitType.Absolute);
            hdr.ColumnDefinitions.Add(cd2);
            ColumnDefinition cd3 = new ColumnDefinition();
            cd3.Width = new GridLength(100, GridUnitType.Absolute);
            hdr.ColumnDefinitions.Add(cd3);
            ColumnDefinition cd4 = new ColumnDefinition();
            cd4.Width = new GridLength(100, GridUnitType.Absolute);
            hdr.ColumnDefinitions.Add(cd4);
            ColumnDefinition cd6 = new ColumnDefinition();
            cd6.Width = new GridLength(200, GridUnitType.Absolute);
            hdr.ColumnDefinitions.Add(cd6);
            // The five columns add up to 700, so the list is requested slightly wider than its
            // content.
            cbRota.WidthRequest = 710;
        }
        public void BrandPage()
        {
            // Applies the app's brand colour, held as a hex string, to the back button.
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            // Pops this page off the navigation stack, returning to the page that pushed it.
            Navigation.PopAsync();
        }
    }
}
