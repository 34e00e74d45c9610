/*
 * Builds a rota page's whole view tree in code rather than from XAML markup, and turns on the iOS
 * safe area. A title strip holds three side-by-side sections: a carer section, a
 * client-and-employee picker section, and a client section. Below it sit a header grid and a
 * vertically scrolling body grid. Each grid pairs a fixed column with horizontally scrolling
 * content.
 */
using HomeCareLogger.Models;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Picker = Xamarin.Forms.Picker;
using ScrollView = Xamarin.Forms.ScrollView;
namespace HomeCareLogger.Views
{
    public partial class rotaspread : ContentPage
    {
        /// <summary>
        /// Every field below is assigned in InitializeComponent, so it stays null until the
        /// constructor has called it.
        /// </summary>
        private StackLayout MainLayout;
        private StackLayout TitleLayout;
        private StackLayout ButtonLayout;
        private Button btnRefreshEmployee;
        private Button btnBack;
        private StackLayout sInfoLbl;
        private Label lblInformation;
        private Label lblInformationEmp;
        private StackLayout PeopleLayout;
        private StackLayout sInfo;
        private Label lblInformationCC;
        private Button btnBack2;
        private StackLayout sNames;
        private StackLayout sClient;
        private Picker cbClients;
        private TapImageC btnClient;
        private StackLayout sEmployee;
        private Picker cbEmployees;
        private TapImageE btnEmployee;
        private StackLayout ClientLayout;
        private StackLayout sInfoC;
        private Button btnRefreshClient;
        private Button btnBack3;
        private StackLayout sNamesC;
        private StackLayout sEmployeeC;
        private Picker cbEmployeesC;
        private TapImageEC btnEmployeeC;
        private StackLayout sInfoLblC;
        private Label lblInformationC;
        private Label lblInformationEmpC;
        /// <summary>
        /// The header row: column 0 (Auto) holds viewInner4 unscrolled, and column 1 (Star) holds
        /// viewInner3 inside the horizontal scrollInner3.
        /// </summary>
        private Grid view1;
        private ScrollView scrollInner3;
        private Grid viewInner3;
        private Grid viewInner4;
        /// <summary>
        /// Scrolls the body grid view2 vertically, while its two columns each scroll horizontally
        /// through scrollInner1 and scrollInner2.
        /// </summary>
        private ScrollView scrollOuter;
        private Grid view2;
        private ScrollView scrollInner1;
        private Grid viewInner1;
        private ScrollView scrollInner2;
        private Grid viewInner2;

        public rotaspread()
        {
            // Calls the builder below, which creates every control and sets Content.
            InitializeComponent();

            // Keeps content out of the iOS notch and home-indicator areas.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Gives every Refresh and Back button the same style: a white border, a light blue fill,
        /// Micro font and a height of 35.
        /// </summary>
        private static Button CreateButton(string text)
        {
            return new Button
            {
                Text = text,
                BorderWidth = 1,
                BorderColor = Color.White,
                BackgroundColor = Color.FromHex("#99D9EA"),
                Margin = new Thickness(0),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                HeightRequest = 35
            };
        }

        /// <summary>
        /// Word-wraps the text and asks for at least 500 units of width.
        /// </summary>
        private static Label CreateInfoLabel(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = 10,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap,
                MinimumWidthRequest = 500
            };
        }

        private static Picker CreatePicker()
        {
            return new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };
        }

        /// <summary>
        /// Changes the image it is passed, so the client and both employee search icons all share
        /// one 30 by 30 look.
        /// </summary>
        private static void SetupSearchImage(Image image)
        {
            image.Source = "Magnifying.png";
            image.VerticalOptions = LayoutOptions.Center;
            image.Aspect = Aspect.AspectFit;
            image.HeightRequest = 30;
            image.WidthRequest = 30;
        }

