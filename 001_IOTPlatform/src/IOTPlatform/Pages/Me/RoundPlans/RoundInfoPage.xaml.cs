/*
 * Builds the page's controls in code: settings grid, device list, hidden time-picker popup.
 */
using System;
using IOTPlatform.Views;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    public partial class RoundInfoPage : ContentPage
    {
        /// <summary>
        /// Creates and assigns every control field, wires the tap and click handlers, then sets
        /// Content last.
        /// </summary>
        private void InitializeComponent()
        {
            var dividerColor = Color.FromHex("#EAEBEB");
            var accentColor = Color.FromHex("#23AC38");

            TapGestureRecognizer Tap(EventHandler handler)
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += handler;
                return tap;
            }

            StackLayout Divider()
            {
                return new StackLayout { HeightRequest = 1, BackgroundColor = dividerColor };
            }

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backLayout = new StackLayout();
            backLayout.GestureRecognizers.Add(Tap(IbtnBack_Click));
            backLayout.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backLayout);

            lblName = new Label
            {
                Text = "定时排程信息",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lblName, 1);
            titleGrid.Children.Add(lblName);

            var removeLayout = new StackLayout();
            Grid.SetColumn(removeLayout, 2);
            removeLayout.GestureRecognizers.Add(Tap(RemoveTiming_Tapped));
            removeLayout.Children.Add(new Image
            {
                Source = "Renve.png",
                Scale = 0.9,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(removeLayout);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout { BackgroundColor = dividerColor };

            var scrollView = new ScrollView();
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            var mainStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // Plan settings
            var infoGrid = new Grid
            {
                Padding = new Thickness(0, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(infoGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(infoGrid, AbsoluteLayoutFlags.WidthProportional);
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 51 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 51 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 51 });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var startGrid = new Grid { Padding = new Thickness(0, 0), BackgroundColor = Color.White };
            Grid.SetColumnSpan(startGrid, 2);
            startGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            startGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            startGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var startStack = new StackLayout { HeightRequest = 50, Orientation = StackOrientation.Horizontal };
            lbl_startDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 0, 5, 0),
                TextColor = Color.Black,
                FontSize = 14,
                Format = "yyyy-MM-dd"
            };
            startStack.Children.Add(lbl_startDate);

            start_layout = new StackLayout { Margin = new Thickness(0, 0, 15, 0) };
            start_layout.GestureRecognizers.Add(Tap(TapOpenTime_Tapped));
            lbl_starTime = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = "",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            start_layout.Children.Add(lbl_starTime);
            startStack.Children.Add(start_layout);
            startGrid.Children.Add(startStack);

            lbl_timecount = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 15, 0),
                FontSize = 15,
                TextColor = accentColor,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lbl_timecount.SetBinding(Label.TextProperty, "CountDownTitle");
            Grid.SetColumn(lbl_timecount, 1);
            startGrid.Children.Add(lbl_timecount);
            infoGrid.Children.Add(startGrid);

            var maxVStack = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.White };
            Grid.SetRow(maxVStack, 1);
            maxVStack.Children.Add(Divider());
            layout_maxV = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 50 };
            layout_maxV.GestureRecognizers.Add(Tap(MaxVCount_Tapped));
            layout_maxV.Children.Add(new Label
            {
                Text = "最大开阀数 ",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            });
            lblMaxVCount = new Label
            {
                Text = "",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 15, 0)
            };
            layout_maxV.Children.Add(lblMaxVCount);
            maxVStack.Children.Add(layout_maxV);
            maxVStack.Children.Add(Divider());
            infoGrid.Children.Add(maxVStack);

            var intervalStack = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.White };
            Grid.SetRow(intervalStack, 1);
            Grid.SetColumn(intervalStack, 1);
            intervalStack.Children.Add(Divider());
            layout_inteval = new Grid { HeightRequest = 50, RowSpacing = 0, ColumnSpacing = 0 };
            layout_inteval.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout_inteval.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout_inteval.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout_inteval.Children.Add(new Label
            {
                Text = "循环间隔",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            });
            lblInterval = new Entry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Placeholder = "请输入间隔时间（分钟）",
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(lblInterval, 1);
            layout_inteval.Children.Add(lblInterval);
            var minuteLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                Text = "分钟",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(minuteLabel, 2);
            layout_inteval.Children.Add(minuteLabel);
            intervalStack.Children.Add(layout_inteval);
            intervalStack.Children.Add(Divider());
            infoGrid.Children.Add(intervalStack);

            var cycleStack = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.White };
            Grid.SetRow(cycleStack, 2);
            cycleStack.GestureRecognizers.Add(Tap(CycleTimes_Tapped));
            var cycleRow = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White, HeightRequest = 50 };
            cycleRow.Children.Add(new Label
            {
                Text = "当前轮数",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            });
            lblCycleTimes = new Label
            {
                Text = "",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 15, 0)
            };
            cycleRow.Children.Add(lblCycleTimes);
            cycleStack.Children.Add(cycleRow);
            cycleStack.Children.Add(Divider());
            infoGrid.Children.Add(cycleStack);

            var groupStack = new StackLayout { Orientation = StackOrientation.Vertical, BackgroundColor = Color.White };
            Grid.SetRow(groupStack, 2);
            Grid.SetColumn(groupStack, 1);
            var groupRow = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 50 };
            groupRow.Children.Add(new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                Text = "当前组名",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            lbl_roundIndex = new Label
            {
                Text = "",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            groupRow.Children.Add(lbl_roundIndex);
            groupStack.Children.Add(groupRow);
            groupStack.Children.Add(Divider());
            infoGrid.Children.Add(groupStack);

            // Task status and reset
            var statusGrid = new Grid();
            Grid.SetRow(statusGrid, 3);
            Grid.SetColumnSpan(statusGrid, 2);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = 8 });
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = 43 });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var statusSeparator = new StackLayout { BackgroundColor = dividerColor };
            Grid.SetColumnSpan(statusSeparator, 3);
            statusGrid.Children.Add(statusSeparator);

            var statusLayout = new StackLayout();
            Grid.SetRow(statusLayout, 1);
            statusLayout.GestureRecognizers.Add(Tap(Status_Tapped));
            lblStatus = new Label
            {
                HeightRequest = 45,
                IsEnabled = false,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            statusLayout.Children.Add(lblStatus);
            statusGrid.Children.Add(statusLayout);

            var statusDivider = new StackLayout { BackgroundColor = dividerColor };
            Grid.SetColumn(statusDivider, 1);
            Grid.SetRowSpan(statusDivider, 2);
            statusGrid.Children.Add(statusDivider);

            indicator = new ActivityIndicator
            {
                Scale = 0.8,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Color = accentColor
            };
            Grid.SetRow(indicator, 1);
            Grid.SetColumnSpan(indicator, 3);
            statusGrid.Children.Add(indicator);

            var resetLayout = new StackLayout();
            Grid.SetRow(resetLayout, 1);
            Grid.SetColumn(resetLayout, 2);
            resetLayout.GestureRecognizers.Add(Tap(ResetTapGestureRecognizer_Tapped));
            resetLayout.Children.Add(new Label
            {
                Text = "重置任务",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            });
            statusGrid.Children.Add(resetLayout);
            infoGrid.Children.Add(statusGrid);

            mainStack.Children.Add(infoGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 8, BackgroundColor = dividerColor });

            // Device groups header
            var devicesHeader = new StackLayout
            {
                HeightRequest = 50,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 0, 0, 0)
            };
            var devicesHeaderGrid = new Grid { Margin = new Thickness(0, 0, 6, 0) };
            devicesHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            devicesHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
            devicesHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            devicesHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });

            var devicesTitle = new Label
            {
                Text = "设备组",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(devicesTitle, 1);
            devicesHeaderGrid.Children.Add(devicesTitle);

            btn_devAdd = new ImageButton
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Padding = new Thickness(5, 5, 5, 5),
                Source = "Increase.png",
                Scale = 0.9,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            btn_devAdd.Clicked += AddOperation_Click;
            Grid.SetColumn(btn_devAdd, 2);
            devicesHeaderGrid.Children.Add(btn_devAdd);
            devicesHeader.Children.Add(devicesHeaderGrid);
            mainStack.Children.Add(devicesHeader);

            lvwDevices = new ListView
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.White,
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwDevices.ItemSelected += LvwOperation_ItemSelected;
            var deviceTemplate = new DeviceItemTemplate { root = this };
            var itemTemplate = new DataTemplate(deviceTemplate.LoadDataTemplate);
            deviceTemplate.parentValues = new object[] { itemTemplate, lvwDevices, mainStack, scrollView, rootLayout, this };
            lvwDevices.ItemTemplate = itemTemplate;
            mainStack.Children.Add(lvwDevices);

            scrollView.Content = mainStack;
            rootLayout.Children.Add(scrollView);

            // Popup overlay
            OperationStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            AbsoluteLayout.SetLayoutBounds(OperationStack, new Rectangle(0, 357, 1, 1));
            AbsoluteLayout.SetLayoutFlags(OperationStack, AbsoluteLayoutFlags.All);
            OperationStack.GestureRecognizers.Add(Tap(SlBackground_Tapped));
            rootLayout.Children.Add(OperationStack);

            customView = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(customView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(customView, AbsoluteLayoutFlags.All);

            var popupStack = new StackLayout { BackgroundColor = Color.White };
            var popupGrid = new Grid();
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = 200 });
            popupGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            new_timepicker = new CustomTimePicker();
            Grid.SetColumnSpan(new_timepicker, 3);
            popupGrid.Children.Add(new_timepicker);

            var confirmButton = new Button
            {
                Text = "确定",
                BackgroundColor = Color.Transparent,
                TextColor = accentColor,
                FontSize = 16
            };
            confirmButton.Clicked += ConfirmButton_Clicked;
            Grid.SetRow(confirmButton, 1);
            Grid.SetColumn(confirmButton, 2);
            popupGrid.Children.Add(confirmButton);

            var cancelButton = new Button
            {
                Text = "取消",
                BackgroundColor = Color.Transparent,
                TextColor = accentColor,
                FontSize = 16
            };
            cancelButton.Clicked += SlBackground_Tapped;
            Grid.SetRow(cancelButton, 1);
            Grid.SetColumn(cancelButton, 1);
            popupGrid.Children.Add(cancelButton);

            popupStack.Children.Add(popupGrid);
            customView.Children.Add(popupStack);
            rootLayout.Children.Add(customView);

            Content = rootLayout;
        }
    }
}
