/*
 * Offers a searchable full-page copy of another page's Picker: the constructor copies its items
 * and current selection, typing in the search box selects the first item containing the text, and
 * Select writes the chosen index back to the original before leaving.
 */
namespace HomeCareLogger.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pickersearch : global::Xamarin.Forms.ContentPage
    {

        /// <summary>
        /// The caller's picker, read in the constructor and written only by Select_Tapped.
        /// </summary>
        global::Xamarin.Forms.Picker m_cbIn;

		public pickersearch(Picker cbIn)
		{
			InitializeComponent();

            m_cbIn = cbIn;

            BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            // Items are copied in order, so an index means the same item in both pickers.
            foreach (string sz in m_cbIn.Items) 
            {
                cbPick.Items.Add(sz);
            }

            cbPick.SelectedIndex = m_cbIn.SelectedIndex;
        }

		public void BrandPage() 
		{
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnSelect.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		}

		private void Back_Tapped(object sender, EventArgs e)
		{
            Navigation.PopAsync();
		}

        private void Select_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            m_cbIn.SelectedIndex = cbPick.SelectedIndex;
        }
        private void tbID_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;

            foreach (string sz in cbPick.Items) 
            {
                // Matching ignores case, so typing "an" over "Bob", "Jane" selects index 1. Empty
                // text matches the first item, and no match leaves the selection unchanged.
                if (sz.ToLower().IndexOf(tbID.Text.ToLower()) != -1)
                {
                    cbPick.SelectedIndex = i;
                    return;
                }
                i++;
            }
        }
    }
}
