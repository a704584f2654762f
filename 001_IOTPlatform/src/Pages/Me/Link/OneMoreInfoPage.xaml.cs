/*
 * Builds the row template for a list of device points: each row binds a device name and a point
 * name from its item and has an image button wired to a removal handler.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
	public partial class OneMoreInfoPage : ContentPage
	{
		private DataTemplate CreatePointItemTemplate ()
		{
			// The factory runs once for each row created, so every row gets its own grid, labels
			// and click subscription.
			return new DataTemplate (() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = new Thickness (10, 0, 10, 0)
				};
				// The two star columns split the width left after the fixed 50-unit button column
				// equally. For example, a 320-wide row less 20 padding leaves 250, so 125 each.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50) });

				var deviceLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				// Paths are resolved against each row's binding context at runtime.
				deviceLabel.SetBinding (Label.TextProperty, "DeviceName");
				Grid.SetColumn (deviceLabel, 0);
				grid.Children.Add (deviceLabel);

				var pointLabel = new Label
				{
					MaxLines = 1,
					HorizontalTextAlignment = TextAlignment.Start,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				pointLabel.SetBinding (Label.TextProperty, "PointName");
				Grid.SetColumn (pointLabel, 1);
				grid.Children.Add (pointLabel);

				var removeButton = new ImageButton
				{
					HeightRequest = 25,
					Aspect = Aspect.AspectFit,
					Source = "jianhao.png",
					Scale = 1,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = new Color (0, 0, 0, 0)
				};
				// Every row's button subscribes to this same handler.
				removeButton.Clicked += RemovePoin_Tapped;
				Grid.SetColumn (removeButton, 2);
				grid.Children.Add (removeButton);

				return new ViewCell { View = grid };
			});
		}
	}
}
