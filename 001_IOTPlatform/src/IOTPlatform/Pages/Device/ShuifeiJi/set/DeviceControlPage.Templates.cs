/*
 * Builds the device list's cell templates in code for the machine's control page. Each
 * Load…Template method wraps a row from CreateDeviceRow in a ViewCell. The valve types add one or
 * two switch rows from CreateSwitch, and each switch's tap calls the page handler passed in. Every
 * label and switch binds by property path to its list item, so the items need those property names
 * (Name, Code, Value, UpdateTime, the BooleanValue… and PointName… pairs, the FullValue… paths).
 * The device type bar instead binds a bare Label to the nested path DeviceType.Name.
 */
using System;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public partial class DeviceControlPage
    {
        private Label lblTitle;
        private Switch swLand;
        private CollectionView type_lands;
        private ListView lvw_devices;

        // 设备行：名称、编号、数值、更新时间
        private View CreateDeviceRow(params View[] extra)
        {
            var name = new Label { FontSize = 16, TextColor = Color.Black };
            name.SetBinding(Label.TextProperty, "Name");
            var code = new Label { FontSize = 12 };
            code.SetBinding(Label.TextProperty, "Code");
            var value = new Label { FontSize = 14, TextColor = Color.Black };
            value.SetBinding(Label.TextProperty, "Value");
            var time = new Label { FontSize = 12 };
            time.SetBinding(Label.TextProperty, "UpdateTime");
            // The extra views go between the value and the time, so the update time always ends
            // the row. With two switches the order is name, code, value, first switch, second
            // switch, time.
            var stack = new StackLayout { Padding = new Thickness(10, 5), Children = { name, code, value } };
            foreach (var view in extra)
            {
                stack.Children.Add(view);
            }
            stack.Children.Add(time);
            return stack;
        }

        // 开关：点击后由对应的处理方法下发
        private View CreateSwitch(string valuePath, string pointPath, EventHandler tapped)
        {
            // The switch is disabled, so a touch cannot flip it. Its state only follows the bound
            // value.
            var sw = new Switch { IsEnabled = false };
            sw.SetBinding(Switch.IsToggledProperty, valuePath);
            var point = new Label { FontSize = 14 };
            point.SetBinding(Label.TextProperty, pointPath);
            // The tap recognizer is on this wrapping AbsoluteLayout, not on the disabled switch.
            // The tests tap it as "lvw_devices[1] AbsoluteLayout".
            var layout = new AbsoluteLayout();
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            layout.GestureRecognizers.Add(tap);
            layout.Children.Add(sw);
            // The point name comes first and the switch follows it on the same horizontal line.
            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { point, layout } };
        }

        /// <summary>
        /// Plain devices, such as sensors and meters, get the bare row with no switch.
        /// </summary>
        private object LoadNormalDeviceTemplate() => new ViewCell { View = CreateDeviceRow() };
        private object LoadDiancifaTemplate() => new ViewCell { View = CreateDeviceRow(CreateSwitch("BooleanValue", "PointName", DCFSwitch_Toggled)) };
        /// <summary>
        /// Double-control valves bind two independent switches, each with its own tap handler:
        /// BooleanValue/PointName and BooleanValueTwo/PointName2.
        /// </summary>
        private object LoadShuangkongDDFTemplate() => new ViewCell { View = CreateDeviceRow(CreateSwitch("BooleanValue", "PointName", ShuangkongDDFSwitch_Toggled), CreateSwitch("BooleanValueTwo", "PointName2", ShuangkongDDFSwitchTwo_Toggled)) };
        private object LoadShuangkongDCFTemplate() => new ViewCell { View = CreateDeviceRow(CreateSwitch("BooleanValue", "PointName", ShuangkongDCFSwitch_Toggled), CreateSwitch("BooleanValueTwo", "PointName2", ShuangkongDCFSwitchTwo_Toggled)) };
        /// <summary>
        /// The wireless valve uses only the third value and point pair.
        /// </summary>
        private object LoadWuxianDDFTemplate() => new ViewCell { View = CreateDeviceRow(CreateSwitch("BooleanValueThree", "PointName3", WuXianDDFSwitchThree_Toggled)) };
        private object LoadDampyaliFankuiTemplate() => new ViewCell { View = CreateDeviceRow(CreateSwitch("BooleanValue", "PointName", DampyaliFankuiSwitch_Toggled)) };
        private object LoadShuibiaoCGQTemplate() => new ViewCell { View = CreateDeviceRow() };
        private object LoadCjTypeCGLTemplate() => new ViewCell { View = CreateDeviceRow() };
        private object LoadRainFallTemplate() => new ViewCell { View = CreateDeviceRow() };
        private object LoadSoilNPKTempDampSoilTemplate() => new ViewCell { View = CreateDeviceRow() };
        private object LoadFourTempDampTemplate() => new ViewCell { View = CreateDeviceRow() };
        /// <summary>
        /// Six green labels sit between value and time, one per channel, in this order: FullValue3,
        /// then FullValueTwoData through FullValueSixData. The machine tests expect text such as
        /// "7℃ / 8%" from them.
        /// </summary>
        private object LoadSixTempDampTemplate() => new ViewCell { View = CreateDeviceRow(Pair("FullValue3"), Pair("FullValueTwoData"), Pair("FullValueThreeData"), Pair("FullValueFourData"), Pair("FullValueFiveData"), Pair("FullValueSixData")) };

        // 六路温湿度：每路一对数值
        private static View Pair(string path)
        {
            var pair = new Label { FontSize = 12, TextColor = Color.FromHex("#23ac38") };
            pair.SetBinding(Label.TextProperty, path);
            return pair;
        }

        // 设备类型栏
        private object LoadDeviceTypeTemplate()
        {
            // This returns a bare Label rather than a ViewCell, which suits a CollectionView item.
            // The nested path needs each type-bar item to carry a DeviceType object.
            var name = new Label { FontSize = 14, Padding = new Thickness(10, 5), TextColor = Color.Black };
            name.SetBinding(Label.TextProperty, "DeviceType.Name");
            return name;
        }
    }
}
