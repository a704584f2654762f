/*
 * Builds the device page's list rows in code rather than in XAML and blocks the hardware back
 * button. One row type puts an editable value box between a name and an update time. The other
 * shows read-only text, and a tap anywhere on its wrapping layout raises one handler. Both use the
 * same four-column grid: two equal flexible columns, a 140-wide time column and a 10-wide arrow
 * column.
 */
using IOTPlatform.Helper;
using IOTPlatform.Helper.Audio;
using IOTPlatform.Models.Dtos;
using IOTPlatform.Pages.Info;
using IOTPlatform.Services;
using IOTPlatform.Services.DeviceApi;
using IOTPlatform.Services.DevicePointValue;
using IOTPlatform.Services.PointCurve;
using IOTPlatform.Services.PointSyncValue;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    // 此类代表设备界面，重写后退键逻辑
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        // 重写或关闭返回键逻辑
        protected override bool OnBackButtonPressed() => true;

        // 可编辑测点值的列表项
        private ViewCell CreatePointValueCell()
        {
            // Each cell's binding context is its list item, so the string paths below are resolved
            // on that item's properties.
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Fixed widths are taken first and the rest is split evenly. At a 400-wide row, 10
            // padding each side leaves 380, minus 150 fixed gives 230, so each star column is 115.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            // The name label is given no column, so it falls into column 0.
            grid.Children.Add(nameLabel);

            var valueEntry = new CustomEntry
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                TextColor = Color.FromRgb(35, 172, 56),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Entry text binds two-way by default, so edits typed here are written back to the
            // item's Value.
            valueEntry.SetBinding(Entry.TextProperty, "Value");
            // Focusing the value box raises Blue_PWD_Focused.
            valueEntry.Focused += Blue_PWD_Focused;
            var valueLayout = new StackLayout();
            valueLayout.Children.Add(valueEntry);
            Grid.SetColumn(valueLayout, 1);
            grid.Children.Add(valueLayout);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            Grid.SetColumn(timeLabel, 2);
            grid.Children.Add(timeLabel);

            var arrowImage = new Image
            {
                Source = "arrows.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            Grid.SetColumn(arrowImage, 3);
            grid.Children.Add(arrowImage);

            return new ViewCell { View = grid };
        }

        // 点击切换的列表项
        private ViewCell CreateSwitchGroundCell()
        {
            var layout = new StackLayout();
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The tap is handled on the outer layout that wraps the grid, not on any single label
            // inside it.
            tap.Tapped += Swichground_Tapped;
            layout.GestureRecognizers.Add(tap);

            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var nameLabel = new Label { TextColor = Color.Black };
            // This row binds PointName3 and FullValue3 in place of Name and Value, and shows the
            // value as a label, so it cannot be edited.
            nameLabel.SetBinding(Label.TextProperty, "PointName3");
            grid.Children.Add(nameLabel);

            var valueLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            valueLabel.SetBinding(Label.TextProperty, "FullValue3");
            Grid.SetColumn(valueLabel, 1);
            grid.Children.Add(valueLabel);

            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            Grid.SetColumn(timeLabel, 2);
            grid.Children.Add(timeLabel);

            var arrowImage = new Image
            {
                Source = "arrows.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            Grid.SetColumn(arrowImage, 3);
            grid.Children.Add(arrowImage);

            layout.Children.Add(grid);
            // The outer layout becomes the cell's view so its tap recognizer covers the whole row.
            return new ViewCell { View = layout };
        }
    }
}
