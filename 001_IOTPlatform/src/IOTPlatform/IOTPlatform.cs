/*
 * Builds, in code, the view for one bound item on BengFangKZPage: a fixed-height grid with the
 * item's Name on top and three tappable rows labelled A相, B相 and C相. Each row rebinds its context
 * to the item's PointA, PointB or PointC object and shows that object's FullValue over a rounded
 * colored box, followed by a ">" marker. All three rows send taps to the same text_Click handler
 * on root. Cells one unit wide or tall on the right and bottom hold divider lines that separate
 * stacked items.
 */
namespace IOTPlatform.Pages.Home {
    using Xamarin.Forms;
    
    
    public partial class BengFangKZPage : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class rm {
            /// <summary>
            /// Builds a new element tree on every call, so each item gets its own controls,
            /// bindings and tap recognizers. The root Grid is returned typed as object.
            /// </summary>
            internal object LoadDataTemplate() {
                Grid rootgrid = new Grid();
                rootgrid.RowSpacing = 5.0;
                rootgrid.ColumnSpacing = 5.0;
                // Worked height, assuming the name row measures its 30 request: the three star
                // rows share 140 − 30 − 1 − 4×5 spacing = 89, about 29.7 each.
                rootgrid.HeightRequest = 140.0;
                // Row 0 holds the name, rows 1–3 hold phases A, B and C, and row 4 is an absolute
                // one-unit row that becomes the bottom divider.
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                rootgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Column 0 sizes to the widest phase label, column 1 takes the remaining width for
                // the value boxes, and column 2 is a one-unit divider column.
                rootgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                rootgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rootgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                Label nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                // Spanning columns 0 and 1 centers the name across the full content width rather
                // than over the label column. With one line and no wrapping, long names are cut
                // off instead of growing the row.
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.MaxLines = 1;
                nameLabel.LineBreakMode = LineBreakMode.NoWrap;
                nameLabel.HeightRequest = 30.0;
                nameLabel.FontSize = 15.0;
                // Name resolves against the item itself, while the phase value labels below
                // resolve against a narrower context.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.TextColor = Color.Black;
                nameLabel.HorizontalTextAlignment = TextAlignment.Center;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                rootgrid.Children.Add(nameLabel);

                Label phaseALabel = new Label();
                Grid.SetRow(phaseALabel, 1);
                Grid.SetColumn(phaseALabel, 0);
                phaseALabel.Text = "A相";
                phaseALabel.TextColor = Color.Black;
                phaseALabel.Margin = new Thickness(10.0, 0.0, 0.0, 0.0);
                rootgrid.Children.Add(phaseALabel);

                // The box is added before the overlay grid that shares its cell. Later children
                // draw on top, so this order keeps the white value text visible over the box.
                BoxView phaseABox = new BoxView();
                Grid.SetRow(phaseABox, 1);
                Grid.SetColumn(phaseABox, 1);
                phaseABox.CornerRadius = new CornerRadius(5);
                phaseABox.BackgroundColor = new Color(0.19607843458652496, 0.6941176652908325, 0.42352941632270813, 1.0);
                rootgrid.Children.Add(phaseABox);

                Grid phaseAGrid = new Grid();
                Grid.SetRow(phaseAGrid, 1);
                // Rebinding BindingContext to PointA makes the child label's FullValue path
                // resolve on PointA instead of on the item.
                phaseAGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("PointA"));
                Grid.SetColumn(phaseAGrid, 1);
                phaseAGrid.ColumnSpacing = 0.0;
                phaseAGrid.IsEnabled = true;
                // A star column holds the centered value and an auto column holds the marker, so
                // the value centers in the space to the left of the ">".
                phaseAGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                phaseAGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                TapGestureRecognizer phaseATap = new TapGestureRecognizer();
                phaseATap.NumberOfTapsRequired = 1;
                // All three phase grids attach the same text_Click handler. It therefore has to
                // tell the phases apart from what Tapped supplies, such as the tapped grid and its
                // bound Point object.
                phaseATap.Tapped += root.text_Click;
                phaseAGrid.GestureRecognizers.Add(phaseATap);

                Label phaseAValue = new Label();
                Grid.SetColumn(phaseAValue, 0);
                phaseAValue.SetBinding(Label.TextProperty, new Binding("FullValue"));
                phaseAValue.VerticalTextAlignment = TextAlignment.Center;
                phaseAValue.HorizontalTextAlignment = TextAlignment.Center;
                phaseAValue.FontSize = 14.0;
                phaseAValue.TextColor = Color.White;
                phaseAGrid.Children.Add(phaseAValue);

                Label phaseAArrow = new Label();
                Grid.SetColumn(phaseAArrow, 1);
                phaseAArrow.Text = ">";
                phaseAArrow.FontSize = 15.0;
                // The right margin of 10 matches the left margin of 10 on the phase labels, which
                // keeps the marker away from the box edge.
                phaseAArrow.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
                phaseAArrow.TextColor = Color.White;
                phaseAArrow.VerticalTextAlignment = TextAlignment.Center;
                phaseAGrid.Children.Add(phaseAArrow);
                rootgrid.Children.Add(phaseAGrid);

                // Phase B repeats the A block with row 2 and PointB. A layout change to one phase
                // has to be made in all three blocks to keep them alike.
                Label phaseBLabel = new Label();
                Grid.SetRow(phaseBLabel, 2);
                Grid.SetColumn(phaseBLabel, 0);
                phaseBLabel.Text = "B相";
                phaseBLabel.TextColor = Color.Black;
                phaseBLabel.Margin = new Thickness(10.0, 0.0, 0.0, 0.0);
                rootgrid.Children.Add(phaseBLabel);

