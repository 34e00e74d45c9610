using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using HomeCareLogger.Models;

namespace HomeCareLogger.ViewModels
{
    /// <summary>
    /// The list menu that ItemsPageMain binds: Items fills on LoadItemsCommand, IsBusy drives the
    /// pull-to-refresh spinner and Title is the page title.
    /// </summary>
    public class ItemsViewModelMain : INotifyPropertyChanged
    {
        public ObservableCollection<ItemMain> Items { get; } = new ObservableCollection<ItemMain>();
        public Command LoadItemsCommand { get; }

        bool isBusy;
        public bool IsBusy { get { return isBusy; } set { isBusy = value; OnPropertyChanged(); } }

        string title = "Main";
        public string Title { get { return title; } set { title = value; OnPropertyChanged(); } }

        public ItemsViewModelMain()
        {
            LoadItemsCommand = new Command(LoadItems);
        }

        void LoadItems()
        {
            IsBusy = true;
            Items.Clear();
            Items.Add(new ItemMain { Text = "Areas", Description = "Choose the areas to work in" });
            Items.Add(new ItemMain { Text = "Service Users", Description = "Service user details and care notes" });
            Items.Add(new ItemMain { Text = "Modify Rota", Description = "View and change the rota" });
            Items.Add(new ItemMain { Text = "Log Out", Description = "Return to the home page" });
            IsBusy = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