        private static Grid CreateWhiteGrid()
        {
            return new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Makes a one-column Star grid, added as each inner grid's first child at row 0, column 0.
        /// </summary>
        private static Grid CreateStarColumnGrid()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// On iOS it first adds 20 units of top padding. Both Back buttons in the carer and client
        /// sections call Back_Tapped, and the people section's Back calls Back2_Tapped. Each picker
        /// is wired to its own SelectedIndexChanged handler, and neither Refresh button gets a
        /// handler here.
        /// </summary>
        private void InitializeComponent()
        {
            if (Device.RuntimePlatform == Device.iOS)
                Padding = new Thickness(0, 20, 0, 0);

            MainLayout = new StackLayout { Orientation = StackOrientation.Vertical };

            TitleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Carer section
            ButtonLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnRefreshEmployee = CreateButton("Refresh");
            ButtonLayout.Children.Add(btnRefreshEmployee);
            btnBack = CreateButton("Back");
            btnBack.Clicked += Back_Tapped;
            ButtonLayout.Children.Add(btnBack);
            sInfoLbl = new StackLayout { Orientation = StackOrientation.Vertical };
            lblInformation = CreateInfoLabel("Carer Day");
            sInfoLbl.Children.Add(lblInformation);
            lblInformationEmp = CreateInfoLabel("");
            sInfoLbl.Children.Add(lblInformationEmp);
            ButtonLayout.Children.Add(sInfoLbl);
            TitleLayout.Children.Add(ButtonLayout);

            // People selection section
            PeopleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            sInfo = new StackLayout { Orientation = StackOrientation.Vertical };
            lblInformationCC = new Label { Text = "", FontSize = 10, TextColor = Color.Red };
            sInfo.Children.Add(lblInformationCC);
            btnBack2 = CreateButton("Back");
            btnBack2.Clicked += Back2_Tapped;
            sInfo.Children.Add(btnBack2);
            PeopleLayout.Children.Add(sInfo);
            sNames = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            sClient = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cbClients = CreatePicker();
            cbClients.SelectedIndexChanged += cbClients_SelectedIndexChanged;
            sClient.Children.Add(cbClients);
            btnClient = new TapImageC();
            SetupSearchImage(btnClient);
            sClient.Children.Add(btnClient);
            sNames.Children.Add(sClient);
            sEmployee = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cbEmployees = CreatePicker();
            cbEmployees.SelectedIndexChanged += cbEmployees_SelectedIndexChanged;
            sEmployee.Children.Add(cbEmployees);
            btnEmployee = new TapImageE();
            SetupSearchImage(btnEmployee);
            sEmployee.Children.Add(btnEmployee);
            sNames.Children.Add(sEmployee);
            PeopleLayout.Children.Add(sNames);
            TitleLayout.Children.Add(PeopleLayout);

            // Client section
            ClientLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            sInfoC = new StackLayout { Orientation = StackOrientation.Vertical };
            btnRefreshClient = CreateButton("Refresh");
            sInfoC.Children.Add(btnRefreshClient);
            btnBack3 = CreateButton("Back");
            btnBack3.Clicked += Back_Tapped;
            sInfoC.Children.Add(btnBack3);
            ClientLayout.Children.Add(sInfoC);
            sNamesC = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            sEmployeeC = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cbEmployeesC = CreatePicker();
            cbEmployeesC.SelectedIndexChanged += cbEmployeesC_SelectedIndexChanged;
            sEmployeeC.Children.Add(cbEmployeesC);
            btnEmployeeC = new TapImageEC();
            SetupSearchImage(btnEmployeeC);
            sEmployeeC.Children.Add(btnEmployeeC);
            sNamesC.Children.Add(sEmployeeC);
            sInfoLblC = new StackLayout { Orientation = StackOrientation.Vertical };
            lblInformationC = CreateInfoLabel("Client Day");
            sInfoLblC.Children.Add(lblInformationC);
            lblInformationEmpC = CreateInfoLabel("");
            sInfoLblC.Children.Add(lblInformationEmpC);
            sNamesC.Children.Add(sInfoLblC);
            ClientLayout.Children.Add(sNamesC);
            TitleLayout.Children.Add(ClientLayout);

            MainLayout.Children.Add(TitleLayout);

            // Header grid
            view1 = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            view1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            scrollInner3 = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(scrollInner3, 1);
            Grid.SetRow(scrollInner3, 0);
            viewInner3 = CreateWhiteGrid();
            viewInner3.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewInner3.Children.Add(CreateStarColumnGrid());
            scrollInner3.Content = viewInner3;
            headerGrid.Children.Add(scrollInner3);

            viewInner4 = CreateWhiteGrid();
            Grid.SetColumn(viewInner4, 0);
            Grid.SetRow(viewInner4, 0);
            viewInner4.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewInner4.Children.Add(CreateStarColumnGrid());
            headerGrid.Children.Add(viewInner4);

            view1.Children.Add(headerGrid);
            MainLayout.Children.Add(view1);

            // Body grid
            scrollOuter = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(scrollOuter, 1);
            Grid.SetRow(scrollOuter, 0);
            view2 = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            view2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bodyGrid = new Grid();
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            scrollInner1 = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(scrollInner1, 0);
            Grid.SetRow(scrollInner1, 0);
            viewInner1 = CreateWhiteGrid();
            viewInner1.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewInner1.Children.Add(CreateStarColumnGrid());
            scrollInner1.Content = viewInner1;
            bodyGrid.Children.Add(scrollInner1);

            scrollInner2 = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(scrollInner2, 1);
            Grid.SetRow(scrollInner2, 0);
            viewInner2 = CreateWhiteGrid();
            viewInner2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewInner2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            viewInner2.Children.Add(CreateStarColumnGrid());
            scrollInner2.Content = viewInner2;
            bodyGrid.Children.Add(scrollInner2);

            view2.Children.Add(bodyGrid);
            scrollOuter.Content = view2;
            MainLayout.Children.Add(scrollOuter);

            Content = MainLayout;
        }
    }
}
