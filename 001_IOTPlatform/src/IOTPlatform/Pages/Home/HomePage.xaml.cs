/*
 * Builds the home page's list-cell template, in which each cell is a padded grid whose rounded
 * image button covers all four grid cells and shows the bound item's Image. The page also holds
 * layout and tab-selection fields and an events object built from shared service instances.
 */
using IOTPlatform.Services.DataService;
using IOTPlatform.Services.Events;
using IOTPlatform.Services.Rest;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        private int gridLocation;
        private double contentHeight;
        int selectedTabIndex = 0;
        private double offset;
        private List<View> panelViews;
        HomePageEvents events = new HomePageEvents(Implementation.Instance, OperationServices.Instance);

        private static DataTemplate CreateImageItemTemplate()
        {
            // The factory lambda runs once for each cell created, so no two cells share a grid or
            // button.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 0, 0, 0) };
                // Rows split the height 2:1, so a 90-unit cell gives rows of 60 and 30.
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
                // The spans make the button fill both rows and both fixed columns, 45 plus 65
                // units wide.
                Grid.SetRow(imageButton, 0);
                Grid.SetColumn(imageButton, 0);
                Grid.SetRowSpan(imageButton, 2);
                Grid.SetColumnSpan(imageButton, 2);
                // The path resolves against each cell's BindingContext.
                imageButton.SetBinding(ImageButton.SourceProperty, "Image");

                grid.Children.Add(imageButton);

                return new ViewCell { View = grid };
            });
        }
    }
}
