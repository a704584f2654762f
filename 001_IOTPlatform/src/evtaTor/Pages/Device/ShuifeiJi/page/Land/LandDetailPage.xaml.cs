/*
 * Builds a Xamarin.Forms land-detail page in code. Entries are bound by path to land fields and a
 * list is bound to Points. Hidden overlay panels sit above the main form in an AbsoluteLayout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IOTPlatform.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
        public Land Land_info { get; set; }
        public List<Land_Condition> irrigationConditions1 { get; set; }

        public LandDetailPage(Land landable)
        {
            try
            {
                InitializeComponent();
                Land_info = landable;
                // A null Points gets an empty collection, so code reading it never sees null.
                if (Land_info.Points == null)
                    Land_info.Points = new ObservableCollection<Land_Point>();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Overlays are added after mainStack so they draw above it; each starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            Color separatorColor = Color.FromHex("#EAEBEB");
            Color dialogButtonColor = Color.FromHex("#3897F0");

            Label CreateCaption(string text)
            {
                return new Label
                {
                    Text = text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            Entry CreateEntry(string path)
            {
                var entry = new Entry
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                entry.SetBinding(Entry.TextProperty, path);
                return entry;
            }

            StackLayout CreateSeparator()
            {
                return new StackLayout { BackgroundColor = separatorColor };
            }

            void PlaceOverlay(View view, Rectangle bounds)
            {
                AbsoluteLayout.SetLayoutBounds(view, bounds);
                AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            }

            // 标题栏
            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                RowDefinitions = { new RowDefinition { Height = 44 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };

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
                Text = "地块详情",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            var saveButton = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromHex("#23AC38"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.Clicked += BtnSave_Click;
            titleGrid.Children.Add(saveButton, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // 地块信息
            var formGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 260,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            for (int row = 0; row < 5; row++)
            {
                formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                formGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            }

            entry_name = CreateEntry("Name");
            entry_crop = CreateEntry("Crop");
            entry_type = CreateEntry("SoilType");
            entry_area = CreateEntry("Area");

            formGrid.Children.Add(CreateCaption("地块名称"), 0, 0);
            formGrid.Children.Add(entry_name, 1, 0);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 1, 2);
            formGrid.Children.Add(CreateCaption("种植作物"), 0, 2);
            formGrid.Children.Add(entry_crop, 1, 2);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 3, 4);
            formGrid.Children.Add(CreateCaption("土壤类型"), 0, 4);
            formGrid.Children.Add(entry_type, 1, 4);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 5, 6);
            formGrid.Children.Add(CreateCaption("面积(亩)"), 0, 6);
            formGrid.Children.Add(entry_area, 1, 6);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 7, 8);

            var humidityGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            entry_dowmdamp = CreateEntry("LowHumi");
            entry_dowmdamp.WidthRequest = 50;
            entry_updamp = CreateEntry("HighHumi");
            humidityGrid.Children.Add(CreateCaption("湿度下限"), 0, 0);
            humidityGrid.Children.Add(entry_dowmdamp, 1, 0);
            humidityGrid.Children.Add(CreateCaption("湿度上限"), 2, 0);
            humidityGrid.Children.Add(entry_updamp, 3, 0);
            formGrid.Children.Add(humidityGrid, 0, 2, 8, 9);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 9, 10);

            // 测点表头
            var pointHeaderGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            pointHeaderGrid.Children.Add(new Label
            {
                Text = "测点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);

            var addPointButton = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "Increase.png",
                Scale = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 0.9 : 1,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            addPointButton.Clicked += AddPoint_Click;
            pointHeaderGrid.Children.Add(addPointButton, 2, 0);

            pointHeaderGrid.Children.Add(new Label
            {
                Text = "设备",
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            pointHeaderGrid.Children.Add(new Label
            {
                Text = "控制点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeaderGrid.Children.Add(new Label
            {
                Text = "操作",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);

            // 测点列表
            lvwPoint = new ListView
            {
                RowHeight = 60,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(CreatePointCell)
            };
            lvwPoint.SetBinding(ListView.ItemsSourceProperty, "Points");

            // 删除地块
            var deleteStack = new StackLayout
            {
                HeightRequest = 50,
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Color.White
            };
            var deleteLabel = new Label
            {
                Text = "删除地块",
                FontSize = 15,
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += Delete_Land_Tapped;
            deleteLabel.GestureRecognizers.Add(deleteTap);
            deleteStack.Children.Add(deleteLabel);

            var mainStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.FromHex("#EDEDED")
            };
            PlaceOverlay(mainStack, new Rectangle(0, 0, 1, 1));
            mainStack.Children.Add(formGrid);
            mainStack.Children.Add(pointHeaderGrid);
            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = separatorColor,
                Margin = new Thickness(10, 0, 0, 0)
            });
            mainStack.Children.Add(lvwPoint);
            mainStack.Children.Add(deleteStack);

            // 遮罩层
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            PlaceOverlay(bgStack, new Rectangle(0, 0, 1, 1));
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);

            groupView = new BoxView
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(10)
            };
            PlaceOverlay(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));

            // 状态选择
            var conditionHeaderGrid = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions = { new RowDefinition { Height = 32 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };
            conditionHeaderGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择状态",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);

            var conditionHeaderStack = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            conditionHeaderStack.Children.Add(conditionHeaderGrid);
            conditionHeaderStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = separatorColor
            });

            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(CreateConditionCell)
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;

            var conditionContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            conditionContent.Children.Add(conditionHeaderStack);
            conditionContent.Children.Add(condition_listview);

            conditionStack = new StackLayout { IsVisible = false };
            PlaceOverlay(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            conditionStack.Children.Add(conditionContent);

            // 测点选择
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(CreateMorePointCell)
            };

            var buttonGrid = new Grid
            {
                Padding = new Thickness(2),
                RowDefinitions = { new RowDefinition { Height = 40 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = dialogButtonColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = dialogButtonColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);

            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            stack_btn.Children.Add(buttonGrid);

            point_stack = new StackLayout { IsVisible = false };
            PlaceOverlay(point_stack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            point_stack.Children.Add(more_point_listview);
            point_stack.Children.Add(stack_btn);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainStack);
            rootLayout.Children.Add(bgStack);
            rootLayout.Children.Add(groupView);
            rootLayout.Children.Add(conditionStack);
            rootLayout.Children.Add(point_stack);

            Content = rootLayout;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, EventArgs e)
        {
        }
    }
}
