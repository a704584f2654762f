/*
 * Builds in code the list-cell data templates for the add-trigger page, one row per bound item.
 * The first template lays out a two-row, three-column grid: a checkbox spanning both rows on the
 * left wired to the page's check handler, device name above com code in the middle, and Name
 * spanning both rows on the right. The second template is a single centered label bound to Name
 * and registered in its own name scope. Each call returns a new ViewCell, so rows never share
 * controls.
 */
#pragma warning disable CS1591
namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
	public partial class AddSFJTriggerPage : global::Xamarin.Forms.ContentPage
	{
		private
		sealed partial class aqb
		{
			/// <summary>
			/// Bindings here set no Source, so they resolve against the cell's BindingContext,
			/// which is the list item the row shows.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var cell = new global::Xamarin.Forms.ViewCell();
				var grid = new global::Xamarin.Forms.Grid();
				grid.ColumnSpacing = 0d;
				grid.RowSpacing = 0d;
				// Two star rows split the cell height equally between the device name and com code
				// lines.
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
				grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
				// Column 0 is a fixed 40 units for the checkbox; the two star columns split the
				// remaining width evenly.
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(40) });
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });

				var checkBox = new global::Xamarin.Forms.CheckBox();
				global::Xamarin.Forms.Grid.SetRow(checkBox, 0);
				global::Xamarin.Forms.Grid.SetColumn(checkBox, 0);
				// Spanning both rows centers the checkbox vertically beside the two stacked
				// labels.
				global::Xamarin.Forms.Grid.SetRowSpan(checkBox, 2);
				checkBox.IsChecked = false;
				// The checkbox is scaled to 1.2 on iOS only; other platforms keep 1.
				checkBox.Scale = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS ? 1.2 : 1d;
				// Color takes red, green, blue and alpha fractions in the 0 to 1 range; alpha 1.0
				// is fully opaque.
				checkBox.Color = new global::Xamarin.Forms.Color(0.19607843458652496, 0.6745098233222961, 0.21960784494876862, 1.0);
				// Every row's checkbox calls the same page handler, which can tell rows apart
				// through the sender's BindingContext.
				checkBox.CheckedChanged += root.Point_CheckBox_CheckedChanged;
				grid.Children.Add(checkBox);

				var deviceNameLabel = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Grid.SetRow(deviceNameLabel, 0);
				global::Xamarin.Forms.Grid.SetColumn(deviceNameLabel, 1);
				// A path naming no property on the item leaves the text empty instead of throwing.
				deviceNameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "DeviceName");
				deviceNameLabel.FontSize = 14d;
				deviceNameLabel.TextColor = global::Xamarin.Forms.Color.Black;
				deviceNameLabel.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Start;
				deviceNameLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
				grid.Children.Add(deviceNameLabel);

				var comCodeLabel = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Grid.SetRow(comCodeLabel, 1);
				global::Xamarin.Forms.Grid.SetColumn(comCodeLabel, 1);
				comCodeLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "DeviceComCode");
				comCodeLabel.FontSize = 14d;
				comCodeLabel.TextColor = global::Xamarin.Forms.Color.Black;
				comCodeLabel.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Start;
				comCodeLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
				grid.Children.Add(comCodeLabel);

				var nameLabel = new global::Xamarin.Forms.Label();
				global::Xamarin.Forms.Grid.SetRow(nameLabel, 0);
				global::Xamarin.Forms.Grid.SetColumn(nameLabel, 2);
				// Spanning both rows centers Name against the two labels on its left.
				global::Xamarin.Forms.Grid.SetRowSpan(nameLabel, 2);
				nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
				nameLabel.FontSize = 14d;
				nameLabel.TextColor = global::Xamarin.Forms.Color.Black;
				nameLabel.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
				nameLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
				grid.Children.Add(nameLabel);

				cell.View = grid;
				return cell;
			}
		}

		private
		sealed class aqc
		{
			internal object[] parentValues;
			internal AddSFJTriggerPage root;
			public aqc()
			{
			}
			internal object LoadDataTemplate()
			{
				var label = new global::Xamarin.Forms.Label();
				var cell = new global::Xamarin.Forms.ViewCell();
				// Giving each cell its own name scope keeps "lbl_name" unique per row, so many
				// rows can use the same name without clashing.
				var nameScope = new global::Xamarin.Forms.Internals.NameScope();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
				((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lbl_name", label);
				// StyleId takes the registered name only when nothing has set it already.
				if (label.StyleId == null)
					label.StyleId = "lbl_name";
				label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
				label.FontSize = 14d;
				label.TextColor = global::Xamarin.Forms.Color.Black;
				label.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
				label.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
				cell.View = label;
				return cell;
			}
		}
	}
}
