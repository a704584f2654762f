/*
 * Builds the cell template that a list on the SXWenShiDaPeng1Page page uses for each data point,
 * and defines a model that holds that page's point data and four image paths. Each cell is a
 * fixed-height grid: a name, an image, a coloured value and an update time are stacked in one
 * column, with thin grey separator lines on the right and bottom. A single tap on any part of a
 * cell is sent to text_Click. The model raises PropertyChanged only for its four image strings, so
 * only those are pushed to bound views when they are reassigned.
 */
using IOTPlatform.Model;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        private DataTemplate CreatePointTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every cell gets its
            // own grid and tap recognizer. Each one binds to its own item through the
            // BindingContext it inherits.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                // With HeightRequest 100, the fixed rows take 20 + 1 = 21, and the three star rows
                // share the remaining 79 (about 26.3 each). Row 1 holds the image, and row 4 is
                // the bottom separator.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The 1-unit second column exists only to hold the vertical separator line.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The sender passed to text_Click is this grid, so the handler can reach the
                // tapped item through the grid's BindingContext.
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                // These binding paths are resolved against the item type at runtime. If a name
                // doesn't match a property, the view just keeps its default value and no error is
                // thrown.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var image = new Image();
                Grid.SetRow(image, 1);
                Grid.SetColumn(image, 0);
                image.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                Grid.SetRow(valueLabel, 2);
                Grid.SetColumn(valueLabel, 0);
                valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                // Both the text and the colour come from the item, so the item decides how the
                // value is coloured.
                valueLabel.SetBinding(Label.TextColorProperty, "ValueColor");
                grid.Children.Add(valueLabel);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(timeLabel, 3);
                Grid.SetColumn(timeLabel, 0);
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel);

                var verticalLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(verticalLine, 0);
                Grid.SetColumn(verticalLine, 1);
                // Spans rows 0 to 3 and stops above the bottom line. The 10-unit top and bottom
                // margins keep it from touching the cells above and below.
                Grid.SetRowSpan(verticalLine, 4);
                grid.Children.Add(verticalLine);

                var horizontalLine = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(horizontalLine, 4);
                Grid.SetColumn(horizontalLine, 0);
                // Spans both columns so the bottom line runs under the vertical separator as well.
                Grid.SetColumnSpan(horizontalLine, 2);
                grid.Children.Add(horizontalLine);

                return grid;
            });
        }
    }

    /// <summary>
    /// Auto-implemented properties don't raise PropertyChanged, so assigning a new object to them
    /// after binding isn't announced to the views. Only the four image setters notify.
    /// </summary>
    public class WenshiDapeng1Model : INotifyPropertyChanged
    {
        private string m_onefjImg;
        private string m_twofjImg;
        private string m_threefjImg;
        private string m_fourfjImg;

        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel OneFengjiZzControlModel { get; set; }
        public PointDataModel OneFengjiFzControlModel { get; set; }

        public PointDataModel TwoFengjiZzControlModel { get; set; }
        public PointDataModel TwoFengjiFzControlModel { get; set; }

        public PointDataModel OneFengjiWaifanZzControlModel { get; set; }
        public PointDataModel OneFengjiWaifanFzControlModel { get; set; }

        public PointDataModel TwoFengjiWaifanZzControlModel { get; set; }
        public PointDataModel TwoFengjiWaifanFzControlModel { get; set; }

        public PointDataModel AutoHandleControl { get; set; }

        public string OneFengjiImg
        {
            get { return m_onefjImg; }
            set
            {
                m_onefjImg = value;
                // Raised on every assignment, even when the value is unchanged. The string must
                // match the property name exactly, or bound views won't refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OneFengjiImg"));
            }
        }

        public string TwoFengjiImg
        {
            get { return m_twofjImg; }
            set
            {
                m_twofjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TwoFengjiImg"));
            }
        }

        public string ThreeFengjiImg
        {
            get { return m_threefjImg; }
            set
            {
                m_threefjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThreeFengjiImg"));
            }
        }

        public string FourFengjiImg
        {
            get { return m_fourfjImg; }
            set
            {
                m_fourfjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FourFengjiImg"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
