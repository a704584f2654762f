/*
 * Builds, in code rather than XAML, the row template for a list of round items. Each row shows a
 * name, an open-span text and a trailing arrow. A start-date label and a validity switch group are
 * also built but start hidden. Every displayed value comes from a string binding path, so it is
 * read from whichever item becomes the cell's BindingContext.
 */
using IOTPlatform.Common;
using IOTPlatform.Models;
using IOTPlatform.Pages.Me.Tasks;
using IOTPlatform.Resx;
using IOTPlatform.Services.APIServices;
using IOTPlatform.Utilites;
using IOTPlatform.ViewModels.Me.Policies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundInfoPage : ContentPage
    {
        /// <summary>
        /// Returns a new, unshared view tree on each call, so the method can act as a per-row
        /// factory without rows sharing controls.
        /// </summary>
        private static ViewCell CreateRoundItemCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(0, 0),
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };
            // Binding paths are resolved by name at runtime, so a misspelled or absent property
            // leaves the default value and raises no error.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "BgColor");
            // The single fixed 50-unit row sets the visible row height, whatever the item content
            // is.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            // The two star columns split the width left after the 20-unit arrow column evenly. For
            // example, a 360-wide row gives 170 units to each.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

            // MaxLines 1 keeps a long name to one line, so it cannot grow past the fixed row
            // height.
            var nameLabel = new Label
            {
                MaxLines = 1,
                IsEnabled = false,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 0, 10, 0)
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            // The label shares column 1 with the open-span label and starts hidden. Only one of
            // the two should be made visible at a time, or their texts overlap.
            var startDateLabel = new Label
            {
                MaxLines = 1,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(50, 0, 0, 0),
                IsVisible = false
            };
            startDateLabel.SetBinding(Label.TextProperty, "StartDate");
            Grid.SetRow(startDateLabel, 0);
            Grid.SetColumn(startDateLabel, 1);
            grid.Children.Add(startDateLabel);

            var openSpanLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(50, 0, 0, 0)
            };
            openSpanLabel.SetBinding(Label.TextProperty, "OpenSpan");
            Grid.SetRow(openSpanLabel, 0);
            Grid.SetColumn(openSpanLabel, 1);
            grid.Children.Add(openSpanLabel);

            // The arrow is a fixed image rather than a binding, so every row shows it. Scale
            // enlarges it only at render time, so layout still reserves 12 units of width.
            var arrowImage = new Image
            {
                IsEnabled = false,
                Source = ImageSource.FromFile("arrows.png"),
                Scale = 1.2,
                WidthRequest = 12,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetRow(arrowImage, 0);
            Grid.SetColumn(arrowImage, 2);
            Grid.SetRowSpan(arrowImage, 2);
            grid.Children.Add(arrowImage);

            // The validity group also sits in row 0, column 1 and starts hidden. Showing it places
            // it over the same cell as the open-span text.
            var validityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false
            };
            Grid.SetRow(validityLayout, 0);
            Grid.SetColumn(validityLayout, 1);

            // The caption is fixed text, not a binding, so it is identical on every row.
            var validityLabel = new Label
            {
                TextColor = Color.Black,
                Text = "有效性",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            validityLayout.Children.Add(validityLabel);

            var switchLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(switchLayout, 1);
            Grid.SetRow(switchLayout, 1);

            // The switch's visual size differs by platform, so a per-platform scale factor is
            // chosen here. Any other platform keeps a factor of 1.
            double switchScale;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    switchScale = 1.3;
                    break;
                case Device.iOS:
                    switchScale = 1.2;
                    break;
                default:
                    switchScale = 1;
                    break;
            }

            // The switch is disabled, so it reflects the item's IsEnabled value but cannot be
            // toggled from the row.
            var enabledSwitch = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = Color.FromHex("#23AC38"),
                Scale = switchScale,
                Margin = new Thickness(0, 8, 10, 8)
            };
            enabledSwitch.SetBinding(Switch.IsToggledProperty, "IsEnabled");
            switchLayout.Children.Add(enabledSwitch);

            var busyIndicator = new ActivityIndicator
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(30, 0, 0, 0),
                Color = Color.FromHex("#23AC38")
            };
            // With AbsoluteLayoutFlags.All, the bounds 1,1,1,1 are proportional, so the indicator
            // fills the whole AbsoluteLayout. Because it is added after the switch, it is drawn on
            // top of it.
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
            switchLayout.Children.Add(busyIndicator);

            validityLayout.Children.Add(switchLayout);
            grid.Children.Add(validityLayout);

            return new ViewCell { View = grid };
        }
    }
}
