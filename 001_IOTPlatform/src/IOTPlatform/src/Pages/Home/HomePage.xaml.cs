/*
 * Builds the home page and, in code rather than XAML, a list cell template that shows group items
 * as folder-style tiles. Each cell the template creates binds to its item's Image, ImagePath,
 * DeviceCount and Name properties and sends a single tap to Folder_Clicked_Tapped. The items
 * placed in the list must therefore expose those property names for the tile to fill in.
 */
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Services.Core;
using IOTPlatform.Views.MyEquipment;
using IOTPlatform.Services.HttpService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Helpers;
using Rg.Plugins.Popup.Services;
using IOTPlatform.Pages.Popup;
using IOTPlatform.Pages.FunctionalControl;
using IOTPlatform.Services.WebSocket;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Static, so one value is shared by every HomePage instance and outlives any single page.
        /// </summary>
        private static string m_weatherKey = string.Empty;//用于Key的存储检测

        public HomePage()
        {
            // Loads the XAML-defined layout; it must run before any element named in that markup
            // is used.
            InitializeComponent();
        }

        private DataTemplate CreateGroupItemTemplate()
        {
            // The factory runs once per cell, so each cell gets its own recognizer, grid and
            // labels, because a Xamarin.Forms view can have only one parent.
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += Folder_Clicked_Tapped;

                var grid = new Grid { Padding = new Thickness(10, 0, 0, 0) };
                // Rows split the height 2:1; a 60-unit cell gives 40 to the icon and count row and
                // 20 to the name row. The two fixed columns make the tile 110 units wide, plus the
                // 10-unit left padding.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65) });

                var background = new ImageButton
                {
                    CornerRadius = 6,
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.FromRgb(0, 160, 234)
                };
                background.SetBinding(ImageButton.SourceProperty, "Image");
                Grid.SetRow(background, 0);
                Grid.SetColumn(background, 0);
                // Spanning both rows and columns makes the button the tile's backdrop, and adding
                // it first draws the later children on top of it.
                Grid.SetRowSpan(background, 2);
                Grid.SetColumnSpan(background, 2);
                grid.Children.Add(background);

                var icon = new Image
                {
                    Scale = 0.85,
                    Aspect = Aspect.AspectFit
                };
                icon.SetBinding(Image.SourceProperty, "ImagePath");
                Grid.SetRow(icon, 0);
                Grid.SetColumn(icon, 0);
                grid.Children.Add(icon);

                var countStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(countStack, 0);
                Grid.SetColumn(countStack, 1);

                var countTitle = new Label
                {
                    Text = "数量:",
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countStack.Children.Add(countTitle);

                var countValue = new Label
                {
                    TextColor = Color.White,
                    MaxLines = 1,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                countValue.SetBinding(Label.TextProperty, "DeviceCount");
                countStack.Children.Add(countValue);
                grid.Children.Add(countStack);

                var name = new Label
                {
                    Margin = new Thickness(3, -5, 0, 0),
                    TextColor = Color.White,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center
                };
                name.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(name, 1);
                Grid.SetColumn(name, 0);
                Grid.SetColumnSpan(name, 2);
                grid.Children.Add(name);

                var stack = new StackLayout();
                // The tap is attached to the outer stack, so the handler receives that stack as
                // the sender, and the stack's inherited binding context is the tapped item.
                stack.GestureRecognizers.Add(tap);
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            });
        }
    }
}
