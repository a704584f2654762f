/*
 * Builds, entirely in code, the template for one row of a list: a ViewCell whose two-row,
 * three-column grid shows a device image with an online dot on the left, the name, code and first
 * point value in the middle, and the update time, second point and power and signal readings on
 * the right. No value is set directly; every text, image and visibility comes from a binding by
 * property name against the cell's BindingContext, so those names must match properties on the
 * bound item. Nested grids and one AbsoluteLayout place the pieces.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
	public partial class DeviceControlPage : global::Xamarin.Forms.ContentPage
	{

		private sealed partial class ane
		{
			/// <summary>
			/// Each call builds a fresh ViewCell and element tree, so no view is shared between
			/// rows; the result is returned as object.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell();

				// Thickness(10.0, 10.0) pads 10 on the left and right and 10 on top and bottom, so
				// the fixed rows of 30 and 50 give a cell 100 units high.
				var grid = new Grid
				{
					Padding = new Thickness(10.0, 10.0),
					ColumnSpacing = 0.0,
					RowSpacing = 0.0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
				// The first column is fixed at 48 and the rest is split 1.2 to 1; for a 400-wide
				// cell, 400 minus 20 padding minus 48 leaves 332, so about 181 goes to the middle
				// column and 151 to the right one.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var imageLayout = new AbsoluteLayout();
				Grid.SetRow(imageLayout, 0);
				Grid.SetColumn(imageLayout, 0);
				// Spanning both rows lets the image area use the full 80-unit height beside the
				// text.
				Grid.SetRowSpan(imageLayout, 2);

				var image = new Image
				{
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.StartAndExpand
				};
				// Proportional bounds of (0, 0, 1, 1) with flags All make the image fill the whole
				// AbsoluteLayout.
				AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0.0, 0.0, 1.0, 1.0));
				AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
				image.SetBinding(Image.SourceProperty, "DevImage");
				imageLayout.Children.Add(image);

				var onlineDot = new BoxView
				{
					Color = Color.FromRgb(118, 238, 0),
					WidthRequest = 10.0,
					HeightRequest = 10.0,
					CornerRadius = new CornerRadius(5),
					VerticalOptions = LayoutOptions.Center
				};
				// With flags None these bounds are absolute units, placing a 10 by 10 dot at x 39
				// over the image's top edge; the corner radius of 5 makes it round.
				AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39.0, 0.0, 10.0, 10.0));
				AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
				// The dot appears only while the bound IsOnline value is true.
				onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
				imageLayout.Children.Add(onlineDot);
				grid.Children.Add(imageLayout);

				var label = new Label
				{
					IsEnabled = false,
					FontSize = 15,
					TextColor = Color.Black,
					Margin = new Thickness(10.0, 0.0),
					LineBreakMode = LineBreakMode.TailTruncation
				};
				Grid.SetRow(label, 0);
				Grid.SetColumn(label, 1);
				label.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(label);

				// This inner grid fills the lower middle cell: a 20-high row for the code and the
				// remaining 30 for the first point's name and value.
				var day = new Grid { Margin = new Thickness(10.0, 0.0) };
				Grid.SetRow(day, 1);
				Grid.SetColumn(day, 1);
				day.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				day.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				day.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var codeLabel = new Label
				{
					FontSize = 13,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				Grid.SetRow(codeLabel, 0);
				Grid.SetColumn(codeLabel, 0);
				codeLabel.SetBinding(Label.TextProperty, "Code");
				day.Children.Add(codeLabel);

				// Despite the name, this is a layout grid with two equal columns, name on the left
				// and value on the right.
				var btn = new Grid();
				Grid.SetRow(btn, 1);
				Grid.SetColumn(btn, 0);
				btn.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var pointNameLabel = new Label
				{
					TextColor = Color.Black,
					LineBreakMode = LineBreakMode.TailTruncation,
					HorizontalOptions = LayoutOptions.Start,
					FontSize = 15
				};
				Grid.SetRow(pointNameLabel, 0);
				Grid.SetColumn(pointNameLabel, 0);
				pointNameLabel.SetBinding(Label.TextProperty, "PointName");
				btn.Children.Add(pointNameLabel);

				var fullValueLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.FromRgb(35, 172, 56),
					FontSize = 16,
					Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
				};
				Grid.SetRow(fullValueLabel, 0);
				Grid.SetColumn(fullValueLabel, 1);
				Grid.SetColumnSpan(fullValueLabel, 1);
				fullValueLabel.SetBinding(Label.TextProperty, "FullValue");
				btn.Children.Add(fullValueLabel);
				day.Children.Add(btn);
				grid.Children.Add(day);

				// The right column mirrors the middle one: update time in a 20-high row, second
				// point name and value below.
				var timeGrid = new Grid();
				Grid.SetRow(timeGrid, 1);
				Grid.SetColumn(timeGrid, 2);
				timeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var updateTimeLabel = new Label
				{
					FontSize = 13,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(updateTimeLabel, 0);
				Grid.SetColumn(updateTimeLabel, 0);
				updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				timeGrid.Children.Add(updateTimeLabel);

				var secondPointGrid = new Grid();
				Grid.SetRow(secondPointGrid, 1);
				Grid.SetColumn(secondPointGrid, 0);
				secondPointGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				secondPointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				secondPointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var pointName2Label = new Label
				{
					TextColor = Color.Black,
					HorizontalOptions = LayoutOptions.End,
					FontSize = 15,
					Margin = new Thickness(0.0, 0.0, 0.0, 0.0)
				};
				Grid.SetRow(pointName2Label, 0);
				Grid.SetColumn(pointName2Label, 0);
				pointName2Label.SetBinding(Label.TextProperty, "PointName2");
				secondPointGrid.Children.Add(pointName2Label);

				var fullValue2Label = new Label
				{
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.FromRgb(35, 172, 56),
					HorizontalOptions = LayoutOptions.Center,
					FontSize = 16
				};
				Grid.SetRow(fullValue2Label, 0);
				Grid.SetColumn(fullValue2Label, 1);
				Grid.SetColumnSpan(fullValue2Label, 1);
				fullValue2Label.SetBinding(Label.TextProperty, "FullValue2");
				secondPointGrid.Children.Add(fullValue2Label);
				timeGrid.Children.Add(secondPointGrid);
				grid.Children.Add(timeGrid);

				// All four status children share this grid's single cell and overlap; only their
				// margins, scales and alignments separate the power icon, power text, signal icon
				// and signal text.
				var statusGrid = new Grid { Margin = new Thickness(45.0, 0.0, 0.0, 0.0) };
				Grid.SetRow(statusGrid, 0);
				Grid.SetColumn(statusGrid, 2);
				statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				// Scale shrinks the drawn image to 40 percent without shrinking the space layout
				// gives it, which is why a negative left margin is used to pull it left.
				var powerImage = new Image
				{
					Scale = 0.4,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Margin = new Thickness(-15.0, 0.0, 0.0, 0.0)
				};
				Grid.SetRow(powerImage, 0);
				Grid.SetColumn(powerImage, 0);
				powerImage.SetBinding(Image.SourceProperty, "PowerString");
				statusGrid.Children.Add(powerImage);

				var powerLabel = new Label
				{
					FontSize = 12,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(30.0, 0.0, 0.0, 0.0)
				};
				// No row is set, so the label uses the default row 0, the only row this grid has.
				Grid.SetColumn(powerLabel, 0);
				powerLabel.SetBinding(Label.TextProperty, "PowerTest");
				statusGrid.Children.Add(powerLabel);

				var signalImage = new Image
				{
					Scale = 0.6,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(30.0, 0.0, 0.0, 0.0)
				};
				Grid.SetRow(signalImage, 0);
				Grid.SetColumn(signalImage, 0);
				signalImage.SetBinding(Image.SourceProperty, "SignalString");
				statusGrid.Children.Add(signalImage);

				var signalLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 13,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					Margin = new Thickness(0.0, 0.0, 10.0, 0.0)
				};
				// Like the power label, this relies on the default row 0; End alignment with a
				// right margin of 10 keeps it at the cell's right edge.
				Grid.SetColumn(signalLabel, 0);
				signalLabel.SetBinding(Label.TextProperty, "SignalTest");
				statusGrid.Children.Add(signalLabel);
				grid.Children.Add(statusGrid);

				// The outer grid becomes the cell's content.
				viewCell.View = grid;
				return viewCell;
			}
		}
	}
}
