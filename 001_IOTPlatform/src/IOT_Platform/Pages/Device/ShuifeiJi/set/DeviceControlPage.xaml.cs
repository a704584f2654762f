/*
 * Shows a control page for one device and builds, in code, the list cell used to display device
 * items. The constructor inflates the XAML-defined layout, then hands the device to InitData.
 * CreateDeviceCell assembles a fixed-height Grid whose image, labels and status icons bind by
 * property name, such as Name, IsOnline or SignalString, to the item each cell displays.
 * DeviceItemTemplate wraps that factory in a DataTemplate so a list can create one cell per item.
 */
using IOTPlatform.Models;
using IOTPlatform.Models.Other;
using IOTPlatform.Processers;
using IOTPlatform.Services;
using IOTPlatform.Utilities;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        private DeviceInfo Info;

        public DeviceControlPage(DeviceInfo Dev)
        {
            // InitializeComponent runs first so any XAML-defined elements exist by the time
            // InitData runs.
            InitializeComponent();

            InitData(Dev);
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new DataTemplate; the template calls
        /// CreateDeviceCell for every cell it creates, giving each cell its own view tree.
        /// </summary>
        private DataTemplate DeviceItemTemplate => new DataTemplate(CreateDeviceCell);

        private static object CreateDeviceCell()
        {
            // The 90 height equals 10 top padding + 30 + 40 row heights + 10 bottom padding; zero
            // spacing keeps the rows flush.
            var root = new Grid
            {
                Padding = new Thickness(10, 10),
                HeightRequest = 90,
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            // Column 0 is fixed at 48 for the image; the two star columns split the rest evenly,
            // e.g. a 300-wide cell minus 20 padding minus 48 leaves 116 each.
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // An AbsoluteLayout lets the online dot overlay the device image instead of taking its
            // own grid cell; it spans both rows of column 0.
            var imageLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            Grid.SetRowSpan(imageLayout, 2);

            var devImage = new Image
            {
                Aspect = Aspect.AspectFit
            };
            // Proportional bounds (0,0,1,1) with All flags stretch the image over the whole
            // layout, while AspectFit keeps its ratio.
            AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            imageLayout.Children.Add(devImage);

            var onlineDot = new BoxView
            {
                Color = Color.FromRgb(118, 238, 0),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // Flags None makes these absolute units: a 10x10 square at x 39, so its right edge
            // sits at 49, by the right edge of the 48-wide column, at the top.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The dot is hidden whenever the item's IsOnline is false; a corner radius of half its
            // width makes it a circle.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            imageLayout.Children.Add(onlineDot);

            root.Children.Add(imageLayout);

            var nameLabel = new Label
            {
                Margin = new Thickness(10, 0),
                FontSize = 16,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            root.Children.Add(nameLabel);

            // Bottom-right of the cell: row 1, column 2, aligned End on both axes.
            var lastDateLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(lastDateLabel, 1);
            Grid.SetColumn(lastDateLabel, 2);
            lastDateLabel.SetBinding(Label.TextProperty, "LastDate");
            root.Children.Add(lastDateLabel);

            // Top-right of the cell, above the date: row 0, column 2, right-aligned.
            var typeLabel = new Label
            {
                IsEnabled = false,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(35, 172, 56),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(typeLabel, 0);
            Grid.SetColumn(typeLabel, 2);
            typeLabel.SetBinding(Label.TextProperty, "DeviceType");
            root.Children.Add(typeLabel);

            // Placed in row 1, column 1, this nested grid splits that 40-high row into two star
            // rows of about 20 each: the code on top, the power and signal readings below.
            var statusGrid = new Grid
            {
                Margin = new Thickness(10, 0, 10, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 1);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var codeLabel = new Label
            {
                IsEnabled = false,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(codeLabel, 0);
            Grid.SetColumn(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, "ComCode");
            statusGrid.Children.Add(codeLabel);

            // The power image, power label, signal image and signal label all share row 1, column
            // 0 and overlap; only their margins and horizontal options separate them. This image
            // is scaled to half and pulled 8 left, so the label's 25 left margin puts its text
            // just past the icon.
            var powerImage = new Image
            {
                Scale = 0.5,
                Margin = new Thickness(-8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(powerImage, 1);
            Grid.SetColumn(powerImage, 0);
            powerImage.SetBinding(Image.SourceProperty, "PowerString");
            statusGrid.Children.Add(powerImage);

            var powerLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                Margin = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(powerLabel, 0);
            Grid.SetRow(powerLabel, 1);
            powerLabel.SetBinding(Label.TextProperty, "PowerTest");
            statusGrid.Children.Add(powerLabel);

            // The signal pair is centred: the image's 15 right margin nudges it left and the
            // label's 20 left margin nudges it right, so icon and text sit side by side around the
            // middle.
            var signalImage = new Image
            {
                Scale = 0.7,
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(signalImage, 1);
            Grid.SetColumn(signalImage, 0);
            signalImage.SetBinding(Image.SourceProperty, "SignalString");
            statusGrid.Children.Add(signalImage);

            var signalLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetRow(signalLabel, 1);
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, "SignalTest");
            statusGrid.Children.Add(signalLabel);

            root.Children.Add(statusGrid);

            // Wrapping the grid in a ViewCell gives the list cell that the DataTemplate factory
            // returns for each item.
            return new ViewCell { View = root };
        }
    }
}
