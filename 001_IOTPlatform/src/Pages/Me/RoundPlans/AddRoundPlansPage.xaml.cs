/*
 * Builds the add-round-plan page in code: a title bar with back and save buttons, a form with rows
 * for name, start date and time, valve count, cycle count, gateway and interval, and hidden
 * overlays stacked in one AbsoluteLayout. Taps on the start-time row and on the interval row go to
 * the same handler. Tapping the gateway label goes to the gateway handler, and the gateway list
 * shows each item's Name. Save starts disabled.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Services;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    public partial class AddRoundPlansPage : ContentPage
    {
        private static readonly Color SeparatorColor = Color.FromHex("#EAEBEB");
        private static readonly Color AccentColor = Color.FromHex("#23AC38");

        private Button btnSave;
        private Entry lbl_pointsName;
        private DatePicker dpStartDate;
        private StackLayout start_layout;
        private Label start_label;
        private Entry lblMaxVCount;
        private Entry lblCycleTimes;
        private Label lblBingingGateway;
        private Entry lblInterval;
        private StackLayout Interval_layout;
        private Label Interval_label;
        private StackLayout OperationStack;
        private StackLayout customView;
        private CustomTimePicker new_timepicker;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout typeGroupStack;
        private ImageButton ibtnGroupBack;
        private Label lblParentGroup;
        private ListView type_listview;

        /// <summary>
        /// Children are added to the root in this order: form, picker backdrop, picker panel,
        /// gateway backdrop, rounded panel, gateway list. Each later child draws above the earlier
        /// ones. Both backdrops fill the page, so a tap outside a panel reaches the backdrop's tap
        /// handler.
        /// </summary>
        private void InitializeComponent()
        {
            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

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

            var titleLabel = new Label
            {
                Text = "添加轮灌程序",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleGrid.Children.Add(titleLabel);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = AccentColor,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White
            };
            btnSave.Clicked += BtnNext_Clicked;
            Grid.SetRow(btnSave, 0);
            Grid.SetColumn(btnSave, 2);
            titleGrid.Children.Add(btnSave);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var root = new AbsoluteLayout { BackgroundColor = SeparatorColor };

            // Form
            var formStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(formStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(formStack, AbsoluteLayoutFlags.All);

            var nameRow = CreateFormRow();
            nameRow.Children.Add(CreateCaption("轮灌名称 "));
            lbl_pointsName = CreateInput("请输入名称");
            nameRow.Children.Add(lbl_pointsName);
            formStack.Children.Add(nameRow);
            formStack.Children.Add(CreateSeparator(1));

            var dateRow = CreateFormRow();
            dateRow.Children.Add(CreateCaption("开始日期"));
            dpStartDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            dateRow.Children.Add(dpStartDate);
            dateRow.Children.Add(new Label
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
            var openTimeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            openTimeTap.Tapped += TapOpenTime_Tapped;
            start_layout.GestureRecognizers.Add(openTimeTap);
            start_label = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = "00:00",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            start_layout.Children.Add(start_label);
            dateRow.Children.Add(start_layout);
            formStack.Children.Add(dateRow);
            formStack.Children.Add(CreateSeparator(1));

            var maxValveRow = CreateFormRow();
            maxValveRow.Children.Add(CreateCaption("最大开阀数"));
            lblMaxVCount = CreateInput("请输入最大开阀数");
            lblMaxVCount.TextChanged += Lbl_TextChanged;
            lblMaxVCount.Keyboard = Keyboard.Telephone;
            maxValveRow.Children.Add(lblMaxVCount);
            formStack.Children.Add(maxValveRow);
            formStack.Children.Add(CreateSeparator(1));

            var cycleRow = CreateFormRow();
            cycleRow.Children.Add(CreateCaption("循环次数 "));
            lblCycleTimes = CreateInput("请输入循环次数");
            lblCycleTimes.TextChanged += Lbl_TextChanged;
            lblCycleTimes.Keyboard = Keyboard.Telephone;
            cycleRow.Children.Add(lblCycleTimes);
            formStack.Children.Add(cycleRow);
            formStack.Children.Add(CreateSeparator(1));

            var gatewayRow = CreateFormRow();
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
            var gatewayTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            gatewayTap.Tapped += Gateway_Tapped;
            lblBingingGateway.GestureRecognizers.Add(gatewayTap);
            gatewayRow.Children.Add(lblBingingGateway);
            formStack.Children.Add(gatewayRow);
            formStack.Children.Add(CreateSeparator(1));

            var intervalRow = CreateFormRow();
            intervalRow.Children.Add(CreateCaption("间隔时间"));
            lblInterval = CreateInput("请输入间隔时间（分钟）");
            lblInterval.IsVisible = false;
            intervalRow.Children.Add(lblInterval);
            Interval_layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 15, 0),
                WidthRequest = 200
            };
            var intervalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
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
            formStack.Children.Add(intervalRow);
            formStack.Children.Add(CreateSeparator(8));

            var addGroupStack = new StackLayout
            {
                HeightRequest = 40,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 10, 0, 0)
            };
            var addGroupGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
            addGroupGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            addGroupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
            addGroupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            addGroupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            addGroupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 5 });
            var addGroupLabel = new Label
            {
                Text = "添加设备组",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(addGroupLabel, 0);
            Grid.SetColumn(addGroupLabel, 1);
            addGroupGrid.Children.Add(addGroupLabel);
            var addGroupButton = new ImageButton
            {
                Source = "Increase.png",
                Scale = 0.8,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            addGroupButton.Clicked += AddOperation_Click;
            Grid.SetRow(addGroupButton, 0);
            Grid.SetColumn(addGroupButton, 2);
            addGroupGrid.Children.Add(addGroupButton);
            addGroupStack.Children.Add(addGroupGrid);
            formStack.Children.Add(addGroupStack);

            root.Children.Add(formStack);

            // Time picker overlay
            OperationStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(OperationStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(OperationStack, AbsoluteLayoutFlags.All);
            var operationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            operationTap.Tapped += SlBackground_Tapped;
            OperationStack.GestureRecognizers.Add(operationTap);
            root.Children.Add(OperationStack);

            customView = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(customView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(customView, AbsoluteLayoutFlags.All);
            var pickerStack = new StackLayout { BackgroundColor = Color.White };
            var pickerGrid = new Grid();
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = 200 });
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            new_timepicker = new CustomTimePicker();
            Grid.SetRow(new_timepicker, 0);
            Grid.SetColumn(new_timepicker, 0);
            Grid.SetColumnSpan(new_timepicker, 3);
            pickerGrid.Children.Add(new_timepicker);

            var confirmButton = new Button
            {
                Text = "确定",
                BackgroundColor = new Color(0, 0, 0, 0),
                TextColor = AccentColor,
                FontSize = 16
            };
            confirmButton.Clicked += ConfirmButton_Clicked;
            Grid.SetRow(confirmButton, 1);
            Grid.SetColumn(confirmButton, 2);
            pickerGrid.Children.Add(confirmButton);

            var cancelButton = new Button
            {
                Text = "取消",
                BackgroundColor = new Color(0, 0, 0, 0),
                TextColor = AccentColor,
                FontSize = 16
            };
            cancelButton.Clicked += SlBackground_Tapped;
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 1);
            pickerGrid.Children.Add(cancelButton);

            pickerStack.Children.Add(pickerGrid);
            customView.Children.Add(pickerStack);
            root.Children.Add(customView);

            // Gateway selection overlay
            bgStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBack_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            root.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 10
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            root.Children.Add(groupView);

            typeGroupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeGroupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(typeGroupStack, AbsoluteLayoutFlags.All);

            var groupHeaderStack = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var groupHeaderGrid = new Grid { Padding = new Thickness(4) };
            groupHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });

            ibtnGroupBack = new ImageButton
            {
                WidthRequest = 24,
                Source = "back.png",
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(0, 8, 8, 8),
                BackgroundColor = new Color(0, 0, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(ibtnGroupBack, 0);
            Grid.SetColumn(ibtnGroupBack, 0);
            groupHeaderGrid.Children.Add(ibtnGroupBack);

            lblParentGroup = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "选择网关",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.FromHex("#32AC38"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblParentGroup.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1 });
            Grid.SetRow(lblParentGroup, 0);
            Grid.SetColumn(lblParentGroup, 1);
            groupHeaderGrid.Children.Add(lblParentGroup);

            groupHeaderStack.Children.Add(groupHeaderGrid);
            groupHeaderStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = SeparatorColor
            });
            typeGroupStack.Children.Add(groupHeaderStack);

            type_listview = new ListView
            {
                Margin = new Thickness(10, 0),
                RowHeight = 45,
                HeightRequest = 300,
                SelectionMode = ListViewSelectionMode.None,
                IsVisible = true
            };
            type_listview.ItemTapped += DataType_listView_ItemSelected;
            type_listview.ItemTemplate = new DataTemplate(() =>
            {
                var cell = new TextCell { TextColor = Color.Black };
                cell.SetBinding(TextCell.TextProperty, "Name");
                return cell;
            });
            typeGroupStack.Children.Add(type_listview);
            root.Children.Add(typeGroupStack);

            Content = root;
        }

        private static StackLayout CreateFormRow()
        {
            // Each row is a white horizontal strip 50 units high. The gaps between rows come from
            // CreateSeparator: 1 unit between fields and 8 before the device-group row.
            return new StackLayout
            {
                Padding = new Thickness(10, 0),
                HeightRequest = 50,
                Margin = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };
        }

        private static StackLayout CreateSeparator(double height)
        {
            return new StackLayout
            {
                HeightRequest = height,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = SeparatorColor
            };
        }

        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
        }

        private static Entry CreateInput(string placeholder)
        {
            // The width is fixed at 230. After creation, the max-valve and cycle-count entries
            // also get the telephone keyboard and the shared Lbl_TextChanged handler.
            return new Entry
            {
                WidthRequest = 230,
                Placeholder = placeholder,
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
        }
    }
}
