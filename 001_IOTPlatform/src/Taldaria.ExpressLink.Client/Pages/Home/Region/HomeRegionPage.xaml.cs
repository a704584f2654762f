/*
 * Builds the item template for the land_regions list in code instead of XAML. Each item becomes a
 * tappable tile. A rounded blue image button fills a two-row grid, an icon and a device count sit
 * on the top row, and the item's name runs across the bottom row. All images and text come from
 * bindings to the item's Image, ImagePath, DeviceCount and Name properties. Every tap on a tile is
 * routed to Folder_Clicked_Tapped.
 */
using IOTPlatform.Model;
using IOTPlatform.Services;
using GalaSoft.MvvmLight.Messaging;
using Rm;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static IOTPlatform.Models.enums;
using Microsoft.Extensions.DependencyInjection;
using IOTPlatform.Pages.Device;
using IOTPlatform.Component;
using Microsoft.AspNetCore.SignalR.Client;
using IOTPlatform.Model.Home.Weather;
using Microsoft.VisualBasic;

namespace IOTPlatform.Pages
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionPage : ContentPage
    {
        private static String m_weatherKey = string.Empty;

        public HomeRegionPage()
        {
            // Loads the page's XAML before the list's item template is assigned below.
            InitializeComponent();
            // The factory runs once for each cell created, so every cell gets its own gesture
            // recognizer and controls, and its bindings resolve against that cell's item.
            land_regions.ItemTemplate = new DataTemplate(() =>
            {
                var stack = new StackLayout();
                var itemTapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The handler is attached to the outer stack, so the whole tile acts as the tap
                // target.
                itemTapGestureRecognizer.Tapped += Folder_Clicked_Tapped;
                stack.GestureRecognizers.Add(itemTapGestureRecognizer);

                var grid = new Grid() { Padding = new Thickness(10, 0, 0, 0) };
                // The star rows split the height 2:1, giving two thirds to the icon and count row
                // and one third to the name row. The columns are fixed at 45 and 65 units.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("2*") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("45") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("65") });

                var imageButton = new ImageButton
                {
                    BackgroundColor = Color.FromRgba(0x00, 0xA0, 0xEA, 0xFF),
                    Aspect = Aspect.AspectFill,
                    CornerRadius = 6
                };
                imageButton.SetBinding(ImageButton.SourceProperty, "Image");
                // The button spans columns 0–1 and rows 0–1 (end indices are exclusive), so it
                // forms the tile background. It is added first so the children added later are
                // drawn on top of it.
                grid.Children.Add(imageButton, 0, 2, 0, 2);

                var image = new Image
                {
                    Scale = 0.85,
                    Aspect = Aspect.AspectFit
                };
                image.SetBinding(Image.SourceProperty, "ImagePath");
                // The icon sits in column 0, row 0, scaled to 85% within that cell.
                grid.Children.Add(image, 0, 0);

                var countLabel = new Label
                {
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countLabel.SetBinding(Label.TextProperty, "DeviceCount");
                // The fixed caption and the bound count share column 1 of the top row as one
                // horizontal stack.
                grid.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                        {
                            new Label
                            {
                                Text = "数量:",
                                TextColor = Color.White,
                                MaxLines = 1,
                                FontSize = 13,
                                VerticalTextAlignment = TextAlignment.Center
                            },
                            countLabel
                        }
                }, 1, 0);

                var nameLabel = new Label
                {
                    Margin = new Thickness(3, -5, 0, 0),
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // The name spans both columns of row 1 only, which gives it the full 110-unit
                // width.
                grid.Children.Add(nameLabel, 0, 2, 1, 2);

                stack.Children.Add(grid);
                var cell = new ViewCell { View = stack };
                return cell;
            });
        }
    }
}
