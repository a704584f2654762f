/*
 * Builds the item template for a page listing devices, each shown as a fixed-height cell with its
 * name, a status icon, a state label and an update time. Tapping any cell calls text_Click. Thin
 * gray lines on the right and bottom of each cell divide it from its neighbours.
 */
using IOTPlatform.Pages.PLC;
using IOTPlatform.Services;
using IOTPlatform.Views;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLC439Page : ContentPage
    {
        public MQTTService mqttclient = null;
        public Plc439Service PLC439 = null;

        /// <summary>
        /// The lambda runs once per displayed item, so each cell gets its own grid, labels and tap
        /// recognizer.
        /// </summary>
        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The fixed 100 height is shared by the rows. The fixed rows take 20 + 1 = 21, so
                // the three star rows get (100 − 21) / 3 ≈ 26.3 each.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The 1-wide second column holds only the vertical divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The sender is this grid, whose BindingContext is the tapped item.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 0, 0);

                // The icon and the state text below are fixed rather than bound, so every cell
                // starts with the same gray look.
                var statusImage = new Image { Source = "bz_auto_gray.png" };
                grid.Children.Add(statusImage, 0, 1);

                var stateLabel = new Label
                {
                    Text = "停",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                grid.Children.Add(stateLabel, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 0, 3);

                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // Spanning rows 0–3 stops the divider above the bottom line, and the margin trims
                // 10 from each end.
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine, 1, 0);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // Spanning both columns in the 1-high row draws a full-width bottom separator.
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine, 0, 4);

                return grid;
            });
        }
    }
}
