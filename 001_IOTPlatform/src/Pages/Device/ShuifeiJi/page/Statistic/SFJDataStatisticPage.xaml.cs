using IOTPlatform.Modle;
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
    {
        Button btnSave;
        CustomEntry type_entry;
        DatePicker start_day;
        DatePicker end_day;
        Span lbl_Sum;
        ListView lv_statistic;
        StackLayout bgStack;
        BoxView groupView;
        StackLayout typeStack;
        ListView type_listview;

        public SFJDataStatisticPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            bgStack.IsVisible = false;
            typeStack.IsVisible = false;
            type_listview.IsVisible = false;
            start_day.Date = DateTime.Now.AddMonths(-1);
            end_day.Date = DateTime.Now;
        }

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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync(true);
        }
        
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            var entity = await App.client.Post<SFJGetStatisticDataDto, ObservableCollection<StatisticModel>>(HttpMethod.Post, @"api/GetStatisticData", new SFJGetStatisticDataDto()
            {
                equipmentId = App.currentSFJModel.equipmentId,
                start = start_day.Date.ToString("yyyy-MM-dd") + " 00:00:00",
                end = end_day.Date.ToString("yyyy-MM-dd") + " 23:59:59",
                deviceType = 1
            });
            if (!(bool)entity)
            {
                await this.DisplayAlert("提示", (string)entity, "确定", null);
                return;
            }
            ObservableCollection<StatisticModel> li = entity.EntityModel;

            if (li == null)
            {
                li = new ObservableCollection<StatisticModel>();
            }
            ObservableCollection<StatisticModel> li_new = new ObservableCollection<StatisticModel>();
            for (var i = 1; i < App.currentEnumValues.Count; i++)
            {
                StatisticModel one = new StatisticModel();
                one.name = App.currentEnumValues[i].name;
                li_new.Add(one);
            }

            foreach (var one in li_new)
            {
                // 开始时间
                if (SFJIndex.statisticData_start_day == null)
                {
                    one.start_data = "0";
                }
                else
                {
                    var start_time = SFJIndex.statisticData_start_day.aim1.Find(i => i.name == one.name);
                    if (start_time == null)
                    {
                        SFJIndex.statisticData_start_day.aim1.Add(new StatisticModel() { aim2 = 0, name = one.name, aim3 = 0, width = 0, start_data = one.start_data, end_data = one.start_data });
                        one.start_data = "0";
                    }
                    else
                    {
                        one.start_data = start_time.start_data;
                    }
                }

                var liOne = li.FirstOrDefault(i => i.name == one.name);
                if (liOne == null)
                {
                    one.end_data = one.start_data;
                    if (SFJIndex.statisticData_start_day != null)
                    {
                        one.aim2 = SFJIndex.statisticData_start_day.aim1.Find(i => i.name == one.name).aim2;
                        one.aim3 = SFJIndex.statisticData_start_day.aim1.Find(i => i.name == one.name).aim3;
                    }
                    continue;
                }
                else
                {
                    one.end_data = liOne.end_data;
                    one.aim2 = liOne.aim2;
                    one.aim3 = liOne.aim3;
                    one.width = Math.Round((Convert.ToDouble(one.end_data) - Convert.ToDouble(one.start_data)), 2);
                }

            }

            lv_statistic.ItemsSource = li_new;
            if (li_new == null || li_new.Count == 0)
            {
                lbl_Sum.Text = "0";
            }
            else
            {
                lbl_Sum.Text = li_new[0].width.ToString();
            }

        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        void entry_Focused(object sender, FocusEventArgs e)
        {
            bgStack.IsVisible = true;
            typeStack.IsVisible = true;
            type_listview.IsVisible = true;
            type_listview.ItemsSource = App.currentEnumValues;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            typeStack.IsVisible = false;
            type_listview.IsVisible = false;
        }

        private void type_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DeviceStatusEnum type = e.Item as DeviceStatusEnum;
            type_entry.Text = type.name;
            type_entry.IsVisible = true;
            bgStack.IsVisible = false;
            typeStack.IsVisible = false;
            type_listview.IsVisible = false;
        }
    }
}
