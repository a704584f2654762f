/*
 * A Xamarin.Forms page that loads its XAML and can also build, in code, a tappable grid cell. The
 * cell shows the item's Name and UpdateTime through bindings and a fixed red status text, with
 * thin grey separators on its right and bottom. Taps on the cell go to text_Click.
 */
using IOTPlatform;
using System;
using IOTPlatform.Models;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        public SXWenShiDaPeng1Page()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Builds a new Grid on each call, with its own labels and tap recognizer, so no views are
        /// shared between cells. It is returned as object, so callers must cast it.
        /// </summary>
        object LoadDataTemplate()
        {
            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture.Tapped += text_Click;

            //编号
            var nameLabel = new Label {
                HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                TextColor = Color.Black,
            };
            // The "Name" and "UpdateTime" paths are resolved against the BindingContext the grid
            // inherits. A misspelled path is not caught at compile time.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            //刷新时间
            var updateTimeLabel = new Label {
                FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("12"),
                HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
            };
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");

            // Of the fixed height of 100, rows 1 and 4 take 20 and 1. The three star rows split
            // the rest evenly, about (100 - 21) / 3 ≈ 26.3 each. Column 1 is the 1-unit-wide
            // separator lane.
            var layout = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HeightRequest = 100,
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") },
                },
                GestureRecognizers = {
                    tapGesture
                },
                Children = {
                    //编号
                    {nameLabel, 0, 0},
                   //中途停按钮
                   {new Image {
                        // The converter turns the file name into an ImageSource that is looked up
                        // among the platform's bundled resources.
                        Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("bz_stop_handle.png"),
                  }, 0, 1},
                  //关到位
                  {new Label {
                        FontSize  =(double) new FontSizeConverter().ConvertFromInvariantString("14"),
                        HorizontalOptions = LayoutOptions.Center,
                        Text ="关到位",
                        TextColor=Color.Red,
                        FontAttributes = (FontAttributes) new FontAttributesConverter().ConvertFromInvariantString("Bold")
                  }, 0, 2},
                  //刷新时间
                  {updateTimeLabel, 0, 3},
                   //竖分隔
                  {new StackLayout {
                      // The four numbers are left, right, top and bottom. The line covers column 1
                      // and rows 0 to 3, and the margin shortens it by 10 at each end.
                      BackgroundColor = (Color)new ColorTypeConverter().ConvertFromInvariantString("#EAEBEB"),
                      Margin = (Thickness)new ThicknessTypeConverter().ConvertFromInvariantString("0,10,0,10") },
                      1, 2, 0, 4
                  },
                   //横分隔
                  {new StackLayout {
                      // Spans both columns in the 1-unit row 4, drawing the bottom line across the
                      // full width.
                      BackgroundColor = (Color)new ColorTypeConverter().ConvertFromInvariantString("#EAEBEB") },
                      0, 2, 4, 5
                  }
                }
            };



            return layout;
        }

        /// <summary>
        /// The sender is the tapped Grid, so its BindingContext is the item the cell displays.
        /// </summary>
        void text_Click(object sender, System.EventArgs e)
        {


        }

        private void ContentPage_Appearing(object sender, System.EventArgs e)
        {

        }
    }
}
