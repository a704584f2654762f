/*
 * Builds the list item template for this page: each item is a 100-unit-high grid whose left column
 * stacks the bound Name, a status image, status text and the bound UpdateTime. A 1-unit right
 * column and a 1-unit bottom row act as divider lines. A single tap anywhere on the grid goes to
 * text_Click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    [XamlFilePath ("Pages\\Home\\DateTypeTemplate\\PLC439Page.xaml")]
    public partial class PLC439Page : ContentPage
    {
        private DataTemplate CreateItemTemplate ()
        {
            return new DataTemplate (() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                // With HeightRequest 100 and zero spacing, the fixed 20-unit and 1-unit rows leave
                // 79 units, so each of the three star rows gets about 26.3.
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add (tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding (Label.TextProperty, "Name");
                // The two-argument Add takes the column first and then the row, so this label goes
                // in column 0, row 0.
                grid.Children.Add (nameLabel, 0, 0);

                // The image and status text are fixed, not bound, so every item shows the same
                // state.
                var stateImage = new Image { Source = "bz_auto_open.png" };
                grid.Children.Add (stateImage, 0, 1);

                var stateLabel = new Label
                {
                    Text = "开到位",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex ("#32AC38"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                grid.Children.Add (stateLabel, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding (Label.TextProperty, "UpdateTime");
                grid.Children.Add (timeLabel, 0, 3);

                var verticalLine = new StackLayout
                {
                    Margin = new Thickness (0, 10, 0, 10),
                    BackgroundColor = Color.FromHex ("#EAEBEB")
                };
                // The four-argument Add uses exclusive end indices, so (1, 2, 0, 4) is column 1
                // across rows 0 to 3, a vertical divider.
                grid.Children.Add (verticalLine, 1, 2, 0, 4);

                var bottomLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex ("#EAEBEB")
                };
                // This spans columns 0 and 1 of the 1-unit row 4, which draws a full-width
                // separator under each item.
                grid.Children.Add (bottomLine, 0, 2, 4, 5);

                return grid;
            });
        }
    }
}
