/*
 * Builds the cell template for the map page's device-type list in code, and defines the item model
 * those cells bind to. Each cell is a three-row grid showing an image, a name and a device count.
 * The two labels take their text color from the item's SelColor, which the model sets to green or
 * black whenever bShow is assigned. A tap on any cell goes to the page's
 * DevType_TapGestureRecognizer_Tapped handler.
 */
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using IOTPlatform.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        private DataTemplate CreateDevTypeItemTemplate()
        {
            // The factory runs once for each cell created, so every cell gets its own grid, tap
            // recognizer and handler subscription.
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0 };
                // Star heights split the cell 2:1:1, giving the image half the height and each
                // label a quarter.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The sender is the tapped grid, whose BindingContext is inherited from its cell's
                // item.
                tapGesture.Tapped += DevType_TapGestureRecognizer_Tapped;
                grid.GestureRecognizers.Add(tapGesture);

                // Scale 0.6 draws the image at 60% of the size laid out for row 0.
                var image = new Xamarin.Forms.Image { Scale = 0.6 };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                // Binding paths are plain strings and must match NameImageModel property names
                // exactly.
                image.SetBinding(Xamarin.Forms.Image.SourceProperty, "Image");
                grid.Children.Add(image);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14
                };
                Grid.SetRow(nameLabel, 1);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // SelColor is announced only from the bShow setter, so assigning SelColor directly
                // does not recolor a shown cell.
                nameLabel.SetBinding(Label.TextColorProperty, "SelColor");
                grid.Children.Add(nameLabel);

                var countLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14
                };
                Grid.SetRow(countLabel, 2);
                Grid.SetColumn(countLabel, 0);
                countLabel.SetBinding(Label.TextProperty, "DevCount");
                countLabel.SetBinding(Label.TextColorProperty, "SelColor");
                grid.Children.Add(countLabel);

                return new ViewCell { View = grid };
            });
        }
    }

    /// <summary>
    /// Only DevCount, SelColor and bShow raise PropertyChanged, so later changes to Id, Name or
    /// Image do not reach bound cells.
    /// </summary>
    public class NameImageModel:INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public Xamarin.Forms.Color SelColor { get; set; }
        private int m_devCount = 0;
        public int DevCount
        {
            get { return m_devCount; }
            set
            {
                m_devCount = value;
                // Notifies even when the new count equals the old one.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevCount"));
            }
        }
        private bool m_bShow;
        public bool bShow
        {
            get
            {
                return m_bShow;
            }
            set
            {
                m_bShow = value;
                // True gives green and false gives black; both branches raise the same two
                // notifications.
                if (m_bShow)
                {
                    this.SelColor = Color.Green;
                }
                else
                {
                    SelColor = Color.Black;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelColor"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("bShow"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
