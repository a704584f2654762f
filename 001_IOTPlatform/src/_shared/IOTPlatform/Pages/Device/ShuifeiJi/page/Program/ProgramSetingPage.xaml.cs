/*
 * Builds in code the list cell template for programs. Each cell is a white two-row grid: the
 * header shows the item's Name on the left and a status area on the right, and the lower part
 * holds a divider and four title/value rows bound to item properties. Tapping the status area goes
 * to CheckBoxView_Tapped. Three elements are registered by name in a name scope attached to the
 * cell, and their StyleId is filled with the same names.
 */
using Newtonsoft.Json;
using IOTPlatform.Control;
using IOTPlatform.Models;
using IOTPlatform.Models.Shuifeiji;
using IOTPlatform.Services;
using Plugin.Segmented.Event;
using System;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// The factory lambda runs for each cell the list creates, so every cell gets its own grid,
        /// tap recognizer and name scope; bindings resolve against the item the cell is bound to.
        /// </summary>
        private DataTemplate LoadProgramItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var grid = new Grid
                {
                    Margin = new Thickness(0, 0, 0, 8),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.White,
                    RowSpacing = 0
                };
                // The header row is a fixed 50 units high; the second row is a fixed 160 units for
                // the divider and value rows, so cell height does not depend on content.
                grid.RowDefinitions.Add(new RowDefinition { Height = 50 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 160 });
                // Two equal star columns split the header in half, name on the left and status on
                // the right; the lower section spans both.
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
                // The tap recognizer sits on the whole status layout rather than on the checkbox,
                // because the checkbox is created disabled and does not react itself; the handler
                // receives the layout as sender.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += CheckBoxView_Tapped;
                statusLayout.GestureRecognizers.Add(tap);

                // The checkbox is drawn 1.2 times larger on iOS and at normal size on other
                // platforms.
                var checkBox = new Xamarin.Forms.CheckBox
                {
                    IsEnabled = false,
                    Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.2 : 1
                };
                // Color and checked state come only from the item's StatusColor and BStatus, so
                // the box changes through data, not through the user.
                checkBox.SetBinding(Xamarin.Forms.CheckBox.ColorProperty, "StatusColor");
                checkBox.SetBinding(Xamarin.Forms.CheckBox.IsCheckedProperty, "BStatus");
                statusLayout.Children.Add(checkBox);

                var openLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // The label shares StatusColor with the checkbox, so text and box always show the
                // same color.
                openLabel.SetBinding(Label.TextProperty, "StrExecStatus");
                openLabel.SetBinding(Label.TextColorProperty, "StatusColor");
                statusLayout.Children.Add(openLabel);
                grid.Children.Add(statusLayout);

                var foldLayout = new StackLayout { Spacing = 0 };
                Grid.SetRow(foldLayout, 1);
                Grid.SetColumn(foldLayout, 0);
                Grid.SetColumnSpan(foldLayout, 2);

                // A 1-unit-high gray strip, indented 10 on the left, acts as the line between the
                // header and the rows below.
                foldLayout.Children.Add(new StackLayout
                {
                    HeightRequest = 1,
                    Margin = new Thickness(10, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                });

                // The local helper builds a 40-unit-high row with the title on the left and pushes
                // the given label to the right edge; it sets the label's font and layout, so
                // callers only add bindings.
                StackLayout CreateRow(string title, Label valueLabel)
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
                    valueLabel.FontSize = 14;
                    valueLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                    valueLabel.VerticalOptions = LayoutOptions.Center;
                    row.Children.Add(valueLabel);
                    return row;
                }

                var triggerLabel = new Label();
                triggerLabel.SetBinding(Label.TextProperty, "StrTriggerModel");
                foldLayout.Children.Add(CreateRow("启动条件", triggerLabel));

                var maxValveLabel = new Label();
                maxValveLabel.SetBinding(Label.TextProperty, "MaxV");
                foldLayout.Children.Add(CreateRow("最大开阀数", maxValveLabel));

                // The start value goes through a gray Span in a FormattedString, so only this
                // value is gray while the other values keep the default color.
                var startValueSpan = new Span { TextColor = Color.Gray };
                startValueSpan.SetBinding(Span.TextProperty, "StartValue");
                var startValueText = new FormattedString();
                startValueText.Spans.Add(startValueSpan);
                var startValueLabel = new Label { FormattedText = startValueText };
                foldLayout.Children.Add(CreateRow("触发启动值", startValueLabel));

                var allStatusLabel = new Label();
                allStatusLabel.SetBinding(Label.TextProperty, "AllExecStatus");
                foldLayout.Children.Add(CreateRow("程序状态", allStatusLabel));

                grid.Children.Add(foldLayout);

                // Attaching a name scope to the cell lets name lookups on the cell find these
                // elements, as x:Name would in XAML.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("check_box", checkBox);
                // StyleId is set only when empty, so an existing StyleId is kept.
                if (checkBox.StyleId == null)
                    checkBox.StyleId = "check_box";
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("lbl_open", openLabel);
                if (openLabel.StyleId == null)
                    openLabel.StyleId = "lbl_open";
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("slFold", foldLayout);
                if (foldLayout.StyleId == null)
                    foldLayout.StyleId = "slFold";

                // The grid becomes the cell's view, and the returned cell is what the list shows
                // for one item.
                cell.View = grid;
                return cell;
            });
        }

    }

}
