/*
 * Builds the item template for a cell grid in which each item shows a bound name, image, value
 * text with its own color, and update time, stacked in one column. A one-unit vertical rule on the
 * right and a one-unit horizontal rule along the bottom mark each cell's edges. A tap anywhere on
 * a cell is routed to the page's text_Click handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        private DataTemplate CreateItemTemplate()
        {
            // The factory lambda runs once for each rendered item, so every item gets its own
            // grid, labels and tap recognizer, and the bindings resolve against that item's
            // binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0.0,
                    ColumnSpacing = 0.0,
                    HeightRequest = 100.0
                };
                // The three star rows share what the fixed rows leave of the 100-unit height, so
                // each gets (100 - 20 - 1) / 3 ≈ 26.3 units, since spacing is zero.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Column 0 holds the content and column 1 is only one unit wide, just enough for
                // the vertical rule.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The recognizer sits on the grid itself, so taps on any label, the image or empty
                // space all reach text_Click with the grid as sender.
                tapGestureRecognizer.Tapped += text_Click;
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var image = new Image();
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                // Text and color are bound to separate item properties, so the item decides both
                // what the value says and how it is colored.
                valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
                grid.Children.Add(valueLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 0);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                // The top and bottom margins of 10 shorten the vertical rule so it does not reach
                // the cell's top edge or the bottom rule.
                var verticalSeparator = new StackLayout
                {
                    Margin = new Thickness(0.0, 10.0, 0.0, 10.0),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalSeparator, 0);
                Grid.SetColumn(verticalSeparator, 1);
                Grid.SetRowSpan(verticalSeparator, 4);
                grid.Children.Add(verticalSeparator);

                var horizontalSeparator = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                // Row 4 is the one-unit row, and spanning both columns makes the bottom rule run
                // the full cell width, including the vertical rule's column.
                Grid.SetRow(horizontalSeparator, 4);
                Grid.SetColumn(horizontalSeparator, 0);
                Grid.SetColumnSpan(horizontalSeparator, 2);
                grid.Children.Add(horizontalSeparator);

                return grid;
            });
        }
    }
}
