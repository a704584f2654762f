/*
 * Builds the item template for the device-control list: each item becomes a one-column grid
 * holding a bold, centred label whose background and text are bound to the item's BgkColor and
 * DeviceType.Name.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    /// <summary>
    /// 设备控制界面代码
    /// </summary>
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// A new column is built on each call, because a ColumnDefinition is added to one grid. The
        /// fixed width of 100 keeps every label the same width whatever its text.
        /// </summary>
        ColumnDefinition Create()
        {
            return new ColumnDefinition
            {
                Width = new GridLength(100)
            };
        }

        /// <summary>
        /// 加载数据模板
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each templated item, so each item gets its own grid and
            // label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0)
                }; // grid 背景色
                grid.ColumnDefinitions.Add(Create());

                // 设备类型名称
                var label = new Label
                {
                    Margin = new Thickness(3, 0, 3, 0),
                    TextColor = Color.Black,
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, 0);
                // Binding paths resolve against the item's BindingContext, so the label colour can
                // differ from item to item.
                label.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BgkColor"));
                label.SetBinding(Label.TextProperty, new Binding("DeviceType.Name"));

                grid.Children.Add(label);
                return grid;
            });
        }
    }
}
