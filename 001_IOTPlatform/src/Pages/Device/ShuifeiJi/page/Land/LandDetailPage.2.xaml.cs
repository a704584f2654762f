/*
 * Builds two Xamarin.Forms DataTemplates for this page's list cells. One shows only a bound Name.
 * The other lays out a grid with a checkbox, the device name above the device code, and Name
 * beside them. Each template's factory runs once per created cell, and every bound value comes
 * from the item set as that cell's binding context.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class LandDetailPage : ContentPage
    {
        private DataTemplate CreateNameTemplate()
        {
            // The lambda builds a new Label on every call, so no two cells share a view instance.
            return new DataTemplate(() =>
            {
                Label lbl_name = new Label()
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The binding is by property name, so an item without a Name property shows an
                // empty label rather than throwing.
                lbl_name.SetBinding(Label.TextProperty, "Name");
                return new ViewCell
                {
                    View = lbl_name
                };
            });
        }

        private DataTemplate CreateDeviceTemplate()
        {
            return new DataTemplate(() =>
            {
                // With zero spacing, the two star rows split the cell height evenly and the
                // columns sit flush.
                Grid grid = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // The checkbox gets a fixed 40-unit column, and the two star columns share what
                // remains equally: a 340-wide cell gives each 150.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // IsChecked starts false and is not bound, so a recycled or new cell never takes
                // its checked state from the item.
                CheckBox checkBox = new CheckBox()
                {
                    IsChecked = false,
                    Scale = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS ? 1.2 : 1,
                    Color = Color.FromRgba(50, 172, 56, 255)
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                // Spanning both rows centres the checkbox against the name and code lines
                // together.
                Grid.SetRowSpan(checkBox, 2);
                // Every cell's checkbox calls the same page handler, and the handler's sender is
                // the checkbox whose state changed.
                checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                Label lbl_DeviceName = new Label()
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lbl_DeviceName, 0);
                Grid.SetColumn(lbl_DeviceName, 1);
                // Row 0 of the middle column holds the device name, and row 1 below holds the
                // device code.
                lbl_DeviceName.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(lbl_DeviceName);

                Label lbl_DeviceCode = new Label()
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lbl_DeviceCode, 1);
                Grid.SetColumn(lbl_DeviceCode, 1);
                lbl_DeviceCode.SetBinding(Label.TextProperty, "DeviceCode");
                grid.Children.Add(lbl_DeviceCode);

                Label lbl_name = new Label()
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(lbl_name, 0);
                Grid.SetColumn(lbl_name, 2);
                // Name fills the third column across both rows and is centred in it.
                Grid.SetRowSpan(lbl_name, 2);
                lbl_name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(lbl_name);

                return new ViewCell
                {
                    View = grid
                };
            });
        }
    }
}
