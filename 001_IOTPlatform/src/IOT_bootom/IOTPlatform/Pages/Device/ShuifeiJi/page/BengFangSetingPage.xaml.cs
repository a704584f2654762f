/*
 * Builds the row cells for a Xamarin.Forms list on this page. Each cell is a four-column grid that
 * binds Name and UpdateTime from the row's item and ends with an arrow image. The value cell adds
 * an editable Value entry whose focus goes to the page's Blue_PWD_Focused handler. The alarm cell
 * shows a fixed alarm icon instead.
 */
using IOTPlatform.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BengFangSetingPage : ContentPage
	{
		/// <summary>
		/// The bindings resolve against the cell's BindingContext, so row items need Name, Value
		/// and UpdateTime properties.
		/// </summary>
		private ViewCell CreateValueCell()
		{
			var grid = new Grid
			{
				Padding = new Thickness(10, 0),
				VerticalOptions = LayoutOptions.Center
			};
			// The two star columns split the width left after the fixed 140 and 10 columns. For
			// example, a 400-wide row minus 20 padding leaves (380 - 150) / 2 = 115 for each.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

			// No column is set, so the label stays in column 0.
			var nameLabel = new Label { TextColor = Color.Black };
			nameLabel.SetBinding(Label.TextProperty, "Name");
			grid.Children.Add(nameLabel);

			var valueEntry = new CustomEntry
			{
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				TextColor = Color.FromHex("#23AC38"),
				HorizontalTextAlignment = TextAlignment.Center
			};
			// Entry.Text binds two-way by default, so edits write back to the item's Value.
			valueEntry.SetBinding(Entry.TextProperty, "Value");
			// Each created cell adds its own subscription to this handler.
			valueEntry.Focused += Blue_PWD_Focused;
			var valueStack = new StackLayout();
			valueStack.Children.Add(valueEntry);
			Grid.SetColumn(valueStack, 1);
			grid.Children.Add(valueStack);

			var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
			timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
			Grid.SetColumn(timeLabel, 2);
			grid.Children.Add(timeLabel);

			var arrowImage = new Image
			{
				Source = "arrows.png",
				Aspect = Aspect.AspectFit,
				Scale = 1.2
			};
			Grid.SetColumn(arrowImage, 3);
			grid.Children.Add(arrowImage);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Uses the same column widths as CreateValueCell, so both row kinds line up, but without
		/// the vertical centering.
		/// </summary>
		private ViewCell CreateAlarmCell()
		{
			var grid = new Grid
			{
				Padding = new Thickness(10, 0)
			};
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

			var nameLabel = new Label { TextColor = Color.Black };
			nameLabel.SetBinding(Label.TextProperty, "Name");
			grid.Children.Add(nameLabel);

			var alarmImage = new Image
			{
				Source = "alarmset.png",
				Aspect = Aspect.AspectFit,
				Scale = 0.65
			};
			Grid.SetColumn(alarmImage, 1);
			grid.Children.Add(alarmImage);

			var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
			timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
			Grid.SetColumn(timeLabel, 2);
			grid.Children.Add(timeLabel);

			var arrowImage = new Image
			{
				Source = "arrows.png",
				Aspect = Aspect.AspectFit,
				Scale = 1.2
			};
			Grid.SetColumn(arrowImage, 3);
			grid.Children.Add(arrowImage);

			return new ViewCell { View = grid };
		}
	}
}
