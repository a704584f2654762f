/*
 * Builds the cell layout for a device tile list. A static method returns a DataTemplate whose
 * factory creates a fresh Grid for each item, layering a colored status button, a device image, an
 * optional count row and a name label. Every item-specific value comes from bindings to the item's
 * properties, so tiles share no controls and each tile follows changes to its own item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataBase;
using IOTPlatform.DataBase.DataTable;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using IOTPlatform.uitls;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.KZ;
using IOTPlatform.Pages.OEE;
using IOTPlatform.Pages.Scan;
using IOTPlatform.service;
using RoyalApps.Utilities;
using IOTPlatform.Pages.Device.KZ;
using IOTPlatform.Pages.ThermocoupleTemperatureGun;
using IOTPlatform.Pages.Weigh.Change;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using IOTPlatform.Api;
using IOTPlatform.Api.request;
using Microsoft.AspNetCore.Http.Connections;
using IOTPlatform.Pages.Weigh;
using IOTPlatform.PosTable;
using IOTPlatform.Resx;
using StatusChange;
using Button = Xamarin.Forms.Button;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Returns a new template on each call, and the lambda inside runs once per displayed item,
        /// so no control instance is reused across tiles.
        /// </summary>
        private static DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // Rows split the height 2:1, so a 90-unit tall tile gets a 60-unit top row and a
                // 30-unit bottom row. Columns are fixed at 45 and 65, so the tile is 120 units
                // wide once the 10-unit left padding is added.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                // Added to the grid first so it sits beneath every later child and acts as the
                // tile's background, spanning both rows and both columns.
                var statusButton = new ImageButton
                {
                    CornerRadius = 6,
                    Aspect = Aspect.AspectFit
                };
                Grid.SetRow(statusButton, 0);
                Grid.SetColumn(statusButton, 0);
                Grid.SetRowSpan(statusButton, 2);
                statusButton.SetBinding(ImageButton.SourceProperty, "ImageKZ");
                Grid.SetColumnSpan(statusButton, 2);
                // Both the background color and the image follow the item, so a status change
                // recolors the tile without rebuilding it.
                statusButton.SetBinding(VisualElement.BackgroundColorProperty, "KZColor");
                grid.Children.Add(statusButton);

                // The fully transparent background lets the status button's bound color show
                // around the device picture in the top-left cell.
                var deviceImage = new Image
                {
                    Scale = 0.85,
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Aspect = Aspect.AspectFit
                };
                Grid.SetRow(deviceImage, 0);
                Grid.SetColumn(deviceImage, 0);
                deviceImage.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(deviceImage);

                var countLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetRow(countLayout, 0);
                Grid.SetColumn(countLayout, 1);
                // The caption and its value hide together when B_IsCount is false, leaving the
                // top-right cell empty.
                countLayout.SetBinding(VisualElement.IsVisibleProperty, "B_IsCount");

                var countCaption = new Label
                {
                    Text = "数量:",
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLayout.Children.Add(countCaption);

                var countLabel = new Label
                {
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLabel.SetBinding(Label.TextProperty, "DeviceCount");
                countLayout.Children.Add(countLabel);
                grid.Children.Add(countLayout);

                // Sits in the bottom row across both columns, and MaxLines of 1 limits long names
                // to a single line in that short row.
                var nameLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(3, 0, 0, 0),
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                return grid;
            });
        }
    }
}
