/*
 * Builds the row template for a device list: each cell is a two-row, three-column grid whose views
 * take their image, online dot, name, code, switch state, value, update time and power and signal
 * readings from properties of the row's binding context. The switch cannot be flipped directly; a
 * tap on the area around it is routed to the page's toggle handler, and a spinner bound to
 * Switching1 overlays it while a change is pending. The method returns the cell as an object, so a
 * caller has to treat it as a ViewCell.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class DeviceControlPage : ContentPage
    {
        private sealed partial class ani
        {
            /// <summary>
            /// Each call builds a fresh, unshared set of views, so it can serve as a template
            /// factory that runs once per row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var greenColor = Color.FromHex("#23AC38");

                var cell = new ViewCell();

                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowSpacing = 0d
                };
                // Rows are 50 and 20 units high, so each cell is about 70 units tall; the nested
                // name grid's 30 + 15 = 45 units fit inside the first row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                // The first column is fixed at 60 units for the device image; the two star columns
                // split the remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // The image area spans both rows, so the picture sits beside the name as well as
                // the status line.
                Grid.SetRowSpan(imageLayout, 2);

                var devImage = new Image
                {
                    HeightRequest = 60d,
                    Scale = 0.8,
                    Aspect = Aspect.AspectFill
                };
                // Proportional bounds of 0,0,1,1 with all flags make the image fill the whole
                // absolute layout.
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, new Binding("DevImage"));
                imageLayout.Children.Add(devImage);

                var onlineDot = new BoxView
                {
                    BackgroundColor = Color.Green,
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10d,
                    HeightRequest = 10d,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With no proportional flags these are plain units: a 10 by 10 dot at x 39, y 0,
                // near the image's top-right corner.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39d, 0d, 10d, 10d));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is shown only while IsOnline is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOnline"));
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                var nameGrid = new Grid { RowSpacing = 0d };
                Grid.SetRow(nameGrid, 0);
                Grid.SetColumn(nameGrid, 1);
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    IsEnabled = false,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameGrid.Children.Add(nameLabel);

                var codeLabel = new Label { FontSize = 13d };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
                nameGrid.Children.Add(codeLabel);
                grid.Children.Add(nameGrid);

                var switchLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(switchLayout, 0);
                Grid.SetColumn(switchLayout, 2);
                // The tap recognizer is on the surrounding layout, not on the switch, because a
                // disabled switch takes no input of its own.
                var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += root.DampyaliFankuiSwitch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);

                // IsEnabled is false, so the switch only shows BooleanValue, and a tap goes
                // through the handler rather than flipping it locally.
                var stateSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromHex("#B0C4DE"),
                    OnColor = greenColor
                };
                // With bounds 1,1,1,1 and all flags the switch is as big as its layout; a
                // proportional position of 1 leaves no offset when the child is full size.
                AbsoluteLayout.SetLayoutBounds(stateSwitch, new Rectangle(1d, 1d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(stateSwitch, AbsoluteLayoutFlags.All);
                stateSwitch.SetBinding(Switch.IsToggledProperty, new Binding("BooleanValue"));
                // Android gets a 1.4 scale, iOS 1.2, and any other platform 1.
                stateSwitch.Scale = Device.RuntimePlatform == Device.Android ? 1.4
                    : Device.RuntimePlatform == Device.iOS ? 1.2
                    : 1d;
                switchLayout.Children.Add(stateSwitch);

                // The alpha of 0 gives a transparent background, and the 80-unit left margin moves
                // the spinner to the right of the switch area.
                var switchingIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Color = greenColor,
                    Scale = 1.2
                };
                AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1d, 1d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
                // Visibility and IsRunning share the Switching1 binding, so the spinner shows and
                // runs only while that value is true.
                switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Switching1"));
                switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Switching1"));
                switchLayout.Children.Add(switchingIndicator);
                grid.Children.Add(switchLayout);

                // This label shares row 0, column 2 with the switch, and the 55-unit right margin
                // keeps its centered text clear of the switch.
                var valueLabel = new Label
                {
                    FontSize = 13d,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = greenColor,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 55, 0)
                };
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 2);
                valueLabel.SetBinding(Label.TextProperty, new Binding("FullValue2"));
                grid.Children.Add(valueLabel);

                // End alignment on both axes pins the update time to the bottom-right corner of
                // the cell.
                var updateTimeLabel = new Label
                {
                    FontSize = 13d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
                grid.Children.Add(updateTimeLabel);

                // The status grid has a single cell, so all four children below overlap in it and
                // are told apart only by alignment, margin and padding.
                var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 1);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The icon is aligned to the start with a -5 margin, and the 25-unit padding on
                // the power label moves its text past it.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-5, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, new Binding("PowerString"));
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(25, 0)
                };
                // No row is set, so the label uses row 0, the only row this grid has.
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, new Binding("PowerTest"));
                statusGrid.Children.Add(powerLabel);

                // The signal icon is centered, and its 30-unit right margin shifts it left of
                // center, away from the signal text.
                var signalImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 30, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, new Binding("SignalString"));
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0)
                };
                // This label is centered too, with a 10-unit margin on both sides, so it overlaps
                // the middle of the cell near the signal icon.
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, new Binding("SignalTest"));
                statusGrid.Children.Add(signalLabel);
                grid.Children.Add(statusGrid);

                // The outer grid becomes the cell's content; the bindings above resolve once the
                // list sets the cell's binding context.
                cell.View = grid;
                return cell;
            }
        }
    }
}
