/*
 * Builds in code the cell layout for one plant item. Each cell is a 100-unit-high grid whose
 * labels and image bind to the item's Name, Image, BooleanLamp, ValueColor and UpdateTime. Thin
 * grey lines divide the cells, and one tap anywhere on a cell goes to the page's text_Click. The
 * factory lambda runs once per cell, so each cell gets its own grid and tap recognizer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlantConditionPage : ContentPage {
		private DataTemplate CreatePlantItemTemplate() {
			return new DataTemplate(() => {
				var grid = new Grid {
					RowSpacing = 0,
					ColumnSpacing = 0,
					HeightRequest = 100
				};
				// Rows are name, a 20-unit image, value, time and a 1-unit bottom divider. The
				// three star rows split what remains equally: 100 - 21 = 79, so about 26.3 each.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				// The 1-unit second column holds only the vertical divider.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += text_Click;
				grid.GestureRecognizers.Add(tap);

				var nameLabel = new Label {
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel, 0, 0);

				var image = new Image();
				image.SetBinding(Image.SourceProperty, "Image");
				grid.Children.Add(image, 0, 1);

				var valueLabel = new Label {
					FontAttributes = FontAttributes.Bold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center
				};
				valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
				// The colour is bound next to the text, so each item sets its own value colour.
				valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
				grid.Children.Add(valueLabel, 0, 2);

				var timeLabel = new Label {
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center
				};
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel, 0, 3);

				var verticalLine = new StackLayout {
					Margin = new Thickness(0, 10, 0, 10),
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				// Spans rows 0–3 only, inset 10 at top and bottom, so it stops above the bottom
				// divider row.
				Grid.SetRow(verticalLine, 0);
				Grid.SetColumn(verticalLine, 1);
				Grid.SetRowSpan(verticalLine, 4);
				grid.Children.Add(verticalLine);

				var horizontalLine = new StackLayout {
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				// Fills the 1-unit row 4 across both columns.
				Grid.SetRow(horizontalLine, 4);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 2);
				grid.Children.Add(horizontalLine);

				return grid;
			});
		}
	}
}