                BoxView phaseBBox = new BoxView();
                Grid.SetRow(phaseBBox, 2);
                Grid.SetColumn(phaseBBox, 1);
                phaseBBox.CornerRadius = new CornerRadius(5);
                phaseBBox.BackgroundColor = new Color(0.19607843458652496, 0.6941176652908325, 0.42352941632270813, 1.0);
                rootgrid.Children.Add(phaseBBox);

                Grid phaseBGrid = new Grid();
                Grid.SetRow(phaseBGrid, 2);
                Grid.SetColumn(phaseBGrid, 1);
                phaseBGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("PointB"));
                phaseBGrid.ColumnSpacing = 0.0;
                phaseBGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                phaseBGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                TapGestureRecognizer phaseBTap = new TapGestureRecognizer();
                phaseBTap.NumberOfTapsRequired = 1;
                phaseBTap.Tapped += root.text_Click;
                phaseBGrid.GestureRecognizers.Add(phaseBTap);

                Label phaseBValue = new Label();
                Grid.SetColumn(phaseBValue, 0);
                phaseBValue.SetBinding(Label.TextProperty, new Binding("FullValue"));
                phaseBValue.VerticalTextAlignment = TextAlignment.Center;
                phaseBValue.HorizontalTextAlignment = TextAlignment.Center;
                phaseBValue.FontSize = 14.0;
                phaseBValue.TextColor = Color.White;
                phaseBGrid.Children.Add(phaseBValue);

                Label phaseBArrow = new Label();
                Grid.SetColumn(phaseBArrow, 1);
                phaseBArrow.Text = ">";
                phaseBArrow.FontSize = 15.0;
                phaseBArrow.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
                phaseBArrow.TextColor = Color.White;
                phaseBArrow.VerticalTextAlignment = TextAlignment.Center;
                phaseBGrid.Children.Add(phaseBArrow);
                rootgrid.Children.Add(phaseBGrid);

                // Phase C repeats the same block with row 3 and PointC.
                Label phaseCLabel = new Label();
                Grid.SetRow(phaseCLabel, 3);
                Grid.SetColumn(phaseCLabel, 0);
                phaseCLabel.Text = "C相";
                phaseCLabel.TextColor = Color.Black;
                phaseCLabel.Margin = new Thickness(10.0, 0.0, 0.0, 0.0);
                rootgrid.Children.Add(phaseCLabel);

                BoxView phaseCBox = new BoxView();
                Grid.SetRow(phaseCBox, 3);
                Grid.SetColumn(phaseCBox, 1);
                phaseCBox.CornerRadius = new CornerRadius(5);
                phaseCBox.BackgroundColor = new Color(0.19607843458652496, 0.6941176652908325, 0.42352941632270813, 1.0);
                rootgrid.Children.Add(phaseCBox);

                Grid phaseCGrid = new Grid();
                Grid.SetRow(phaseCGrid, 3);
                Grid.SetColumn(phaseCGrid, 1);
                phaseCGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("PointC"));
                phaseCGrid.ColumnSpacing = 0.0;
                phaseCGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                phaseCGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                TapGestureRecognizer phaseCTap = new TapGestureRecognizer();
                phaseCTap.NumberOfTapsRequired = 1;
                phaseCTap.Tapped += root.text_Click;
                phaseCGrid.GestureRecognizers.Add(phaseCTap);

                Label phaseCValue = new Label();
                Grid.SetColumn(phaseCValue, 0);
                phaseCValue.SetBinding(Label.TextProperty, new Binding("FullValue"));
                phaseCValue.VerticalTextAlignment = TextAlignment.Center;
                phaseCValue.HorizontalTextAlignment = TextAlignment.Center;
                phaseCValue.FontSize = 14.0;
                phaseCValue.TextColor = Color.White;
                phaseCGrid.Children.Add(phaseCValue);

                Label phaseCArrow = new Label();
                Grid.SetColumn(phaseCArrow, 1);
                phaseCArrow.Text = ">";
                phaseCArrow.FontSize = 15.0;
                phaseCArrow.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
                phaseCArrow.TextColor = Color.White;
                phaseCArrow.VerticalTextAlignment = TextAlignment.Center;
                phaseCGrid.Children.Add(phaseCArrow);
                rootgrid.Children.Add(phaseCGrid);

                // An empty StackLayout is used only for its background color. Placed in the
                // one-unit column 2 across rows 0–3, it draws a vertical line inset by 10 at the
                // top and bottom.
                StackLayout verticalLine = new StackLayout();
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 2);
                Grid.SetRowSpan(verticalLine, 4);
                verticalLine.Margin = new Thickness(0.0, 10.0, 0.0, 10.0);
                verticalLine.BackgroundColor = new Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1.0);
                rootgrid.Children.Add(verticalLine);

                // This StackLayout fills the one-unit row 4 across all three columns, drawing a
                // bottom divider in the same color as the vertical line.
                StackLayout horizontalLine = new StackLayout();
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                Grid.SetColumnSpan(horizontalLine, 3);
                horizontalLine.BackgroundColor = new Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1.0);
                rootgrid.Children.Add(horizontalLine);
                return rootgrid;
            }
        }
    }
}
