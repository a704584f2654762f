/*
 * Builds the row template for a device list as a two-row, three-column grid, and fills every part
 * of it through bindings to properties of the item each row is bound to. The left column shows the
 * device picture with a green dot for online status, the middle column shows the name, the code,
 * and the battery and signal readouts, and the right column shows valve three's caption, switch,
 * busy spinner and last update time. The switch itself is disabled, so its position comes only
 * from BooleanValueThree. Taps on the layout around the switch go to WuXianDDFSwitchThree_Toggled,
 * and the busy spinner follows Switching3.
 */
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Each time the template is instantiated, the factory lambda builds a new view tree, so no
        /// control is shared between rows and each row's bindings use that row's own binding
        /// context.
        /// </summary>
        internal DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowSpacing = 0
                };
                // Row 0 is 40 units high and row 1 is 20, so the row's content is 60 units tall.
                // The columns are a fixed 60 for the picture, then two star columns that share the
                // remaining width equally.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Device picture with online marker
                var imageLayout = new AbsoluteLayout();
                // The picture spans both rows, which gives it a 60 by 60 area: the 60-unit column
                // by the 40 plus 20 units of height.
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 59,
                    Aspect = Aspect.AspectFill,
                    Scale = 0.8
                };
                // With the All flag, the proportional bounds 0,0,1,1 make the image fill the whole
                // AbsoluteLayout. The 0.8 scale then shrinks only how it is drawn, not the space
                // it is given.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = Color.FromRgb(118, 238, 0),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // The None flag makes these absolute units, so the dot is a 10 by 10 square at x
                // 39, y 0, near the picture's top right corner. A corner radius of 5, half its
                // side, turns it into a circle.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                itemGrid.Children.Add(imageLayout);

                // Name and code
                var nameGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    RowSpacing = 0
                };
                Grid.SetRow(nameGrid, 0);
                Grid.SetColumn(nameGrid, 1);
                // The two equal star rows split the name grid's height between the name and the
                // code. In the 40-unit top row with zero row spacing, each gets about 20 units.
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                nameGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                nameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameGrid.Children.Add(nameLabel);

                var codeLabel = new Label
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(codeLabel, 1);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "Code");
                nameGrid.Children.Add(codeLabel);
                itemGrid.Children.Add(nameGrid);

                // Valve three caption
                var valveNameLabel = new Label
                {
                    IsEnabled = false,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(0, 0, 30, 0)
                };
                // The caption and the switch layout below both sit in row 0, column 2 and overlap.
                // The caption is centred, and its 30-unit right padding moves its text left, away
                // from the switch at the end of the cell.
                Grid.SetRow(valveNameLabel, 0);
                Grid.SetColumn(valveNameLabel, 2);
                valveNameLabel.SetBinding(Label.TextProperty, "ElectricName3");
                itemGrid.Children.Add(valveNameLabel);

                // Valve three switch
                var switchLayout = new AbsoluteLayout
                {
                    Margin = new Thickness(0, 0, 10, 0)
                };
                Grid.SetRow(switchLayout, 0);
                Grid.SetColumn(switchLayout, 2);
                // Because the switch is disabled, a tap here does not flip it directly. The
                // handler is expected to change the bound value, and the switch then redraws from
                // BooleanValueThree.
                var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += WuXianDDFSwitchThree_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);

                var valveSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromRgb(176, 196, 222),
                    OnColor = Color.FromRgb(35, 172, 56)
                };
                // The switch is scaled per platform: 1.4 on Android and 1.2 on iOS. Any other
                // platform keeps the default scale of 1.
                AbsoluteLayout.SetLayoutBounds(valveSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(valveSwitch, AbsoluteLayoutFlags.All);
                valveSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValueThree");
                if (Device.RuntimePlatform == Device.Android)
                    valveSwitch.Scale = 1.4;
                else if (Device.RuntimePlatform == Device.iOS)
                    valveSwitch.Scale = 1.2;
                switchLayout.Children.Add(valveSwitch);

                var switchingIndicator = new ActivityIndicator
                {
                    Margin = new Thickness(60, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    Color = Color.FromRgb(35, 172, 56),
                    Scale = 1.2
                };
                // The indicator fills the same area as the switch and is pushed right by its
                // 60-unit left margin. Both its visibility and its spinning follow Switching3, so
                // it shows only while that value is true.
                AbsoluteLayout.SetLayoutBounds(switchingIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(switchingIndicator, AbsoluteLayoutFlags.All);
                switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching3");
                switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching3");
                switchLayout.Children.Add(switchingIndicator);
                itemGrid.Children.Add(switchLayout);

                // Last update time of valve three
                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The update time sits in row 1 of the valve column, right-aligned under the
                // switch.
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "ThreeUpdateTime");
                itemGrid.Children.Add(updateTimeLabel);

                // Battery and signal
                var statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent
                };
                // The status grid has a single cell, and all four of its children share it. They
                // are kept apart only by their alignment and margins: the battery icon at the
                // start, pulled 7 units left and drawn at half size, the battery text 25 units in,
                // the signal icon centred with a 10-unit right margin, and the signal text centred
                // with a 30-unit left margin.
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 1);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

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
                // No row is set here, so the label takes the default row 0, which is the status
                // grid's only row.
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
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTest");
                statusGrid.Children.Add(signalLabel);
                itemGrid.Children.Add(statusGrid);

                // The grid is wrapped in a ViewCell because the list creates its rows from cells
                // rather than from bare views.
                return new ViewCell { View = itemGrid };
            });
        }
    }
}
