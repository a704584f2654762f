/*
 * Builds a page from its XAML resource and, in code, one list cell for a device-type entry. The
 * cell shows a picture with an online dot, the name and code, a power switch with a busy spinner,
 * the last-update time, and power and signal icons with text. Every shown value comes from a
 * binding by property name on the cell's BindingContext, so the cell displays whatever item it is
 * given. Taps go to two page handlers: anywhere on the row raises Swichground_Tapped, and the
 * switch area raises Switch_Toggled.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Pages;

[assembly: global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("IOTPlatform.Pages.Home.DeviceTypePage.xaml", "Pages/Home/DeviceTypePage.xaml", typeof(global::IOTPlatform.Pages.Home.DeviceTypePage))]

namespace IOTPlatform.Pages.Home {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\Home\\DeviceTypePage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Reads the XAML resource tied to this page type by the assembly-level attribute above and
        /// applies it to this instance.
        /// </summary>
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::IOTPlatform.Pages.Home.DeviceTypePage));
        }

        /// <summary>
        /// Each call returns a new ViewCell with its own controls, so every list row gets separate
        /// views. All bindings resolve against the BindingContext that the list assigns to the
        /// cell.
        /// </summary>
        private global::Xamarin.Forms.ViewCell CreateDeviceTypeCell() {
            var cell = new ViewCell();

            var stack = new StackLayout();
            // The recognizer sits on the outer stack that becomes the cell's view, so the whole
            // row surface takes the single tap.
            var rowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            rowTap.Tapped += Swichground_Tapped;
            stack.GestureRecognizers.Add(rowTap);

            var grid = new Grid {
                Padding = new Thickness(10),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Two rows of 40 and 20 units and three columns: 60 fixed and two equal star columns.
            // For example, at 360 wide with 10 padding on each side, each star column gets (360 -
            // 20 - 60) / 2 = 140.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Device picture with online indicator
            var imageLayout = new AbsoluteLayout();
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            // Spanning both rows gives the picture the full 60-unit-wide left column across the 60
            // units of row height.
            Grid.SetRowSpan(imageLayout, 2);

            var deviceImage = new Image {
                HeightRequest = 59,
                Aspect = Aspect.AspectFill,
                Scale = 0.8
            };
            // Proportional bounds 0,0,1,1 with All flags stretch the image over the whole
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
            deviceImage.SetBinding(Image.SourceProperty, new Binding("DevImage"));
            imageLayout.Children.Add(deviceImage);

            var onlineDot = new BoxView {
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // With flags None these are absolute units: a 10 by 10 box at x = 39, y = 0, near the
            // top right of the 60-wide picture. The corner radius of 5, half of 10, makes it a
            // circle.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The dot is hidden whenever IsOnline is false.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOnline"));
            imageLayout.Children.Add(onlineDot);

            grid.Children.Add(imageLayout);

            // Name and code
            var titleGrid = new Grid {
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            // Row 0, column 1: name above code, each in an equal star row of this inner grid.
            Grid.SetRow(titleGrid, 0);
            Grid.SetColumn(titleGrid, 1);
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var nameLabel = new Label {
                IsEnabled = false,
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            titleGrid.Children.Add(nameLabel);

            var codeLabel = new Label {
                FontSize = 13,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(codeLabel, 1);
            Grid.SetColumn(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
            titleGrid.Children.Add(codeLabel);

            grid.Children.Add(titleGrid);

            var hiddenNameLabel = new Label {
                IsEnabled = false,
                IsVisible = false,
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(hiddenNameLabel, 0);
            Grid.SetColumn(hiddenNameLabel, 1);
            hiddenNameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(hiddenNameLabel);

            // Switch with busy indicator
            var switchLayout = new AbsoluteLayout {
                Margin = new Thickness(0, 0, 10, 0)
            };
            // Row 0 of the rightmost column holds the switch, and this layout has its own tap
            // recognizer, separate from the row's.
            Grid.SetRow(switchLayout, 0);
            Grid.SetColumn(switchLayout, 2);
            var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchTap.Tapped += Switch_Toggled;
            switchLayout.GestureRecognizers.Add(switchTap);

            // With IsEnabled false the user cannot flip the switch directly, so its position
            // follows BooleanValue through the binding.
            var powerSwitch = new Switch {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = Color.FromHex("#23AC38")
            };
            // Proportional 1,1,1,1 with All flags makes the switch fill its AbsoluteLayout, and
            // End alignment keeps it at the right edge.
            AbsoluteLayout.SetLayoutBounds(powerSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(powerSwitch, AbsoluteLayoutFlags.All);
            powerSwitch.SetBinding(Switch.IsToggledProperty, new Binding("BooleanValue"));
            // The switch is scaled by platform: 1.4 on Android, 1.2 on iOS and 1.0 elsewhere.
            if (Device.RuntimePlatform == Device.Android)
                powerSwitch.Scale = 1.4;
            else if (Device.RuntimePlatform == Device.iOS)
                powerSwitch.Scale = 1.2;
            else
                powerSwitch.Scale = 1.0;
            switchLayout.Children.Add(powerSwitch);

            // The 60-unit left margin pushes the spinner right so it overlaps the switch area
            // instead of the left edge of the cell.
            var switchingIndicator = new ActivityIndicator {
                Margin = new Thickness(60, 0, 0, 0),
                Color = Color.FromHex("#23AC38"),
                Scale = 1.2
            };
            AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
            // Visibility and animation are both bound to Switching1, so the spinner shows and runs
            // only while that value is true.
            switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Switching1"));
            switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Switching1"));
            switchLayout.Children.Add(switchingIndicator);

            grid.Children.Add(switchLayout);

            // Last update time
            var updateTimeLabel = new Label {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The update time is placed below the switch and right-aligned in the 20-unit second
            // row.
            Grid.SetRow(updateTimeLabel, 1);
            Grid.SetColumn(updateTimeLabel, 2);
            updateTimeLabel.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
            grid.Children.Add(updateTimeLabel);

            // Power and signal
            var statusGrid = new Grid {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 1);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var powerImage = new Image {
                Margin = new Thickness(-7, 0, 0, 0),
                Scale = 0.5,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(powerImage, 0);
            Grid.SetColumn(powerImage, 0);
            powerImage.SetBinding(Image.SourceProperty, new Binding("PowerString"));
            statusGrid.Children.Add(powerImage);

            var powerLabel = new Label {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0, 0, 0)
            };
            // No row is set, so the label takes the default row 0, the grid's only row.
            Grid.SetColumn(powerLabel, 0);
            powerLabel.SetBinding(Label.TextProperty, new Binding("PowerTest"));
            statusGrid.Children.Add(powerLabel);

            var signalImage = new Image {
                Scale = 0.8,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(signalImage, 0);
            Grid.SetColumn(signalImage, 0);
            signalImage.SetBinding(Image.SourceProperty, new Binding("SignalString"));
            statusGrid.Children.Add(signalImage);

            var signalLabel = new Label {
                TextColor = Color.Black,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(30, 0, 0, 0)
            };
            // Like the power label, this one relies on the default row 0.
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, new Binding("SignalTest"));
            statusGrid.Children.Add(signalLabel);

            grid.Children.Add(statusGrid);

            // The grid goes inside the stack that carries the row tap recognizer, and the stack
            // becomes the cell's view.
            stack.Children.Add(grid);
            cell.View = stack;
            return cell;
        }
    }
}
