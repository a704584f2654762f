/*
 * Builds in code a settings page whose labels describe fertilizer-injection hardware. A title bar
 * holds back and save actions, a two-column grid holds sensor checkboxes and two entries, and a
 * three-by-three grid holds channel checkboxes. A hidden background, panel and selection list are
 * stacked over the main content in an AbsoluteLayout. Two helpers place each label, control and
 * separator at grid cells computed from a row or channel index.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Timers;

namespace IOTPlatform.Pages.Setting
{
    /// <summary>
    /// 注肥机PLC对应点位
    /// </summary> 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLCPointSetingPage : ContentPage
    {
        string deviceModel = "hbgzfj";
        List<TypeCode> cList = new List<TypeCode>();

        /// <summary>
        /// Shared by the separator rows in the settings grid and by the line under the pop-up
        /// header.
        /// </summary>
        static readonly Color SeparatorColor = Color.FromHex("#EAEBEB");

        private Span lbl_title;
        private CheckBox liul_box;
        private CheckBox guolv_box;
        private CheckBox yali_cbox;
        private CheckBox ph1_cbox;
        private CheckBox ph2_cbox;
        private CheckBox ec1_cbox;
        private CheckBox ec2_cbox;
        private Entry entry_time;
        private IOTPlatform.Views.CustomEntry entry_volume;
        private CheckBox suan_cbox;
        private CheckBox a_cbox;
        private CheckBox b_cbox;
        private CheckBox c_cbox;
        private CheckBox d_cbox;
        private CheckBox e_cbox;
        private CheckBox f_cbox;
        private CheckBox g_cbox;
        private CheckBox h_cbox;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout pop_listview;
        private ListView peifang_listview;

        /// <summary>
        /// The background, panel and list are added to the AbsoluteLayout after the main stack, so
        /// they draw on top of it when shown; all three start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            // 标题栏
            var titleGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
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

            lbl_title = new Span { Text = "" };
            var titleText = new FormattedString();
            titleText.Spans.Add(lbl_title);
            titleText.Spans.Add(new Span { Text = "设置" });
            titleGrid.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = titleText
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
            saveButton.Clicked += Save_Tapped;
            titleGrid.Children.Add(saveButton, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { Spacing = 0, BackgroundColor = Color.White };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // 传感器设置
            var settingsGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 390,
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            for (int i = 0; i < 9; i++)
            {
                settingsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                settingsGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            }
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            settingsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            liul_box = new CheckBox { HorizontalOptions = LayoutOptions.End };
            guolv_box = new CheckBox { HorizontalOptions = LayoutOptions.End };
            yali_cbox = new CheckBox { HorizontalOptions = LayoutOptions.End };
            ph1_cbox = new CheckBox { HorizontalOptions = LayoutOptions.End };
            ph2_cbox = new CheckBox { HorizontalOptions = LayoutOptions.End };
            ec1_cbox = new CheckBox { HorizontalOptions = LayoutOptions.End };
            ec2_cbox = new CheckBox { HorizontalOptions = LayoutOptions.End };
            entry_time = new Entry
            {
                WidthRequest = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            entry_volume = new IOTPlatform.Views.CustomEntry
            {
                Margin = new Thickness(0, 3, 0, 3),
                Placeholder = "请选择",
                PlaceholderColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            entry_volume.Focused += Volume_Focused;

            AddSettingRow(settingsGrid, 0, "流量计", liul_box);
            AddSettingRow(settingsGrid, 2, "过滤器", guolv_box);
            AddSettingRow(settingsGrid, 4, "压力表", yali_cbox);
            AddSettingRow(settingsGrid, 6, "PH1", ph1_cbox);
            AddSettingRow(settingsGrid, 8, "PH2", ph2_cbox);
            AddSettingRow(settingsGrid, 10, "EC1", ec1_cbox);
            AddSettingRow(settingsGrid, 12, "EC2", ec2_cbox);
            AddSettingRow(settingsGrid, 14, "注肥泵延时时间(分钟)", entry_time);
            AddSettingRow(settingsGrid, 16, "肥料桶容量(L)", entry_volume);
            mainStack.Children.Add(settingsGrid);

            // 注肥通道
            var channelStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.White
            };
            channelStack.Children.Add(new Label
            {
                WidthRequest = 60,
                Text = "注肥通道",
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            });

            var channelGrid = new Grid { ColumnSpacing = 5, RowSpacing = 0 };
            for (int i = 0; i < 3; i++)
            {
                channelGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            }
            for (int i = 0; i < 3; i++)
            {
                channelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                channelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            suan_cbox = new CheckBox { IsChecked = true, IsEnabled = false };
            a_cbox = new CheckBox();
            b_cbox = new CheckBox();
            c_cbox = new CheckBox();
            d_cbox = new CheckBox();
            e_cbox = new CheckBox();
            f_cbox = new CheckBox();
            g_cbox = new CheckBox();
            h_cbox = new CheckBox();

            AddChannel(channelGrid, 0, suan_cbox, "酸通道");
            AddChannel(channelGrid, 1, a_cbox, "A肥通道");
            AddChannel(channelGrid, 2, b_cbox, "B肥通道");
            AddChannel(channelGrid, 3, c_cbox, "C肥通道");
            AddChannel(channelGrid, 4, d_cbox, "D肥通道");
            AddChannel(channelGrid, 5, e_cbox, "E肥通道");
            AddChannel(channelGrid, 6, f_cbox, "F肥通道");
            AddChannel(channelGrid, 7, g_cbox, "G肥通道");
            AddChannel(channelGrid, 8, h_cbox, "H肥通道");
            channelStack.Children.Add(channelGrid);
            mainStack.Children.Add(channelStack);
            rootLayout.Children.Add(mainStack);

            // 弹出层背景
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
                CornerRadius = 10
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.5));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 弹出选择列表
            pop_listview = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(pop_listview, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(pop_listview, AbsoluteLayoutFlags.All);

            var headerStack = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            var headerGrid = new Grid { Padding = new Thickness(4) };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            headerGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            headerStack.Children.Add(headerGrid);
            headerStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = SeparatorColor
            });
            pop_listview.Children.Add(headerStack);

            peifang_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60,
                ItemTemplate = new DataTemplate(LoadPeifangTemplate)
            };
            peifang_listview.ItemSelected += peifang_listview_ItemSelected;
            pop_listview.Children.Add(peifang_listview);
            rootLayout.Children.Add(pop_listview);

            Content = rootLayout;
        }

        /// <summary>
        /// The grid alternates star-height content rows with 1-unit separator rows, so callers pass
        /// even rows (0 to 16) and the separator takes row + 1.
        /// </summary>
        private static void AddSettingRow(Grid grid, int row, string text, View control)
        {
            grid.Children.Add(new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, row);
            grid.Children.Add(control, 1, row);
            // The span runs from column 0 to 2, so the line crosses both columns.
            grid.Children.Add(new StackLayout { BackgroundColor = SeparatorColor }, 0, 2, row + 1, row + 2);
        }

        /// <summary>
        /// Each channel uses two columns: an auto-width checkbox column and a star-width label
        /// column.
        /// </summary>
        private static void AddChannel(Grid grid, int index, CheckBox checkBox, string text)
        {
            // For example, index 4 gives row 4 / 3 = 1 and column (4 % 3) * 2 = 2, so the label
            // goes in column 3.
            int row = index / 3;
            int column = (index % 3) * 2;
            grid.Children.Add(checkBox, column, row);
            grid.Children.Add(new Label
            {
                Text = text,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, column + 1, row);
        }
    }
}
