/*
 * Builds the alarm history page in code: a title bar with back and query actions, keyword and date
 * filters, and an alarm list whose rows come from a selector holding two templates.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsSummaryPage : ContentPage
    {
        public AlarmsSummaryPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            resources.Add(labelStyle);

            var unAckLoader = new UnAckTemplateLoader { root = this };
            var unAckTemplate = new DataTemplate(unAckLoader.LoadDataTemplate);
            unAckLoader.parentValues = new object[] { unAckTemplate, resources, this };
            resources.Add("unAckTemplate", unAckTemplate);

            var ackedLoader = new AckedTemplateLoader { root = this };
            var ackedTemplate = new DataTemplate(ackedLoader.LoadDataTemplate);
            ackedLoader.parentValues = new object[] { ackedTemplate, resources, this };
            resources.Add("ackedTemplate", ackedTemplate);

            var alarmDataTemplateSelector = new AlarmDataTemplateSelector
            {
                UnAckTemplate = unAckTemplate,
                AckedTemplate = ackedTemplate
            };
            resources.Add("alarmDataTemplateSelector", alarmDataTemplateSelector);
            Resources = resources;

            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backLayout = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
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
            titleGrid.Children.Add(backLayout, 0, 0);

            titleGrid.Children.Add(new Label
            {
                Text = "历史报警",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 1, 0);

            btnSave = new Button
            {
                StyleId = "btnSave",
                Text = "查询",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromRgb(50, 172, 56),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.FromRgb(234, 235, 235),
                Spacing = 0
            };

            var filterGrid = new Grid
            {
                Padding = new Thickness(10, 0, 0, 8),
                HeightRequest = 100,
                BackgroundColor = Color.White,
                RowSpacing = 0
            };
            filterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            filterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            filterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            filterGrid.Children.Add(new Label
            {
                Text = "关键词",
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 0, 0);

            entry_key = new Entry
            {
                StyleId = "entry_key",
                WidthRequest = 200,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            filterGrid.Children.Add(entry_key, 1, 0);

            var startLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            startLayout.Children.Add(new Label
            {
                Text = "开始时间",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            });
            dpStartDate = new DatePicker
            {
                StyleId = "dpStartDate",
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            startLayout.Children.Add(dpStartDate);
            filterGrid.Children.Add(startLayout, 0, 1);

            var endLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            endLayout.Children.Add(new Label
            {
                Text = "结束时间",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            });
            dpEndDate = new DatePicker
            {
                StyleId = "dpEndDate",
                Format = "yyyy-MM-dd",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            endLayout.Children.Add(dpEndDate);
            filterGrid.Children.Add(endLayout, 1, 1);

            contentLayout.Children.Add(filterGrid);

            contentLayout.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.FromRgb(234, 235, 235)
            });

            lvwAlarms = new ListView
            {
                StyleId = "lvwAlarms",
                BackgroundColor = Color.White,
                RowHeight = 150,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwAlarms.ItemSelected += LvwAlarms_ItemSelected;
            lvwAlarms.ItemTemplate = alarmDataTemplateSelector;
            contentLayout.Children.Add(lvwAlarms);

            lbl_nodata = new Label
            {
                StyleId = "lbl_nodata",
                Text = "暂无查询数据",
                HeightRequest = 80,
                Margin = new Thickness(0, 50, 0, 0),
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                IsVisible = false
            };
            contentLayout.Children.Add(lbl_nodata);

            Content = contentLayout;
        }
    }
}
