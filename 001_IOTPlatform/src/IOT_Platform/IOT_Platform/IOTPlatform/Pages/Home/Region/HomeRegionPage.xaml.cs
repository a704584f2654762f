/*
 * Builds in code the item template for a list of weather days. Each item is a one-column grid:
 * four equal rows hold a green background, three white text labels bound to Weekdays, MonthDate
 * and ConditionDay, and an icon bound to Local_image, above a fixed spacer row. Tapping an item
 * raises OneWeather_Tapped.
 */
using IOTPlatform.HttpsRequest;
using IOTPlatform.Languages;
using IOTPlatform.Models;
using IOTPlatform.Pages.Weather;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionPage : ContentPage
    {
        public HomeRegionPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateWeatherDayTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own grid, labels and
            // tap recognizer rather than sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(1, 0, 0, 0),
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // This 10-unit fifth row is left out of the background's span, so it stays
                // uncoloured and acts as a gap between items.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The event's sender is this grid, whose BindingContext is the day item that was
                // tapped.
                tap.Tapped += OneWeather_Tapped;
                grid.GestureRecognizers.Add(tap);

                var itemBackground = new Label
                {
                    StyleId = "item_bg",
                    BackgroundColor = Color.FromRgb(65, 169, 48)
                };
                Grid.SetRow(itemBackground, 0);
                Grid.SetColumn(itemBackground, 0);
                // The span covers rows 0–3. Adding this label before the text labels and icon
                // keeps it drawn behind them.
                Grid.SetRowSpan(itemBackground, 4);
                grid.Children.Add(itemBackground);

                grid.Children.Add(CreateWeatherLabel("Weekdays", 0));
                grid.Children.Add(CreateWeatherLabel("MonthDate", 1));
                grid.Children.Add(CreateWeatherLabel("ConditionDay", 2));

                var icon = new Image
                {
                    BackgroundColor = new Color(0, 0, 0, 0),
                    WidthRequest = 48,
                    Scale = 1,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center
                };
                icon.SetBinding(Image.SourceProperty, "Local_image");
                Grid.SetRow(icon, 3);
                Grid.SetColumn(icon, 0);
                grid.Children.Add(icon);

                return grid;
            });
        }

        /// <summary>
        /// Returns a centred, single-line, 11-point white label bound to the given property path
        /// and placed in the given row of column 0. The caller adds it to the grid.
        /// </summary>
        private static Label CreateWeatherLabel(string path, int row)
        {
            var label = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                FontSize = 11
            };
            label.SetBinding(Label.TextProperty, path);
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            return label;
        }
    }
}
