/*
 * Builds the list cell for device items on the trigger-adding page, in code rather than markup.
 * LoadDataTemplate returns a new ViewCell on each call, holding a white two-by-two grid whose
 * labels bind to Name, DeviceType, DeviceName and DeviceCode of the item's binding context.
 * ListItemTemplate carries the same two fields and is partial, so its members can be declared
 * elsewhere in the class.
 */
using System;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    public partial class AddSFJTriggerPage : ContentPage
    {
        private sealed class DeviceItemTemplate
        {
            internal object[] parentValues;
            internal AddSFJTriggerPage root;

            public DeviceItemTemplate()
            {
            }

            internal object LoadDataTemplate()
            {
                // Both rows and both columns are Star-sized, so they share the cell equally, and
                // zero spacing keeps the labels flush.
                var grid = new global::Xamarin.Forms.Grid { ColumnSpacing = 0d, RowSpacing = 0d, BackgroundColor = Color.White };
                grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = GridLength.Star });

                var device_Name = new global::Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14d,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                device_Name.SetBinding(Label.TextProperty, "Name");
                // Grid.Children.Add(view, left, top) takes the column first: column 0, row 0, the
                // top-left cell.
                grid.Children.Add(device_Name, 0, 0);

                var deviceNameSpan = new global::Xamarin.Forms.Span();
                deviceNameSpan.SetBinding(Span.TextProperty, "DeviceName");
                var deviceCodeSpan = new global::Xamarin.Forms.Span();
                deviceCodeSpan.SetBinding(Span.TextProperty, "DeviceCode");
                var formattedText = new FormattedString();
                formattedText.Spans.Add(deviceNameSpan);
                // The literal parentheses sit between the bound spans, so DeviceName "Pump" and
                // DeviceCode "A1" display as "Pump(A1)".
                formattedText.Spans.Add(new global::Xamarin.Forms.Span { Text = "(" });
                formattedText.Spans.Add(deviceCodeSpan);
                formattedText.Spans.Add(new global::Xamarin.Forms.Span { Text = ")" });

                var deviceInfo = new global::Xamarin.Forms.Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = formattedText
                };
                // Left 0, right 2, top 1, bottom 2 spans both columns of row 1, giving the
                // combined name and code the full width.
                grid.Children.Add(deviceInfo, 0, 2, 1, 2);

                var _sfjType = new global::Xamarin.Forms.Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 14d,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center
                };
                _sfjType.SetBinding(Label.TextProperty, "DeviceType");
                // Column 1, row 0 with end alignment places the gray type text at the top-right,
                // opposite the name.
                grid.Children.Add(_sfjType, 1, 0);

                return new global::Xamarin.Forms.ViewCell { View = grid };
            }
        }

        private sealed partial class ListItemTemplate
        {
            internal object[] parentValues;
            internal AddSFJTriggerPage root;

            public ListItemTemplate()
            {
            }
        }
    }
}
