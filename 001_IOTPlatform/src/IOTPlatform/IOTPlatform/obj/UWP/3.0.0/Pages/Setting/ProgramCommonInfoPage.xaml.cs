/*
 * Builds the row template for a list of devices: each call returns a new ViewCell holding a
 * two-row, three-column grid. A checkbox fills the left column across both rows, the device name
 * and code are stacked in the middle column, and a name is centered across both rows on the right.
 * The labels take their text from the row item through bindings. Checkbox changes go to the
 * Point_CheckBox_CheckedChanged handler reached through root.
 */
namespace IOTPlatform.Pages.Setting {
    using Xamarin.Forms;
    
    
    public partial class ProgramCommonInfoPage : global::Xamarin.Forms.ContentPage, global::IOTPlatform.Services.IDataReturnBack {
        
        private sealed partial class qp {
            
            /// <summary>
            /// Every call creates new controls and a new handler subscription, so rows share no
            /// views. The returned object is the finished cell, not a bare view.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                
                var infoGrid = new Grid {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                // The two equal star rows split the cell height in half, so a 60-unit cell gives
                // 30 units to each text row.
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Column 0 is fixed at 40 units for the checkbox, and the two star columns split
                // the rest equally: a 340-unit-wide cell leaves 150 for each.
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                
                var pointCheckBox = new CheckBox();
                Grid.SetRow(pointCheckBox, 0);
                Grid.SetColumn(pointCheckBox, 0);
                // Spanning both rows centers the checkbox vertically beside the stacked name and
                // code.
                Grid.SetRowSpan(pointCheckBox, 2);
                // The checked state is not bound to item data, so each new cell starts unchecked.
                pointCheckBox.IsChecked = false;
                // The checkbox is drawn at 1.2 times its size on iOS and at normal size on
                // Android.
                pointCheckBox.Scale = new OnPlatform<double> {
                    Platforms = {
                        new On { Platform = { Device.Android }, Value = 1d },
                        new On { Platform = { Device.iOS }, Value = 1.2d }
                    }
                };
                pointCheckBox.Color = Color.FromRgb(50, 172, 56);
                // This subscribes once per created cell, and the checkbox is passed to the handler
                // as sender.
                pointCheckBox.CheckedChanged += root.Point_CheckBox_CheckedChanged;
                infoGrid.Children.Add(pointCheckBox);
                
                var deviceNameLabel = new Label();
                Grid.SetRow(deviceNameLabel, 0);
                Grid.SetColumn(deviceNameLabel, 1);
                // The "DeviceName", "DeviceCode" and "Name" paths are looked up on the cell's
                // binding context, which is the list item for that row.
                deviceNameLabel.SetBinding(Label.TextProperty, new Binding("DeviceName"));
                deviceNameLabel.FontSize = 14;
                deviceNameLabel.TextColor = Color.Black;
                deviceNameLabel.HorizontalTextAlignment = TextAlignment.Start;
                deviceNameLabel.VerticalTextAlignment = TextAlignment.Center;
                infoGrid.Children.Add(deviceNameLabel);
                
                var deviceCodeLabel = new Label();
                Grid.SetRow(deviceCodeLabel, 1);
                Grid.SetColumn(deviceCodeLabel, 1);
                deviceCodeLabel.SetBinding(Label.TextProperty, new Binding("DeviceCode"));
                deviceCodeLabel.FontSize = 14;
                deviceCodeLabel.TextColor = Color.Black;
                deviceCodeLabel.HorizontalTextAlignment = TextAlignment.Start;
                deviceCodeLabel.VerticalTextAlignment = TextAlignment.Center;
                infoGrid.Children.Add(deviceCodeLabel);
                
                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 2);
                // Unlike the start-aligned labels in column 1, this label fills both rows and is
                // centered both ways.
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.FontSize = 14;
                nameLabel.TextColor = Color.Black;
                nameLabel.HorizontalTextAlignment = TextAlignment.Center;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                infoGrid.Children.Add(nameLabel);
                
                // The grid becomes the cell's content only after all of its children have been
                // added.
                cell.View = infoGrid;
                return cell;
            }
        }
    }
}
