/*
 * Builds one list cell in code as a two-row, three-column grid. A checkbox spanning both rows sits
 * in a fixed narrow column, DeviceName and DeviceCode are stacked in the middle column, and Name
 * spans both rows on the right. Checkbox changes are routed to a handler on root, and the labels
 * take their text from bindings.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    public partial class ProgramRoundInfoPage : ContentPage
    {
        private sealed partial class DeviceCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();

                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The two star rows split the cell height equally, so only the two stacked labels
                // occupy separate halves.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Column 0 is fixed at 40 units for the checkbox, and columns 1 and 2 share the
                // remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The checkbox starts unchecked and has no binding, so its state is not tied to
                // the item. Scale is 1.2 on iOS and 1.0 on other platforms.
                var checkBox = new CheckBox
                {
                    IsChecked = false,
                    Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.2 : 1.0,
                    Color = Color.FromHex("#32AC38")
                };
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                Grid.SetRowSpan(checkBox, 2);
                // Every cell built here subscribes the same handler, so the sender tells which
                // cell's checkbox changed.
                checkBox.CheckedChanged += root.Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                // These bindings name no source, so they resolve against the cell's
                // BindingContext, which is the row's item.
                deviceNameLabel.SetBinding(Label.TextProperty, new Binding("DeviceName"));
                grid.Children.Add(deviceNameLabel);

                var deviceCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 1);
                deviceCodeLabel.SetBinding(Label.TextProperty, new Binding("DeviceCode"));
                grid.Children.Add(deviceCodeLabel);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
