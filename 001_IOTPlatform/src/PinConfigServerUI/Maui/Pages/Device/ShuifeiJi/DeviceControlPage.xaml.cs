/*
 * Builds in code the list row for one device: a ViewCell around a three-row grid with the device
 * picture and online dot, battery and signal status, name, code, update time and four sensor
 * readings. LoadDataTemplate lays out the header rows itself and fills the bottom row by calling
 * CreatePointGrid once per reading column. Every shown value comes from a binding path, so a cell
 * holds no device data and displays whatever object becomes its binding context. The two colour
 * fields are static and shared by every cell built.
 */
using Xamarin.Forms;


namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class DeviceControlPage : ContentPage
    {
        private sealed partial class DeviceItemTemplate
        {
            private static readonly Color OnlineColor = Color.FromHex("#76EE00");
            private static readonly Color ValueColor = Color.FromHex("#23AC38");

            /// <summary>
            /// Each call builds a new, independent view tree and hands it back typed as object,
            /// wrapped in a ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Rows 0 and 1 (24 each) carry the header text, and row 2 (50) holds the readings;
                // the two header rows together give 48, the height requested for the device image.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                // Column 0 is fixed at 48 for the picture, and the four star columns split the
                // rest equally, one per reading, e.g. 332 units left after the picture column and
                // spacing give 83 each.
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Device picture with the online indicator in its corner
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // Spanning rows 0 and 1 lets the 48-high picture fill the 24+24 header height
                // beside the text.
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 48,
                    Aspect = Aspect.AspectFit
                };
                // With flags All these bounds are proportional, so 0,0,1,1 stretches the image
                // over the whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = OnlineColor,
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags None the bounds are device-independent units: x 39 plus width 10 puts
                // the dot's right edge at 49, at the top right of the 48-wide picture column.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is shown or hidden by the bound IsOnline value rather than recoloured.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                root.Children.Add(imageLayout);

                // Battery and signal status
                var statusGrid = new Grid();
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 3);
                // Columns 3 and 4 are the right half of row 0, beside the name, which takes
                // columns 1 and 2.
                Grid.SetColumnSpan(statusGrid, 2);
                // A single cell means all four status children stack in the same place; they are
                // kept apart only by their margins and horizontal alignment.
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Scale only shrinks the drawn image; layout still measures its unscaled size,
                // which is why the neighbours are placed by fixed margins.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0)
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerString");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(55, 0)
                };
                // No row is set, so the label takes the default row 0, the only row of statusGrid.
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTest");
                statusGrid.Children.Add(powerLabel);

                // A 60-unit left margin puts the signal icon after the power label's 55-unit
                // offset, and the signal text is pushed to the far right with End.
                var signalImage = new Image
                {
                    Scale = 0.6,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(60, 0, 0, 0)
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalString");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTest");
                statusGrid.Children.Add(signalLabel);
                root.Children.Add(statusGrid);

                // Device name, update time and code
                var nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The name shares row 0 with the status block but uses only columns 1 and 2, so a
                // long name is cut with an ellipsis instead of running under the battery icon.
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                root.Children.Add(nameLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // Row 1 pairs the code on the left half (columns 1-2) with the update time aligned
                // right in columns 3-4.
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 3);
                Grid.SetColumnSpan(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                root.Children.Add(updateTimeLabel);

                var codeLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 1);
                Grid.SetColumnSpan(codeLabel, 2);
                codeLabel.SetBinding(Label.TextProperty, "Code");
                root.Children.Add(codeLabel);

                // Four sensor readings
                root.Children.Add(CreatePointGrid(1, "PointName", "FullValue"));
                // The paths must match the bound object's property names exactly, including the
                // spelled-out forms for readings 3 and 4; a path with no matching property leaves
                // its label empty.
                root.Children.Add(CreatePointGrid(2, "PointName2", "FullValue2"));
                root.Children.Add(CreatePointGrid(3, "PointName3", "FullValueThree"));
                root.Children.Add(CreatePointGrid(4, "PointName4", "FullValueFour"));

                // ViewCell turns the grid into a cell a list can show; the grid becomes its View.
                var cell = new ViewCell();
                cell.View = root;
                return cell;
            }

            /// <summary>
            /// Makes one reading block for bottom row 2 at the given column (1 to 4), with the
            /// value above its name; the two 20-high rows take 40 of the 50-high row and the block
            /// is centred vertically.
            /// </summary>
            private static Grid CreatePointGrid(int column, string namePath, string valuePath)
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(grid, 2);
                Grid.SetColumn(grid, column);
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // The name goes to row 1 although it is added first; position comes from the
                // attached row, not the order of children.
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, namePath);
                grid.Children.Add(nameLabel);

                // The value is drawn in the shared green colour, larger than the name (14 against
                // 12).
                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = ValueColor,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14
                };
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 0);
                // A span of 1 is the default, so this call does not change the layout.
                Grid.SetColumnSpan(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, valuePath);
                grid.Children.Add(valueLabel);

                // The row and column are already attached to the grid, so the caller only needs to
                // add it to the root.
                return grid;
            }
        }
    }
}
