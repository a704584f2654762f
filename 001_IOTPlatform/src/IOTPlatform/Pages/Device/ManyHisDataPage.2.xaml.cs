/*
 * Builds the visual tree for one history row in a list: a single 36-unit-high grid of eight
 * columns that shows a bound time label followed by six bound value labels. Each call creates
 * fresh views, so every row gets its own tree. Rows bound to the same item type stay lined up
 * because the column widths are proportional.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device
{
    public partial class ManyHisDataPage : ContentPage
    {
        private sealed partial class HistoryRowTemplate
        {
            /// <summary>
            /// Returns the ViewCell typed as object, which fits the loader delegate a DataTemplate
            /// takes. Bindings are resolved against whatever BindingContext the list assigns to the
            /// cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Fixed height: row height does not depend on text size, so any wrapped or larger
                // text may be clipped.
                RowDefinition rowDefinition = new RowDefinition
                {
                    Height = new GridLength(36.0, GridUnitType.Absolute)
                };
                // The time column gets 2.5 of 9.5 total star units (2.5 + seven columns of 1).
                // That is about 26% of the width left after padding; each value column gets about
                // 10.5%.
                ColumnDefinition columnDefinition = new ColumnDefinition
                {
                    Width = new GridLength(2.5, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition2 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition3 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition4 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition5 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition6 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                ColumnDefinition columnDefinition7 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                // The eighth column gets no child below, so its one-star share is blank space at
                // the right edge.
                ColumnDefinition columnDefinition8 = new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                };
                // The time label is the only one with an explicit black text color and size 12. It
                // also has no VerticalOptions of Center, unlike the value labels.
                Label label = new Label
                {
                    TextColor = Color.Black
                };
                label.SetBinding(Label.TextProperty, new Binding("Time"));
                // Grid row and column are attached properties, set on the child before it is added
                // to the grid.
                label.SetValue(Grid.RowProperty, 0);
                label.SetValue(Grid.ColumnProperty, 0);
                label.SetValue(Label.FontSizeProperty, 12.0);
                // Value labels map binding Value0 to column 1 through Value5 to column 6. The
                // column index is always the value index plus one because column 0 holds the time.
                Label textView = new Label();
                textView.SetBinding(Label.TextProperty, new Binding("Value0"));
                textView.SetValue(Grid.RowProperty, 0);
                textView.SetValue(Grid.ColumnProperty, 1);
                // Centers each value label vertically within the 36-unit row.
                textView.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView.SetValue(Label.FontSizeProperty, 11.0);
                Label textView2 = new Label();
                textView2.SetBinding(Label.TextProperty, new Binding("Value1"));
                textView2.SetValue(Grid.RowProperty, 0);
                textView2.SetValue(Grid.ColumnProperty, 2);
                textView2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView2.SetValue(Label.FontSizeProperty, 11.0);
                Label textView3 = new Label();
                textView3.SetBinding(Label.TextProperty, new Binding("Value2"));
                textView3.SetValue(Grid.RowProperty, 0);
                textView3.SetValue(Grid.ColumnProperty, 3);
                textView3.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView3.SetValue(Label.FontSizeProperty, 11.0);
                Label textView4 = new Label();
                textView4.SetBinding(Label.TextProperty, new Binding("Value3"));
                textView4.SetValue(Grid.RowProperty, 0);
                textView4.SetValue(Grid.ColumnProperty, 4);
                textView4.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView4.SetValue(Label.FontSizeProperty, 11.0);
                Label textView5 = new Label();
                textView5.SetBinding(Label.TextProperty, new Binding("Value4"));
                textView5.SetValue(Grid.RowProperty, 0);
                textView5.SetValue(Grid.ColumnProperty, 5);
                textView5.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView5.SetValue(Label.FontSizeProperty, 11.0);
                Label textView6 = new Label();
                textView6.SetBinding(Label.TextProperty, new Binding("Value5"));
                textView6.SetValue(Grid.RowProperty, 0);
                textView6.SetValue(Grid.ColumnProperty, 6);
                textView6.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                textView6.SetValue(Label.FontSizeProperty, 11.0);
                // Thickness(10, 0) gives 10 units of padding on the left and right and none on the
                // top and bottom.
                Grid grid = new Grid
                {
                    Padding = new Thickness(10.0, 0.0),
                    BackgroundColor = Color.White
                };
                // Definitions are added in declaration order, so the 2.5-star column is index 0,
                // where the time label sits.
                grid.RowDefinitions.Add(rowDefinition);
                grid.ColumnDefinitions.Add(columnDefinition);
                grid.ColumnDefinitions.Add(columnDefinition2);
                grid.ColumnDefinitions.Add(columnDefinition3);
                grid.ColumnDefinitions.Add(columnDefinition4);
                grid.ColumnDefinitions.Add(columnDefinition5);
                grid.ColumnDefinitions.Add(columnDefinition6);
                grid.ColumnDefinitions.Add(columnDefinition7);
                grid.ColumnDefinitions.Add(columnDefinition8);
                // Children are placed by their Grid.Row and Grid.Column values, not by the order
                // they are added.
                grid.Children.Add(label);
                grid.Children.Add(textView);
                grid.Children.Add(textView2);
                grid.Children.Add(textView3);
                grid.Children.Add(textView4);
                grid.Children.Add(textView5);
                grid.Children.Add(textView6);
                // The grid is wrapped in a StackLayout because a ViewCell holds exactly one View.
                StackLayout content = new StackLayout();
                ViewCell viewCell = new ViewCell();
                content.Children.Add(grid);
                viewCell.View = content;
                return viewCell;
            }
        }
    }
}
