/*
 * Builds the device page's view tree in code. A title bar holds back, a device count, search and
 * scan, and below it a group bar sits above a device list and a hidden type list. Hidden group and
 * type pickers are layered above them.
 */
using IOTPlatform.Commands;
using IOTPlatform.Models;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Message;
using IOTPlatform.Services;
using IOTPlatform.Util;
using IOTPlatform.ViewModels;
using IOTPlatform.ViewModels.Alarm;
using IOTPlatform.ViewModels.Device;
using IOTPlatform.Views;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage
    {
        /// <summary>
        /// Kept as fields so other members of this partial class can reach these views after
        /// construction.
        /// </summary>
        private Label lblTitle;
        private StackLayout sltGrouping;
        private Label lbl_GroupName;
        private StackLayout StackDevice;
        private ActivityIndicator indicator;
        private ListView lvwDevices;
        private StackLayout StackDeviceType;
        private ListView lvwDevicesType;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout groupStack;
        private ImageButton ibtnGroupBack;
        private Label lblParentGroup;
        private ListView GroupListView;
        private StackLayout typeGroupStack;
        private ListView type_listview;

        public DevicesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Later AbsoluteLayout children draw on top: bgStack covers the main content to catch
        /// taps, and the rounded BoxView under groupStack serves as that picker's white card.
        /// </summary>
        private void InitializeComponent()
        {
            var green = Color.FromHex("#23AC38");
            var transparent = Color.FromHex("#00000000");
            var separator = Color.FromHex("#EAEBEB");

            // Resources
            var resources = new ResourceDictionary();
            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            resources.Add(labelStyle);

            var haschildTemplate = new DataTemplate(CreateHaschildCell);
            resources.Add("haschildTemplate", haschildTemplate);
            var unhaschildTemplate = new DataTemplate(CreateUnhaschildCell);
            resources.Add("unhaschildTemplate", unhaschildTemplate);

            var groupDatalateSelector = new GroupDatalateSelector
            {
                HaschildTemplate = haschildTemplate,
                UnhaschildTemplate = unhaschildTemplate
            };
            resources.Add("groupDatalateSelector", groupDatalateSelector);
            Resources = resources;

            Icon = "equip.png";
            Title = "设备";
            BackgroundColor = green;

            // Title bar
            var titleGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 2,
                Margin = new Thickness(0, 0, 10, 0),
                BackgroundColor = Color.FromHex("#52BC1D")
            };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var ibtnBack = new ImageButton
            {
                Margin = new Thickness(0),
                Source = "back.png",
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(0, 8, 0, 8),
                BackgroundColor = transparent
            };
            ibtnBack.Clicked += IbtnBack_Click;
            titleGrid.Children.Add(ibtnBack, 0, 0);

            lblTitle = new Label
            {
                Text = "设备(0/0)",
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            titleGrid.Children.Add(lblTitle, 1, 0);

            var searchBox = new BoxView
            {
                CornerRadius = new CornerRadius(16),
                BackgroundColor = Color.FromHex("#F6F6F4")
            };
            titleGrid.Children.Add(searchBox, 2, 0);

            var searchStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0)
            };
            var searchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchTap.Tapped += Search_Clicked;
            searchStack.GestureRecognizers.Add(searchTap);
            searchStack.Children.Add(new Image
            {
                Source = "find.png",
                Scale = 0.6,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = transparent
            });
            searchStack.Children.Add(new Label
            {
                Text = "搜索设备",
                FontSize = 16,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(searchStack, 2, 0);

            var scanStack = new StackLayout();
            var scanTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            scanTap.Tapped += Scan_Clicked;
            scanStack.GestureRecognizers.Add(scanTap);
            scanStack.Children.Add(new Image
            {
                Source = "scan.png",
                Scale = 0.85,
                BackgroundColor = transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(scanStack, 3, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Content
            var rootLayout = new AbsoluteLayout { BackgroundColor = Color.White };

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            sltGrouping = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                MinimumHeightRequest = 50
            };
            sltGrouping.Children.Add(new Label
            {
                Text = "当前:",
                FontSize = 14,
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            lbl_GroupName = new Label
            {
                Text = "默认分区",
                FontSize = 14,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            sltGrouping.Children.Add(lbl_GroupName);
            var lblAllGroup = new Label
            {
                Text = "所有分区",
                FontSize = 14,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = green,
                IsVisible = true
            };
            var allGroupTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            allGroupTap.Tapped += LblAllGroup_Tapped;
            lblAllGroup.GestureRecognizers.Add(allGroupTap);
            sltGrouping.Children.Add(lblAllGroup);
            mainStack.Children.Add(sltGrouping);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = separator
            });

            StackDevice = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = transparent,
                Color = green
            };
            StackDevice.Children.Add(indicator);
            lvwDevices = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 80,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwDevices.ItemSelected += LvwDevices_ItemSelected;
            lvwDevices.ItemTemplate = new DataTemplate(CreateDeviceCell);
            StackDevice.Children.Add(lvwDevices);
            mainStack.Children.Add(StackDevice);

            StackDeviceType = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            lvwDevicesType = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 80,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwDevicesType.ItemSelected += LvwLineDevice_ItemSelected;
            lvwDevicesType.ItemTemplate = new DataTemplate(CreateDeviceTypeCell);
            StackDeviceType.Children.Add(lvwDevicesType);
            mainStack.Children.Add(StackDeviceType);
            rootLayout.Children.Add(mainStack);

            bgStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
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

            groupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);

            var groupHeader = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var groupHeaderGrid = new Grid { Padding = new Thickness(4) };
            groupHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            ibtnGroupBack = new ImageButton
            {
                WidthRequest = 24,
                Source = "leftArrows.png",
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(0, 8, 8, 8),
                BackgroundColor = transparent,
                IsVisible = false
            };
            ibtnGroupBack.Clicked += IbtnGroupBack_Click;
            groupHeaderGrid.Children.Add(ibtnGroupBack, 0, 0);

            lblParentGroup = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "选择分组",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var parentGroupTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            parentGroupTap.Tapped += ParentGroup_Tapped;
            lblParentGroup.GestureRecognizers.Add(parentGroupTap);
            groupHeaderGrid.Children.Add(lblParentGroup, 1, 0);
            groupHeader.Children.Add(groupHeaderGrid);

            groupHeader.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = separator
            });
            groupStack.Children.Add(groupHeader);

            GroupListView = new ListView
            {
                Margin = new Thickness(10, 0),
                RowHeight = 40,
                ItemTemplate = groupDatalateSelector,
                SelectionMode = ListViewSelectionMode.None
            };
            groupStack.Children.Add(GroupListView);
            rootLayout.Children.Add(groupStack);

            typeGroupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeGroupStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(typeGroupStack, AbsoluteLayoutFlags.All);

            var typePanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            var typeHeader = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var typeHeaderGrid = new Grid { Padding = new Thickness(4) };
            typeHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            typeHeaderGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择类型",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            typeHeader.Children.Add(typeHeaderGrid);
            typeHeader.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = separator
            });
            typePanel.Children.Add(typeHeader);

            type_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = separator,
                RowHeight = 60
            };
            type_listview.ItemSelected += DataType_listView_ItemSelected;
            type_listview.ItemTemplate = new DataTemplate(CreateDataTypeCell);
            typePanel.Children.Add(type_listview);
            typeGroupStack.Children.Add(typePanel);
            rootLayout.Children.Add(typeGroupStack);

            Content = rootLayout;
        }
    }
}
