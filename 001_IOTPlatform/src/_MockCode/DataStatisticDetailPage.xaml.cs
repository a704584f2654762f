/*
 * Builds two list-cell layouts in code for a statistics detail page, each returning a new ViewCell
 * whose labels read their text from bindings on the item they display. One cell shows four
 * equal-width columns of gray, centered text: Day, Span, Times, and a combined Value plus Unit.
 * The other shows a single black, centered Name label and registers it under a name scope local to
 * that cell.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IOTPlatform.Pages.Home.Statistic
{
    public partial class DataStatisticDetailPage : ContentPage
    {
        private object CreateStatisticItemCell()
        {
            Label dayLabel = new Label() {
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The column index decides where each label lands in the grid built below; without it
            // every label would default to column 0 and overlap.
            Grid.SetColumn(dayLabel, 0);
            dayLabel.SetBinding(Label.TextProperty, "Day");

            Label spanLabel = new Label() {
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(spanLabel, 1);
            spanLabel.SetBinding(Label.TextProperty, "Span");

            Label timesLabel = new Label() {
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(timesLabel, 2);
            timesLabel.SetBinding(Label.TextProperty, "Times");

            // Value and unit are two spans in one label so they share column 3, with the number at
            // size 15 and the unit at 13; the converter turns the invariant string "15" into 15.0.
            Span valueSpan = new Span() {
                FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("15"),
                TextColor = Color.Gray
            };
            valueSpan.SetBinding(Span.TextProperty, "Value");

            Span unitSpan = new Span() {
                FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("13"),
                TextColor = Color.Gray
            };
            unitSpan.SetBinding(Span.TextProperty, "Unit");

            Label valueLabel = new Label() {
                FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("13"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString() {
                    Spans = {
                        valueSpan,
                        unitSpan
                    }
                }
            };
            Grid.SetColumn(valueLabel, 3);

            // Four Star columns split the available width equally, so a 320-unit-wide row gives
            // each column 80.
            return new ViewCell() {
                View = new Grid() {
                    ColumnDefinitions = {
                        new ColumnDefinition() {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition() {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition() {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition() {
                            Width = GridLength.Star
                        }
                    },
                    Children = {
                        dayLabel,
                        spanLabel,
                        timesLabel,
                        valueLabel
                    }
                }
            };
        }

        /// <summary>
        /// The label expands horizontally and centers within the cell, keeping the name in the
        /// middle of the row.
        /// </summary>
        private object CreateNameItemCell()
        {
            Label nameLabel = new Label() {
                FontSize = (double) new FontSizeConverter().ConvertFromInvariantString("14"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            ViewCell viewCell = new ViewCell() {
                View = nameLabel
            };
            // Each cell gets its own name scope, so "lbl_name" is registered once per cell and
            // does not clash with the same name in other cells.
            NameScope.SetNameScope(viewCell, new NameScope());
            NameScope.GetNameScope(viewCell).RegisterName("lbl_name", nameLabel);
            // StyleId is set to the registered name only when nothing has set it yet, so an
            // existing value is kept.
            if (nameLabel.StyleId == null)
                nameLabel.StyleId = "lbl_name";
            return viewCell;
        }
    }
}
