/*
 * Builds the cell template for a list of values: each cell is a grid showing a bound name, icon,
 * editable value and update time, framed by thin divider lines, with a tap recognizer on the cell
 * and a focus handler on the value entry, both wired to page handlers.
 */
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    public partial class ChumoPingPLCPage : ContentPage
    {
        /// <summary>
        /// The factory runs once per created cell, so every cell gets its own grid, recognizer and
        /// handler subscriptions.
        /// </summary>
        private DataTemplate CreateValueItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // With HeightRequest 100 and zero spacing, the 20-unit and 1-unit rows leave 79
                // units shared 1:1.5:1 by the star rows: about 22.6, 33.9 and 22.6.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The 1-unit second column holds only the vertical divider, and all content sits
                // in column 0.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // A tap anywhere on the grid, labels included, raises text_Click for this cell.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 0, 0);

                var image = new Image();
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image, 0, 1);

                var valueEntry = new CustomEntry
                {
                    TextColor = Color.FromRgb(35, 172, 56),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Margin = new Thickness(20, 2, 20, 2),
                    PlaceholderColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.Center
                };
                valueEntry.Focused += CustomEntry_Focused;
                // Entry.Text binds two-way by default, so edits are written back to FullValue on
                // the item.
                valueEntry.SetBinding(Entry.TextProperty, "FullValue");
                grid.Children.Add(valueEntry, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 0, 3);

                var columnSeparator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // The arguments are left, right, top and bottom with exclusive ends, so the
                // divider fills column 1 in rows 0 to 3 and leaves the bottom row for the
                // horizontal line.
                grid.Children.Add(columnSeparator, 1, 2, 0, 4);

                var rowSeparator = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // Spanning columns 0 and 1 in row 4 draws a full-width 1-unit line under the cell.
                grid.Children.Add(rowSeparator, 0, 2, 4, 5);

                return grid;
            });
        }
    }
}
