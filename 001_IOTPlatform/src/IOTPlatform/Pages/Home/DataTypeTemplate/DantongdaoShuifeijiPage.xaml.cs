/*
 * Builds, in code, the display templates for a page of data items. The item template makes a
 * fixed-height grid cell that shows a bound name, image, editable value and update time, and draws
 * thin separator lines on its right edge and along its bottom. Taps on the cell go to the page's
 * text_Click handler, and focusing the value entry goes to CustomEntry_Focused. The name-cell
 * template is a simpler ViewCell that shows only the bound name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Views;


namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        /// <summary>
        /// Shared by the vertical and horizontal separators, so both divider lines always match.
        /// </summary>
        private static readonly Color SeparatorColor = Color.FromHex("#EAEBEB");
        private static readonly Color ValueColor = Color.FromHex("#23AC38");

        /// <summary>
        /// The factory lambda runs once for each item shown, so every cell gets its own controls
        /// and its own handler subscriptions. Bindings resolve against that item's Name, Image,
        /// FullValue and UpdateTime properties.
        /// </summary>
        private DataTemplate CreateDataItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 110
                };
                // The fixed rows take 20 + 1 = 21 of the 110 height, which leaves 89. The star
                // weights 1 : 1.5 : 1 split that into about 25.4, 38.1 and 25.4 for the name,
                // value and time rows.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The 1-unit column holds only the vertical separator line.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The recognizer sits on the whole grid, so a tap anywhere in the cell raises
                // text_Click with the grid as sender.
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
                image.SetBinding(Image.SourceProperty, "Image");
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                var valueEntry = new CustomEntry
                {
                    TextColor = ValueColor,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Margin = new Thickness(20, 2, 20, 2),
                    PlaceholderColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.Center
                };
                valueEntry.Focused += CustomEntry_Focused;
                // Entry.Text binds two-way by default, so what the user types is written back to
                // the item's FullValue.
                valueEntry.SetBinding(Entry.TextProperty, "FullValue");
                Grid.SetRow(valueEntry, 2);
                Grid.SetColumn(valueEntry, 0);
                grid.Children.Add(valueEntry);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                grid.Children.Add(timeLabel);

                var verticalSeparator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = SeparatorColor
                };
                Grid.SetRow(verticalSeparator, 0);
                Grid.SetColumn(verticalSeparator, 1);
                // Spans rows 0–3 and stops above the 1-unit bottom row. Its 10-unit top and bottom
                // margins also keep the line short of the cell edges.
                Grid.SetRowSpan(verticalSeparator, 4);
                grid.Children.Add(verticalSeparator);

                var horizontalSeparator = new StackLayout
                {
                    BackgroundColor = SeparatorColor
                };
                Grid.SetRow(horizontalSeparator, 4);
                Grid.SetColumn(horizontalSeparator, 0);
                // Spans both columns, so the bottom line also runs under the vertical separator
                // column.
                Grid.SetColumnSpan(horizontalSeparator, 2);
                grid.Children.Add(horizontalSeparator);

                return grid;
            });
        }

        private DataTemplate CreateNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var lbl_name = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lbl_name.SetBinding(Label.TextProperty, "Name");

                // Wrapped in a ViewCell because list-style controls expect their templates to
                // produce a Cell, not a bare view.
                return new ViewCell { View = lbl_name };
            });
        }
    }
}
