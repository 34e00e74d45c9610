/*
 * Main menu page that binds to a menu view model and hides the navigation bar and back button.
 * When the page appears, it fills the menu on first use and then drops entries the signed-in user
 * lacks rights for, based on the first row of login.UserRows. Selecting an entry opens the
 * matching page by its text, or returns to the root page for Log Out, and then clears the
 * selection.
 */
using System;
using Xamarin.Forms;
using HomeCareLogger.ViewModels;
using HomeCareLogger.Models;
using Xamarin.Forms.Internals;
using HomeCareLogger.Views;

namespace HomeCareLogger.Views
{
    public partial class ItemsPageMain : ContentPage
    {
        ItemsViewModelMain viewModel;


        public ItemsPageMain()
        {
            InitializeComponent();

            BindingContext = viewModel = new ItemsViewModelMain();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

        }

        // gets the selected menu item and navigates to relevant page when the ListView Item is selected
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {


            // Returns for anything that is not an ItemMain, including the null raised when the
            // selection is cleared at the end of this method.
            if (!(args.SelectedItem is ItemMain item))
                return;
            if (item.Text == "Areas")
            {
                await Navigation.PushAsync(new area());
            }
            else if (item.Text == "Service Users")
            {
                await Navigation.PushAsync(new clients(false));
            }
            else if (item.Text == "Modify Rota")
            {
                await Navigation.PushAsync(new modifyrota(false));
            }
            else if (item.Text == "Log Out")
            {
                // Log Out leaves the menu by popping back to the root page.
                await Navigation.PopToRootAsync();
            }
            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only when the list is empty, so the menu is not reloaded each time the page
            // reappears.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);

            //  Goes through the menu and removes the items based on user permissions
            for (int i = 0; i < viewModel.Items.Count; i++)
            {
                // Only the first user row is checked, and an empty array leaves the menu
                // unchanged; for example, Clients 0 hides Service Users and Rota 0 or 1 hides
                // Modify Rota.
                if (login.UserRows.Length != 0 && login.UserRows[0].Clients == 0 && viewModel.Items[i].Text == "Service Users")
                {
                    viewModel.Items.RemoveAt(i);
                    // Steps back so the item that shifted into index i after the removal is still
                    // visited.
                    i--;
                }
                if (login.UserRows.Length != 0 && login.UserRows[0].Rota < 2 && viewModel.Items[i].Text == "Modify Rota")
                {
                    viewModel.Items.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
