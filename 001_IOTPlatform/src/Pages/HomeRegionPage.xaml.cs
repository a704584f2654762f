/*
 * Builds the home page in code: a weather header, four tap tiles, region lists, and two hidden
 * popups layered over the main stack.
 */
namespace IOTPlatform.Pages
{
    using IOTPlatform.Pages.Device;
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.SignalR.Client;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class HomeRegionPage : ContentPage
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            resources.Add(labelStyle);

            var haschildTemplate = new DataTemplate(LoadHaschildTemplate);
            resources.Add("haschildTemplate", haschildTemplate);
            var unhaschildTemplate = new DataTemplate(LoadUnhaschildTemplate);
            resources.Add("unhaschildTemplate", unhaschildTemplate);

            var groupDataTemplateSelector = new GroupDataTemplateSelector
            {
                HaschildTemplate = haschildTemplate,
                UnhaschildTemplate = unhaschildTemplate
            };
            resources.Add("groupDataTemplateSelector", groupDataTemplateSelector);

            Resources = resources;
            Icon = "equip.png";
            Title = "首页";
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            var transparent = new Color(0, 0, 0, 0);
            var lightGray = Color.FromHex("#EAEBEB");

            var rootLayout = new AbsoluteLayout
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex("#F2FFF3")
            };
            AbsoluteLayout.SetLayoutBounds(rootLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(rootLayout, AbsoluteLayoutFlags.All);

            var mainStack = new StackLayout { Padding = new Thickness(0, 0, 0, 3) };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // Weather area
            Weather_Grid = new Grid();
            Weather_Grid.RowDefinitions.Add(new RowDefinition { Height = 150 });
            Weather_Grid.RowDefinitions.Add(new RowDefinition { Height = 100 });
            Weather_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var weatherBackground = new Image
            {
                Source = "Weather.jpg",
                Aspect = Aspect.Fill,
                BackgroundColor = transparent
            };
            Grid.SetRow(weatherBackground, 0);
            Grid.SetColumn(weatherBackground, 0);
            Grid.SetRowSpan(weatherBackground, 2);
            Weather_Grid.Children.Add(weatherBackground);

            var headerGrid = new Grid { Padding = new Thickness(10, 0) };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            var logoImage = new Image
            {
                Source = "Homelogo.png",
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = transparent
            };
            Grid.SetRow(logoImage, 0);
            Grid.SetColumn(logoImage, 0);
            headerGrid.Children.Add(logoImage);

            var searchBox = new BoxView
            {
                Margin = new Thickness(20, 10, 0, 10),
                CornerRadius = 16,
                BackgroundColor = lightGray
            };
            Grid.SetRow(searchBox, 0);
            Grid.SetColumn(searchBox, 1);
            var searchBoxTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchBoxTap.Tapped += Search_Clicked;
            searchBox.GestureRecognizers.Add(searchBoxTap);
            headerGrid.Children.Add(searchBox);

            var searchImage = new Image
            {
                Source = "Homefind.png",
                Scale = 0.5,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = transparent
            };
            Grid.SetRow(searchImage, 0);
            Grid.SetColumn(searchImage, 1);
            var searchImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            searchImageTap.Tapped += Search_Clicked;
            searchImage.GestureRecognizers.Add(searchImageTap);
            headerGrid.Children.Add(searchImage);

            Weather_Grid.Children.Add(headerGrid);

            var weatherInfoGrid = new Grid
            {
                Margin = new Thickness(0, 40, 0, 0),
                Padding = new Thickness(0, 18, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = transparent
            };
            weatherInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            weatherInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            weatherInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            weatherInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            weatherInfoGrid.RowDefinitions.Add(new RowDefinition { Height = 23 });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            weatherInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            wea_rq = new Image
            {
                Source = "W0.png",
                BackgroundColor = transparent,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(wea_rq, 0);
            Grid.SetColumn(wea_rq, 0);
            Grid.SetRowSpan(wea_rq, 4);
            weatherInfoGrid.Children.Add(wea_rq);

            wea_loc = new Label
            {
                Text = "北京市海淀区",
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.White
            };
            Grid.SetRow(wea_loc, 0);
            Grid.SetColumn(wea_loc, 1);
            Grid.SetColumnSpan(wea_loc, 2);
            Grid.SetRowSpan(wea_loc, 2);
            weatherInfoGrid.Children.Add(wea_loc);

            lbl_weather = new Label
            {
                Text = "阵雨",
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(lbl_weather, 2);
            Grid.SetColumn(lbl_weather, 2);
            Grid.SetRowSpan(lbl_weather, 2);
            weatherInfoGrid.Children.Add(lbl_weather);

            var temperatureStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(temperatureStack, 2);
            Grid.SetColumn(temperatureStack, 1);
            Grid.SetRowSpan(temperatureStack, 2);

            wea_tq = new Label
            {
                Text = "20",
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 23,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            temperatureStack.Children.Add(wea_tq);

            var degreeLabel = new Label
            {
                Text = "℃",
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 12, 0, 0)
            };
            temperatureStack.Children.Add(degreeLabel);
            weatherInfoGrid.Children.Add(temperatureStack);

            labl_wea = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 8)
            };
            Grid.SetRow(labl_wea, 4);
            Grid.SetColumn(labl_wea, 0);
            Grid.SetColumnSpan(labl_wea, 6);
            weatherInfoGrid.Children.Add(labl_wea);

            var separatorOuter = new StackLayout
            {
                Padding = new Thickness(0, 50, 0, 50),
                BackgroundColor = Color.White
            };
            Grid.SetRow(separatorOuter, 0);
            Grid.SetColumn(separatorOuter, 3);
            Grid.SetRowSpan(separatorOuter, 4);
            weatherInfoGrid.Children.Add(separatorOuter);

            var separatorInner = new StackLayout
            {
                Padding = new Thickness(0, 50, 0, 10),
                BackgroundColor = Color.White
            };
            Grid.SetRow(separatorInner, 0);
            Grid.SetColumn(separatorInner, 3);
            Grid.SetRowSpan(separatorInner, 3);
            weatherInfoGrid.Children.Add(separatorInner);

            var humidityCaption = new Label
            {
                Text = "湿度",
                Padding = new Thickness(15, 0, 0, 0),
                FontSize = 12,
                TextColor = Color.White
            };
            Grid.SetRow(humidityCaption, 0);
            Grid.SetColumn(humidityCaption, 4);
            weatherInfoGrid.Children.Add(humidityCaption);

            lblPrec = new Label
            {
                TextColor = Color.White,
                FontSize = 12,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(lblPrec, 0);
            Grid.SetColumn(lblPrec, 5);
            weatherInfoGrid.Children.Add(lblPrec);

            var windDirectionCaption = new Label
            {
                Text = "风向",
                Padding = new Thickness(15, 0, 0, 0),
                FontSize = 12,
                TextColor = Color.White
            };
            Grid.SetRow(windDirectionCaption, 1);
            Grid.SetColumn(windDirectionCaption, 4);
            weatherInfoGrid.Children.Add(windDirectionCaption);

            lblWind_dir = new Label
            {
                TextColor = Color.White,
                FontSize = 12,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(lblWind_dir, 1);
            Grid.SetColumn(lblWind_dir, 5);
            weatherInfoGrid.Children.Add(lblWind_dir);

            var windForceCaption = new Label
            {
                Text = "风力",
                Padding = new Thickness(15, 0, 0, 0),
                FontSize = 12,
                TextColor = Color.White
            };
            Grid.SetRow(windForceCaption, 2);
            Grid.SetColumn(windForceCaption, 4);
            weatherInfoGrid.Children.Add(windForceCaption);

            lblWind_class = new Label
            {
                TextColor = Color.White,
                FontSize = 12,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(lblWind_class, 2);
            Grid.SetColumn(lblWind_class, 5);
            weatherInfoGrid.Children.Add(lblWind_class);

            var rainfallCaption = new Label
            {
                Text = "降雨量",
                Padding = new Thickness(15, 0, 0, 0),
                FontSize = 12,
                TextColor = Color.White
            };
            Grid.SetRow(rainfallCaption, 3);
            Grid.SetColumn(rainfallCaption, 4);
            weatherInfoGrid.Children.Add(rainfallCaption);

            lblPercent_class = new Label
            {
                Text = "1000mm",
                Padding = new Thickness(10, 0, 0, 0),
                FontSize = 12,
                TextColor = Color.White
            };
            Grid.SetRow(lblPercent_class, 3);
            Grid.SetColumn(lblPercent_class, 5);
            weatherInfoGrid.Children.Add(lblPercent_class);

            var detailsTapArea = new StackLayout { BackgroundColor = transparent };
            Grid.SetRow(detailsTapArea, 0);
            Grid.SetColumn(detailsTapArea, 4);
            Grid.SetRowSpan(detailsTapArea, 4);
            Grid.SetColumnSpan(detailsTapArea, 2);
            var detailsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            detailsTap.Tapped += Percent_Tapped;
            detailsTapArea.GestureRecognizers.Add(detailsTap);
            weatherInfoGrid.Children.Add(detailsTapArea);

            Weather_Grid.Children.Add(weatherInfoGrid);

            weather_forever = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(LoadWeatherForecastTemplate)
            };
            Grid.SetRow(weather_forever, 1);
            Grid.SetColumn(weather_forever, 0);
            Weather_Grid.Children.Add(weather_forever);

            mainStack.Children.Add(Weather_Grid);

            // Shortcut tiles
            var tilesGrid = new Grid { BackgroundColor = Color.White };
            tilesGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tilesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var deviceStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(deviceStack, 0);
            Grid.SetColumn(deviceStack, 0);
            var deviceGrid = new Grid();
            var deviceTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deviceTap.Tapped += TapDevice_Tapped;
            deviceGrid.GestureRecognizers.Add(deviceTap);
            deviceGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            deviceGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var deviceImage = new Image
            {
                Source = "home_device.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(deviceImage, 0);
            Grid.SetColumn(deviceImage, 0);
            deviceGrid.Children.Add(deviceImage);
            var deviceLabel = new Label
            {
                Text = "设备",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(deviceLabel, 1);
            Grid.SetColumn(deviceLabel, 0);
            deviceGrid.Children.Add(deviceLabel);
            deviceStack.Children.Add(deviceGrid);
            tilesGrid.Children.Add(deviceStack);

            var videoStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(videoStack, 0);
            Grid.SetColumn(videoStack, 1);
            var videoGrid = new Grid();
            var videoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            videoTap.Tapped += TapVideos_Tapped;
            videoGrid.GestureRecognizers.Add(videoTap);
            videoGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            videoGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            videoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var videoImage = new Image
            {
                Source = "home_sp.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 3, 0, 0)
            };
            Grid.SetRow(videoImage, 0);
            Grid.SetColumn(videoImage, 0);
            videoGrid.Children.Add(videoImage);
            var videoLabel = new Label
            {
                Text = "视频",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(videoLabel, 1);
            Grid.SetColumn(videoLabel, 0);
            videoGrid.Children.Add(videoLabel);
            videoStack.Children.Add(videoGrid);
            tilesGrid.Children.Add(videoStack);

            var alarmStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(alarmStack, 0);
            Grid.SetColumn(alarmStack, 2);
            var alarmGrid = new Grid();
            var alarmTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            alarmTap.Tapped += TapHisAlarm_Tapped;
            alarmGrid.GestureRecognizers.Add(alarmTap);
            alarmGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            alarmGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            alarmGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var alarmImage = new Image
            {
                Source = "home_alerm.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(alarmImage, 0);
            Grid.SetColumn(alarmImage, 0);
            alarmGrid.Children.Add(alarmImage);
            var alarmLabel = new Label
            {
                Text = "报警",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(alarmLabel, 1);
            Grid.SetColumn(alarmLabel, 0);
            alarmGrid.Children.Add(alarmLabel);
            alarmStack.Children.Add(alarmGrid);
            tilesGrid.Children.Add(alarmStack);

            var statisticsStack = new StackLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(statisticsStack, 0);
            Grid.SetColumn(statisticsStack, 3);
            var statisticsGrid = new Grid();
            var statisticsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            statisticsTap.Tapped += TapBasicInfo_Tapped;
            statisticsGrid.GestureRecognizers.Add(statisticsTap);
            statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            statisticsGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            statisticsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var statisticsImage = new Image
            {
                Source = "tongji.png",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(statisticsImage, 0);
            Grid.SetColumn(statisticsImage, 0);
            statisticsGrid.Children.Add(statisticsImage);
            var statisticsLabel = new Label
            {
                Text = "数据统计",
                TextColor = Color.Black,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(statisticsLabel, 1);
            Grid.SetColumn(statisticsLabel, 0);
            statisticsGrid.Children.Add(statisticsLabel);
            statisticsStack.Children.Add(statisticsGrid);
            tilesGrid.Children.Add(statisticsStack);

            mainStack.Children.Add(tilesGrid);

            // Regions
            land_regions = new CollectionView
            {
                StyleId = "land_regions",
                Margin = new Thickness(10, 0, 10, 0),
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                BackgroundColor = transparent,
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 45,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(LoadLandRegionTemplate)
            };
            land_regions.SelectionChanged += Device_type_SelectionChanged;
            mainStack.Children.Add(land_regions);

            var subRegionStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(subRegionStack, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(subRegionStack, AbsoluteLayoutFlags.All);

            sub_region = new CollectionView
            {
                StyleId = "sub_region",
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 2,
                    VerticalItemSpacing = 10
                },
                ItemTemplate = new DataTemplate(LoadSubRegionTemplate)
            };
            sub_region.SelectionChanged += sub_region_SelectionChanged;
            subRegionStack.Children.Add(sub_region);
            mainStack.Children.Add(subRegionStack);

            rootLayout.Children.Add(mainStack);

            // Group popup
            groupStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.4, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);

            GroupListView = new ListView
            {
                Margin = new Thickness(10, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = groupDataTemplateSelector,
                SelectionMode = ListViewSelectionMode.None
            };
            groupStack.Children.Add(GroupListView);
            rootLayout.Children.Add(groupStack);

            // Data type popup
            typeGroupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeGroupStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(typeGroupStack, AbsoluteLayoutFlags.All);

            var typeListStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = lightGray
            };

            type_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                RowHeight = 60,
                ItemTemplate = new DataTemplate(LoadDataTypeTemplate)
            };
            type_listview.ItemSelected += DataType_listView_ItemSelected;
            typeListStack.Children.Add(type_listview);
            typeGroupStack.Children.Add(typeListStack);
            rootLayout.Children.Add(typeGroupStack);

            Content = rootLayout;
        }
    }
}
