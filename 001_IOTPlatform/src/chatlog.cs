/*
 * Builds in code the view for one list or grid item. A 120-high grid stacks a name label, an
 * image, a bold green value label and a time label in one column, with thin grey lines on the
 * right and bottom as separators. A tap anywhere on the item calls the page's text_Click handler.
 * The nested ju only holds a page reference and an object array.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me.ShuiFei {
	public partial class ChumoPingPLCPage : global::Xamarin.Forms.ContentPage {
		private sealed partial class jt {

			/// <summary>
			/// Each call makes a new grid and new children, so items share no views. The bindings
			/// read Name, Image, FullValue and UpdateTime from each item's BindingContext.
			/// </summary>
			internal object LoadDataTemplate(){
				var grid = new Grid {
					RowSpacing = 0,
					ColumnSpacing = 0,
					HeightRequest = 120
				};
				// With RowSpacing 0, the three star rows split what is left: 120 minus 20 for the
				// image row minus 1 for the line row leaves 99, so about 33 each.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				// Column 1 is one unit wide and holds only the vertical separator.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// The recognizer is on the grid itself, so a tap on any child fires the handler.
				tap.Tapped += root.text_Click;
				grid.GestureRecognizers.Add(tap);

				var nameLabel = new Label {
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black
				};
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel);

				var image = new Image();
				Grid.SetRow(image, 1);
				Grid.SetColumn(image, 0);
				image.SetBinding(Image.SourceProperty, "Image");
				grid.Children.Add(image);

				var valueLabel = new Label {
					TextColor = Color.FromHex("#32AC38"),
					FontAttributes = FontAttributes.Bold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetRow(valueLabel, 2);
				Grid.SetColumn(valueLabel, 0);
				valueLabel.SetBinding(Label.TextProperty, "FullValue");
				grid.Children.Add(valueLabel);

				var timeLabel = new Label {
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(timeLabel, 3);
				Grid.SetColumn(timeLabel, 0);
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel);

				// It spans rows 0–3 of the one-unit column, and its 10-unit top and bottom margins
				// keep it off the item's edges.
				var verticalLine = new StackLayout {
					Margin = new Thickness(0, 10, 0, 10),
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				Grid.SetRow(verticalLine, 0);
				Grid.SetColumn(verticalLine, 1);
				Grid.SetRowSpan(verticalLine, 4);
				grid.Children.Add(verticalLine);

				// It spans both columns in the one-unit last row to form the bottom divider.
				var horizontalLine = new StackLayout {
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				Grid.SetRow(horizontalLine, 4);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 2);
				grid.Children.Add(horizontalLine);

				return grid;
			}
		}

		private sealed partial class ju {
			/// <summary>
			/// The constructor sets nothing, so parentValues and root stay null until assigned
			/// elsewhere.
			/// </summary>
			public ju ()
			{
			}

			internal object[] parentValues;
			internal ChumoPingPLCPage root;
		}
	}
}
