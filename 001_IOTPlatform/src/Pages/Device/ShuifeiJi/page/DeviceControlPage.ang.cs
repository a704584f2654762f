/*
 * Builds in code one list-row template: a ViewCell whose content is laid out in a two-row,
 * three-column grid. On the left is a device image with a small online dot. To its right sit name,
 * value, point name, update time and code labels, plus power and signal icons with text. Every
 * view takes its content from a binding by property name, so each call produces a fresh view tree
 * that shows whatever BindingContext the list assigns to the cell.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
	public partial class DeviceControlPage : ContentPage
	{
		private sealed partial class ang
		{
			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();

				// Zero row and column spacing lets the columns abut, so the only gaps come from
				// the 10 horizontal and 8 vertical padding and from the children's own margins.
				var rootGrid = new Grid
				{
					Padding = new Thickness(10, 8),
					BackgroundColor = new Color(0, 0, 0, 0),
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				// Rows are fixed at 30 and 40 units, 70 in total. Column 0 is fixed at 48 for the
				// image, and the two star columns split the remaining width equally.
				rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
				rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
				rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var imageLayout = new AbsoluteLayout
				{
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(imageLayout, 0);
				Grid.SetColumn(imageLayout, 0);
				// Spanning both rows lets the centered image layout sit in the middle of the full
				// 70-unit height rather than only the top row.
				Grid.SetRowSpan(imageLayout, 2);

				var deviceImage = new Image
				{
					HeightRequest = 45,
					Aspect = Aspect.AspectFit
				};
				// Proportional bounds (0,0,1,1) with the All flag make the image fill the whole
				// absolute layout.
				AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
				AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
				deviceImage.SetBinding(Image.SourceProperty, new Binding("DevImage"));
				imageLayout.Children.Add(deviceImage);

				var onlineDot = new BoxView
				{
					Color = Color.FromRgb(118, 238, 0),
					WidthRequest = 10,
					HeightRequest = 10,
					CornerRadius = new CornerRadius(5),
					VerticalOptions = LayoutOptions.Center
				};
				// With flags set to None these bounds are absolute units: the dot is 10 by 10,
				// starting at x 39 on the top edge, near the image's right corner.
				AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
				AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
				// A corner radius of 5, half the 10-unit size, makes the box a circle, and the
				// binding shows it only while IsOnline is true.
				onlineDot.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOnline"));
				imageLayout.Children.Add(onlineDot);

				rootGrid.Children.Add(imageLayout);

				var nameLabel = new Label
				{
					FontSize = 15,
					TextColor = Color.Black,
					Margin = new Thickness(10, 0),
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = new Color(0, 0, 0, 0)
				};
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 1);
				nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
				rootGrid.Children.Add(nameLabel);

				var valueLabel = new Label
				{
					FontSize = 15,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.FromRgb(35, 172, 56),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// The value and point labels share row 0, column 2. The value is centered and the
				// point name is pushed to the end, so long text in either can overlap.
				Grid.SetRow(valueLabel, 0);
				Grid.SetColumn(valueLabel, 2);
				valueLabel.SetBinding(Label.TextProperty, new Binding("FullValue"));
				rootGrid.Children.Add(valueLabel);

				var pointLabel = new Label
				{
					FontSize = 15,
					VerticalOptions = LayoutOptions.Center,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(pointLabel, 0);
				Grid.SetColumn(pointLabel, 2);
				pointLabel.SetBinding(Label.TextProperty, new Binding("PointName"));
				rootGrid.Children.Add(pointLabel);

				var updateTimeLabel = new Label
				{
					FontSize = 13,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.EndAndExpand
				};
				Grid.SetRow(updateTimeLabel, 1);
				Grid.SetColumn(updateTimeLabel, 2);
				updateTimeLabel.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
				rootGrid.Children.Add(updateTimeLabel);

				// The -5 top margin pulls the code and status lines up toward the name row.
				var infoGrid = new Grid
				{
					Margin = new Thickness(10, -5, 0, 0),
					BackgroundColor = new Color(0, 0, 0, 0),
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				Grid.SetRow(infoGrid, 1);
				Grid.SetColumn(infoGrid, 1);
				infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var codeLabel = new Label
				{
					FontSize = 13,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					BackgroundColor = new Color(0, 0, 0, 0)
				};
				Grid.SetRow(codeLabel, 0);
				Grid.SetColumn(codeLabel, 0);
				codeLabel.SetBinding(Label.TextProperty, new Binding("Code"));
				infoGrid.Children.Add(codeLabel);

				var statusGrid = new Grid
				{
					BackgroundColor = new Color(0, 0, 0, 0)
				};
				Grid.SetRow(statusGrid, 1);
				Grid.SetColumn(statusGrid, 0);
				statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				// All four status views share statusGrid's single cell. Only their horizontal
				// options and margins separate them: the power icon starts at -8, the power text
				// at 30, and the signal icon and text are centered and offset by 20 in opposite
				// directions.
				var powerImage = new Image
				{
					Scale = 0.5,
					Margin = new Thickness(-8, 0, 0, 0),
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(powerImage, 0);
				Grid.SetColumn(powerImage, 0);
				powerImage.SetBinding(Image.SourceProperty, new Binding("PowerString"));
				statusGrid.Children.Add(powerImage);

				var powerLabel = new Label
				{
					FontSize = 12,
					TextColor = Color.Black,
					Margin = new Thickness(30, 0, 0, 0),
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				// No row is set here, so the label stays in row 0, the only row.
				Grid.SetColumn(powerLabel, 0);
				powerLabel.SetBinding(Label.TextProperty, new Binding("PowerTest"));
				statusGrid.Children.Add(powerLabel);

				var signalImage = new Image
				{
					Scale = 0.7,
					Margin = new Thickness(0, 0, 20, 0),
					HorizontalOptions = LayoutOptions.CenterAndExpand
				};
				Grid.SetRow(signalImage, 0);
				Grid.SetColumn(signalImage, 0);
				signalImage.SetBinding(Image.SourceProperty, new Binding("SignalString"));
				statusGrid.Children.Add(signalImage);

				var signalLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 12,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(20, 0, 0, 0)
				};
				Grid.SetColumn(signalLabel, 0);
				signalLabel.SetBinding(Label.TextProperty, new Binding("SignalTest"));
				statusGrid.Children.Add(signalLabel);

				// Nesting order: statusGrid goes into infoGrid's second row, and infoGrid goes
				// into the root grid's row 1, column 1.
				infoGrid.Children.Add(statusGrid);
				rootGrid.Children.Add(infoGrid);

				cell.View = rootGrid;
				return cell;
			}
		}
	}
}
