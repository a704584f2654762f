/*
 * Builds the whole page in code: a title bar with back and query buttons, rows for type, date
 * range and total, a statistics list, and hidden overlay and type-picker layers stacked above
 * them.
 */
using IOTPlatform.Pages.Device.ShuifeiJi.set;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.@set
{
    public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
    {
        Button btnSave;
        CustomEntry type_entry;
        DatePicker start_day;
        DatePicker end_day;
        Span lbl_Sum;
        ListView lv_statistic;
        /// <summary>
        /// Added after mainStack, so once made visible it draws over the page.
        /// </summary>
        StackLayout bgStack;
        BoxView groupView;
        StackLayout typeStack;
        ListView type_listview;

        private void InitializeComponent()
        {
            var valveTemplate = new DataTemplate(LoadValveTemplate);
            var programTemplate = new DataTemplate(LoadProgramTemplate);
            var statisticDataTemplateSelector = new StatisticDataTemplateSelector
            {
                ValveDataTemplate = valveTemplate,
                ProgramDataTemplate = programTemplate
            };
            var lineColor = Color.FromHex("#EAEBEB");
            var greenColor = Color.FromHex("#32AC38");

            Resources = new ResourceDictionary();
            Resources.Add(new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });
            Resources.Add(new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#00000000") }
                }
            });
            Resources.Add("valveTemplate", valveTemplate);
            Resources.Add("programTemplate", programTemplate);
            Resources.Add("statisticDataTemplateSelector", statisticDataTemplateSelector);

            // 标题栏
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
            titleGrid.Children.Add(backStack, 0, 0);

            titleGrid.Children.Add(new Label
            {
                Text = "数据统计",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "查询",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = greenColor,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout { BackgroundColor = lineColor };

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // 统计类型
            var typeGrid = new Grid
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                BackgroundColor = Color.White,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 5, 0)
            };
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var typeLabel = new Label
            {
                Text = "统计类型",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(typeLabel, 0);
            typeGrid.Children.Add(typeLabel);

            var entryStack = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 2),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(entryStack, 1);
            type_entry = new CustomEntry
            {
                StyleId = "type_entry",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 80,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40,
                Placeholder = "选择类型",
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                PlaceholderColor = Color.LightGray,
                TextColor = greenColor
            };
            type_entry.Focused += entry_Focused;
            entryStack.Children.Add(type_entry);
            typeGrid.Children.Add(entryStack);
            mainStack.Children.Add(typeGrid);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            });

            // 时间范围
            var dateGrid = new Grid
            {
                HeightRequest = 50,
                BackgroundColor = Color.White,
                MinimumHeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0)
            };
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var startLabel = new Label
            {
                Text = "开始时间",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            Grid.SetColumn(startLabel, 0);
            dateGrid.Children.Add(startLabel);

            start_day = new DatePicker
            {

                StyleId = "start_day",
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(start_day, 1);
            dateGrid.Children.Add(start_day);

            var endLabel = new Label
            {
                Text = "结束时间",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            Grid.SetColumn(endLabel, 2);
            dateGrid.Children.Add(endLabel);

            end_day = new DatePicker
            {

                StyleId = "end_day",
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(end_day, 3);
            dateGrid.Children.Add(end_day);
            mainStack.Children.Add(dateGrid);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            });

            // 总灌溉量
            var sumGrid = new Grid
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White
            };
            sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var sumTitle = new Label
            {
                Text = "总灌溉量",
                FontSize = 14,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(sumTitle, 0);
            sumGrid.Children.Add(sumTitle);

            lbl_Sum = new Span { Text = "0" };
            var sumText = new FormattedString();
            sumText.Spans.Add(lbl_Sum);
            sumText.Spans.Add(new Span { Text = "(m³)" });
            var sumLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = sumText
            };
            Grid.SetColumn(sumLabel, 1);
            sumGrid.Children.Add(sumLabel);
            mainStack.Children.Add(sumGrid);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            });

            // 统计列表
            var listStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);
            lv_statistic = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "lv_statistic",
                HasUnevenRows = true,
                ItemTemplate = statisticDataTemplateSelector,
                BackgroundColor = lineColor,
                SeparatorVisibility = SeparatorVisibility.None
            };
            lv_statistic.ItemSelected += lv_trigger_ItemSelected;
            listStack.Children.Add(lv_statistic);
            mainStack.Children.Add(listStack);
            rootLayout.Children.Add(mainStack);

            // 遮罩层
            bgStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#AA000000"),
                IsVisible = false
            };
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
                CornerRadius = 10
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.5));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 类型选择
            typeStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeStack, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(typeStack, AbsoluteLayoutFlags.All);

            var typeContent = new StackLayout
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
            typeHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            typeHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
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
                BackgroundColor = lineColor
            });
            typeContent.Children.Add(typeHeader);

            type_listview = new ListView
            {

                StyleId = "type_listview",
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(LoadTypeItemTemplate)
            };
            type_listview.ItemTapped += type_listview_ItemTapped;
            typeContent.Children.Add(type_listview);
            typeStack.Children.Add(typeContent);
            rootLayout.Children.Add(typeStack);

            Content = rootLayout;
        }
    }
}
