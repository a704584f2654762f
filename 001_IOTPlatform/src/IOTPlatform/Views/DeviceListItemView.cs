/*
 * A list row built in code: the binding context's Name shows on the left and its OpenSpan on the
 * right, in 14-point black text, in a horizontal row 50 units high. The bindings name the
 * properties as strings, so a context without those properties shows empty labels.
 */
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    /// <summary>
    /// 轮灌设备组列表项：名称和开启时长
    /// </summary>
    public class DeviceListItemView : ContentView
    {
        public DeviceListItemView()
        {
            var name = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            name.SetBinding(Label.TextProperty, "Name");
            var span = new Label { FontSize = 14, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 0, 15, 0) };
            span.SetBinding(Label.TextProperty, "OpenSpan");
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 50, Children = { name, span } };
        }
    }
}
