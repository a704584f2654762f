/*
 * Builds the page in code: a title bar with tap handlers, a web view, and a scrolling panel whose
 * three-column item list binds to NormalModel and gets its item templates from a selector kept in
 * the page resources. Control rows below bind to AutoHandleControl; the irrigation and fertiliser
 * grids start hidden. Hidden overlays for a dimmed background, number entry and a list sit above
 * the content in one AbsoluteLayout, and each named field is registered in the page name scope.
 */
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    using Device = Xamarin.Forms.Device;

    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        private Label lblTitle, lbl_model;
        private CustomWKWebView cus_wkview;
        /// <summary>
        /// bgStack, pop_view and stack_list start hidden and cover the main stack in the root
        /// AbsoluteLayout.
        /// </summary>
        private StackLayout Stack_Layout, stack_control, bgStack, pop_view, stack_list;
        private Grid grid_auto, grid_auto_model, grid_damp, grid_water, grid_shuifeiji;
        private BoxView groupView;
        private CustomEntry Entry_Number;
        private Button Entry_Confirm, Entry_Cancel;
        private ListView type_listview;

        private void InitializeComponent()
        {
            var panelBackground = Color.FromRgb(245, 245, 245);
            var buttonBackground = Color.FromRgb(56, 151, 240);

            // Page resources
            var resources = new ResourceDictionary();
            Resources = resources;

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0, 0, 0, 0) });
            resources.Add(imageStyle);

            var normalTemplate = CreateDataItemTemplate();
            resources.Add("nomalTemplate", normalTemplate);

            var boolLampImageTemplate = CreateDataItemTemplate();
            resources.Add("boollampImageTemplate", boolLampImageTemplate);

            var writeTemplate = CreateDataItemTemplate();
            resources.Add("writeTemplate", writeTemplate);

            var templateSelector = new DantongdaoSFJDataTemplateSelector
            {
                NormalTemplate = normalTemplate,
                WriteTemplate = writeTemplate,
                BoolLampImageTemplate = boolLampImageTemplate
            };
            resources.Add("dantongdaoDataTemplateSelector", templateSelector);

            // Navigation title bar
            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                RowDefinitions = { new RowDefinition { Height = 44 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };

            var backStack = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            Grid.SetRow(backStack, 0);
            Grid.SetColumn(backStack, 0);
            titleGrid.Children.Add(backStack);

            lblTitle = new Label
            {
                Text = "温室大棚",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            var moreStack = new StackLayout();
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreStack.GestureRecognizers.Add(moreTap);
            moreStack.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            Grid.SetRow(moreStack, 0);
            Grid.SetColumn(moreStack, 2);
            titleGrid.Children.Add(moreStack);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page content
            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            cus_wkview = new CustomWKWebView { HeightRequest = 200 };
            mainStack.Children.Add(cus_wkview);

            var scrollView = new ScrollView();
            Stack_Layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 20)
            };

            var itemsView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = new Thickness(8),
                BackgroundColor = panelBackground,
                ItemTemplate = templateSelector
            };
            itemsView.HeightRequest = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 410 : -1;
            itemsView.SetBinding(ItemsView.ItemsSourceProperty, "NormalModel");
            Stack_Layout.Children.Add(itemsView);

            stack_control = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            // Automatic control row
            grid_auto = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(8, 0, 8, 8),
                Padding = new Thickness(6, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 80 }
                }
            };
            var autoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            autoTap.Tapped += Switch_Toggled;
            grid_auto.GestureRecognizers.Add(autoTap);

            var autoNameLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoNameLabel.SetBinding(Label.TextProperty, "AutoHandleControl.Name");
            Grid.SetColumn(autoNameLabel, 0);
            grid_auto.Children.Add(autoNameLabel);

            var autoLampLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoLampLabel.SetBinding(Label.TextProperty, "AutoHandleControl.BoolLamp");
            Grid.SetColumn(autoLampLabel, 1);
            grid_auto.Children.Add(autoLampLabel);

            var autoSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                OnColor = Color.FromRgb(50, 172, 56),
                ThumbColor = Color.FromRgb(176, 196, 222)
            };
            autoSwitch.SetBinding(Switch.IsToggledProperty, "AutoHandleControl.BooleanValue");
            autoSwitch.Scale = Device.RuntimePlatform == Device.Android ? 1.5 : Device.RuntimePlatform == Device.iOS ? 1.1 : 1;
            Grid.SetColumn(autoSwitch, 2);
            grid_auto.Children.Add(autoSwitch);
            stack_control.Children.Add(grid_auto);

            // Automatic run mode row
            grid_auto_model = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = panelBackground,
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0),
                RowDefinitions = { new RowDefinition { Height = 50 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            var modelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            modelTap.Tapped += Select_Model_Tapped;
            grid_auto_model.GestureRecognizers.Add(modelTap);

            var modelCaption = CreateCaption("自动运行模式", TextAlignment.Start);
            Grid.SetRow(modelCaption, 0);
            Grid.SetColumn(modelCaption, 0);
            grid_auto_model.Children.Add(modelCaption);

            var modelStack = new StackLayout { HeightRequest = 50, BackgroundColor = Color.LightGray };
            var modelGrid = new Grid
            {
                HeightRequest = 48,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };
            lbl_model = new Label
            {
                Text = "温度联动",
                TextColor = Color.Green,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lbl_model, 0);
            modelGrid.Children.Add(lbl_model);
            var modelArrow = new Image
            {
                Source = "arrows_down.png",
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(modelArrow, 1);
            modelGrid.Children.Add(modelArrow);
            modelStack.Children.Add(modelGrid);
            Grid.SetRow(modelStack, 0);
            Grid.SetColumn(modelStack, 1);
            grid_auto_model.Children.Add(modelStack);
            stack_control.Children.Add(grid_auto_model);

            // Temperature limits
            grid_damp = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = panelBackground,
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 6, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            AddToGrid(grid_damp, CreateCaption("开启温度上限", TextAlignment.Start), 0, 0);
            AddToGrid(grid_damp, CreateCaption("关闭温度下限", TextAlignment.Start), 1, 0);
            AddToGrid(grid_damp, CreateValueBox("35"), 0, 1);
            AddToGrid(grid_damp, CreateValueBox("70"), 1, 1);
            var dampStart = CreateStartBar();
            Grid.SetColumnSpan(dampStart, 2);
            AddToGrid(grid_damp, dampStart, 2, 0);
            stack_control.Children.Add(grid_damp);

            // Irrigation time
            grid_water = new Grid
            {
                IsVisible = false,
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = panelBackground,
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            AddToGrid(grid_water, CreateCaption("灌溉时长", TextAlignment.Center), 0, 0);
            AddToGrid(grid_water, CreateValueBox("70"), 0, 1);
            var waterStart = CreateStartBar();
            Grid.SetColumnSpan(waterStart, 2);
            AddToGrid(grid_water, waterStart, 1, 0);
            stack_control.Children.Add(grid_water);

            // Water and fertiliser amount
            grid_shuifeiji = new Grid
            {
                IsVisible = false,
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = panelBackground,
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                }
            };
            AddToGrid(grid_shuifeiji, CreateCaption("水肥量", TextAlignment.Center), 0, 0);
            AddToGrid(grid_shuifeiji, CreateValueBox("70"), 0, 1);
            AddToGrid(grid_shuifeiji, new Label { BackgroundColor = Color.White, Text = "废液统计清零" }, 1, 0);
            AddToGrid(grid_shuifeiji, new Label { BackgroundColor = Color.White, Text = "水肥量统计清零" }, 1, 1);
            var fertiliserStart = CreateStartBar();
            Grid.SetColumnSpan(fertiliserStart, 2);
            AddToGrid(grid_shuifeiji, fertiliserStart, 2, 0);
            stack_control.Children.Add(grid_shuifeiji);

            Stack_Layout.Children.Add(stack_control);
            scrollView.Content = Stack_Layout;
            mainStack.Children.Add(scrollView);
            rootLayout.Children.Add(mainStack);

            // Dimmed background behind popups
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(0, 0, 0, 170)
            };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                IsVisible = false,
                CornerRadius = 2
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.2));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Number entry popup
            pop_view = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

            var popGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 48 }
                }
            };

            var popTitle = new Label
            {
                Margin = new Thickness(0, 0, 0, 8),
                Text = "请输入数据",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(popTitle, 0);
            popGrid.Children.Add(popTitle);

            Entry_Number = new CustomEntry
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromRgb(186, 186, 186),
                FontSize = 16
            };
            Grid.SetRow(Entry_Number, 1);
            popGrid.Children.Add(Entry_Number);

            var popButtons = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = buttonBackground,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Button_Clicked;
            popButtons.Children.Add(Entry_Confirm);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = buttonBackground,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Button_Clicked;
            popButtons.Children.Add(Entry_Cancel);
            Grid.SetRow(popButtons, 2);
            popGrid.Children.Add(popButtons);

            pop_view.Children.Add(popGrid);
            rootLayout.Children.Add(pop_view);

            // Selection list popup
            stack_list = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(stack_list, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(stack_list, AbsoluteLayoutFlags.All);

            type_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 45
            };
            type_listview.ItemSelected += DataType_listView_ItemSelected;
            var listItemTemplate = CreateNameCellTemplate();
            type_listview.ItemTemplate = listItemTemplate;
            stack_list.Children.Add(type_listview);
            rootLayout.Children.Add(stack_list);

            Content = rootLayout;

            // Named elements
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            void Register(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }
            Register("lblTitle", lblTitle);
            Register("cus_wkview", cus_wkview);
            Register("Stack_Layout", Stack_Layout);
            Register("stack_control", stack_control);
            Register("grid_auto", grid_auto);
            Register("grid_auto_model", grid_auto_model);
            Register("lbl_model", lbl_model);
            Register("grid_damp", grid_damp);
            Register("grid_water", grid_water);
            Register("grid_shuifeiji", grid_shuifeiji);
            Register("bgStack", bgStack);
            Register("groupView", groupView);
            Register("pop_view", pop_view);
            Register("Entry_Number", Entry_Number);
            Register("Entry_Confirm", Entry_Confirm);
            Register("Entry_Cancel", Entry_Cancel);
            Register("stack_list", stack_list);
            Register("type_listview", type_listview);
        }

        private static Label CreateCaption(string text, TextAlignment horizontalAlignment)
        {
            return new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = horizontalAlignment,
                FontSize = 14,
                TextColor = Color.Black
            };
        }

        /// <summary>
        /// A gray outer stack frames a white inner box 50 high that holds the value label.
        /// </summary>
        private static StackLayout CreateValueBox(string text)
        {
            var outer = new StackLayout { BackgroundColor = Color.Gray };
            var inner = new StackLayout { BackgroundColor = Color.White, HeightRequest = 50 };
            inner.Children.Add(new Label { Text = text, VerticalTextAlignment = TextAlignment.Center });
            outer.Children.Add(inner);
            return outer;
        }

        private static StackLayout CreateStartBar()
        {
            var bar = new StackLayout { BackgroundColor = Color.Green };
            bar.Children.Add(new Label
            {
                Text = "开始执行",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            return bar;
        }

        /// <summary>
        /// Sets the child's row and column before adding it to the grid.
        /// </summary>
        private static void AddToGrid(Grid grid, View view, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }
    }
}
