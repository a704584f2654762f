/*
 * Builds, in code, the cell template for a list of items. Each cell is a 100-unit-high grid
 * showing a bound name, image, lamp text and update time in one column, with thin grey dividers on
 * its right and bottom edges. A tap anywhere on the cell goes to the page's text_Click handler.
 */
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Home;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        private DataTemplate CreateItemTemplate()
        {
            // The factory lambda runs for every cell created, so each cell gets its own grid,
            // labels and tap recognizer instead of sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Row 1 is fixed at 20 units for the icon, and row 4 is fixed at 1 unit. The three
                // star rows share the rest of the 100-unit height with zero spacing, about (100 -
                // 20 - 1) / 3 ≈ 26 units each.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // This 1-unit column holds only the vertical divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                // The recognizer is on the grid itself, so taps on empty space count as well as
                // taps on the labels.
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                // Bindings name item properties as strings and resolve against each cell's
                // BindingContext at runtime.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 0, 0);

                var icon = new Image();
                icon.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(icon, 0, 1);

                var lampLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromRgb(50, 172, 56),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                lampLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                grid.Children.Add(lampLabel, 0, 2);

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
                grid.Children.Add(verticalLine, 1, 0);
                // Spanning rows 0–3 stops the vertical line above the bottom divider row. Its
                // 10-unit margins keep it off the top and bottom edges.
                Grid.SetRowSpan(verticalLine, 4);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                grid.Children.Add(horizontalLine, 0, 4);
                // Spanning both columns lets the bottom line run under the vertical divider as
                // well.
                Grid.SetColumnSpan(horizontalLine, 2);

                return grid;
            });
        }
    }
}
