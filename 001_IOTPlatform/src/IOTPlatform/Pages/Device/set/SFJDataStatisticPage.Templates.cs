/*
 * Cell templates for the statistics page. Valve and program rows share one layout: name, start
 * time, and flow with a label prefix. The type choice row shows a single centred name.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.@set
{
    public partial class SFJDataStatisticPage
    {
        // 阀门统计行
        private object LoadValveTemplate()
        {
            var name = new Label { FontSize = 15, TextColor = Color.Black };
            name.SetBinding(Label.TextProperty, "Name");
            var time = new Label { FontSize = 13 };
            time.SetBinding(Label.TextProperty, "StartTime");
            var flow = new Label { FontSize = 13 };
            // The format adds the prefix, so a Flow of 12.5 shows as "流量：12.5".
            flow.SetBinding(Label.TextProperty, "Flow", stringFormat: "流量：{0}");
            return new ViewCell { View = new StackLayout { Padding = new Thickness(10, 5), Children = { name, time, flow } } };
        }

        // 程序统计行
        private object LoadProgramTemplate()
        {
            var name = new Label { FontSize = 15, TextColor = Color.Black };
            name.SetBinding(Label.TextProperty, "Name");
            var time = new Label { FontSize = 13 };
            time.SetBinding(Label.TextProperty, "StartTime");
            var flow = new Label { FontSize = 13 };
            // Same binding and format as the valve row, so both lists look alike.
            flow.SetBinding(Label.TextProperty, "Flow", stringFormat: "流量：{0}");
            return new ViewCell { View = new StackLayout { Padding = new Thickness(10, 5), Children = { name, time, flow } } };
        }

        // 统计类型选择行
        private object LoadTypeItemTemplate()
        {
            // Centred because this row shows only the type name, with no other columns.
            var name = new Label { FontSize = 15, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };
            name.SetBinding(Label.TextProperty, "Name");
            return new ViewCell { View = name };
        }
    }
}
