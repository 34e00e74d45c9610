namespace HomeCareLogger.Views {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute(@"D:\Mobile Projects\HomeCareLogger\HomeCareLogger\HomeCareLogger\Views\bodymap.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class bodymap : global::Xamarin.Forms.ContentPage {
        
        public static HomeCareLogger.Views.bodymap bdm;
        
        private string[][] szBodyMapAreas = null;
        
        private string[][] szBodyMapNotes = null;
        
#pragma warning disable 1591, 0169, 0649, 0414
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout mainPanel1;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid Main;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label lblCompany;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Label lblServiceUser;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.AbsoluteLayout ViewLayout;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Image imgBodyMap;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid grdBodyMap;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Button btnBack;
        
#line hidden
#pragma warning restore 1591, 0169, 0649, 0414
        
        string m_szID = "";
        
        string m_szClient = "";
        
        List<bodymapobject> dots = new List<bodymapobject>();
        
        public bodymap(string szID, string szSite) {
            this.InitializeComponent();
            m_szID = szID;
            m_szClient = szSite;
            HomeCareLogger.Views.bodymap.bdm = this;
            lblServiceUser.Text = szSite;
            this.BrandPage();
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            App.mp.CallServerFunctionRetry(this, "AndroidBodyMapAreas", false, this.HandleReturn, this.HandleFail, true);
        }
        
        public void BrandPage() {
            this.lblCompany.Text = App.mp.m_szName;
            this.btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
        
        public bool HandleFail(FailData fd) {
            this.DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        
        public bool HandleReturn(string szIn) {
            if ((szIn != null)) {
                this.szBodyMapAreas = App.mp.getReturnedRows(szIn);
                if ((this.szBodyMapAreas.Length == 0)) {
                    this.DisplayAlert("Rota", "Cannot get body map data", "Close");
                }
                else {
                    App.mp.CallServerFunctionRetry(this, ("AndroidBodyMapNotes?nID=" 
                                    + (this.m_szID + "")), false, this.HandleReturnNotes, this.HandleFail, true);
                }
            }
            return true;
        }
        
        public void RefreshNotes() {
            App.mp.CallServerFunctionRetry(this, ("AndroidBodyMapNotes?nID=" 
                            + (this.m_szID + "")), false, this.HandleReturnNotes, this.HandleFail, true);
        }

        public bool HandleReturnNotes(string szIn) {
            if ((szIn != null)) {
                szBodyMapNotes = App.mp.getReturnedRows(szIn);
                if ((szBodyMapNotes == null)) {
                    DisplayAlert("Rota", "Cannot get body map notes", "Close");
                }
                else {
                    double a = (imgBodyMap.Height / 577);
                    grdBodyMap.HeightRequest = (a * 560);
                    grdBodyMap.WidthRequest = (a * 625);
                    grdBodyMap.Children.Clear();
                    grdBodyMap.RowDefinitions.Clear();
                    grdBodyMap.ColumnDefinitions.Clear();
                    dots.Clear();
                    for (int c = 0; (c < 16); c++) {
                        RowDefinition rd = new RowDefinition();
                        grdBodyMap.RowDefinitions.Add(rd);
                    }
                    for (int c = 0; (c < 15); c++) {
                        ColumnDefinition cd = new ColumnDefinition();
                        grdBodyMap.ColumnDefinitions.Add(cd);
                    }
                    initGrid();
                }
            }
            return true;
        }

        private void Back_Tapped(System.Object sender, System.EventArgs e) {
            Navigation.PopAsync();
        }
        
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            double a = (imgBodyMap.Height / 577);
            grdBodyMap.HeightRequest = (a * 560);
            grdBodyMap.WidthRequest = (a * 625);
        }
        
        List<NoteItem> getNotes(string areaId) {
            List<NoteItem> ni = new List<NoteItem>();
            if (((this.szBodyMapNotes == null) 
                        || (this.szBodyMapNotes.Length == 0))) {
                return ni;
            }
            for (int c = 0; (c < this.szBodyMapNotes.Length); c++) {
                if ((areaId == this.szBodyMapNotes[c][1])) {
                    ni.Add(new NoteItem(App.mp.Int32Parse(this.szBodyMapNotes[c][1]), this.szBodyMapNotes[c][0], App.mp.Int32Parse(this.szBodyMapNotes[c][3])));
                }
            }
            return ni;
        }
        
        private void setBodyMapObject(int x, int y, int width, int height, bodymapobject img, int areaId, List<NoteItem> notes, string areaName) {
            img.setAreaId(areaId);
            img.setNoteItems(notes);
            img.setEnable(true);
            img.setAreaName(areaName);
            if ((notes.Count > 0)) {
                img.BackgroundColor = Color.FromRgba(255, 0, 0, 102);
            }
            else {
                img.BackgroundColor = Color.FromRgba(0, 255, 0, 102);
            }
            img.Margin = 0;
            TapGestureRecognizer recognizer = new TapGestureRecognizer();
            recognizer.Tapped += new System.EventHandler((s, e) => 
                    {
                        Navigation.PushAsync(new bodymapnotes(m_szID, m_szClient, ((bodymapobject)(s))));
                    });
            img.GestureRecognizers.Add(recognizer);
            grdBodyMap.Children.Add(img, x, y);
            Grid.SetRowSpan(img, height);
            Grid.SetColumnSpan(img, width);
        }
        
        void initGrid() {
            this.dots = new List<bodymapobject>(this.szBodyMapAreas.Length);
            for (int c = 0; (c < this.szBodyMapAreas.Length); c++) {
                bodymapobject bmo = new bodymapobject(c);
                this.dots.Add(bmo);
                List<NoteItem> notes = this.getNotes(this.szBodyMapAreas[c][1]);
                int areaId = App.mp.Int32Parse(this.szBodyMapAreas[c][1]);
                string areaName = this.szBodyMapAreas[c][0];
                if ((c == 0)) {
                    setBodyMapObject(3, 0, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 2)) {
                    setBodyMapObject(3, 3, 2, 3, bmo, areaId, notes, areaName);
                } else if ((c == 5)) {
                    setBodyMapObject(3, 6, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 11)) {
                    setBodyMapObject(9, 0, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 13)) {
                    setBodyMapObject(9, 3, 2, 3, bmo, areaId, notes, areaName);
                } else if ((c == 16)) {
                    setBodyMapObject(9, 6, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 22)) {
                    setBodyMapObject(3, 2, 2, 1, bmo, areaId, notes, areaName);
                } else if ((c == 31)) {
                    setBodyMapObject(9, 2, 2, 1, bmo, areaId, notes, areaName);
                } else if ((c == 1)) {
                    setBodyMapObject(2, 5, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 23)) {
                    setBodyMapObject(2, 3, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 24)) {
                    setBodyMapObject(2, 6, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 3)) {
                    setBodyMapObject(5, 5, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 25)) {
                    setBodyMapObject(5, 3, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 26)) {
                    setBodyMapObject(5, 6, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 14)) {
                    setBodyMapObject(8, 5, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 34)) {
                    setBodyMapObject(8, 3, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 35)) {
                    setBodyMapObject(8, 6, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 12)) {
                    setBodyMapObject(11, 5, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 32)) {
                    setBodyMapObject(11, 3, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 33)) {
                    setBodyMapObject(11, 6, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 4)) {
                    setBodyMapObject(1, 7, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 6)) {
                    setBodyMapObject(5, 7, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 15)) {
                    setBodyMapObject(11, 7, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 17)) {
                    setBodyMapObject(7, 7, 2, 2, bmo, areaId, notes, areaName);
                } else if ((c == 9)) {
                    setBodyMapObject(3, 13, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 10)) {
                    setBodyMapObject(4, 13, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 20)) {
                    setBodyMapObject(10, 13, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 21)) {
                    setBodyMapObject(9, 13, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 7)) {
                    setBodyMapObject(3, 10, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 27)) {
                    setBodyMapObject(3, 8, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 28)) {
                    setBodyMapObject(3, 12, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 8)) {
                    setBodyMapObject(4, 10, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 29)) {
                    setBodyMapObject(4, 8, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 30)) {
                    setBodyMapObject(4, 12, 1, 1, bmo, areaId, notes, areaName);
                } else if ((c == 19)) {
                    setBodyMapObject(9, 10, 1, 2, bmo, areaId, notes, areaName);
                }
                else if ((c == 38))
                {
                    setBodyMapObject(9, 8, 1, 2, bmo, areaId, notes, areaName);
                }

                else if ((c == 39))
                {
                    setBodyMapObject(9, 12, 1, 1, bmo, areaId, notes, areaName);
                }

                else if ((c == 18)) {
                    setBodyMapObject(10, 10, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 36)) {
                    setBodyMapObject(10, 8, 1, 2, bmo, areaId, notes, areaName);
                } else if ((c == 37)) {
                    setBodyMapObject(10, 12, 1, 1, bmo, areaId, notes, areaName);
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled) {
                if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(HomeCareLogger.Views.bodymap).GetTypeInfo().Assembly.GetName(), ResourcePath = "Views/bodymap.xaml", Instance = this})) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null)) {
                if ((global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(this.GetType()) != null)) {
                    this.__InitComponentRuntime();
                    return;
                }
            }
            global::Xamarin.Forms.OnPlatform<global::Xamarin.Forms.Thickness> onPlatform;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(onPlatform = new global::Xamarin.Forms.OnPlatform<global::Xamarin.Forms.Thickness>(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 6, 10);
            global::Xamarin.Forms.RowDefinition rowDefinition;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(rowDefinition = new global::Xamarin.Forms.RowDefinition(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 13, 26);
            global::Xamarin.Forms.RowDefinition rowDefinition1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(rowDefinition1 = new global::Xamarin.Forms.RowDefinition(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 14, 26);
            global::Xamarin.Forms.ColumnDefinition columnDefinition;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(columnDefinition = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 18, 30);
            global::Xamarin.Forms.ColumnDefinition columnDefinition1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(columnDefinition1 = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 19, 30);
            global::Xamarin.Forms.Label label;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(label = new global::Xamarin.Forms.Label(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 21, 26);
            global::Xamarin.Forms.Label label1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(label1 = new global::Xamarin.Forms.Label(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 22, 26);
            global::Xamarin.Forms.Grid grid;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(grid = new global::Xamarin.Forms.Grid(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 16, 22);
            global::Xamarin.Forms.Grid grid1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(grid1 = new global::Xamarin.Forms.Grid(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 11, 18);
            global::Xamarin.Forms.StackLayout stackLayout;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(stackLayout = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 10, 14);
            global::Xamarin.Forms.StackLayout stackLayout1;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(stackLayout1 = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 9, 10);
            global::Xamarin.Forms.Image image;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(image = new global::Xamarin.Forms.Image(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 28, 14);
            global::Xamarin.Forms.Grid grid2;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(grid2 = new global::Xamarin.Forms.Grid(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 29, 14);
            global::Xamarin.Forms.AbsoluteLayout absoluteLayout;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(absoluteLayout = new global::Xamarin.Forms.AbsoluteLayout(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 27, 10);
            global::Xamarin.Forms.Button button;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(button = new global::Xamarin.Forms.Button(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 33, 14);
            global::Xamarin.Forms.StackLayout stackLayout2;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(stackLayout2 = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 32, 10);
            global::Xamarin.Forms.StackLayout stackLayout3;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(stackLayout3 = new global::Xamarin.Forms.StackLayout(), new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 8, 6);
            global::HomeCareLogger.Views.bodymap __ParentReference;
            global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(__ParentReference = this, new global::System.Uri("D:\\Mobile Projects\\HomeCareLogger\\HomeCareLogger\\HomeCareLogger\\Views\\bodymap.xaml" +
                    ";assembly=" +
                    "HomeCareLogger.Android", System.UriKind.RelativeOrAbsolute), 2, 2);
            global::Xamarin.Forms.Internals.INameScope nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(__ParentReference);
            if ((nameScope == null)) {
                nameScope = new global::Xamarin.Forms.Internals.NameScope();
            }
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(__ParentReference, nameScope);
            nameScope.RegisterName("mainPanel1", stackLayout);
            if ((stackLayout.StyleId == null)) {
                stackLayout.StyleId = "mainPanel1";
            }
            nameScope.RegisterName("Main", grid1);
            if ((grid1.StyleId == null)) {
                grid1.StyleId = "Main";
            }
            nameScope.RegisterName("lblCompany", label);
            if ((label.StyleId == null)) {
                label.StyleId = "lblCompany";
            }
            nameScope.RegisterName("lblServiceUser", label1);
            if ((label1.StyleId == null)) {
                label1.StyleId = "lblServiceUser";
            }
            nameScope.RegisterName("ViewLayout", absoluteLayout);
            if ((absoluteLayout.StyleId == null)) {
                absoluteLayout.StyleId = "ViewLayout";
            }
            nameScope.RegisterName("imgBodyMap", image);
            if ((image.StyleId == null)) {
                image.StyleId = "imgBodyMap";
            }
            nameScope.RegisterName("grdBodyMap", grid2);
            if ((grid2.StyleId == null)) {
                grid2.StyleId = "grdBodyMap";
            }
            nameScope.RegisterName("btnBack", button);
            if ((button.StyleId == null)) {
                button.StyleId = "btnBack";
            }
            this.mainPanel1 = stackLayout;
            this.Main = grid1;
            this.lblCompany = label;
            this.lblServiceUser = label1;
            this.ViewLayout = absoluteLayout;
            this.imgBodyMap = image;
            this.grdBodyMap = grid2;
            this.btnBack = button;
            onPlatform.iOS = new global::Xamarin.Forms.Thickness(0, 20, 0, 0);
            __ParentReference.SetValue(global::Xamarin.Forms.Page.PaddingProperty, (global::Xamarin.Forms.Thickness)onPlatform);
            stackLayout3.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            stackLayout1.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            stackLayout1.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            stackLayout.SetValue(global::Xamarin.Forms.StackLayout.OrientationProperty, global::Xamarin.Forms.StackOrientation.Vertical);
            stackLayout.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            grid1.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            rowDefinition.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(grid1.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(rowDefinition);
            rowDefinition1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.RowDefinition>)(grid1.GetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty))).Add(rowDefinition1);
            columnDefinition.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(grid.GetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty))).Add(columnDefinition);
            columnDefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
            ((global::Xamarin.Forms.DefinitionCollection<global::Xamarin.Forms.ColumnDefinition>)(grid.GetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty))).Add(columnDefinition1);
            label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
            label.SetValue(global::Xamarin.Forms.Label.TextProperty, "Sample Care Services");
            label.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
            label.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
            global::Xamarin.Forms.Label __BindableObject_2 = label;
            global::Xamarin.Forms.BindableProperty __BindableProperty_3 = global::Xamarin.Forms.Label.FontSizeProperty;
            global::Xamarin.Forms.FontSizeConverter fontSizeConverter = new global::Xamarin.Forms.FontSizeConverter();
            string __Value_1 = "15";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __ServiceProvider_4 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __IServiceProvider_5 = __ServiceProvider_4;
            global::System.Type __ProvideValueTarget_7 = typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget);
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __ValueTargetProvider_9 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        label,
                        grid,
                        grid1,
                        stackLayout,
                        stackLayout1,
                        stackLayout3,
                        this}, global::Xamarin.Forms.Label.FontSizeProperty, nameScope);
            object __ProvideValueTarget_11 = __ValueTargetProvider_9;
            __IServiceProvider_5.Add(__ProvideValueTarget_7, __ValueTargetProvider_9);
            __ServiceProvider_4.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __ProvideValueTarget_11);
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __IServiceProvider_15 = __ServiceProvider_4;
            global::System.Type __ProvideValueTarget_17 = typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __XmlNamespaceResolver_19 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __XmlNamespaceResolver_19.Add("", "http://xamarin.com/schemas/2014/forms");
            __XmlNamespaceResolver_19.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __IServiceProvider_15.Add(__ProvideValueTarget_17, new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__XmlNamespaceResolver_19, typeof(HomeCareLogger.Views.bodymap).GetTypeInfo().Assembly));
            __ServiceProvider_4.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(21, 118)));
            __BindableObject_2.SetValue(__BindableProperty_3, ((global::Xamarin.Forms.IExtendedTypeConverter)fontSizeConverter).ConvertFromInvariantString(__Value_1, __ServiceProvider_4));
            label.SetValue(global::Xamarin.Forms.Label.XAlignProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(grid.Children)).Add(label);
            label1.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
            label1.SetValue(global::Xamarin.Forms.Label.TextProperty, "");
            label1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
            label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
            global::Xamarin.Forms.Label __BindableObject_26 = label1;
            global::Xamarin.Forms.BindableProperty __BindableProperty_27 = global::Xamarin.Forms.Label.FontSizeProperty;
            global::Xamarin.Forms.FontSizeConverter fontSizeConverter1 = new global::Xamarin.Forms.FontSizeConverter();
            string __Value_25 = "15";
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __ServiceProvider_28 = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __IServiceProvider_29 = __ServiceProvider_28;
            global::System.Type __ProvideValueTarget_31 = typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget);
            global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider __ValueTargetProvider_33 = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] {
                        label1,
                        grid,
                        grid1,
                        stackLayout,
                        stackLayout1,
                        stackLayout3,
                        this}, global::Xamarin.Forms.Label.FontSizeProperty, nameScope);
            object __ProvideValueTarget_35 = __ValueTargetProvider_33;
            __IServiceProvider_29.Add(__ProvideValueTarget_31, __ValueTargetProvider_33);
            __ServiceProvider_28.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), __ProvideValueTarget_35);
            global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider __IServiceProvider_39 = __ServiceProvider_28;
            global::System.Type __ProvideValueTarget_41 = typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver);
            global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver __XmlNamespaceResolver_43 = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
            __XmlNamespaceResolver_43.Add("", "http://xamarin.com/schemas/2014/forms");
            __XmlNamespaceResolver_43.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
            __IServiceProvider_39.Add(__ProvideValueTarget_41, new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(__XmlNamespaceResolver_43, typeof(HomeCareLogger.Views.bodymap).GetTypeInfo().Assembly));
            __ServiceProvider_28.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(22, 111)));
            __BindableObject_26.SetValue(__BindableProperty_27, ((global::Xamarin.Forms.IExtendedTypeConverter)fontSizeConverter1).ConvertFromInvariantString(__Value_25, __ServiceProvider_28));
            label1.SetValue(global::Xamarin.Forms.Label.XAlignProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("End"));
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(grid.Children)).Add(label1);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(grid1.Children)).Add(grid);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout.Children)).Add(grid1);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout1.Children)).Add(stackLayout);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout3.Children)).Add(stackLayout1);
            image.SetValue(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("Gbodymap.gif"));
            image.SetValue(global::Xamarin.Forms.Image.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
            image.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new global::Xamarin.Forms.Rectangle(1, 1, 1, 1));
            image.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
            image.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            image.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(absoluteLayout.Children)).Add(image);
            grid2.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Transparent);
            grid2.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new global::Xamarin.Forms.Rectangle(1, 1, 1, 1));
            grid2.SetValue(global::Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
            grid2.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0));
            grid2.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(0));
            grid2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            grid2.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(absoluteLayout.Children)).Add(grid2);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout3.Children)).Add(absoluteLayout);
            stackLayout2.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, new global::Xamarin.Forms.LayoutOptionsConverter().ConvertFromInvariantString("End"));
            stackLayout2.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.White);
            button.SetValue(global::Xamarin.Forms.Button.TextProperty, "Back");
            button.Clicked += new global::System.EventHandler(__ParentReference.Back_Tapped);
            button.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
            button.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
            button.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.6000000238418579, 0.8509804010391235, 0.9176470637321472, 1));
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout2.Children)).Add(button);
            ((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.View>)(stackLayout3.Children)).Add(stackLayout2);
            __ParentReference.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, stackLayout3);
        }
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(bodymap));
            this.mainPanel1 = this.FindByName<global::Xamarin.Forms.StackLayout>("mainPanel1");
            this.Main = this.FindByName<global::Xamarin.Forms.Grid>("Main");
            this.lblCompany = this.FindByName<global::Xamarin.Forms.Label>("lblCompany");
            this.lblServiceUser = this.FindByName<global::Xamarin.Forms.Label>("lblServiceUser");
            this.ViewLayout = this.FindByName<global::Xamarin.Forms.AbsoluteLayout>("ViewLayout");
            this.imgBodyMap = this.FindByName<global::Xamarin.Forms.Image>("imgBodyMap");
            this.grdBodyMap = this.FindByName<global::Xamarin.Forms.Grid>("grdBodyMap");
            this.btnBack = this.FindByName<global::Xamarin.Forms.Button>("btnBack");
        }
    }
}
