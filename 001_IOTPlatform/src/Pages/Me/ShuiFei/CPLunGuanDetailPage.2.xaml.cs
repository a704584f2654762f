/*
 * Builds the row shown for each equipment item in a list. The row is a single 50-unit grid row
 * with the item's name, its open duration and a trailing arrow. A start date and a read-only
 * validity switch are laid out in the same column but start hidden. All values come from bindings
 * on the row's binding context: BgColor, Name, StartDate, OpenSpan and IsEnabled. The method only
 * creates controls, and each call returns a new cell.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me.ShuiFei
{

	/// <summary>
	/// 集控轮管详情
	/// </summary>
	public partial class CPLunGuanDetailPage
	{
		/// <summary>
		/// 创建设备列表单元格
		/// </summary>
		private static ViewCell LoadEquipCellTemplate()
		{
			var cell = new ViewCell();

			var grid = new Grid
			{
				Padding = new Thickness(0, 0),
				VerticalOptions = LayoutOptions.Center,
				RowSpacing = 0
			};
			// The row background follows each item's BgColor, so individual rows can be coloured
			// differently.
			grid.SetBinding(VisualElement.BackgroundColorProperty, "BgColor");
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			// The two star columns split what remains after the fixed 20-unit arrow column
			// equally; in a 360-wide row each gets 170.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

			//名称
			var nameLabel = new Label
			{
				MaxLines = 1,
				IsEnabled = false
			};
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 0);
			nameLabel.SetBinding(Label.TextProperty, "Name");
			nameLabel.FontSize = 14;
			nameLabel.TextColor = Color.Black;
			nameLabel.VerticalTextAlignment = TextAlignment.Center;
			nameLabel.Padding = new Thickness(0, 0, 10, 0);
			grid.Children.Add(nameLabel);

			//开始时间
			var startDateLabel = new Label
			{
				MaxLines = 1
			};
			Grid.SetRow(startDateLabel, 0);
			Grid.SetColumn(startDateLabel, 1);
			startDateLabel.SetBinding(Label.TextProperty, "StartDate");
			startDateLabel.FontSize = 14;
			startDateLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
			startDateLabel.TextColor = Color.Black;
			startDateLabel.VerticalTextAlignment = TextAlignment.Center;
			startDateLabel.Padding = new Thickness(50, 0, 0, 0);
			// Starts hidden, so column 1 shows the open span. Start date, open span and the
			// validity layout all sit in column 1 and would overlap if more than one were made
			// visible.
			startDateLabel.IsVisible = false;
			grid.Children.Add(startDateLabel);

			//持续时间
			var openSpanLabel = new Label
			{
				TextColor = Color.Black
			};
			Grid.SetRow(openSpanLabel, 0);
			Grid.SetColumn(openSpanLabel, 1);
			openSpanLabel.SetBinding(Label.TextProperty, "OpenSpan");
			openSpanLabel.FontSize = 14;
			openSpanLabel.VerticalTextAlignment = TextAlignment.Center;
			openSpanLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
			// The 50-unit left margin keeps the duration text clear of a long name in the
			// neighbouring column.
			openSpanLabel.Margin = new Thickness(50, 0, 0, 0);
			grid.Children.Add(openSpanLabel);

			//箭头
			var arrowImage = new Image
			{
				IsEnabled = false,
				Source = ImageSource.FromFile("arrows.png"),
				Scale = 1.2,
				WidthRequest = 12,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 0, 10, 0)
			};
			Grid.SetRow(arrowImage, 0);
			Grid.SetColumn(arrowImage, 2);
			Grid.SetRowSpan(arrowImage, 2);
			grid.Children.Add(arrowImage);

			//有效性开关
			var stateLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				IsVisible = false
			};
			Grid.SetRow(stateLayout, 0);
			Grid.SetColumn(stateLayout, 1);

			var validLabel = new Label
			{
				TextColor = Color.Black,
				Text = "有效性",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0, 0, 0, 0)
			};
			stateLayout.Children.Add(validLabel);

			var switchLayout = new AbsoluteLayout
			{
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(switchLayout, 1);
			Grid.SetRow(switchLayout, 1);

			var stateSwitch = new Switch();
			// The switch mirrors the item's IsEnabled value.
			stateSwitch.SetBinding(Switch.IsToggledProperty, "IsEnabled");
			// Disabling the switch keeps it display-only, so tapping the row cannot toggle it.
			stateSwitch.IsEnabled = false;
			stateSwitch.HorizontalOptions = LayoutOptions.EndAndExpand;
			stateSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
			stateSwitch.ThumbColor = Color.FromRgb(176, 196, 222);
			stateSwitch.OnColor = Color.FromRgb(35, 172, 56);
			// Enlarges the switch per platform: 1.3 on Android, 1.2 on iOS and unchanged
			// elsewhere.
			stateSwitch.Scale = Device.RuntimePlatform == Device.Android ? 1.3
				: Device.RuntimePlatform == Device.iOS ? 1.2
				: 1.0;
			stateSwitch.Margin = new Thickness(0, 8, 10, 8);
			switchLayout.Children.Add(stateSwitch);

			var busyIndicator = new ActivityIndicator
			{
				BackgroundColor = new Color(0, 0, 0, 0),
				Margin = new Thickness(30, 0, 0, 0),
				Color = Color.FromRgb(35, 172, 56)
			};
			// With the All flag the bounds are proportional, giving full width and height anchored
			// at the bottom-right. The transparent indicator therefore covers the whole switch
			// area, drawn over the switch added before it.
			AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(1, 1, 1, 1));
			AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.All);
			switchLayout.Children.Add(busyIndicator);

			stateLayout.Children.Add(switchLayout);
			grid.Children.Add(stateLayout);

			// The grid becomes the cell's only content.
			cell.View = grid;
			return cell;
		}
	}
}
