/*
 * Builds a list-row template in which each row shows an item's Name above its ComCode, in two
 * centred black labels on a white vertical stack. The bindings read from whatever object the list
 * sets as each cell's binding context.
 */
using IOTPlatform.Database;
using IOTPlatform.Database.Data;
using IOTPlatform.Service;
using IOTPlatform.Utils.Commands;
using IOTPlatform.Utils.Enums;
using IOTPlatform.Viewers;
using ICommand = System.Windows.Input.ICommand;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Pages.Device;
using FFImageLoading.Forms;
using Plugin.Permissions;
using ZXing;
using IOTPlatform.Utils.CustomTypes;

namespace IOTPlatform.Pages
{
    public partial class HomePage : ContentPage
    {
        private static DataTemplate CreateCompanyItemTemplate()
        {
            // The list calls this lambda each time it creates a cell, so every row gets its own
            // labels.
            return new DataTemplate(() =>
            {
                var lbl_name = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is resolved at runtime; a missing property leaves the label blank
                // instead of throwing.
                lbl_name.SetBinding(Label.TextProperty, "Name");

                var lbl_code = new Label
                {
                    StyleId = "lbl_code",
                    FontSize = 14,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                lbl_code.SetBinding(Label.TextProperty, "ComCode");

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.White
                };
                stack.Children.Add(lbl_name);
                stack.Children.Add(lbl_code);

                // Wrapping the stack in a ViewCell lets a ListView host it as a row.
                return new ViewCell { View = stack };
            });
        }
    }
}
