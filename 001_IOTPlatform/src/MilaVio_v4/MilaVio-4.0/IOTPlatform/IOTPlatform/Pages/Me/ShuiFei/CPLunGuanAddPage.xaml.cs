/*
 * Builds the rotation-program form in code, with hidden time-picker and gateway-list overlays.
 */
namespace IOTPlatform.Pages.Me.ShuiFei
{
    using Xamarin.Forms;

    public partial class CPLunGuanAddPage : ContentPage
    {
        private void InitializeComponent()
        {
            Color accentGreen = Color.FromRgb(35, 172, 56);
            Color separatorGray = Color.FromRgb(234, 235, 235);

            StackLayout CreateRow(Thickness padding) => new StackLayout
            {
                Padding = padding,
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };

            StackLayout CreateSeparator(double height) => new StackLayout
            {
                HeightRequest = height,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = separatorGray
            };

            Label CreateCaption(string text) => new Label
            {
                Text = text,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };

            // Navigation bar
            Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            StackLayout backStack = new StackLayout();
            TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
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

            titleGrid.Children.Add(new Label
            {
                Text = "添加轮灌程序",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = accentGreen,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White
            };
            btnSave.Clicked += BtnNext_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            AbsoluteLayout rootLayout = new AbsoluteLayout { BackgroundColor = separatorGray };

            // Form
            StackLayout mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            StackLayout nameRow = CreateRow(new Thickness(10, 0));
            nameRow.Children.Add(CreateCaption("轮灌名称 "));
            lbl_pointsName = new Entry
            {
                WidthRequest = 230,
                Placeholder = "请输入名称",
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            nameRow.Children.Add(lbl_pointsName);
            mainStack.Children.Add(nameRow);
            mainStack.Children.Add(CreateSeparator(1));

            StackLayout startRow = CreateRow(new Thickness(10, 0));
            startRow.Children.Add(CreateCaption("开始日期"));
            dpStartDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            startRow.Children.Add(dpStartDate);
            startRow.Children.Add(new Label
            {
                Text = "开启时间",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            });
            start_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 0)
            };
            TapGestureRecognizer startTimeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            startTimeTap.Tapped += TapOpenTime_Tapped;
            start_layout.GestureRecognizers.Add(startTimeTap);
            start_label = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = "00:00",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            start_layout.Children.Add(start_label);
            startRow.Children.Add(start_layout);
            mainStack.Children.Add(startRow);
            mainStack.Children.Add(CreateSeparator(1));

            StackLayout maxValveRow = CreateRow(new Thickness(10, 0));
            maxValveRow.Children.Add(CreateCaption("最大开阀数"));
            lblMaxVCount = new Entry
            {
                WidthRequest = 230,
                Placeholder = "请输入最大开阀数",
                Keyboard = Keyboard.Telephone,
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            lblMaxVCount.TextChanged += Lbl_TextChanged;
            maxValveRow.Children.Add(lblMaxVCount);
            mainStack.Children.Add(maxValveRow);
            mainStack.Children.Add(CreateSeparator(1));

            StackLayout cycleRow = CreateRow(new Thickness(10, 0));
            cycleRow.Children.Add(CreateCaption("循环次数 "));
            lblCycleTimes = new Entry
            {
                WidthRequest = 230,
                Placeholder = "请输入循环次数",
                Keyboard = Keyboard.Telephone,
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            lblCycleTimes.TextChanged += Lbl_TextChanged;
            cycleRow.Children.Add(lblCycleTimes);
            mainStack.Children.Add(cycleRow);
            mainStack.Children.Add(CreateSeparator(1));

            StackLayout gatewayRow = CreateRow(new Thickness(10, 0, 10, 0));
            gatewayRow.Children.Add(CreateCaption("绑定网关 "));
            lblBingingGateway = new Label
            {
                Text = "请选择网关",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 0)
            };
            TapGestureRecognizer gatewayTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            gatewayTap.Tapped += Gateway_Tapped;
            lblBingingGateway.GestureRecognizers.Add(gatewayTap);
            gatewayRow.Children.Add(lblBingingGateway);
            mainStack.Children.Add(gatewayRow);
            mainStack.Children.Add(CreateSeparator(1));

            StackLayout intervalRow = CreateRow(new Thickness(10, 0, 10, 0));
            intervalRow.Children.Add(CreateCaption("间隔时间"));
            lblInterval = new Entry
            {
                WidthRequest = 230,
                Placeholder = "请输入间隔时间",
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false
            };
            intervalRow.Children.Add(lblInterval);
            Interval_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 15, 0),
                WidthRequest = 200
            };
            TapGestureRecognizer intervalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            intervalTap.Tapped += TapOpenTime_Tapped;
            Interval_layout.GestureRecognizers.Add(intervalTap);
            Interval_label = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = "0 分钟",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Interval_layout.Children.Add(Interval_label);
            intervalRow.Children.Add(Interval_layout);
            mainStack.Children.Add(intervalRow);
            mainStack.Children.Add(CreateSeparator(8));

