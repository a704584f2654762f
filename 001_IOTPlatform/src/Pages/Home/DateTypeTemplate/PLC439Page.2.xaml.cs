/*
 * Builds, in code, the cell template for one device: a bound name, a fixed stop image, fixed red
 * status text and a bound update time, with divider lines on the right and bottom. Each time the
 * template's factory runs it makes a new grid with its own tap recognizer wired to text_Click, so
 * every cell shares that handler. The bindings resolve against the BindingContext the hosting view
 * gives each cell, so items need Name and UpdateTime properties.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLC439Page : ContentPage
    {
        public PLC439Page()
        {
            // Loads the XAML-declared part of the page; named elements from the markup are unset
            // until this runs.
            InitializeComponent();
        }

        private DataTemplate CreateClosedStateTemplate()
        {
            // The lambda runs once per cell the hosting view creates, so no control here is shared
            // between cells.
            return new DataTemplate(() =>
            {
                var separatorColor = Color.FromHex("#EAEBEB");

                // Star rows share what the fixed rows leave: 100 - 20 - 1 = 79 units, so each of
                // the three star rows gets about 26.3 with zero spacing.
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
                // This one-unit column only holds the vertical divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                // The path resolves against the cell's item, so an item without Name leaves the
                // label empty.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var stateImage = new Image
                {
                    Source = ImageSource.FromFile("bz_stop_handle.png")
                };
                Grid.SetRow(stateImage, 1);
                Grid.SetColumn(stateImage, 0);
                grid.Children.Add(stateImage);

                // The text is fixed, not bound, so every cell from this template shows the same
                // status.
                var stateLabel = new Label
                {
                    Text = "关到位",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Red,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(stateLabel, 2);
                Grid.SetColumn(stateLabel, 0);
                grid.Children.Add(stateLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 0);
                grid.Children.Add(updateTimeLabel);

                var verticalSeparator = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = separatorColor
                };
                // It spans rows 0 to 3 in the one-unit column, and its vertical margins keep it 10
                // units short of the top and bottom of that span.
                Grid.SetRow(verticalSeparator, 0);
                Grid.SetColumn(verticalSeparator, 1);
                Grid.SetRowSpan(verticalSeparator, 4);
                grid.Children.Add(verticalSeparator);

                var horizontalSeparator = new StackLayout
                {
                    BackgroundColor = separatorColor
                };
                // It fills the one-unit last row across both columns, so it draws the bottom
                // divider.
                Grid.SetRow(horizontalSeparator, 4);
                Grid.SetColumn(horizontalSeparator, 0);
                Grid.SetColumnSpan(horizontalSeparator, 2);
                grid.Children.Add(horizontalSeparator);

                return grid;
            });
        }
    }
}
