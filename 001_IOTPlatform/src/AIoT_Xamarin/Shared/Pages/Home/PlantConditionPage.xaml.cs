/*
 * Builds, in code, the item template for plant conditions. Each item becomes a fixed-height Grid
 * whose labels and image bind to the item's Name, Image, Value and UpdateTime properties. The
 * factory lambda runs once per created item, so every cell gets its own views and its own tap
 * recognizer wired to text_Click. A one-unit column on the right and a one-unit row at the bottom
 * hold light separators, so neighbouring cells read as bordered tiles.
 */
using IOTPlatform.ViewModels.Application.Home;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        /// <summary>
        /// Used by both separator lines so the vertical and horizontal borders match.
        /// </summary>
        private static readonly Color SeparatorColor = Color.FromRgb(234, 235, 235);
        private static readonly Color ValueColor = Color.FromRgb(35, 172, 56);

        /// <summary>
        /// Returns a template rather than a view, so a fresh grid is built each time the template
        /// is instantiated.
        /// </summary>
        private DataTemplate CreateConditionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // With HeightRequest 100, the fixed 20 and 1 rows leave 79 units for 4 star units:
                // about 19.75 each for the name and update-time rows and 39.5 for the value row.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // This one-unit column exists only to hold the vertical separator.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // Attached to the grid itself, so the tap target is the whole cell rather than a
                // single label.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var image = new Image();
                // The image sits in the fixed 20-unit row, so its shown height is held to 20
                // whatever the source size.
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                // The 20-unit side margins keep the value text away from the vertical separator.
                var valueLabel = new Label
                {
                    TextColor = ValueColor,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Margin = new Thickness(20, 2, 20, 2),
                    VerticalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty, "Value");
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                grid.Children.Add(valueLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 0);
                grid.Children.Add(updateTimeLabel);

                // The 10-unit top and bottom margins keep this line short of the cell edges.
                // Spanning rows 0-3 stops it above the bottom separator row, so the two lines do
                // not meet.
                var verticalSeparator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = SeparatorColor
                };
                Grid.SetRow(verticalSeparator, 0);
                Grid.SetColumn(verticalSeparator, 1);
                Grid.SetRowSpan(verticalSeparator, 4);
                grid.Children.Add(verticalSeparator);

                var horizontalSeparator = new StackLayout
                {
                    BackgroundColor = SeparatorColor
                };
                // Spanning both columns lets the bottom line also run under the separator column,
                // closing the cell's lower edge.
                Grid.SetRow(horizontalSeparator, 4);
                Grid.SetColumn(horizontalSeparator, 0);
                Grid.SetColumnSpan(horizontalSeparator, 2);
                grid.Children.Add(horizontalSeparator);

                return grid;
            });
        }
    }
}
