/*
 * Builds, in code, the cell layouts for two kinds of list rows on this page: a time row with an
 * alarm icon and a forward arrow, and a value row with a bold coloured value. Each
 * LoadDataTemplate call returns a new ViewCell around a four-column Grid. Its labels bind to Name,
 * UpdateTime and, for value rows, Value, which are read from whatever item becomes the cell's
 * binding context.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
    public partial class BengFangSetingPage : ContentPage
    {
        // template for a time row (name, alarm icon, update time, forward chevron)
        private sealed partial class TimeRowTemplate
        {
            /// <summary>
            /// Two star columns share the width left after the fixed 140 and 10 columns. For
            /// example, a 360-wide row minus 10 padding on each side leaves 340, then 340 - 150 =
            /// 190, so each star column gets 95.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { Padding = new Thickness(10.0, 0.0) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // With no Grid.SetColumn call the label stays in column 0.
                grid.Children.Add(nameLabel);

                var alarmImage = new Image
                {
                    Source = ImageSource.FromFile("alarm_set.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    Scale = 0.65
                };
                Grid.SetColumn(alarmImage, 1);
                grid.Children.Add(alarmImage);

                // End alignment pushes the time to the right edge of its 140-wide column, next to
                // the arrow.
                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrows.png"),
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                // The result is typed object, so callers receive the ViewCell without a static
                // type.
                return new ViewCell { View = grid };
            }
        }

        // template for a value row (name, highlighted value, update time)
        private sealed class ValueRowTemplate
        {
            public ValueRowTemplate()
            {
            }

            internal object[] parentValues;
            internal BengFangSetingPage root;

            /// <summary>
            /// Uses the same column widths as the time row so that names, middle items and times
            /// line up across both kinds of rows. Column 3 stays empty because value rows have no
            /// arrow.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10.0, 0.0),
                    VerticalOptions = LayoutOptions.Center
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = new Color(0.13725490868091583, 0.6745098233222961, 0.21960784494876862, 1.0),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLabel, 1);
                // The bound Value is shown in column 1, the slot where time rows show the alarm
                // icon.
                valueLabel.SetBinding(Label.TextProperty, "Value");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                return new ViewCell { View = grid };
            }
        }
    }
}
