/*
 * Shows a statistics detail screen whose bindings come from a DataStatisticDetailViewModel built
 * in the constructor. A private static helper builds a list-row template with four equal columns
 * showing start time, end time, span, and value with its unit.
 */
using IOTPlatform.ViewModel.Statistic;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        /// <summary>
        /// The view model is assigned before InitializeComponent, so the XAML-built elements pick
        /// up this context as they are created. It receives this page's Navigation object.
        /// </summary>
        public DataStatisticDetailPage()
        {
            BindingContext = new DataStatisticDetailViewModel(Navigation);
            InitializeComponent();
        }

        private static DataTemplate CreateStatisticItemTemplate()
        {
            // The factory runs once for each cell created, so every row gets its own grid and
            // labels. Bindings are path strings resolved against each item, which must expose
            // StartTime, EndTime, Span, Value and Unit; a missing property leaves that text blank
            // rather than throwing.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // All four columns are one star each and split the width evenly, so a
                // 400-unit-wide row gives each column 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var startTimeLabel = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(startTimeLabel, 0);
                startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
                grid.Children.Add(startTimeLabel);

                var endTimeLabel = new Label
                {
                    FontSize = 13,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(endTimeLabel, 1);
                endTimeLabel.SetBinding(Label.TextProperty, "EndTime");
                grid.Children.Add(endTimeLabel);

                // No FontSize is set here, so this column uses the Label default instead of 13.
                var spanLabel = new Label
                {
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(spanLabel, 2);
                spanLabel.SetBinding(Label.TextProperty, "Span");
                grid.Children.Add(spanLabel);

                var valueLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(valueLabel, 3);

                // Value and unit are two spans in one label, so they read as one text while the
                // value is drawn at 15 and the unit at 13.
                var valueSpan = new Span
                {
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                valueSpan.SetBinding(Span.TextProperty, "Value");

                var unitSpan = new Span
                {
                    FontSize = 13,
                    TextColor = Color.Gray
                };
                unitSpan.SetBinding(Span.TextProperty, "Unit");

                var formattedText = new FormattedString();
                formattedText.Spans.Add(valueSpan);
                formattedText.Spans.Add(unitSpan);
                valueLabel.FormattedText = formattedText;
                grid.Children.Add(valueLabel);

                // The grid is wrapped in a ViewCell because list templates must produce a Cell.
                return new ViewCell { View = grid };
            });
        }
	}
}
