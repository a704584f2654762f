/*
 * Builds the display cell for each list item: a fixed-height grid whose labels and image bind to
 * the item's Name, Image, BooleanLamp, ValueColor and UpdateTime, with thin grey lines on the
 * right and bottom as dividers. A tap anywhere on the cell raises text_Click.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    public partial class PLC439Page : ContentPage
    {

		#region 加载数据

		/// <summary>
		/// 初始化
		/// </summary>
		/// <returns></returns>
		private DataTemplate LoadDataTemplate()
		{
			// The factory runs once for each cell it is used for, so each cell gets its own grid,
			// controls and tap recognizer. The bindings resolve against that cell's
			// BindingContext.
			return new DataTemplate(() =>
			{
				// The 20-unit image row and the 1-unit divider row are taken from the height of
				// 100 first. The three star rows split the rest evenly, about 26.3 units each.
				// Column 1 is only 1 unit wide and holds the vertical divider.
				Grid grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					HeightRequest = 100,
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1,GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(20)},
						new RowDefinition { Height = new GridLength(1,GridUnitType.Star)},
						new RowDefinition { Height = new GridLength(1,GridUnitType.Star)},
						new RowDefinition { Height = new GridLength(1)}
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star)},
						new ColumnDefinition { Width = new GridLength(1)}
					}
				};
				TapGestureRecognizer tapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
				tapGesture.Tapped += text_Click;
				grid.GestureRecognizers.Add(tapGesture);

				Label nameLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black,
				};
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 0);
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel);

				Image image = new Image();
				Grid.SetRow(image, 1);
				Grid.SetColumn(image, 0);
				image.SetBinding(Image.SourceProperty, "Image");
				grid.Children.Add(image);

				Label lampLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					FontAttributes = FontAttributes.Bold,
					FontSize = 14
				};
				Grid.SetRow(lampLabel, 2);
				Grid.SetColumn(lampLabel, 0);
				lampLabel.SetBinding(Label.TextProperty, "BooleanLamp");
				// The lamp text and its colour are bound separately, so the item's ValueColor sets
				// how the BooleanLamp text is drawn.
				lampLabel.SetBinding(Label.TextColorProperty, "ValueColor");
				grid.Children.Add(lampLabel);

				Label timeLabel = new Label
				{
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center,
				};
				Grid.SetRow(timeLabel, 3);
				Grid.SetColumn(timeLabel, 0);
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel);

				// The vertical margins of 10 keep the right divider short of the cell's top and
				// bottom edges.
				StackLayout verticalLine = new StackLayout
				{
					Margin = new Thickness(0, 10, 0, 10),
					BackgroundColor = Color.FromRgba(234, 235,235, 255),
				};
				Grid.SetRow(verticalLine, 0);
				Grid.SetColumn(verticalLine, 1);
				Grid.SetRowSpan(verticalLine, 4);
				grid.Children.Add(verticalLine);

				StackLayout horizontalLine = new StackLayout
				{
					BackgroundColor = Color.FromRgba(234, 235,235, 255),
				};
				// The last row spans both columns, so the bottom divider runs the full width under
				// the vertical line.
				Grid.SetRow(horizontalLine, 4);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 2);
				grid.Children.Add(horizontalLine);

				return grid;
			});
		}

		#endregion
	}
}
