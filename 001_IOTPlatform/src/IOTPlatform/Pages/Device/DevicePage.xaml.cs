/*
 * Builds the row templates for two kinds of device points: on/off points shown as a read-only
 * switch, and points shown as an image bound to `ImageColor`. Both rows use the same four-column
 * grid of name, value, update time and arrow. Two helpers create the shared time label and arrow
 * for either template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    public partial class DevicePage : ContentPage
    {
        /// <summary>
        /// `DataTemplate` runs the factory for each cell it creates, so every row gets its own grid
        /// and controls.
        /// </summary>
        private static readonly DataTemplate BooleanPointTemplate = new DataTemplate(CreateBooleanPointCell);

        private static readonly DataTemplate ImagePointTemplate = new DataTemplate(CreateImagePointCell);

        private static ViewCell CreateBooleanPointCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // The two star columns share the width left after the fixed 140 and 10 columns; 0.5
            // and 0.5 split it evenly, just as 1 and 1 would.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            // No column is set, so the name stays in column 0.
            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            // Disabled so the switch only shows `BooleanValue` and the user cannot flip it.
            var valueSwitch = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                Scale = 1.3
            };
            Grid.SetColumn(valueSwitch, 1);
            valueSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            grid.Children.Add(valueSwitch);

            grid.Children.Add(CreateUpdateTimeLabel());
            grid.Children.Add(CreateArrowImage());

            return new ViewCell { View = grid };
        }

        private static ViewCell CreateImagePointCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // `GridLength.Star` is 1*, the same even split as the 0.5/0.5 columns above, so both
            // templates line up.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var stateImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Scale = 0.8
            };
            Grid.SetColumn(stateImage, 1);
            stateImage.SetBinding(Image.SourceProperty, "ImageColor");
            grid.Children.Add(stateImage);

            grid.Children.Add(CreateUpdateTimeLabel());
            grid.Children.Add(CreateArrowImage());

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Each call returns a new label, since one view can sit in only one grid.
        /// </summary>
        private static Label CreateUpdateTimeLabel()
        {
            // End alignment keeps the time flush against the arrow column.
            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            return timeLabel;
        }

        private static Image CreateArrowImage()
        {
            // `Scale` enlarges only the drawing, so the arrow can spill past its 10-unit column
            // without resizing it.
            var arrowImage = new Image
            {
                Source = "arrows.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            Grid.SetColumn(arrowImage, 3);
            return arrowImage;
        }
    }
}
