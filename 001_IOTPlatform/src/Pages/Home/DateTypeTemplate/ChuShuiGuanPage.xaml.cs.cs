/*
 * Builds in code the view for one item: a grid of five rows and two columns whose labels and image
 * bind to Name, Image, FullValue and UpdateTime on its binding context. Thin light-grey lines
 * divide items, and a single tap anywhere on the grid calls text_Click.
 */
using IOTPlatform.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class ChuShuiGuanPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new Grid typed as object, so every item gets its own controls and
        /// its own tap recognizer.
        /// </summary>
        private object LoadDataTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d,
                HeightRequest = 100d
            };
            // Rows are name (star), image (fixed 20), value (star), time (star) and a 1-unit
            // divider. The star rows share what is left of the 100-unit height: (100 − 20 − 1) / 3
            // ≈ 26.3 each.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The 1-unit second column holds only the vertical divider, and the first column takes
            // the rest of the width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            // The recognizer sits on the grid itself, so taps on any child or divider also reach
            // text_Click.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += text_Click;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var image = new Image();
            // The image row is fixed at 20 units, so the bound image must fit that height.
            image.SetBinding(Image.SourceProperty, "Image");
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#32AC38"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15d
            };
            valueLabel.SetBinding(Label.TextProperty, "FullValue");
            Grid.SetRow(valueLabel, 2);
            Grid.SetColumn(valueLabel, 0);
            grid.Children.Add(valueLabel);

            var timeLabel = new Label
            {
                FontSize = 12d,
                HorizontalTextAlignment = TextAlignment.Center
            };
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            Grid.SetRow(timeLabel, 3);
            Grid.SetColumn(timeLabel, 0);
            grid.Children.Add(timeLabel);

            // The 10-unit top and bottom margins keep the vertical line short of the cell edges.
            var verticalLine = new StackLayout
            {
                Margin = new Thickness(0d, 10d, 0d, 10d),
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            Grid.SetRow(verticalLine, 0);
            Grid.SetColumn(verticalLine, 1);
            // Spanning rows 0–3 stops the vertical line above the bottom divider row.
            Grid.SetRowSpan(verticalLine, 4);
            grid.Children.Add(verticalLine);

            var horizontalLine = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            Grid.SetRow(horizontalLine, 4);
            Grid.SetColumn(horizontalLine, 0);
            // Spanning both columns lets the bottom divider run under the vertical line as well.
            Grid.SetColumnSpan(horizontalLine, 2);
            grid.Children.Add(horizontalLine);

            return grid;
        }
    }
}
