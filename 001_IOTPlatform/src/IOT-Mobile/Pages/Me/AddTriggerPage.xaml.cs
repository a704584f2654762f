/*
 * Sets up a page whose three list views each get a row template built in code. The device list
 * shows each item's Name and ComCode stacked vertically, while the point and condition lists share
 * one template that shows only Name. Bindings are by property name, so any item type with matching
 * properties can be displayed, such as ConditionName.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.FFImageLoading;
using IOTPlatform.Common;
using IOTPlatform.Views;
using IOTPlatform.Services.ToolServices;

namespace IOTPlatform.Pages.Me
{
    /// <summary>
    /// 添加场景启动器
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTriggerPage : ContentPage
    {
        public AddTriggerPage()
        {
            InitializeComponent();
            // This must come after InitializeComponent, because the list view fields are assigned
            // from the XAML there. The factory runs once per row, so each row gets its own labels
            // bound to that row's item.
            dev_listview.ItemTemplate = new DataTemplate(CreateDeviceCell);
            point_listview.ItemTemplate = new DataTemplate(CreateNameCell);
            // Point and condition rows reuse the same factory, so their items need a Name
            // property.
            condition_listview.ItemTemplate = new DataTemplate(CreateNameCell);
        }

        /// <summary>
        /// 设备列表项：名称和编码
        /// </summary>
        private static object CreateDeviceCell()
        {
            var lblName = new Label
            {
                StyleId = "lbl_name",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            lblName.SetBinding(Label.TextProperty, "Name");

            var lblCode = new Label
            {
                StyleId = "lbl_code",
                FontSize = 14,
                TextColor = Color.Black,
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            lblCode.SetBinding(Label.TextProperty, "ComCode");

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White
            };
            stack.Children.Add(lblName);
            stack.Children.Add(lblCode);

            // Wrapped in a ViewCell because ListView item templates must produce Cell objects, not
            // bare views.
            return new ViewCell { View = stack };
        }

        /// <summary>
        /// 数据点和条件列表项：名称
        /// </summary>
        private static object CreateNameCell()
        {
            var lblName = new Label
            {
                StyleId = "lbl_name",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            lblName.SetBinding(Label.TextProperty, "Name");

            return new ViewCell { View = lblName };
        }
    }

    /// <summary>
    /// Its Name property matches the "Name" binding path used in CreateNameCell, so its instances
    /// can fill the condition list.
    /// </summary>
    public class ConditionName
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

}
