/*
 * Builds the device control page in code, wiring a hidden land switch, a device type strip and a
 * template-selected device list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Utils;
using ZXing;
using IOTPlatform.Services;
using Rg.Plugins.Popup.Services;
using IOTPlatform.Pages.Home;
using IOTPlatform.Pages.Device;
using Plugin.Media.Abstractions;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// The template selector is built first because it becomes the device list's item template.
        /// </summary>
        private void InitializeComponent()
        {
            //页面资源
            Resources = new ResourceDictionary();

            Style labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            Resources.Add(labelStyle);

            DataTemplate diancifaTemplate = new DataTemplate(LoadDiancifaTemplate);
            Resources.Add("diancifaTemplate", diancifaTemplate);
            DataTemplate shuangkongDDF = new DataTemplate(LoadShuangkongDDFTemplate);
            Resources.Add("shuangkongDDF", shuangkongDDF);
            DataTemplate shuangkongDCF = new DataTemplate(LoadShuangkongDCFTemplate);
            Resources.Add("shuangkongDCF", shuangkongDCF);
            DataTemplate wuxianDDF = new DataTemplate(LoadWuxianDDFTemplate);
            Resources.Add("wuxianDDF", wuxianDDF);
            DataTemplate shuibiaoCGQ = new DataTemplate(LoadShuibiaoCGQTemplate);
            Resources.Add("shuibiaoCGQ", shuibiaoCGQ);
            DataTemplate normalDevice = new DataTemplate(LoadNormalDeviceTemplate);
            Resources.Add("normalDevice", normalDevice);
            DataTemplate cjTypeCGL = new DataTemplate(LoadCjTypeCGLTemplate);
            Resources.Add("cjTypeCGL", cjTypeCGL);
            DataTemplate rainFallTemplate = new DataTemplate(LoadRainFallTemplate);
            Resources.Add("rainFallTemplate", rainFallTemplate);
            DataTemplate dampyaliFankuiTemplate = new DataTemplate(LoadDampyaliFankuiTemplate);
            Resources.Add("dampyaliFankuiTemplate", dampyaliFankuiTemplate);
            DataTemplate soilNPKTempDampSoilTemplate = new DataTemplate(LoadSoilNPKTempDampSoilTemplate);
            Resources.Add("soilNPKTempDampSoilTemplate", soilNPKTempDampSoilTemplate);
            DataTemplate fourTempDampTemplate = new DataTemplate(LoadFourTempDampTemplate);
            Resources.Add("fourTempDampTemplate", fourTempDampTemplate);
            DataTemplate sixTempDampTemplate = new DataTemplate(LoadSixTempDampTemplate);
            Resources.Add("sixTempDampTemplate", sixTempDampTemplate);

            //根据设备类型选择模板
            DeviceControlDataTemplateSelector templateSelector = new DeviceControlDataTemplateSelector
            {
                DiancifaDataTemplate = diancifaTemplate,
                ShuangKongDDFDataTemplate = shuangkongDDF,
                ShuangKongDCDataTemplate = shuangkongDCF,
                WuXianDDFDataTemplate = wuxianDDF,
                ShuiBiaoCGQDataTemplate = shuibiaoCGQ,
                NormalDataTemplate = normalDevice,
                DampYePHYaliDataTemplate = cjTypeCGL,
                RainFallDataTemplate = rainFallTemplate,
                DampYaliFankuiDataTemplate = dampyaliFankuiTemplate,
                SoilNPKTempDampSoilDataTemplate = soilNPKTempDampSoilTemplate,
                FourTempDampDataTemplate = fourTempDampTemplate,
                SixTempDampDataTemplate = sixTempDampTemplate
            };
            Resources.Add("deviceDatalateSelector", templateSelector);

            //标题栏
            Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            StackLayout backLayout = new StackLayout();
            Grid.SetRow(backLayout, 0);
            Grid.SetColumn(backLayout, 0);
            TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backLayout.GestureRecognizers.Add(backTap);
            backLayout.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backLayout);

            lblTitle = new Label
            {
                Text = "设备控制",
                TextColor = Color.White,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            //页面内容
            StackLayout mainLayout = new StackLayout();

            Grid landGrid = new Grid
            {
                IsVisible = false,
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            landGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            landGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label landLabel = new Label
            {
                Text = "设备/地块",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(landLabel, 0);
            landGrid.Children.Add(landLabel);

            swLand = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 1.3
                    : Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.1 : 1.0,
                Margin = new Thickness(25, 8, 0, 8),
                OnColor = Color.FromHex("#32AC38"),
                ThumbColor = Color.FromHex("#B0C4DE")
            };
            Grid.SetColumn(swLand, 1);
            swLand.Toggled += swLand_Toggled;
            landGrid.Children.Add(swLand);
            mainLayout.Children.Add(landGrid);

            mainLayout.Children.Add(new StackLayout
            {
                IsVisible = false,
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.FromHex("#EAEBEB")
            });

            //设备类型栏
            type_lands = new CollectionView
            {
                StyleId = "type_lands",
                Margin = new Thickness(10, 10, 10, 0),
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                BackgroundColor = new Color(0, 0, 0, 0),
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 45,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(LoadDeviceTypeTemplate)
            };
            type_lands.SelectionChanged += Device_type_SelectionChanged;
            mainLayout.Children.Add(type_lands);

            //设备列表
            StackLayout listLayout = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);

            lvw_devices = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "lvw_devices",
                ItemTemplate = templateSelector,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvw_devices.ItemSelected += LvwPoints_ItemSelected;
            listLayout.Children.Add(lvw_devices);
            mainLayout.Children.Add(listLayout);

            Content = mainLayout;
        }
    }
}
