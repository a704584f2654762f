/*
 * Builds the per-item view for this page's data template and defines the item model it binds to.
 * LoadItemTemplate creates a fixed-height grid that stacks four items: a name label, an image, a
 * bold value label and an update-time label. It adds thin grey lines on the right and bottom, and
 * sends taps anywhere on the cell to text_Click. WenshiDapeng2Model holds point data models plus
 * three image strings, and raises PropertyChanged whenever one of those strings is set.
 */
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Views;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class SXWenShiDaPeng2Page : ContentPage
    {
        /// <summary>
        /// Returns a new grid on each call, so each item gets its own controls. The bindings are
        /// given only as path strings, so they resolve against whatever BindingContext the grid
        /// receives later.
        /// </summary>
        private View LoadItemTemplate()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100
            };
            // Rows are star, 20, star, star and 1. With HeightRequest 100 and zero spacing, the
            // three star rows share the 79 units left after the 20-unit image row and the 1-unit
            // line row, about 26.3 each.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The second column is 1 unit wide and holds only the vertical divider line.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The recognizer sits on the grid rather than on a label, so a tap anywhere in the
            // cell fires text_Click.
            tap.Tapped += text_Click;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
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
            // The text and its colour come from two separate item properties, so the item sets
            // both.
            valueLabel.SetBinding(Label.TextProperty, "BooleanLamp");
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
                BackgroundColor = Color.FromRgb(234, 235, 235)
            };
            Grid.SetRow(verticalLine, 0);
            Grid.SetColumn(verticalLine, 1);
            // Spanning rows 0 to 3 stops the vertical line above row 4. The 10-unit top and bottom
            // margins leave gaps at both ends.
            Grid.SetRowSpan(verticalLine, 4);
            grid.Children.Add(verticalLine);

            var horizontalLine = new StackLayout
            {
                BackgroundColor = Color.FromRgb(234, 235, 235)
            };
            Grid.SetRow(horizontalLine, 4);
            Grid.SetColumn(horizontalLine, 0);
            // Spanning both columns runs the bottom line under the divider column as well, so it
            // meets the vertical line at the corner.
            Grid.SetColumnSpan(horizontalLine, 2);
            grid.Children.Add(horizontalLine);

            return grid;
        }
    }

    //文石大鹏二 数据类型
    public class WenshiDapeng2Model : INotifyPropertyChanged
    {

        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel OneMianBeiZzControlModel { get; set; }
        public PointDataModel OneMianBeiFzControlModel { get; set; }
        public PointDataModel TwoMianBeiZzControlModel { get; set; }
        public PointDataModel TwoMianBeiFzControlModel { get; set; }
        public PointDataModel ThreeMianBeiZzControlModel { get; set; }
        public PointDataModel ThreeMianBeiFzControlModel { get; set; }

        public PointDataModel BuguangHandleControl { get; set; }
        public PointDataModel XunzhengHandleControl { get; set; }
        #region Property
        string m_onefjImg;
        public string OneMianBeiImg
        {
            get { return m_onefjImg; }
            set
            {
                m_onefjImg = value;
                // Raised on every assignment, even when the value is unchanged, so bound views
                // refresh. The null-conditional call skips raising when nothing is subscribed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OneMianBeiImg)));
            }
        }

        string m_twofjImg;
        public string TwoMianBeiImg
        {
            get { return m_twofjImg; }
            set
            {
                m_twofjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TwoMianBeiImg)));
            }
        }

        string m_threefjImg;
        public string ThreeMianBeiImg
        {
            get { return m_threefjImg; }
            set
            {
                m_threefjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThreeMianBeiImg)));
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
