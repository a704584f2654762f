/*
 * Builds, in code, the cell template for this page's time-length rows. Each row is a four-column
 * grid with the item's device name and name, an editable open span, and a fixed-width remove
 * button. The factory runs once per created cell, so every row gets its own controls and its own
 * Clicked subscription to RemovePoin_Tapped.
 */
using IOTPlatform.Utils;
using IOTPlatform.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
        private DataTemplate CreateTimeLenItemTemplate()
        {
            // Controls are created fresh for each cell rather than shared, and the bindings
            // resolve against that cell's BindingContext, which is its row item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 4,
                    RowSpacing = 0,
                    BackgroundColor = Color.White
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The last column is fixed at 50 units for the button, and the three star columns
                // split the rest equally. For example, a 350-wide row leaves 350 - 50 - 3×4
                // spacing = 288, so each star column is 96 wide.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceNameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = 14
                };
                Grid.SetColumn(deviceNameLabel, 0);
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceNameLabel);

                var nameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    FontSize = 14
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var openSpanEntry = new Entry
                {
                    TextColor = Color.Black,
                    HeightRequest = 35,
                    Margin = new Thickness(0, 5, 0, 5),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(openSpanEntry, 2);
                // Entry.Text binds two-way by default, so typed text is written back to the item's
                // OpenSpan.
                openSpanEntry.SetBinding(Entry.TextProperty, "OpenSpan");
                grid.Children.Add(openSpanEntry);

                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetColumn(removeButton, 3);
                // The handler receives this button as sender, and the button's BindingContext is
                // the row's item.
                removeButton.Clicked += RemovePoin_Tapped;
                grid.Children.Add(removeButton);

                // ViewCell wraps the grid so that a list can host it as a cell.
                return new ViewCell { View = grid };
            });
        }
    }
}
