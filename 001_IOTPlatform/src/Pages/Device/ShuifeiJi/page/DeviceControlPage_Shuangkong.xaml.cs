/*
 * Sends on/off commands for a two-channel device and builds the list cell that shows it. Each tap
 * handler returns early while its own Switching flag is set. Otherwise it sets that flag, wraps
 * one channel index and the matching value in a TrybeSwitch list, and hands the list to msc.Send
 * after Delay(500). ShuangkongCellTemplate builds the cell in code as a four-row, four-column
 * grid. Its two tap areas are wired to those handlers through root, and its switches and spinners
 * only display bound item state.
 */
using IOTPlatform.Header.Command;
using IOTPlatform.Header.Common;
using IOTPlatform.Header.HttpHelper;
using IOTPlatform.Pages.Device.ShuifeiJi.Controller;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Channel one uses Switching1, the same property the cell's first spinner binds to. While
        /// it is true the spinner shows and further taps return early.
        /// </summary>
        private void ShuangkongDCFSwitch_Toggled(object sender, EventArgs e)
        {
            if (VM.Switching1)
            {
                return;
            }
           
            // This handler only sets the flag and never clears it.
            vm.Switching1 = true;
            List<TrybeSwitch> list = new List<TrybeSwitch>();

            // Index 0 selects the first channel, and the same number goes into trybe1.index, so
            // the parameter and the list entry agree.
            DeviceControl_Parameter parameter1 = new DeviceControl_Parameter(0, "1", VM.DeviceInfo);

            var trybe1 = new TrybeSwitch();
            trybe1.index = 0;
            trybe1.parameter = parameter1;
            // The value sent is VM.BooleanValue as read at tap time; the handler does not invert
            // it.
            trybe1.StatusValue = VM.BooleanValue;
            list.Add(trybe1);

            Delay(500);

            msc.Send(list, true);

            
        }
        /// <summary>
        /// Channel two has its own flag, Switching2, so a pending request on one channel does not
        /// block taps on the other.
        /// </summary>
        private void ShuangkongDCFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (VM.Switching2)
            {
                return;
            }

            vm.Switching2 = true;
            List<TrybeSwitch> list = new List<TrybeSwitch>();

            // Index 1 selects the second channel, matched by trybe2.index.
            DeviceControl_Parameter parameter2 = new DeviceControl_Parameter(1, "1", VM.DeviceInfo);
            var trybe2 = new TrybeSwitch();
            trybe2.index = 1;
            trybe2.parameter = parameter2;
            // The second channel fills StatusValueTwo rather than StatusValue, taking
            // VM.BooleanValueTwo.
            trybe2.StatusValueTwo = VM.BooleanValueTwo;
            list.Add(trybe2);

            Delay(500);

            msc.Send(list, true);

        }

        // 双控设备列表项模板
        private sealed partial class ShuangkongCellTemplate
        {
            /// <summary>
            /// Returns a ViewCell whose controls bind by name to the row item: DevImage, IsOnline,
            /// Name, Code, IsSwitch, BooleanValue, BooleanValueTwo, Switching1, Switching2,
            /// PointName, PointName2, UpdateTime, TwoUpdateTime, PowerString, PowerTest,
            /// SignalString and SignalTest.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var onColor = Color.FromHex("#23AC38");
                var thumbColor = Color.FromHex("#B0C4DE");

                var cell = new ViewCell();

                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowSpacing = 0
                };
                // Rows are 24, 20, 30 and 20 units high, holding the name, the code, the switches
                // and the update times.
                grid.RowDefinitions.Add(new RowDefinition { Height = 24 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                // The columns are a fixed 45-unit image column, then two equal star columns for
                // the channels. Between those two sits a 1-unit column that holds only the
                // separator.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // 设备图片与在线状态
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // The image block spans rows 0 and 1, so it is 24 + 20 = 44 units tall beside the
                // name and code.
                Grid.SetRowSpan(imageLayout, 2);

                var devImage = new Image { HeightRequest = 48, Aspect = Aspect.AspectFill };
                // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the image fill
                // the whole layout.
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(devImage);

                var onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags None these bounds are absolute units, so the 10x10 dot runs from x 39
                // to 49 along the top edge, over the image's upper-right corner.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                // 名称
                var nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                // The name spans columns 1 and 2 so it can run across the 1-unit separator column.
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // 编号
                var codeLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 1);
                codeLabel.SetBinding(Label.TextProperty, "Code");
                grid.Children.Add(codeLabel);

                // 第一路开关
                var switchLayout1 = new AbsoluteLayout { BackgroundColor = Color.Transparent };
                Grid.SetRow(switchLayout1, 2);
                Grid.SetColumn(switchLayout1, 1);
                // The tap area's enabled state follows the item's IsSwitch.
                switchLayout1.SetBinding(VisualElement.IsEnabledProperty, "IsSwitch");
                var tap1 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Taps reach the page's handler through root, and that handler builds its request
                // from VM, not from this cell's values.
                tap1.Tapped += root.ShuangkongDCFSwitch_Toggled;
                switchLayout1.GestureRecognizers.Add(tap1);

                // The switch is disabled, so the user cannot flip it directly. It only shows
                // BooleanValue, and the tap on the surrounding layout is this template's way to
                // send a command.
                var switch1 = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0, 0, 0),
                    ThumbColor = thumbColor,
                    OnColor = onColor
                };
                switch1.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                // Scale is 1.4 on Android, 1.2 on iOS and 1.0 on any other platform.
                switch1.Scale = Device.RuntimePlatform == Device.Android ? 1.4
                    : Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0;
                switchLayout1.Children.Add(switch1);

                var indicator1 = new ActivityIndicator
                {
                    Color = onColor,
                    Scale = 1.5,
                    BackgroundColor = Color.Transparent
                };
                // The spinner sits over the switch in the same AbsoluteLayout. Both its visibility
                // and its animation follow Switching1, the flag the channel-one handler sets.
                indicator1.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                indicator1.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
                switchLayout1.Children.Add(indicator1);
                grid.Children.Add(switchLayout1);

                var pointNameLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    TextColor = Color.Black
                };
                // The point name shares row 2, column 1 with the switch layout. It is end-aligned
                // with a 10-unit right margin, so it sits right of the start-aligned switch.
                Grid.SetRow(pointNameLabel, 2);
                Grid.SetColumn(pointNameLabel, 1);
                pointNameLabel.SetBinding(Label.TextProperty, "PointName");
                grid.Children.Add(pointNameLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 1);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                // 第二路开关
                var pointName2Label = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
                // On the second channel the order is reversed: the point name is start-aligned and
                // the switch is pushed right by an 80-unit margin.
                Grid.SetRow(pointName2Label, 2);
                Grid.SetColumn(pointName2Label, 3);
                pointName2Label.SetBinding(Label.TextProperty, "PointName2");
                grid.Children.Add(pointName2Label);

                var switchLayout2 = new AbsoluteLayout { BackgroundColor = Color.Transparent };
                Grid.SetRow(switchLayout2, 2);
                Grid.SetColumn(switchLayout2, 3);
                switchLayout2.SetBinding(VisualElement.IsEnabledProperty, "IsSwitch");
                var tap2 = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap2.Tapped += root.ShuangkongDCFSwitchTwo_Toggled;
                switchLayout2.GestureRecognizers.Add(tap2);

                // Unlike switch1, switch2 has a fixed scale of 1.3 on every platform.
                var switch2 = new Switch
                {
                    IsEnabled = false,
                    Margin = new Thickness(80, 0, 0, 0),
                    ThumbColor = thumbColor,
                    OnColor = onColor,
                    Scale = 1.3
                };
                switch2.SetBinding(Switch.IsToggledProperty, "BooleanValueTwo");
                switchLayout2.Children.Add(switch2);

                // The spinner gets the same 80-unit left margin as switch2 so it lands over it,
                // and it follows Switching2.
                var indicator2 = new ActivityIndicator
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    Color = onColor,
                    BackgroundColor = Color.Transparent,
                    Scale = 1.5
                };
                indicator2.SetBinding(VisualElement.IsVisibleProperty, "Switching2");
                indicator2.SetBinding(ActivityIndicator.IsRunningProperty, "Switching2");
                switchLayout2.Children.Add(indicator2);
                grid.Children.Add(switchLayout2);

                var twoUpdateTimeLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(twoUpdateTimeLabel, 3);
                Grid.SetColumn(twoUpdateTimeLabel, 3);
                twoUpdateTimeLabel.SetBinding(Label.TextProperty, "TwoUpdateTime");
                grid.Children.Add(twoUpdateTimeLabel);

                // 分隔线
                var separator = new Label { BackgroundColor = Color.FromHex("#EAEBEB") };
                Grid.SetRow(separator, 2);
                Grid.SetColumn(separator, 2);
                Grid.SetRowSpan(separator, 4);
                grid.Children.Add(separator);

                // 电量与信号
                var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                // Power and signal sit in the top right, spanning rows 0 and 1 of column 3.
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 3);
                Grid.SetRowSpan(statusGrid, 2);
                // The inner grid has one 24-unit row and one star column. All four children share
                // that cell and are spread horizontally only by margins and alignment.
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = 24 });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The power icon is scaled to 0.4 and shifted 40 units left. Its text starts 70
                // units in, the signal icon 80 units in at scale 0.6, and the signal text is
                // end-aligned.
                var powerImage = new Image { Scale = 0.4, Margin = new Thickness(-40, 0, 0, 0) };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerString");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    Margin = new Thickness(70, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTest");
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image { Margin = new Thickness(80, 0, 0, 0), Scale = 0.6 };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalString");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTest");
                statusGrid.Children.Add(signalLabel);
                grid.Children.Add(statusGrid);

                // The outer grid becomes the cell's view, and its bindings resolve against the
                // BindingContext the cell receives.
                cell.View = grid;
                return cell;
            }
        }

    }
}
