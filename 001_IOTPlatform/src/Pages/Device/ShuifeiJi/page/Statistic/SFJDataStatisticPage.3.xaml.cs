/*
 * Builds, in code, a list cell for irrigation statistic records: a white card with a header label
 * bound to Name and a fold section of caption/value rows bound to record properties.
 * CreateStatisticCell composes rows from CreateRow, and each value comes from CreateValueLabel as
 * a bound span plus an optional unit span. The fold section is registered as "slFold" in the
 * cell's own name scope so it can be looked up by name. The helpers are static and share no state.
 */
using IOTPlatform.Models;
using IOTPlatform.Resx;
using IOTPlatform.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static IOTPlatform.Models.GlobalEnum;

namespace IOTPlatform.Pages.Device.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
    {
        public SFJDataStatisticPage()
        {
            // If InitializeComponent throws, the exception text is kept in a local and
            // construction still completes.
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                var ff1 = e.ToString();
            }
        }

        private static ViewCell CreateStatisticCell()
        {
            var cell = new ViewCell();

            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 8),
                BackgroundColor = Color.White,
                RowSpacing = 0
            };
            // The header row is fixed at 50 units and the fold row takes the rest; the two equal
            // star columns only matter for the header label in column 0.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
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

            var slFold = new StackLayout
            {
                Spacing = 0,
                StyleId = "slFold"
            };
            // Spanning both columns lets the fold section use the card's full width below the
            // header.
            Grid.SetRow(slFold, 1);
            Grid.SetColumn(slFold, 0);
            Grid.SetColumnSpan(slFold, 2);

            // This 1-unit high, 10-indented layout is drawn as a light divider line under the
            // header.
            slFold.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.FromRgb(234, 235, 235)
            });

            var startTimeValue = CreateValueLabel("StartTime", blackText: false);
            Grid.SetRow(startTimeValue, 2);
            slFold.Children.Add(CreateRow("开始时间", startTimeValue));
            slFold.Children.Add(CreateRow("灌溉时长(秒)", CreateValueLabel("Span", unit: "(秒)")));
            // With "{0:F1}", a bound value of 12.345 shows as "12.3" followed by the "(m³)" span.
            slFold.Children.Add(CreateRow("灌溉量", CreateValueLabel("Flow", "{0:F1}", "(m³)")));
            slFold.Children.Add(CreateRow("设计灌溉量", CreateValueLabel("DesignFlow", "{0:F1}", "(m³)")));
            slFold.Children.Add(CreateRow("湿度", CreateValueLabel("Humidity")));
            slFold.Children.Add(CreateRow("停止原因", CreateValueLabel("StopReason")));
            slFold.Children.Add(CreateRow("灌溉模式", CreateValueLabel("IrrigateMode")));

            grid.Children.Add(slFold);

            // Each cell gets its own scope, so "slFold" resolves to that cell's section and not
            // another cell's.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            ((INameScope)nameScope).RegisterName("slFold", slFold);

            cell.View = grid;
            return cell;
        }

        private static StackLayout CreateRow(string caption, Label valueLabel)
        {
            var captionLabel = new Label
            {
                Text = caption,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };

            // The caption stays at the left; the value label's EndAndExpand option pushes it to
            // the right edge of this 40-high row.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 40,
                Children = { captionLabel, valueLabel }
            };
        }

        private static Label CreateValueLabel(string path, string stringFormat = null, string unit = null, bool blackText = true)
        {
            var label = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // Only the start time passes false, leaving its text in the default colour.
            if (blackText)
            {
                label.TextColor = Color.Black;
            }

            var text = new FormattedString();
            var valueSpan = new Span();
            // The path is resolved against the cell's BindingContext; a null format shows the
            // value's plain text.
            valueSpan.SetBinding(Span.TextProperty, new Binding(path, stringFormat: stringFormat));
            text.Spans.Add(valueSpan);
            // The unit is a second, unbound span, so it follows the value in the same label.
            if (unit != null)
            {
                text.Spans.Add(new Span { Text = unit });
            }
            label.FormattedText = text;

            return label;
        }
    }
}
