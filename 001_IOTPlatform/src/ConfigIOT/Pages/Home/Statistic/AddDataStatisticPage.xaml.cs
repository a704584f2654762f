/*
 * Builds two list-view row templates in code. One is a device row with a check box and labels for
 * device name, device code and name; the other is a row with a single name label. The label text
 * binds by property name to each cell's binding context, so the bound item must expose those
 * properties. The check box state is not bound to the item.
 */
using IOTPlatform.Models;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
	public partial class AddDataStatisticPage : ContentPage
	{
		private static ViewCell CreateDeviceCell()
		{
			var grid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			// Two equal-height star rows stack the device name over the device code, and a fixed
			// 40-unit first column holds the check box. The two star columns split the remaining
			// width evenly.
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var checkBox = new CheckBox
			{
				IsChecked = false,
				Color = Color.FromHex("#32AC38")
			};
			// Only Android and iOS are matched. Other platforms keep the default scale of 1.
			if (Device.RuntimePlatform == Device.Android)
			{
				checkBox.Scale = 1;
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				checkBox.Scale = 1.2;
			}
			Grid.SetRow(checkBox, 0);
			Grid.SetColumn(checkBox, 0);
			// Spanning both rows gives the check box the full cell height beside the two stacked
			// labels.
			Grid.SetRowSpan(checkBox, 2);
			grid.Children.Add(checkBox);

			var deviceNameLabel = new Label
			{
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};
			deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
			Grid.SetRow(deviceNameLabel, 0);
			Grid.SetColumn(deviceNameLabel, 1);
			grid.Children.Add(deviceNameLabel);

			var deviceComCodeLabel = new Label
			{
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};
			deviceComCodeLabel.SetBinding(Label.TextProperty, "DeviceComCode");
			Grid.SetRow(deviceComCodeLabel, 1);
			Grid.SetColumn(deviceComCodeLabel, 1);
			grid.Children.Add(deviceComCodeLabel);

			var nameLabel = new Label
			{
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 2);
			// Name sits in the third column across both rows, so it lines up with the whole
			// name-and-code pair.
			Grid.SetRowSpan(nameLabel, 2);
			grid.Children.Add(nameLabel);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// A one-label cell that centers the bound Name horizontally.
		/// </summary>
		private static ViewCell CreateNameCell()
		{
			var nameLabel = new Label
			{
				StyleId = "lbl_name",
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");

			return new ViewCell { View = nameLabel };
		}
	}
}
