/*
 * Builds, in code, the row template for a list of irrigation programs, with each row bound to one
 * program item. CreateProgramItemTemplate returns a DataTemplate whose factory builds a fresh
 * ViewCell: a header with the name and a tappable execution-status area, then a detail section of
 * titled value rows. The detail rows come from two local helpers: CreateRow pairs a title with a
 * value view, and CreateValueLabel optionally binds a label to an item property. Two views are
 * registered in a per-cell name scope so that other code can look them up by name.
 */
using IOTPlatform.Commons;
using IOTPlatform.Interface;
using IOTPlatform.Pages.DeviceSetting;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using IOTPlatform.Pages.Device.ShuifeiJi.model;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramSetingPage: ContentPage, IDataUpdatable
	{
		/// <summary>
		/// Each item field is bound by a property-path string, so renaming one of these item
		/// properties quietly blanks its label instead of failing the build.
		/// </summary>
		private DataTemplate CreateProgramItemTemplate()
		{
			// The factory runs once for each cell the list creates, so every cell gets its own
			// views and name scope, and its bindings resolve against that cell's item.
			return new DataTemplate(() =>
			{
				// A separate scope per cell is needed because every cell registers the same names;
				// one shared scope would make the second RegisterName call collide.
				INameScope nameScope = new NameScope();
				var cell = new ViewCell();
				NameScope.SetNameScope(cell, nameScope);

				var grid = new Grid
				{
					Margin = new Thickness(0, 0, 0, 8),
					BackgroundColor = Color.White,
					RowSpacing = 0
				};
				// Row 0 holds the header with the name and the status; row 1 holds the
				// fixed-height detail section.
				grid.RowDefinitions.Add(new RowDefinition { Height = 50 });
				grid.RowDefinitions.Add(new RowDefinition { Height = 230 });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var nameLabel = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10, 0, 0, 0),
					FontSize = 14,
					TextColor = Color.Black
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 0);
				grid.Children.Add(nameLabel);

				var statusLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Padding = new Thickness(0, 0, 10, 0)
				};
				Grid.SetRow(statusLayout, 0);
				Grid.SetColumn(statusLayout, 1);
				// The recognizer is on the whole status layout, so a tap on the checkbox or the
				// status text reaches CheckBoxView_Tapped with that layout as sender.
				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += CheckBoxView_Tapped;
				statusLayout.GestureRecognizers.Add(tap);

				// With IsEnabled false a tap can't toggle the box itself, so the checked state
				// changes only through the BStatus binding.
				var checkBox = new CheckBox
				{
					IsEnabled = false,
					StyleId = "check_box"
				};
				nameScope.RegisterName("check_box", checkBox);
				checkBox.SetBinding(CheckBox.ColorProperty, "StatusColor");
				checkBox.SetBinding(CheckBox.IsCheckedProperty, "BStatus");
				// The checkbox is drawn at 1.2x scale on iOS and at normal size on other
				// platforms.
				checkBox.Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.2 : 1;
				statusLayout.Children.Add(checkBox);

				var execStatusLabel = new Label
				{
					FontSize = 14,
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				execStatusLabel.SetBinding(Label.TextProperty, "StrExecStatus");
				execStatusLabel.SetBinding(Label.TextColorProperty, "StatusColor");
				statusLayout.Children.Add(execStatusLabel);
				grid.Children.Add(statusLayout);

				// The detail section is named "slFold", so a lookup through the cell's name scope
				// can find it.
				var foldLayout = new StackLayout
				{
					Spacing = 0,
					StyleId = "slFold"
				};
				nameScope.RegisterName("slFold", foldLayout);
				Grid.SetRow(foldLayout, 1);
				Grid.SetColumn(foldLayout, 0);
				Grid.SetColumnSpan(foldLayout, 2);

				foldLayout.Children.Add(new StackLayout
				{
					HeightRequest = 1,
					Margin = new Thickness(10, 0, 0, 0),
					BackgroundColor = Color.FromHex("#EAEBEB")
				});

				// Every detail row uses the same 40-unit height and 10-unit side padding, with the
				// title on the left and the value after it.
				StackLayout CreateRow(string title, View value)
				{
					var row = new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Padding = new Thickness(10, 0, 10, 0),
						HeightRequest = 40
					};
					row.Children.Add(new Label
					{
						Text = title,
						FontSize = 14,
						VerticalOptions = LayoutOptions.Center
					});
					row.Children.Add(value);
					return row;
				}

				// EndAndExpand pushes the value to the right edge of its row.
				Label CreateValueLabel(string path)
				{
					var label = new Label
					{
						FontSize = 14,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						VerticalOptions = LayoutOptions.Center
					};
					// A null path leaves the label unbound, so the caller can fill it another way,
					// as the start-time label does.
					if (path != null)
					{
						label.SetBinding(Label.TextProperty, path);
					}
					return label;
				}

				foldLayout.Children.Add(CreateRow("启动条件", CreateValueLabel("StrTriggerModel")));

				var startTimeLabel = CreateValueLabel(null);
				Grid.SetRow(startTimeLabel, 2);
				// The text is shown as StartDate, one literal space, then StrStartTime, each span
				// bound on its own.
				var startDateSpan = new Span { TextColor = Color.Gray };
				startDateSpan.SetBinding(Span.TextProperty, "StartDate");
				var startTimeSpan = new Span { TextColor = Color.Gray };
				startTimeSpan.SetBinding(Span.TextProperty, "StrStartTime");
				var startTimeText = new FormattedString();
				startTimeText.Spans.Add(startDateSpan);
				startTimeText.Spans.Add(new Span { Text = " " });
				startTimeText.Spans.Add(startTimeSpan);
				startTimeLabel.FormattedText = startTimeText;
				foldLayout.Children.Add(CreateRow("开始时间", startTimeLabel));

				foldLayout.Children.Add(CreateRow("最大开阀数", CreateValueLabel("MaxV")));
				foldLayout.Children.Add(CreateRow("循环次数", CreateValueLabel("CycleCount")));

				// This row is a grid rather than CreateRow because it needs a trailing unit label.
				// The two star columns split the space left after the auto column, which is sized
				// to the unit text.
				var intervalGrid = new Grid
				{
					Padding = new Thickness(10, 0, 10, 0),
					HeightRequest = 40
				};
				intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var intervalTitle = new Label
				{
					Text = "循环间隔",
					FontSize = 14,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(intervalTitle, 0);
				intervalGrid.Children.Add(intervalTitle);

				// The value is end-aligned inside its column, so it sits just left of the unit
				// label.
				var intervalValue = new Label
				{
					HorizontalTextAlignment = TextAlignment.End,
					FontSize = 14,
					VerticalOptions = LayoutOptions.Center
				};
				intervalValue.SetBinding(Label.TextProperty, "CycleInterval");
				Grid.SetColumn(intervalValue, 1);
				intervalGrid.Children.Add(intervalValue);

				var intervalUnit = new Label
				{
					Text = "分钟",
					HorizontalTextAlignment = TextAlignment.End,
					FontSize = 14,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10, 0, 0, 0)
				};
				Grid.SetColumn(intervalUnit, 2);
				intervalGrid.Children.Add(intervalUnit);
				foldLayout.Children.Add(intervalGrid);

				foldLayout.Children.Add(CreateRow("程序状态", CreateValueLabel("AllExecStatus")));

				// The detail section is added after the header, and the finished grid becomes the
				// cell's view.
				grid.Children.Add(foldLayout);
				cell.View = grid;
				return cell;
			});
		}
	}
}
