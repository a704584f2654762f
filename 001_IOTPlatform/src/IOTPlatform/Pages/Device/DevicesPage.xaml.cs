/*
 * Builds in code the row cell for a device list: a grid with two fixed-height rows and three
 * columns. The left column holds the device image with a small online dot over it. The top row
 * shows the name and last date, and the bottom row shows the com code and the device type.
 * CreateDeviceTemplate wraps CreateDeviceCell in a DataTemplate, so each list item gets its own
 * cell. Every control in a cell binds by property name to the item it shows.
 */
using GalaSoft.MvvmLight.Messaging;
using IOTPlatform.Common.helper;
using IOTPlatform.Common.messages;
using IOTPlatform.Common.model;
using IOTPlatform.Common.Rest;
using IOTPlatform.Common.service;
using IOTPlatform.Pages.cctv;
using IOTPlatform.Pages.Device;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public partial class DevicesPage : ContentPage
    {
        public DevicesPage()
        {
            InitializeComponent();
        }

        private static DataTemplate CreateDeviceTemplate()
        {
            // The template keeps the factory method rather than one cell, so it calls
            // CreateDeviceCell for each row and no controls are shared between rows.
            return new DataTemplate(CreateDeviceCell);
        }

        private static ViewCell CreateDeviceCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            // The rows are 35 and 45 units tall, which gives each cell a fixed height of 80.
            // Column 0 is a fixed 60 units wide for the image, and the two star columns split the
            // rest of the width equally.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var imageLayout = new AbsoluteLayout();
            Grid.SetRow(imageLayout, 0);
            Grid.SetColumn(imageLayout, 0);
            // Spanning both rows gives the image area the full 80-unit height of the cell.
            Grid.SetRowSpan(imageLayout, 2);

            var image = new Image
            {
                BackgroundColor = Color.White,
                Aspect = Aspect.AspectFit,
                Scale = 0.8
            };
            // Proportional bounds of (0, 0, 1, 1) with all flags set make the image fill the whole
            // absolute layout.
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
            image.SetBinding(Image.SourceProperty, "DevImage");
            imageLayout.Children.Add(image);

            var onlineDot = new BoxView
            {
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center
            };
            // With no flags, these bounds are absolute units: a 10 by 10 dot at x 39, y 0, near
            // the top-right of the image. A corner radius of 5, half its size, makes it round.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The dot is shown only while the item's IsOnline value is true; no converter is set,
            // so that value must be a boolean.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            imageLayout.Children.Add(onlineDot);

            grid.Children.Add(imageLayout);

            var nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var lastDateLabel = new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lastDateLabel, 0);
            Grid.SetColumn(lastDateLabel, 2);
            lastDateLabel.SetBinding(Label.TextProperty, "LastDate");
            grid.Children.Add(lastDateLabel);

            var deviceTypeLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(deviceTypeLabel, 1);
            Grid.SetColumn(deviceTypeLabel, 2);
            deviceTypeLabel.SetBinding(Label.TextProperty, "DeviceType");
            grid.Children.Add(deviceTypeLabel);

            var comCodeLabel = new Label
            {
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(comCodeLabel, 1);
            Grid.SetColumn(comCodeLabel, 1);
            comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
            grid.Children.Add(comCodeLabel);

            // The grid becomes the cell's view, and the list sets each cell's binding context to
            // its item.
            return new ViewCell { View = grid };
        }
    }
}
