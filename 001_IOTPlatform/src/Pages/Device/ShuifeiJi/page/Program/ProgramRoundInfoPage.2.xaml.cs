/*
 * Builds, in code, the row cells for the list views on a program round info page. The round cell
 * holds a name, an open time and an arrow image in a three-column grid. The name cell holds only a
 * centered name label. Each LoadDataTemplate call creates a fresh ViewCell whose labels bind by
 * property path to the item in that row's binding context.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    public partial class ProgramRoundInfoPage : ContentPage
    {
        private sealed partial class RoundItemTemplate
        {
            /// <summary>
            /// Each call builds a new cell and its controls, so no view is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();

                Grid grid = new Grid
                {
                    Padding = new Thickness(10d, 0d, 10d, 0d),
                    RowSpacing = 0d
                };
                // The single fixed 50-unit row gives every round item the same height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50d) });
                // The two star columns split the width left after padding and the 20-unit arrow
                // column equally, e.g. 360 wide minus 20 padding minus 20 leaves 160 each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });

                Label nameLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14d,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(0d, 0d, 10d, 0d)
                };
                // The path "Name" is resolved against each row's item, so the item type must
                // expose a Name property for text to appear.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                grid.Children.Add(nameLabel);

                Label openTimeLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14d,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    Margin = new Thickness(50d, 0d, 0d, 0d)
                };
                // The 50-unit left margin and End alignment keep the open time clear of a long
                // name and pushed against the arrow column.
                openTimeLabel.SetBinding(Label.TextProperty, "StrOpenTime");
                Grid.SetRow(openTimeLabel, 0);
                Grid.SetColumn(openTimeLabel, 1);
                grid.Children.Add(openTimeLabel);

                Image arrowImage = new Image
                {
                    Source = "arrows.png",
                    Scale = 1.2,
                    WidthRequest = 12d,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0d, 0d, 10d, 0d)
                };
                Grid.SetRow(arrowImage, 0);
                Grid.SetColumn(arrowImage, 2);
                Grid.SetRowSpan(arrowImage, 2);
                grid.Children.Add(arrowImage);

                cell.View = grid;
                return cell;
            }
        }

        private sealed class NameItemTemplate
        {
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();

                // CenterAndExpand centers the name across the full cell width.
                Label nameLabel = new Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                cell.View = nameLabel;
                return cell;
            }
        }
    }
}
