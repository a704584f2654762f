/*
 * A Xamarin.Forms page whose binding context is reset to `vm` each time it appears, plus a factory
 * that builds one device list row in code. `CreateDeviceCell` returns a `ViewCell` whose controls
 * bind by path (`Name`, `Code`, `DevImage`, `IsOnline`, `BooleanValue`, `Switching1`,
 * `UpdateTime`, `PowerString`, `PowerTest`, `SignalString`, `SignalTest`) to whatever object the
 * cell gets as its binding context. Taps on the whole row go to `Swichground_Tapped`, and taps on
 * the switch area go to `DCFSwitch_Toggled`. The cell only displays state; changes come from those
 * two handlers and the bound object.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using IOTPlatform.helper;
using GalaSoft.MvvmLight.Messaging;
using IOTPlatform.data;
using IOTPlatform.models;
using IOTPlatform.Pages.Device.ShuifeiJi.data;
using System.Net.Http;
using IOTPlatform.netservice;
using IOTPlatform.dbhelper;
using System.Diagnostics;
using System.Net.Http.Headers;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Runs every time the page becomes visible, not only on first load, so the bindings are
        /// refreshed on each return to the page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the context first makes the rebind happen even when `vm` is the same
            // instance as before. Assigning an identical value to a bindable property does not
            // raise a change, so the bindings would not re-evaluate.
            BindingContext = null;
            BindingContext = vm;
        }

        /// <summary>
        /// Builds the visual tree for one row entirely in code. Each call creates new controls and
        /// gesture recognizers, so it can serve as a per-item template for a list.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            var cell = new ViewCell();
            var stack = new StackLayout();
            // This recognizer is attached to the outer stack that wraps the whole grid, so a tap
            // anywhere in the row reaches `Swichground_Tapped`.
            var rowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            rowTap.Tapped += Swichground_Tapped;
            stack.GestureRecognizers.Add(rowTap);

            // With a height of 70 and padding of 10 on each side, the rows share about 50 units of
            // content height.
            var grid = new Grid
            {
                Padding = new Thickness(10),
                HeightRequest = 70,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // Row 0 gets 2 star and row 1 gets 1 star, so the 50 units split into roughly 33 and
            // 17.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // A fixed 60-wide image column, followed by two star columns that split the remaining
            // width equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var imageLayout = new AbsoluteLayout();
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            // The image area spans both rows of column 0, so it sits beside the title and status
            // lines.
            Grid.SetRowSpan(imageLayout, 2);
            var devImage = new Image
            {
                HeightRequest = 59,
                Aspect = Aspect.AspectFill,
                Scale = 0.8
            };
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            imageLayout.Children.Add(devImage);
            var onlineDot = new BoxView
            {
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // With flags set to `None`, the bounds are absolute units. The dot is 10 by 10, sits
            // 39 units from the left at the top, and `CornerRadius` 5 makes it a circle over the
            // image corner.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The dot shows only while the bound `IsOnline` value is true.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            imageLayout.Children.Add(onlineDot);
            grid.Children.Add(imageLayout);

            // The nested two-row grid stacks the name above the code inside row 0 of column 1.
            var titleGrid = new Grid { RowSpacing = 0 };
            Grid.SetRow(titleGrid, 0);
            Grid.SetColumn(titleGrid, 1);
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var nameLabel = new Label
            {
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            titleGrid.Children.Add(nameLabel);
            var codeLabel = new Label
            {
                FontSize = 13,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(codeLabel, 1);
            Grid.SetColumn(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, "Code");
            titleGrid.Children.Add(codeLabel);
            grid.Children.Add(titleGrid);

            // `IsVisible` is fixed to false and not bound, so this label stays hidden whatever
            // `Name` holds.
            var hiddenNameLabel = new Label
            {
                IsVisible = false,
                FontSize = 16,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(hiddenNameLabel, 0);
            Grid.SetColumn(hiddenNameLabel, 1);
            hiddenNameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(hiddenNameLabel);

            var switchLayout = new AbsoluteLayout { Margin = new Thickness(0, 0, 10, 0) };
            Grid.SetRow(switchLayout, 0);
            Grid.SetColumn(switchLayout, 2);
            var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Taps in the switch area are routed to `DCFSwitch_Toggled` through this recognizer
            // instead of through the switch's own toggle.
            switchTap.Tapped += DCFSwitch_Toggled;
            switchLayout.GestureRecognizers.Add(switchTap);
            // Disabled, so the user cannot flip it directly. It only mirrors the bound
            // `BooleanValue`.
            var deviceSwitch = new Xamarin.Forms.Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = Color.FromHex("#23AC38")
            };
            // With `All` flags, these bounds are proportional. A size of 1 by 1 fills the layout,
            // and position 1,1 anchors it to the right and bottom edge.
            AbsoluteLayout.SetLayoutBounds(deviceSwitch, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(deviceSwitch, AbsoluteLayoutFlags.All);
            deviceSwitch.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "BooleanValue");
            // The switch is enlarged 1.4 times on Android and 1.2 times on iOS. Other platforms
            // keep the default size.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                deviceSwitch.Scale = 1.4;
            else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                deviceSwitch.Scale = 1.2;
            switchLayout.Children.Add(deviceSwitch);
            // The indicator uses the same proportional bounds as the switch, so it overlaps it.
            // The 60-unit left margin pushes it toward the right side.
            var switchingIndicator = new ActivityIndicator
            {
                Margin = new Thickness(60, 0, 0, 0),
                Color = Color.FromHex("#23AC38"),
                Scale = 1.2
            };
            AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
            // Both visibility and spinning follow `Switching1`, so the spinner appears and runs
            // only while that value is true.
            switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
            switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
            switchLayout.Children.Add(switchingIndicator);
            grid.Children.Add(switchLayout);

            var updateTimeLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Placed in row 1 of column 2, right-aligned beneath the switch.
            Grid.SetRow(updateTimeLabel, 1);
            Grid.SetColumn(updateTimeLabel, 2);
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(updateTimeLabel);

            // The color has zero alpha, so the grid background is fully transparent.
            var statusGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 1);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // All four status elements share this single-cell grid. They overlap in cell 0,0 and
            // are spread out only by their margins and horizontal options; the power icon is
            // pulled 7 units left.
            var powerImage = new Image
            {
                Margin = new Thickness(-7, 0, 0, 0),
                Scale = 0.5,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(powerImage, 0);
            Grid.SetColumn(powerImage, 0);
            powerImage.SetBinding(Image.SourceProperty, "PowerString");
            statusGrid.Children.Add(powerImage);
            var powerLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0, 0, 0)
            };
            // No row is set, so the label takes the default row 0. The 25-unit left margin places
            // it after the power icon.
            Grid.SetColumn(powerLabel, 0);
            powerLabel.SetBinding(Label.TextProperty, "PowerTest");
            statusGrid.Children.Add(powerLabel);
            var signalImage = new Image
            {
                Scale = 0.8,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(signalImage, 0);
            Grid.SetColumn(signalImage, 0);
            signalImage.SetBinding(Image.SourceProperty, "SignalString");
            statusGrid.Children.Add(signalImage);
            var signalLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(30, 0, 0, 0)
            };
            // Centered with a 30-unit left margin, this label is offset to the right of the
            // centered signal icon, which itself has a 10-unit right margin.
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, "SignalTest");
            statusGrid.Children.Add(signalLabel);
            grid.Children.Add(statusGrid);

            // The grid sits inside the stack that carries the row tap recognizer, and the stack
            // becomes the cell's view.
            stack.Children.Add(grid);
            cell.View = stack;
            return cell;
        }
    }
}
