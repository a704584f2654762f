/*
 * Builds the reusable cell template for one device item: a white, centred two-row grid with the
 * item's Name on top and, below it, DeviceName followed by DeviceComCode in brackets. Every label
 * reads its text from the item bound to the cell, so the template holds no state of its own.
 */
using IOTPlatform.Models;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.SimpleAudioPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage
    {
        /// <summary>
        /// The lambda passed to DataTemplate runs once for each cell created, so every cell gets
        /// its own grid and labels rather than sharing one set of views.
        /// </summary>
        private static DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                // Two star rows split the cell height evenly between the name line and the device
                // line.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Four Auto columns shrink to their content and ColumnSpacing is 0, so DeviceName
                // "Sensor" and DeviceComCode "42" read as "Sensor(42)" with no gaps.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path string is resolved against the cell's BindingContext; a missing
                // property leaves the label empty instead of throwing.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // The span must cover all four columns so the centred name lines up over the whole
                // bottom row, not just the DeviceName column.
                Grid.SetColumnSpan(nameLabel, 4);
                grid.Children.Add(nameLabel, 0, 0);

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceNameLabel, 0, 1);

                // The brackets are fixed text with no binding, so they appear even when
                // DeviceComCode is empty.
                var openBracketLabel = new Label
                {
                    Text = "(",
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                grid.Children.Add(openBracketLabel, 1, 1);

                var deviceComCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceComCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
                grid.Children.Add(deviceComCodeLabel, 2, 1);

                var closeBracketLabel = new Label
                {
                    Text = ")",
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                grid.Children.Add(closeBracketLabel, 3, 1);

                return new ViewCell { View = grid };
            });
        }
    }
}
