/*
 * Builds in code the row template for a list: each row is a ViewCell holding a padded grid, and
 * one rounded image button shows the bound item's Image across all four grid cells.
 */
using IOTPlatform.Helpers;
using IOTPlatform.Models;
using IOTPlatform.Services.Region;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionPage : ContentPage
    {
        private static DataTemplate CreateRegionItemTemplate()
        {
            // The factory lambda runs for every cell the list creates, so each row gets its own
            // grid and button instead of sharing one instance.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0, 0, 0)
                };
                // Height splits 2:1 between the rows, while the two fixed columns give 45 + 65 =
                // 110 units of width.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                var imageButton = new ImageButton
                {
                    CornerRadius = 6,
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.FromHex("#00A0EA")
                };
                // The "Image" path resolves against each row's item; an item without that property
                // leaves the button with no source.
                imageButton.SetBinding(ImageButton.SourceProperty, "Image");
                Grid.SetRow(imageButton, 0);
                Grid.SetColumn(imageButton, 0);
                // Spanning both rows and columns makes the button fill the whole grid, so the row
                // and column definitions only set its size.
                Grid.SetRowSpan(imageButton, 2);
                Grid.SetColumnSpan(imageButton, 2);
                grid.Children.Add(imageButton);

                return new ViewCell { View = grid };
            });
        }
    }
}
