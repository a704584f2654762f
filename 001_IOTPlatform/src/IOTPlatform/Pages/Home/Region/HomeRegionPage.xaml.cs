/*
 * Builds, in code, the two item templates used by the region home page: a fixed-width tag chip and
 * a two-row group card. Each template wraps a factory lambda, so every cell gets its own new Grid
 * and labels, whose bindings resolve against the item shown in that cell. Neither method attaches
 * its template to a view. Taps on a group card go to the page's GroupName_Tapped handler.
 */
using IOTApi.Dto.Dtos;
using IOTPlatform.ViewModels;
using Plugin.Toast;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionPage : ContentPage
    {
        /// <summary>
        /// Each tag shows as one label in a single 100-unit column. The label takes its text from
        /// Name and its background from BgkColor, so the item's color fills the chip.
        /// </summary>
        private DataTemplate CreateTagItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Alpha 0 makes the grid transparent, so only the label's bound background shows.
                var grid = new Grid
                {
                    BackgroundColor = new Color(0d, 0d, 0d, 0d)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

                var nameLabel = new Label
                {
                    Margin = new Thickness(3, 0, 3, 0),
                    TextColor = Color.Black,
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(VisualElement.BackgroundColorProperty, "BgkColor");
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                return grid;
            });
        }

        private DataTemplate CreateGroupItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 2,
                    HeightRequest = 70,
                    RowSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // Two equal star rows split the 70-unit height into 35 and 35. The 2* and 1*
                // columns give two thirds of the width left after padding and spacing to the name
                // and caption, and one third to the count.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // This rounded, opaque button spans both rows and both columns. Because it is
                // added first, it sits beneath the labels, and its Clicked event makes the whole
                // card respond to taps.
                var background = new ImageButton
                {
                    CornerRadius = 6,
                    BackgroundColor = new Color(0d, 0.6235294342041016, 0.6470588445663452, 1d)
                };
                Grid.SetRow(background, 0);
                Grid.SetColumn(background, 0);
                Grid.SetRowSpan(background, 2);
                Grid.SetColumnSpan(background, 2);
                // The handler is subscribed once for every cell created. The sender is the button,
                // which inherits that card's item as its BindingContext.
                background.Clicked += GroupName_Tapped;
                grid.Children.Add(background);

                // The name spans both columns across the top row.
                var nameLabel = new Label
                {
                    Padding = new Thickness(10, 10, 0, 0),
                    FontSize = 14,
                    TextColor = Color.White
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // The caption reads "Device count:". It is end-aligned so it meets the
                // start-aligned count at the column boundary and the two read as one phrase.
                var countCaption = new Label
                {
                    Text = "设备数量：",
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetRow(countCaption, 1);
                Grid.SetColumn(countCaption, 0);
                grid.Children.Add(countCaption);

                var countLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(countLabel, 1);
                Grid.SetColumn(countLabel, 1);
                // The binding converts SubDevicesCount to text for display.
                countLabel.SetBinding(Label.TextProperty, "SubDevicesCount");
                grid.Children.Add(countLabel);

                return grid;
            });
        }
    }
}
