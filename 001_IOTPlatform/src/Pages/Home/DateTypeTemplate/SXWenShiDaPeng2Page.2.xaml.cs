/*
 * Builds a list cell in code, with a tap on any part of it routed to root's text_Click. The cell
 * is a grid: a name bound to "Name", a fixed state icon with green bold state text, an update time
 * bound to "UpdateTime", and thin gray dividers on the right and bottom.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.DataTypeTemplate {
	public partial class SXWenShiDaPeng2Page : Xamarin.Forms.ContentPage {
		private sealed partial class agn {
			internal object LoadDataTemplate()
			{
				// With zero spacing, the fixed rows take 21 of the 100 height. Each of the three
				// star rows gets a third of the remaining 79, about 26.3.
				var grid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d, HeightRequest = 100d };
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The one-unit row here and the one-unit column below hold only the divider lines.
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

				// Each call makes its own recognizer, and it is attached to the grid rather than a
				// child, so tapping anywhere in the cell fires text_Click.
				var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tapGestureRecognizer.Tapped += root.text_Click;
				grid.GestureRecognizers.Add(tapGestureRecognizer);

				var nameLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, "Name");
				nameLabel.TextColor = Color.Black;
				grid.Children.Add(nameLabel);

				// This image and the state text below are constants rather than bindings, so every
				// item shows the same state.
				var stateImage = new Image { Source = "bz_auto_open.png" };
				Grid.SetRow(stateImage, 1);
				Grid.SetColumn(stateImage, 0);
				grid.Children.Add(stateImage);

				var stateLabel = new Label
				{
					Text = "开到位",
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.FromRgb(50, 172, 56),
					FontAttributes = FontAttributes.Bold,
					FontSize = 14d
				};
				Grid.SetRow(stateLabel, 2);
				Grid.SetColumn(stateLabel, 0);
				grid.Children.Add(stateLabel);

				var timeLabel = new Label();
				Grid.SetRow(timeLabel, 3);
				Grid.SetColumn(timeLabel, 0);
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				timeLabel.FontSize = 12d;
				timeLabel.HorizontalTextAlignment = TextAlignment.Center;
				grid.Children.Add(timeLabel);

				// Spans the four content rows in the one-unit column, inset 10 at top and bottom.
				var verticalLine = new StackLayout
				{
					Margin = new Thickness(0d, 10d, 0d, 10d),
					BackgroundColor = Color.FromRgb(234, 235, 235)
				};
				Grid.SetRow(verticalLine, 0);
				Grid.SetColumn(verticalLine, 1);
				Grid.SetRowSpan(verticalLine, 4);
				grid.Children.Add(verticalLine);

				// Spans both columns in the one-unit bottom row, forming a full-width divider.
				var horizontalLine = new StackLayout { BackgroundColor = Color.FromRgb(234, 235, 235) };
				Grid.SetRow(horizontalLine, 4);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 2);
				grid.Children.Add(horizontalLine);

				return grid;
			}
		}
		private sealed partial class ago {
			internal object[] parentValues;
			internal SXWenShiDaPeng2Page root;
			public ago() {
			}
		}
	}
}
