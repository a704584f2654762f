/*
 * Builds this page's whole interface in code. A title bar with back and more taps sits above a web
 * view and a scrolling area. The scrolling area holds a three-column item list bound to
 * "NormalModel", an auto row, and five valve or pump switch cells. A hidden dimmed background, box
 * and number-entry popup are stacked over everything in one AbsoluteLayout. All values come from
 * binding paths on the page's BindingContext, and taps are routed to Switch_Toggled,
 * Button_Clicked, SlBackground_Tapped and the title-bar handlers.
 */
using IOTPlatform.Views;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    using Device = Xamarin.Forms.Device;

    public partial class ChuShuiGuanPage : ContentPage
    {
        private Label lblTitle;
        private CustomWKWebView cus_wkview;
        private StackLayout Stack_Layout, stack_control, bgStack, pop_view;
        private Grid grid_auto, sw_bushuifa, sw_paiwufa, sw_fangshuifa, sw_zengyabeng, sw_panglufa;
        private BoxView groupView;
        private CustomEntry Entry_Number;
        private Button Entry_Confirm, Entry_Cancel;

        private static readonly Color ClearColor = Color.FromHex("#00000000");
        private static readonly Color PanelColor = Color.FromHex("#F5F5F5");
        private static readonly Color DividerColor = Color.FromHex("#EAEBEB");
        private static readonly Color IndicatorColor = Color.FromHex("#23AC38");
        private static readonly Color SwitchOnColor = Color.FromHex("#32AC38");
        private static readonly Color SwitchThumbColor = Color.FromHex("#B0C4DE");
        private static readonly Color ButtonColor = Color.FromHex("#3897F0");

        /// <summary>
        /// Both templates wrap the same LoadDataTemplate factory. The selector stored in resources
        /// is the same instance used as the list's ItemTemplate. The root children are added in
        /// order so that later ones draw on top: the background, then the box, then the popup.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ClearColor });
            resources.Add(imageStyle);

            var normalTemplate = new DataTemplate(LoadDataTemplate);
            resources.Add("nomalTemplate", normalTemplate);

            var boolLampImageTemplate = new DataTemplate(LoadDataTemplate);
            resources.Add("boollampImageTemplate", boolLampImageTemplate);

            var selector = new ChuShuiGuanDataTemplateSelector
            {
                NormalTemplate = normalTemplate,
                BoolLampImageTemplate = boolLampImageTemplate
            };
            resources.Add("chushuiguanDataTemplateSelector", selector);

            Resources = resources;

            // Navigation bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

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
            titleGrid.Children.Add(backStack, 0, 0);

            lblTitle = new Label
            {
                Text = "智能储水罐",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(lblTitle, 1, 0);

            var moreStack = new StackLayout();
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreStack.GestureRecognizers.Add(moreTap);
            moreStack.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = ClearColor,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreStack, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Main content
            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            cus_wkview = new CustomWKWebView { HeightRequest = 200 };
            mainStack.Children.Add(cus_wkview);

            Stack_Layout = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            var itemsView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                Margin = new Thickness(8),
                HeightRequest = PlatformValue(300, 300, -1),
                BackgroundColor = PanelColor,
                ItemTemplate = selector
            };
            itemsView.SetBinding(ItemsView.ItemsSourceProperty, "NormalModel");
            Stack_Layout.Children.Add(itemsView);

            var controlArea = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            grid_auto = new Grid
            {
                ColumnSpacing = 0,
                HeightRequest = 40,
                Margin = new Thickness(5, 0, 10, 0),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            var autoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            autoTap.Tapped += Switch_Toggled;
            grid_auto.GestureRecognizers.Add(autoTap);

            var autoName = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoName.SetBinding(Label.TextProperty, "AutoHandleControl.Name");
            grid_auto.Children.Add(autoName, 0, 0);

            var autoLamp = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            autoLamp.SetBinding(Label.TextProperty, "AutoHandleControl.BoolLamp");
            grid_auto.Children.Add(autoLamp, 1, 0);

            var autoIndicator = new ActivityIndicator
            {
                Color = IndicatorColor,
                BackgroundColor = ClearColor,
                Scale = 1.2
            };
            autoIndicator.SetBinding(VisualElement.IsVisibleProperty, "AutoHandleControl.Switching1");
            autoIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "AutoHandleControl.Switching1");
            grid_auto.Children.Add(autoIndicator, 2, 0);

            var autoSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                Scale = PlatformValue(1.5, 1.1, 1),
                OnColor = SwitchOnColor,
                ThumbColor = SwitchThumbColor
            };
            autoSwitch.SetBinding(Switch.IsToggledProperty, "AutoHandleControl.BooleanValue");
            grid_auto.Children.Add(autoSwitch, 2, 0);

            controlArea.Children.Add(grid_auto);

            stack_control = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 8, 5, 5)
            };

            var valveBackground = new StackLayout { BackgroundColor = PanelColor };

            var valveGrid = new Grid { ColumnSpacing = 3, RowSpacing = 0 };
            valveGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            valveGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            valveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            valveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            valveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            valveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
            valveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            valveGrid.Children.Add(CreateDivider(), 1, 0);
            valveGrid.Children.Add(CreateDivider(), 3, 0);

            sw_bushuifa = CreateSwitchGrid("BuShuiFaControlModel");
            valveGrid.Children.Add(sw_bushuifa, 0, 0);

            sw_paiwufa = CreateSwitchGrid("PaiWuFaControlModel");
            valveGrid.Children.Add(sw_paiwufa, 2, 0);

            sw_fangshuifa = CreateSwitchGrid("FangShuiFaControlModel");
            valveGrid.Children.Add(sw_fangshuifa, 4, 0);

            valveGrid.Children.Add(CreateDivider(), 1, 1);
            valveGrid.Children.Add(CreateDivider(), 3, 1);

            sw_zengyabeng = CreateSwitchGrid("ZengyaBengControlModel");
            valveGrid.Children.Add(sw_zengyabeng, 0, 1);

            sw_panglufa = CreateSwitchGrid("PangluFaControlModel");
            valveGrid.Children.Add(sw_panglufa, 2, 1);

            valveBackground.Children.Add(valveGrid);
            stack_control.Children.Add(valveBackground);
            controlArea.Children.Add(stack_control);
            Stack_Layout.Children.Add(controlArea);

            var scrollView = new ScrollView { Content = Stack_Layout };
            mainStack.Children.Add(scrollView);

            // Popup background
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 2
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.2));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);

            // Input popup
            pop_view = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

            var inputGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });

            var inputTitle = new Label
            {
                Margin = new Thickness(0, 0, 0, 8),
                Text = "请输入数据",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Start
            };
            inputGrid.Children.Add(inputTitle, 0, 0);

            Entry_Number = new CustomEntry
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            inputGrid.Children.Add(Entry_Number, 0, 1);

            var buttonStack = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = ButtonColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Confirm);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = ButtonColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Cancel);

            inputGrid.Children.Add(buttonStack, 0, 2);
            pop_view.Children.Add(inputGrid);

            var root = new AbsoluteLayout();
            root.Children.Add(mainStack);
            root.Children.Add(bgStack);
            root.Children.Add(groupView);
            root.Children.Add(pop_view);

            Content = root;
        }

        /// <summary>
        /// The modelPath prefix picks the model. For example, "PaiWuFaControlModel" binds the cell
        /// to PaiWuFaControlModel.Name, .Switching1 and .BooleanValue.
        /// </summary>
        private Grid CreateSwitchGrid(string modelPath)
        {
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The second column stays empty, so the first column gets 1/1.3, about 77% of the
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += Switch_Toggled;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, modelPath + ".Name");
            grid.Children.Add(nameLabel, 0, 0);

            var indicator = new ActivityIndicator
            {
                Color = IndicatorColor,
                BackgroundColor = ClearColor
            };
            indicator.SetBinding(VisualElement.IsVisibleProperty, modelPath + ".Switching1");
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, modelPath + ".Switching1");
            grid.Children.Add(indicator, 0, 1);

            // The switch is disabled and only mirrors BooleanValue. Taps on the whole grid are
            // what reach Switch_Toggled.
            var valveSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                IsEnabled = false,
                Scale = PlatformValue(1.3, 1.1, 1),
                OnColor = SwitchOnColor,
                ThumbColor = SwitchThumbColor
            };
            valveSwitch.SetBinding(Switch.IsToggledProperty, modelPath + ".BooleanValue");
            grid.Children.Add(valveSwitch, 0, 1);

            return grid;
        }

        /// <summary>
        /// The divider fills a 1-wide gap column. Its vertical margins of 15 shorten it to 50
        /// within the 80-high row.
        /// </summary>
        private static StackLayout CreateDivider()
        {
            return new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 15),
                BackgroundColor = DividerColor
            };
        }

        /// <summary>
        /// For example, PlatformValue(1.3, 1.1, 1) gives 1.1 on iOS and 1 on any platform that is
        /// neither Android nor iOS.
        /// </summary>
        private static double PlatformValue(double android, double iOS, double other)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    return other;
            }
        }
    }
}
