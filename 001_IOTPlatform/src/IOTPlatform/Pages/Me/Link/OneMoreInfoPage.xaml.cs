/*
 * Builds the row template for a list: each row is a ViewCell holding a two-row, three-column grid.
 * A checkbox fills the left column across both rows, the device name and device com code sit
 * stacked in the middle, and the name fills the right column centred. Labels take their text by
 * binding to the row item's properties, and every checkbox reports changes to
 * Point_CheckBox_CheckedChanged.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    public partial class OneMoreInfoPage : ContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and its own event subscription.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Column 0 is a fixed 40 units for the checkbox, and columns 1 and 2 share the
                // remaining width equally. The two star rows split the height in half.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width=new GridLength(40)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    },
                };

                #region Model

                var point_CheckBox = new CheckBox
                {
                    Scale = Device.RuntimePlatform == "iOS" ? 1.2 : 1,
                    Color = Color.FromHex("#32ac38"),
                    IsChecked = false
                };
                Grid.SetRow(point_CheckBox, 0);
                Grid.SetColumn(point_CheckBox, 0);
                // Spanning both rows centres the checkbox against the two stacked labels.
                Grid.SetRowSpan(point_CheckBox, 2);
                point_CheckBox.CheckedChanged += Point_CheckBox_CheckedChanged;
                grid.Children.Add(point_CheckBox);

                var label_DeviceName = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label_DeviceName, 0);
                Grid.SetColumn(label_DeviceName, 1);
                // Binding paths are plain property-name strings, so a name the item lacks leaves
                // the label empty rather than throwing.
                label_DeviceName.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(label_DeviceName);

                var label_DeviceComCode = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label_DeviceComCode, 1);
                Grid.SetColumn(label_DeviceComCode, 1);
                label_DeviceComCode.SetBinding(Label.TextProperty, "DeviceComCode");
                grid.Children.Add(label_DeviceComCode);

                var label_Name = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(label_Name, 0);
                Grid.SetColumn(label_Name, 2);
                // Spanning both rows with centred text puts the name midway down the row, beside
                // both middle labels.
                Grid.SetRowSpan(label_Name, 2);
                label_Name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(label_Name);

                #endregion Model

                cell.View = grid;
                return cell;
            });
        }
    }
}
