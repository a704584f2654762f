/*
 * Builds a detail page for one device from a WaterRealTimeData snapshot that the caller passes in.
 * The constructor walks the snapshot's collection parameters once. Items marked for client display
 * become IconData tiles bound to type_listview. Items marked controllable become DeviceModel
 * entries in the control list and reveal stack_control, and items flagged with ControlClientShow
 * reveal stack_list. GetTypeIcon turns each parameter's Flag into an image, and
 * CreateTypeItemTemplate builds the grid that draws one tile.
 */
using IOTPlatform.Models;
using IOTPlatform.Models.Home;
using IOTPlatform.Services;
using IOTPlatform.services;
using IOTPlatform.Util;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        /// <summary>
        /// 站点名称
        /// </summary>
        string StationName;
        /// <summary>
        /// 设备名称
        /// </summary>
        string DeviceName;
        string DeviceNo;
        /// <summary>
        /// 采集参数类型
        /// </summary>
        string DeviceType;
        /// <summary>
        /// 采集参数名称
        /// </summary>
        string ParameterType;
        string STCD;
        /// <summary>
        /// Controllable parameters; this stays null until the constructor meets the first item
        /// whose Control equals 1.
        /// </summary>
        List<DeviceModel> control;
        string ValueTag1;
        string ValueTag2;
        double WarningValue1;
        double WarningValue2;
        double DeviceDesignHeight;
        /// <summary>
        /// Tiles for the displayed parameters, filled in the constructor and then handed to
        /// type_listview as its ItemsSource.
        /// </summary>
        List<DeviceModel.IconData> listTypes = new List<DeviceModel.IconData>();

        /// <summary>
        /// The snapshot given to the constructor, kept so its values stay reachable after
        /// construction.
        /// </summary>
        WaterRealTimeData deviceData;

        public DantongdaoShuifeijiPage(WaterRealTimeData waterRealTime, string deviceName, string stationName, string deviceNo, string deviceType, string parameterType)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Title is also passed into the ExtendStackLayout title view set a few lines below, so
            // it has to be assigned before that call.
            Title = deviceName;
            lblTitle.Text = deviceName;
            StationName = stationName;
            DeviceName = deviceName;
            DeviceNo = deviceNo;
            DeviceType = deviceType;
            ParameterType = parameterType;


            deviceData = waterRealTime;
            DeviceDesignHeight = deviceData.cpamet1f;

            // The loop runs over a copy of processList rather than over the snapshot's own list.
            List<CollectParam> list = new List<CollectParam>(deviceData.processList);
            NavigationPage.SetTitleView(this, new ExtendStackLayout(Title));

            //根据采集参数配置表实际显示采集参数进行遍历赋值
            foreach (var item in list)
            {
                // The three checks are independent, so one parameter can add a tile, add a control
                // entry and reveal stack_list at the same time.
                if (item.ClientShow == 1)
                {
                    listTypes.Add(new DeviceModel.IconData
                    {
                        Image = GetTypeIcon(item.Flag),
                        Name = item.Name,
                        Value = item.Value,
                        UnitName = item.UnitName,
                        Flag = item.Flag,
                        Control = item.Control,
                        Unit = item.Unit,
                        FullValue = item.FullValue,
                        TopValue = item.TopValue,
                        UpdateTime = item.UpdateTime
                    });

                }
                if (item.Control == 1)
                {
                    // The list is created only while stack_control is still hidden; once the first
                    // controllable item makes the panel visible, later items just append to the
                    // same list.
                    if (stack_control.IsVisible == false)
                    {
                        stack_control.IsVisible = true;
                        control = new List<DeviceModel>();
                    }
                    // IsChecked is true when the parameter's Number equals its current Value; for
                    // example, Number "1" with Value "1" gives a checked entry.
                    control.Add(
                        new DeviceModel
                        {
                            Name = item.Name,
                            Flag = item.Flag,
                            Value = item.Number,
                            IsChecked = item.Number == item.Value ? true : false,
                            ControlName = item.ControlName,
                            ControlValue = item.ControlValue,
                            ControlClientShow = item.ControlClientShow,
                        });

                }
                // stack_list is only ever made visible here and is never hidden again, so one
                // matching item is enough to show it.
                if (item.ControlClientShow == 1)
                {
                    if (stack_list.IsVisible == false)
                    {
                        stack_list.IsVisible = true;
                    }
                }
            }

            // ItemsSource is assigned once, after the loop; listTypes is a plain List, so items
            // added to it later would not appear in the list view.
            type_listview.ItemsSource = listTypes;
        }

        /// <summary>
        /// The returned string converts implicitly to FileImageSource. Any Flag not in the table,
        /// including null, falls through to the default image.
        /// </summary>
        FileImageSource GetTypeIcon(string id)
        {
            switch (id)
            {
                case "u1":
                    return "gravity.png";
                case "u2":
                    return "box.png";
                case "u3":
                    return "pipe.png";
                case "u4":
                    return "high.png";
                case "u5":
                    return "low.png";
                case "u6":
                    return "shuifeiji.png";
                case "u7":
                    return "status_power.png";
                case "u8":
                    return "device_signal.png";
                case "u9":
                    return "device_gear.png";
                case "u10":
                    return "device_travel.png";
                case "u11":
                    return "device_battery.png";
                case "u20":
                    return "device_network.png";
                case "u21":
                    return "device_remote.png";
                case "u22":
                    return "device_iputspeed.png";
                case "u23":
                    return "device_outusespeed.png";
                case "u19":
                    return "device_other.png";
                default:
                    return "manual_computer";
            }
        }

        /// <summary>
        /// 采集参数项模板
        /// </summary>
        DataTemplate CreateTypeItemTemplate()
        {
            // The factory builds a fresh grid for each cell, and the bindings resolve against that
            // item's IconData properties.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // There are five rows: name, a fixed 20-unit icon row, value, update time and a
                // 1-unit bottom line. With HeightRequest 100, the three star rows share the
                // remaining 79 units, about 26 each.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Column 1 is a 1-unit strip that holds the vertical separator line.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // text_Click handles a single tap anywhere on the tile.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 0, 0);

                var icon = new Image();
                icon.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(icon, 0, 1);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#32AC38"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                // This label shows FullValue, not the raw Value.
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                grid.Children.Add(valueLabel, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 0, 3);

                // A StackLayout with only a background colour serves as a line. It spans rows 0 to
                // 3 of the 1-unit column, and its 10-unit top and bottom margins make it stop
                // short of the tile's top and bottom.
                var separator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(separator, 0);
                Grid.SetColumn(separator, 1);
                Grid.SetRowSpan(separator, 4);
                grid.Children.Add(separator);

                var bottomLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                // The bottom line fills the 1-unit last row across both columns.
                Grid.SetRow(bottomLine, 4);
                Grid.SetColumn(bottomLine, 0);
                Grid.SetColumnSpan(bottomLine, 2);
                grid.Children.Add(bottomLine);

                return grid;
            });
        }
    }
}
