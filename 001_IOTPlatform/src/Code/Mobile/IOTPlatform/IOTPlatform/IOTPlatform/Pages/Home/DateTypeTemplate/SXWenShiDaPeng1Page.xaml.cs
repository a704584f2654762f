/*
 * Builds in code the data template for status items: a 100-unit-tall grid showing a bound name, a
 * fixed mode image, a fixed state label and a bound update time, split by thin gray lines. Each
 * time the template's factory runs it makes a fresh grid, and every such grid routes taps to the
 * same text_Click handler. The bindings resolve against each item's Name and UpdateTime
 * properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        /// <summary>
        /// Returns only the template; the lambda inside runs once per item the consuming view
        /// creates, not when this method is called.
        /// </summary>
        private DataTemplate CreateStatusItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // Rows 0, 2 and 3 are star rows that share what the 100 height leaves after the
                // 20-unit image row and the 1-unit divider row, so with zero spacing each gets
                // (100 - 21) / 3, about 26.3.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // The second column is 1 unit wide and holds only the vertical divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The sender of a tap is the tapped grid, whose BindingContext is that item.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // The image source is fixed, not bound, so every item shows the same picture.
                var modeImage = new Image
                {
                    Source = ImageSource.FromFile("bz_auto_gray.png")
                };
                Grid.SetRow(modeImage, 1);
                Grid.SetColumn(modeImage, 0);
                grid.Children.Add(modeImage);

                // The state text and color are constants here; nothing in this template changes
                // them per item.
                var stateLabel = new Label
                {
                    Text = "停",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(stateLabel, 2);
                Grid.SetColumn(stateLabel, 0);
                grid.Children.Add(stateLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                // This StackLayout is empty, so its background color alone draws a line down
                // column 1 across rows 0 to 3, inset 10 at the top and bottom.
                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 1);
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                // Spanning both columns in the 1-high last row, this draws a separator under each
                // item.
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine);

                return grid;
            });
        }
    }
}
