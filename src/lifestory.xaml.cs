/*
 * Shows a server-supplied list of items for one service user and opens a detail page for whichever
 * item is tapped. The constructor keeps the ID and site name, applies App.mp branding, hides the
 * navigation bar and asks the server for "AndroidSocialCareItems". The reply comes back through
 * HandleReturn, which binds the rows to cbOptions using CustomCell, or through HandleFail. Cells
 * reach their page through the static lfs field.
 */
using HomeCareLogger.Views;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class lifestory : ContentPage
    {
        /// <summary>
        /// Set by every constructor call, so a cell tap always navigates from the most recently
        /// created page, not necessarily the page that shows the cell.
        /// </summary>
        public static lifestory lfs;
        string m_szID = "";
        string m_szClient = "";
        public lifestory(string szID, string szSite)
		{
			InitializeComponent();
			m_szID = szID;
            m_szClient = szSite;
            lfs = this;

            lblServiceUser.Text = szSite;
            BrandPage();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Nothing is shown in the list until one of the two callbacks runs.
            App.mp.CallServerFunctionRetry(this, "AndroidSocialCareItems", false, HandleReturn, HandleFail, true);
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        public bool HandleFail(FailData fd)
        {
           DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        public bool HandleReturn(string szIn)
        {
            // A null reply leaves the list as it was and still reports true.
            if (szIn != null)
            {
                // Each row is read as [description, id], so every row needs at least two columns.
                string[][] sterr = App.mp.getReturnedRows(szIn);
                if (sterr.Length == 0)
                {
                    DisplayAlert("Rota", "No calls for this period", "Close");

                }
                else
                {
                    ObservableCollection<LifeStoryDisplay> occsd = new ObservableCollection<LifeStoryDisplay>();
                    DataTemplate dt = new DataTemplate(typeof(CustomCell));
                    foreach (string[] ar in sterr)
                    {

                        LifeStoryDisplay lsd = new LifeStoryDisplay();
                        // For example, the row {"Early years", "7"} becomes Description "Early
                        // years" and ID 7.
                        lsd.ID = App.mp.Int32Parse(ar[1]);
                        lsd.Description = ar[0];
                        occsd.Add(lsd);
                    }
                    // Setting ItemsSource replaces any earlier list rather than adding to it.
                    cbOptions.ItemsSource = occsd;
                    cbOptions.ItemTemplate = dt;
                }
            }
            return true;
        }
        private class CustomCell : ViewCell
        {
            public CustomCell()
            {


                Label lblTimeOut;
                lblTimeOut = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.End
                };
                lblTimeOut.SetBinding(Label.TextProperty, "Description");

                Grid g = new Grid();
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (sender, e) =>
                {
                    // The Grid takes its BindingContext from the cell, which is the tapped
                    // LifeStoryDisplay.
                    int uid = ((LifeStoryDisplay)((Grid)sender).BindingContext).ID;
                    string sBanner = ((LifeStoryDisplay)((Grid)sender).BindingContext).Description;
                    // The item ID is passed on as a string and its description as the next page's
                    // banner.
                    lfs.Navigation.PushAsync(new lifestorysections(lfs.m_szID, lfs.m_szClient, uid.ToString(), sBanner));
                };
                g.GestureRecognizers.Add(tapGestureRecognizer);
                RowDefinition rd = new RowDefinition();
                g.RowDefinitions.Add(rd);
                ColumnDefinition cd = new ColumnDefinition();
                g.ColumnDefinitions.Add(cd);

                g.Children.Add(lblTimeOut, 0, 0);
                View = g;
            }
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
