/*
 * Builds an alarm list cell in code: a grid of seven rows and three columns. The first row shows
 * the bound alarm name and time. Each later row pairs a gray fixed caption in the first column
 * with a black value label spanning the other two columns. The values come from bindings to
 * property names on the cell's BindingContext. Three helpers share the label styling and grid
 * placement, and AddCaption and AddValueLabel both build on AddLabel.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsSummaryPage : ContentPage
    {
        /// <summary>
        /// Holds no state, so one instance can build any number of cells.
        /// </summary>
        private sealed class AlarmItemTemplate
        {
            /// <summary>
            /// Each call creates new views and bindings, so every cell gets its own grid, and its
            /// values resolve against whatever item becomes its BindingContext. The object return
            /// type matches the Func&lt;object&gt; factory a DataTemplate accepts.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    Padding = GetItemPadding()
                };

                // Row 0 gets 1.2 stars and rows 1 to 6 get one star each. Of 7.2 stars in total,
                // the header takes about 16.7% of the available height and each detail row about
                // 13.9%.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // The caption column is fixed at 80 units, and the remaining width is split
                // equally between columns 1 and 2.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The name spans columns 0 and 1 and the time sits right-aligned in column 2, so
                // both share row 0.
                var nameLabel = AddLabel(grid, 0, 0, 2, TextAlignment.Start);
                nameLabel.TextColor = Color.Black;
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var timeLabel = AddLabel(grid, 0, 2, 1, TextAlignment.End);
                timeLabel.SetBinding(Label.TextProperty, "AlarmTime");

                AddCaption(grid, 1, "报警级别");
                var levelLabel = AddValueLabel(grid, 1);
                levelLabel.SetBinding(Label.TextProperty, "LevelStr");

                AddCaption(grid, 2, "报警类型");
                var typeLabel = AddValueLabel(grid, 2);
                // The category, a literal separator and the type are joined in one label. The
                // separator span is unbound, so it shows whatever the bound values are.
                var typeText = new FormattedString();
                var categorySpan = new Span();
                categorySpan.SetBinding(Span.TextProperty, "CategoryStr");
                typeText.Spans.Add(categorySpan);
                typeText.Spans.Add(new Span { Text = "，" });
                var typeSpan = new Span();
                typeSpan.SetBinding(Span.TextProperty, "TypeStr");
                typeText.Spans.Add(typeSpan);
                typeLabel.FormattedText = typeText;

                AddCaption(grid, 3, "报警源");
                var sourceLabel = AddValueLabel(grid, 3);
                sourceLabel.SetBinding(Label.TextProperty, "Source");

                AddCaption(grid, 4, "报警内容");
                var contentLabel = AddValueLabel(grid, 4);
                contentLabel.SetBinding(Label.TextProperty, "Content");

                AddCaption(grid, 5, "处理状态");
                var statusLabel = AddValueLabel(grid, 5);
                // The status is followed by the acknowledgement time in gray, wrapped in literal
                // brackets.
                var statusText = new FormattedString();
                var statusSpan = new Span();
                statusSpan.SetBinding(Span.TextProperty, "StatusStr");
                statusText.Spans.Add(statusSpan);
                statusText.Spans.Add(new Span { Text = "（" });
                var ackTimeSpan = new Span { TextColor = Color.Gray };
                ackTimeSpan.SetBinding(Span.TextProperty, "AckTime");
                statusText.Spans.Add(ackTimeSpan);
                statusText.Spans.Add(new Span { Text = "）" });
                statusLabel.FormattedText = statusText;

                AddCaption(grid, 6, "确认信息");
                var ackLabel = AddValueLabel(grid, 6);
                var ackText = new FormattedString();
                var ackNameSpan = new Span();
                ackNameSpan.SetBinding(Span.TextProperty, "AckName");
                ackText.Spans.Add(ackNameSpan);
                ackText.Spans.Add(new Span { Text = "，" });
                var ackContentSpan = new Span();
                ackContentSpan.SetBinding(Span.TextProperty, "AckContent");
                ackText.Spans.Add(ackContentSpan);
                ackLabel.FormattedText = ackText;

                // The grid is wrapped in a ViewCell, the cell type a ListView template produces.
                return new ViewCell { View = grid };
            }

            /// <summary>
            /// iOS gets no right padding and Android gets 8. Any other platform gets a zero
            /// Thickness.
            /// </summary>
            private static Thickness GetItemPadding()
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return new Thickness(10, 3, 0, 3);
                    case Device.Android:
                        return new Thickness(10, 3, 8, 3);
                    default:
                        return default(Thickness);
                }
            }

            /// <summary>
            /// All labels use font size 14 and are centred vertically. The column span is set only
            /// when it exceeds 1, because 1 is the grid default.
            /// </summary>
            private static Label AddLabel(Grid grid, int row, int column, int columnSpan, TextAlignment horizontalAlignment)
            {
                var label = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = horizontalAlignment
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, column);
                if (columnSpan > 1)
                {
                    Grid.SetColumnSpan(label, columnSpan);
                }
                grid.Children.Add(label);
                return label;
            }

            /// <summary>
            /// Captions always sit in column 0 and use static text, not a binding.
            /// </summary>
            private static Label AddCaption(Grid grid, int row, string text)
            {
                var label = AddLabel(grid, row, 0, 1, TextAlignment.Start);
                label.Text = text;
                label.TextColor = Color.Gray;
                return label;
            }

            /// <summary>
            /// The value label spans columns 1 and 2. The caller supplies its text through a
            /// binding or FormattedText.
            /// </summary>
            private static Label AddValueLabel(Grid grid, int row)
            {
                var label = AddLabel(grid, row, 1, 2, TextAlignment.Start);
                label.TextColor = Color.Black;
                return label;
            }
        }
    }
}
