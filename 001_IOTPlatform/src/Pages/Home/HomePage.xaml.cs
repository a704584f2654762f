/*
 * Code-behind for the home page that builds a data template for one weather entry: a one-column
 * grid of bound text labels and an icon over a green background. Tapping an entry pushes the
 * weather detail page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Structure.Home;
using IOTPlatform.Models;
using GalaSoft.MvvmLight.Command;
using IOTPlatform.Services;
using IOTPlatform.Pages.Device;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
        #region 全域
        #endregion

        #region 建構式
        public HomePage()
		{
			InitializeComponent ();
        }
        #endregion

        #region 樣板
        /// <summary>
        /// 單一天氣項目樣板
        /// </summary>
        /// <returns></returns>
        private DataTemplate CreateWeatherItemTemplate()
        {
            // The factory runs for each item the template renders, so every item gets its own
            // grid, labels and tap recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(1, 0, 0, 0),
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Rows 0 to 3 share the remaining height equally; row 4 is a fixed 10-unit gap
                // below the icon that the background does not cover.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                // The single auto-width column sizes to its widest child, so the item width
                // follows the text or the 48-wide image.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Every item opens the same detail page, and the tapped item's data is not passed
                // to it.
                tap.Tapped += OneWeather_Tapped;
                grid.GestureRecognizers.Add(tap);

                var item_bg = new Label
                {
                    StyleId = "item_bg",
                    BackgroundColor = Color.FromRgb(65, 169, 48)
                };
                Grid.SetRow(item_bg, 0);
                Grid.SetColumn(item_bg, 0);
                // Spanning rows 0 to 3 and being added first puts the coloured label behind the
                // text rows and the image.
                Grid.SetRowSpan(item_bg, 4);
                grid.Children.Add(item_bg);

                // Each text label binds Text to the named property of the item's BindingContext
                // and sits in the given row of column 0. MaxLines 1 keeps each row to a single
                // line.
                Label CreateTextLabel(string path, int row)
                {
                    var label = new Label
                    {
                        TextColor = Color.White,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        MaxLines = 1,
                        FontSize = 11
                    };
                    label.SetBinding(Label.TextProperty, path);
                    Grid.SetRow(label, row);
                    Grid.SetColumn(label, 0);
                    return label;
                }

                grid.Children.Add(CreateTextLabel("Weekdays", 0));
                grid.Children.Add(CreateTextLabel("MonthDate", 1));
                grid.Children.Add(CreateTextLabel("ConditionDay", 2));

                var image = new Image
                {
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 48,
                    Scale = 1,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The image source binds to the item's Local_image property, and row 3 places it
                // under the condition text.
                image.SetBinding(Image.SourceProperty, "Local_image");
                Grid.SetRow(image, 3);
                Grid.SetColumn(image, 0);
                grid.Children.Add(image);

                return grid;
            });
        }
        #endregion

        #region 事件
        /// <summary>
        /// 導向單一天氣資料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OneWeather_Tapped(object sender, EventArgs e)
        {
            // Pushes onto this page's navigation stack, so the page must be inside a
            // NavigationPage; the returned task is not awaited.
            Navigation.PushAsync(new WeatherDataPage());
        }
        #endregion
    }
}
