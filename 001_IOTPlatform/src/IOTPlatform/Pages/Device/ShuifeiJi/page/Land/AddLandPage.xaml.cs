/*
 * Builds in code the row template for a list of points: each row is a ViewCell holding a two-row,
 * three-column Grid. The cell's views get their text from bindings on the item the list assigns to
 * the row. A checkbox on each row reports changes to a handler on the enclosing page through
 * `root`, so `root` must be set before the template is loaded.
 */
namespace IOTPlatform.Pages.Setting
{
    using Xamarin.Forms;

    public partial class AddLandPage : ContentPage
    {
        private sealed partial class PointCellTemplate
        {
            /// <summary>
            /// Each call returns a fresh ViewCell with its own views and its own event
            /// subscription, so the list can call it once per row it creates.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell viewCell = new ViewCell();
                Grid grid = new Grid();
                grid.ColumnSpacing = 0;
                grid.RowSpacing = 0;
                RowDefinition rowDefinition = new RowDefinition();
                // Both rows are star-sized, so they split the row height equally and each label
                // pair takes half.
                rowDefinition.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.RowDefinitions.Add(rowDefinition);
                RowDefinition rowDefinition2 = new RowDefinition();
                rowDefinition2.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.RowDefinitions.Add(rowDefinition2);
                ColumnDefinition columnDefinition = new ColumnDefinition();
                // The first column is fixed at 40 units for the checkbox, and the two star columns
                // share the remaining width equally.
                columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("40"));
                grid.ColumnDefinitions.Add(columnDefinition);
                ColumnDefinition columnDefinition2 = new ColumnDefinition();
                columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.ColumnDefinitions.Add(columnDefinition2);
                ColumnDefinition columnDefinition3 = new ColumnDefinition();
                columnDefinition3.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.ColumnDefinitions.Add(columnDefinition3);

                CheckBox checkBox = new CheckBox();
                checkBox.SetValue(Grid.RowProperty, 0);
                checkBox.SetValue(Grid.ColumnProperty, 0);
                // Spanning both rows keeps the checkbox vertically centred on the whole cell and
                // not just beside the first label.
                checkBox.SetValue(Grid.RowSpanProperty, 2);
                checkBox.SetValue(CheckBox.IsCheckedProperty, false);
                // A scale of 1.2 on iOS and 1.0 elsewhere changes only how big the box is drawn,
                // not the space the grid gives it.
                checkBox.Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0;
                checkBox.SetValue(CheckBox.ColorProperty, new Color(0.19607843458652496, 0.6745098233222961, 0.21960784494876862, 1.0));
                // Every row uses the same page handler; the sender is the checkbox, which takes
                // its binding context from its cell, so the handler can find which item was
                // toggled.
                checkBox.CheckedChanged += this.root.Point_CheckBox_CheckedChanged;
                grid.Children.Add(checkBox);

                Label label = new Label();
                label.SetValue(Grid.RowProperty, 0);
                label.SetValue(Grid.ColumnProperty, 1);
                // The device name and code stack in the middle column, name on top and code below.
                label.SetBinding(Label.TextProperty, new Binding("DeviceName"));
                label.SetValue(Label.FontSizeProperty, 14d);
                label.SetValue(Label.TextColorProperty, Color.Black);
                label.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                label.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                grid.Children.Add(label);

                Label label2 = new Label();
                label2.SetValue(Grid.RowProperty, 1);
                label2.SetValue(Grid.ColumnProperty, 1);
                label2.SetBinding(Label.TextProperty, new Binding("DeviceCode"));
                label2.SetValue(Label.FontSizeProperty, 14d);
                label2.SetValue(Label.TextColorProperty, Color.Black);
                label2.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Start"));
                label2.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                grid.Children.Add(label2);

                Label label3 = new Label();
                label3.SetValue(Grid.RowProperty, 0);
                label3.SetValue(Grid.ColumnProperty, 2);
                label3.SetValue(Grid.RowSpanProperty, 2);
                // Unlike the other two labels, this one spans both rows and is centred
                // horizontally in the third column.
                label3.SetBinding(Label.TextProperty, new Binding("Name"));
                label3.SetValue(Label.FontSizeProperty, 14d);
                label3.SetValue(Label.TextColorProperty, Color.Black);
                label3.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                label3.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                grid.Children.Add(label3);

                // The grid is the only child of the cell, so its rows and columns set the whole
                // row layout.
                viewCell.View = grid;
                return viewCell;
            }
        }
    }
}
