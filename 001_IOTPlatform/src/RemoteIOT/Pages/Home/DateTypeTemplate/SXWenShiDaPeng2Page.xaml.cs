/*
 * Builds one tappable status cell as a Grid. Its name and update-time labels are bound to the data
 * the cell inherits, while the status image and caption stay fixed. Thin views in the 1-unit
 * column and row draw the cell's right and bottom edges, and a tap anywhere on the cell goes to
 * text_Click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("Pages\\Home\\DateTypeTemplate\\SXWenShiDaPeng2Page.xaml")]
	public partial class SXWenShiDaPeng2Page : ContentPage
	{
		private View CreateStatusItemView()
		{
			var grid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				HeightRequest = 100
			};
			// With HeightRequest 100 and zero spacing, the 20-unit and 1-unit rows leave 79 units
			// for the three star rows, about 26.3 each.
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			// The 1-unit column holds only the vertical divider, so all content stays in column 0.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

			var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			// The recognizer is attached to the whole grid, so taps on the labels and image also
			// raise text_Click.
			tap.Tapped += text_Click;
			grid.GestureRecognizers.Add(tap);

			var nameLabel = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black
			};
			// No source is set here, so the "Name" path is read from whatever BindingContext the
			// cell inherits.
			nameLabel.SetBinding(Label.TextProperty, "Name");
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 0);
			grid.Children.Add(nameLabel);

			// The image and caption are not bound, so every cell shows the same image and caption
			// whatever its data.
			var stateImage = new Image { Source = "bz_stop_handle.png" };
			Grid.SetRow(stateImage, 1);
			Grid.SetColumn(stateImage, 0);
			grid.Children.Add(stateImage);

			var stateLabel = new Label
			{
				Text = "关到位",
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.Red,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};
			Grid.SetRow(stateLabel, 2);
			Grid.SetColumn(stateLabel, 0);
			grid.Children.Add(stateLabel);

			var timeLabel = new Label
			{
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center
			};
			timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
			Grid.SetRow(timeLabel, 3);
			Grid.SetColumn(timeLabel, 0);
			grid.Children.Add(timeLabel);

			var verticalDivider = new StackLayout
			{
				Margin = new Thickness(0, 10, 0, 10),
				BackgroundColor = Color.FromRgb(234, 235, 235)
			};
			Grid.SetRow(verticalDivider, 0);
			Grid.SetColumn(verticalDivider, 1);
			// Spanning rows 0 to 3 with 10-unit top and bottom margins keeps this line out of the
			// bottom divider row and short of the cell's edges.
			Grid.SetRowSpan(verticalDivider, 4);
			grid.Children.Add(verticalDivider);

			var bottomDivider = new StackLayout
			{
				BackgroundColor = Color.FromRgb(234, 235, 235)
			};
			Grid.SetRow(bottomDivider, 4);
			Grid.SetColumn(bottomDivider, 0);
			// Spanning both columns makes the bottom line also run under the vertical divider's
			// column.
			Grid.SetColumnSpan(bottomDivider, 2);
			grid.Children.Add(bottomDivider);

			return grid;
		}
	}
}
