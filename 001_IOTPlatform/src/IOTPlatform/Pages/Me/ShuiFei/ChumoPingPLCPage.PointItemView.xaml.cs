/*
 * Defines a holder for grouped point-data models and builds the reusable cell view for a single
 * point on a partial ContentPage. CreatePointItemView assembles a grid in code, binds its labels
 * and image by property path to whatever BindingContext the cell later receives, attaches a tap
 * handler that calls text_Click, and draws thin grey separators on the right and bottom edges.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Model;
using IOTPlatform.Common;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    /// <summary>
    /// Holds point-data models as three sequences and four single points, with no logic of its own.
    /// </summary>
    public class ChumoPLCBingModel
    {
        public IEnumerable<PointDataModel> NormalModels { get; set; }
        public IEnumerable<PointDataModel> ZhuguanModels { get; set; }
        public IEnumerable<PointDataModel> ShuifeiModels { get; set; }
        public PointDataModel LixinBengControlModel { get; set; }
        public PointDataModel JiaobanBengControlModel { get; set; }
        public PointDataModel XifeiBengControlModel { get; set; }
        public PointDataModel JiTingModel { get; set; }
    }


    public partial class ChumoPingPLCPage : ContentPage
    {
        /// <summary>
        /// Each call returns a new grid, so every item gets its own instance. The bindings are path
        /// strings resolved against the cell's BindingContext, which must expose Name, Image,
        /// BooleanLamp and UpdateTime.
        /// </summary>
        private View CreatePointItemView()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100
            };
            // The three star rows split the height left after the fixed rows. With HeightRequest
            // 100, minus 20 and 1, each star row gets 79 / 3, about 26.3 units.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // This one-unit column holds the vertical divider, and column 0 takes the rest of the
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            // The recognizer sits on the grid itself, so a tap anywhere in the cell, labels
            // included, reaches text_Click.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += text_Click;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var image = new Image();
            // The image goes in the fixed 20-unit row, so its height is capped at 20 however large
            // the source is.
            image.SetBinding(Image.SourceProperty, "Image");
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            var lampLabel = new Label
            {
                TextColor = Color.FromHex("#32AC38"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center
            };
            lampLabel.SetBinding(Label.TextProperty, "BooleanLamp");
            Grid.SetRow(lampLabel, 2);
            Grid.SetColumn(lampLabel, 0);
            grid.Children.Add(lampLabel);

            var timeLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            Grid.SetRow(timeLabel, 3);
            Grid.SetColumn(timeLabel, 0);
            grid.Children.Add(timeLabel);

            var verticalLine = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            Grid.SetRow(verticalLine, 0);
            Grid.SetColumn(verticalLine, 1);
            // Spanning rows 0 to 3 stops the divider above the bottom separator row, and its
            // 10-unit top and bottom margins leave gaps at each end.
            Grid.SetRowSpan(verticalLine, 4);
            grid.Children.Add(verticalLine);

            var horizontalLine = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EAEBEB")
            };
            Grid.SetRow(horizontalLine, 4);
            Grid.SetColumn(horizontalLine, 0);
            // Spanning both columns lets the bottom line run under the vertical divider across the
            // full cell width.
            Grid.SetColumnSpan(horizontalLine, 2);
            grid.Children.Add(horizontalLine);

            return grid;
        }
    }
}
