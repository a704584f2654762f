/*
 * Builds two item layouts in code instead of XAML: a time-span row whose delete mark routes taps
 * to DeleteTime_Tapped, and a text cell showing an item's Name. Both get their text only through
 * bindings, so they show data once an item becomes their binding context.
 */
using IOT.SDK;
using IOT.SDK.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.set;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Services;
using IOTPlatform.Entity;
using IOTPlatform.Utils;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Rg.Plugins.Popup.Services;
using IOTPlatform.Views;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        private View CreateTimespanItemView()
        {
            // A fresh grid and recognizer are built on each call, so rows never share views or
            // handlers.
            var grid = new Grid
            {
                Padding = new Thickness(4),
                BackgroundColor = Color.White,
                HeightRequest = 30,
                ColumnSpacing = 0
            };
            // Star widths split the space two to one; a 300-wide row less 8 of padding gives about
            // 195 for the time and 97 for the delete mark.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var timeLabel = new Label
            {
                BackgroundColor = Color.Green,
                FontSize = 16,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The path resolves against the row's binding context at runtime; a wrong name leaves
            // the label empty rather than throwing.
            timeLabel.SetBinding(Label.TextProperty, "StrTimespan");
            Grid.SetColumn(timeLabel, 0);
            grid.Children.Add(timeLabel);

            var deleteLabel = new Label
            {
                Text = "X",
                FontSize = 18,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(deleteLabel, 1);
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Tapped is raised with the tapped label as sender.
            deleteTap.Tapped += DeleteTime_Tapped;
            deleteLabel.GestureRecognizers.Add(deleteTap);
            grid.Children.Add(deleteLabel);

            return grid;
        }

        private ViewCell CreateNameItemCell()
        {
            var nameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            return new ViewCell { View = nameLabel };
        }
    }
}
