/*
 * Defines a Xamarin.Forms page whose constructor loads its compiled XAML layout, plus a helper
 * that builds a list-cell template for device entries in code. The template lays each item out as
 * a white grid, with the bound Name across the top row. The row beneath shows DeviceName followed
 * by DeviceComCode wrapped in literal parentheses. Each label reads its text through bindings, so
 * the bound item must expose Name, DeviceName and DeviceComCode properties or those labels stay
 * empty.
 */
using IOTPlatform.Models;
using IOTPlatform.Models.Tools;
using IOTPlatform.Models.Tools.enums;
using IOTPlatform.Services;
using IOTPlatform.ViewModels.Base;
using IOTPlatform.ViewModels.CommunityManagement;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        public AddOneMorePage()
        {
            // InitializeComponent builds the page from its XAML, so it has to run before any named
            // XAML element is used.
            InitializeComponent();
        }

        private static DataTemplate CreateDeviceItemTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // grid and labels instead of sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                // Two equal star rows split the cell height evenly between the name line and the
                // detail line.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Auto-width columns size to their content, and with ColumnSpacing 0 the
                // parentheses sit tight against the code.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                // Spanning all four columns lets the centered name line up across the full width
                // of the detail row below.
                Grid.SetColumnSpan(nameLabel, 4);
                grid.Children.Add(nameLabel);

                var deviceNameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetRow(deviceNameLabel, 1);
                Grid.SetColumn(deviceNameLabel, 0);
                grid.Children.Add(deviceNameLabel);

                // The parentheses are separate fixed labels so the bound code keeps its own
                // column; DeviceName "Pump" and DeviceComCode "A1" render as "Pump(A1)".
                var openLabel = new Label
                {
                    Text = "(",
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(openLabel, 1);
                Grid.SetColumn(openLabel, 1);
                grid.Children.Add(openLabel);

                var comCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                comCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
                Grid.SetRow(comCodeLabel, 1);
                Grid.SetColumn(comCodeLabel, 2);
                grid.Children.Add(comCodeLabel);

                var closeLabel = new Label
                {
                    Text = ")",
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(closeLabel, 1);
                Grid.SetColumn(closeLabel, 3);
                grid.Children.Add(closeLabel);

                // Cell-based lists need their templates to produce cells, so the grid is wrapped
                // in a ViewCell rather than returned as a plain view.
                return new ViewCell { View = grid };
            });
        }
    }
}