            StackLayout groupHeaderStack = new StackLayout
            {
                HeightRequest = 40,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 10, 0, 0)
            };
            Grid groupHeaderGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
            groupHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
            groupHeaderGrid.Children.Add(new Label
            {
                Text = "添加设备组",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);
            ImageButton addOperationButton = new ImageButton
            {
                Source = "Increase.png",
                Scale = 0.8,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            addOperationButton.Clicked += AddOperation_Click;
            groupHeaderGrid.Children.Add(addOperationButton, 2, 0);
            groupHeaderStack.Children.Add(groupHeaderGrid);
            mainStack.Children.Add(groupHeaderStack);
            rootLayout.Children.Add(mainStack);

            // Overlay behind the time picker
            OperationStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(OperationStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(OperationStack, AbsoluteLayoutFlags.All);
            TapGestureRecognizer operationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            operationTap.Tapped += SlBackground_Tapped;
            OperationStack.GestureRecognizers.Add(operationTap);
            rootLayout.Children.Add(OperationStack);

            // Time picker dialog
            customView = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(customView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(customView, AbsoluteLayoutFlags.All);
            StackLayout timePanel = new StackLayout { BackgroundColor = Color.White };
            Grid timeGrid = new Grid();
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(200) });
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            new_timepicker = new global::IOTPlatform.Views.CustomTimePicker();
            Grid.SetRow(new_timepicker, 0);
            Grid.SetColumn(new_timepicker, 0);
            Grid.SetColumnSpan(new_timepicker, 3);
            timeGrid.Children.Add(new_timepicker);
            Button confirmButton = new Button
            {
                Text = "确定",
                BackgroundColor = Color.Transparent,
                TextColor = accentGreen,
                FontSize = 16
            };
            confirmButton.Clicked += ConfirmButton_Clicked;
            timeGrid.Children.Add(confirmButton, 2, 1);
            Button cancelButton = new Button
            {
                Text = "取消",
                BackgroundColor = Color.Transparent,
                TextColor = accentGreen,
                FontSize = 16
            };
            cancelButton.Clicked += SlBackground_Tapped;
            timeGrid.Children.Add(cancelButton, 1, 1);
            timePanel.Children.Add(timeGrid);
            customView.Children.Add(timePanel);
            rootLayout.Children.Add(customView);

            // Overlay behind the gateway list
            bgStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBack_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Gateway list dialog
            typeGroupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeGroupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(typeGroupStack, AbsoluteLayoutFlags.All);
            StackLayout listHeaderStack = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            Grid listHeaderGrid = new Grid { Padding = new Thickness(4) };
            listHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            ibtnGroupBack = new ImageButton
            {
                WidthRequest = 24,
                Source = "back.png",
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(0, 8, 8, 8),
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };
            listHeaderGrid.Children.Add(ibtnGroupBack, 0, 0);
            lblParentGroup = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "选择网关",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.FromRgb(50, 172, 56),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblParentGroup.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1 });
            listHeaderGrid.Children.Add(lblParentGroup, 1, 0);
            listHeaderStack.Children.Add(listHeaderGrid);
            listHeaderStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = separatorGray
            });
            typeGroupStack.Children.Add(listHeaderStack);

            type_listview = new ListView
            {
                Margin = new Thickness(10, 0),
                RowHeight = 45,
                HeightRequest = 300,
                SelectionMode = ListViewSelectionMode.None,
                IsVisible = true
            };
            type_listview.ItemTapped += DataType_listView_ItemSelected;
            TypeListTemplate templateLoader = new TypeListTemplate { root = this };
            DataTemplate typeTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { typeTemplate, type_listview, typeGroupStack, rootLayout, this };
            type_listview.ItemTemplate = typeTemplate;
            typeGroupStack.Children.Add(type_listview);
            rootLayout.Children.Add(typeGroupStack);

            Content = rootLayout;
        }
    }
}
