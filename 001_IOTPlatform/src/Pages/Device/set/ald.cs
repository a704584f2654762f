/*
 * Builds a ViewCell showing one record as a white card: a name header, a thin separator line and
 * four title/value rows. Its labels bind to the Name, StartTime, EndTime, Span and Flow properties
 * of whatever binding context the cell receives. PlaceInRow, CreateValueLabel and CreateInfoRow
 * are stateless helpers called by LoadDataTemplate to position and build each row.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.@set
{
	public partial class SFJDataStatisticPage : ContentPage, global::IOTPlatform.Services.IDataUpdatable
	{
		private sealed partial class ald
		{
			internal object LoadDataTemplate()
			{
				// RowSpacing 0 keeps the height arithmetic exact: 180 minus the 50 header and 1
				// separator leaves 129, which the four star rows split evenly to about 32.25 each.
				var grid = new Grid
				{
					Margin = new Thickness(0, 0, 0, 8),
					HeightRequest = 180,
					BackgroundColor = Color.White,
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// Two equal columns are defined, but every child goes through PlaceInRow and spans
				// both, so each row uses the full width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var nameLabel = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					Padding = new Thickness(10, 0, 0, 0),
					FontSize = 14,
					TextColor = Color.Black
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				PlaceInRow(nameLabel, 0);
				grid.Children.Add(nameLabel);

				// An empty StackLayout acts as a line: its background fills the 1-unit row, inset
				// 10 on the left to match the text padding.
				var separator = new StackLayout
				{
					Margin = new Thickness(10, 0, 0, 0),
					BackgroundColor = Color.FromRgb(234, 235, 235)
				};
				PlaceInRow(separator, 1);
				grid.Children.Add(separator);

				var startTimeLabel = CreateValueLabel();
				startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
				grid.Children.Add(CreateInfoRow(2, "开始时间", startTimeLabel));

				var endTimeLabel = CreateValueLabel();
				endTimeLabel.SetBinding(Label.TextProperty, "EndTime");
				grid.Children.Add(CreateInfoRow(3, "结束时间", endTimeLabel));

				// Two spans keep the bound number and a fixed unit suffix in one label.
				var durationSpan = new Span();
				durationSpan.SetBinding(Span.TextProperty, "Span");
				var durationText = new FormattedString();
				durationText.Spans.Add(durationSpan);
				durationText.Spans.Add(new Span { Text = "(秒)" });
				var durationLabel = CreateValueLabel();
				durationLabel.FormattedText = durationText;
				grid.Children.Add(CreateInfoRow(4, "灌溉时长", durationLabel));

				var flowSpan = new Span();
				// F1 keeps one decimal place, so a Flow of 12.345 shows as "12.3" before the unit
				// span.
				flowSpan.SetBinding(Span.TextProperty, new Binding("Flow", stringFormat: "{0:F1}"));
				var flowText = new FormattedString();
				flowText.Spans.Add(flowSpan);
				flowText.Spans.Add(new Span { Text = "(m³)" });
				var flowLabel = CreateValueLabel();
				flowLabel.FormattedText = flowText;
				grid.Children.Add(CreateInfoRow(5, "灌溉量", flowLabel));

				return new ViewCell { View = grid };
			}

			private static void PlaceInRow(View view, int row)
			{
				Grid.SetRow(view, row);
				Grid.SetColumn(view, 0);
				Grid.SetColumnSpan(view, 2);
			}

			private static Label CreateValueLabel()
			{
				// EndAndExpand pushes the value to the right end of its horizontal row, while the
				// title stays at the left.
				return new Label
				{
					TextColor = Color.Black,
					FontSize = 14,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
			}

			private static StackLayout CreateInfoRow(int row, string title, Label valueLabel)
			{
				var rowLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(10, 0, 10, 0)
				};
				PlaceInRow(rowLayout, row);
				rowLayout.Children.Add(new Label
				{
					Text = title,
					FontSize = 14,
					VerticalOptions = LayoutOptions.Center
				});
				rowLayout.Children.Add(valueLabel);
				return rowLayout;
			}
		}
	}
}
