/*
 * Builds one tappable grid cell that shows a bound name, image, status text and update time, with
 * thin grey separator lines on its right and bottom edges. Tapping the cell runs text_Click. The
 * handler reads the four display children back out of the cell by their position. It takes the
 * cell's column as an index into AllData and opens a BengFangKZDescPage filled with those texts
 * and that entry's metric values.
 */
using IOTPlatform.Pages.User;
using IOTPlatform.ViewModels;
using IOTPlatform.ViewModels.Home;
using IOTPlatform.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {

        /// <summary>
        /// The cell's contents take their values from bindings, so each cell shows whatever object
        /// becomes its BindingContext.
        /// </summary>
        private View CreateView()
        {
            {
                // With HeightRequest 100, the fixed rows take 20 and 1, which leaves 79 for the
                // three star rows, about 26.3 each. The 1-wide second column holds the vertical
                // separator.
                var _this = new Grid
                {

                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength (1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength (20)},
                        new RowDefinition {Height = new GridLength (1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength (1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength (1)},
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength (1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength (1)},
                    },
                };
               
                {

                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.NumberOfTapsRequired = 1;
                    // The handler is attached to the whole grid, so the sender it receives is this
                    // grid and not the label or image that was touched.
                    tapGestureRecognizer.Tapped += text_Click;
                    _this.GestureRecognizers.Add(tapGestureRecognizer);


                    {
                        // The order in which children are added matters: text_Click reads
                        // Children[0] to Children[3] as title, image, status and update time.
                        // Reordering or inserting a child before these four breaks that lookup.
                        var _Title = new Label {
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        _Title.SetBinding(Label.TextProperty, new Binding("Name"));
                        _Title.TextColor = Color.Black;
                        _this.Children.Add(_Title);
                        _Title.SetValue(Grid.RowProperty, 0);
                        _Title.SetValue(Grid.ColumnProperty, 0);
                    }
              
                    {
                        var _Image = new Image();
                        _Image.SetBinding(Image.SourceProperty, new Binding("Image"));
                        _this.Children.Add(_Image);
                        _Image.SetValue(Grid.RowProperty, 1);
                        _Image.SetValue(Grid.ColumnProperty, 0);
                    }
                    {
                        // The status text in the third row is drawn bold and red.
                        var _BooleanLamp = new Label
                        {
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold, TextColor = Color.Red,
                            HorizontalOptions = LayoutOptions.Center
                        };
                        _BooleanLamp.SetBinding(Label.TextProperty, new Binding("BooleanLamp"));
                        _this.Children.Add(_BooleanLamp);
                        _BooleanLamp.SetValue(Grid.RowProperty, 2);
                        _BooleanLamp.SetValue(Grid.ColumnProperty, 0);
                    }
                    {
                        var _UpdateTime = new Label
                        {
                            FontSize = 12,
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        _UpdateTime.SetBinding(Label.TextProperty, new Binding("UpdateTime"));
                        _this.Children.Add(_UpdateTime);
                        _UpdateTime.SetValue(Grid.RowProperty, 3);
                        _UpdateTime.SetValue(Grid.ColumnProperty, 0);
                    }
                    {
                        // The vertical separator spans the four content rows. Its 10-unit top and
                        // bottom margins keep it from touching the cell edges.
                        var _Line = new StackLayout
                        {
                            Margin = new Thickness (0, 10, 0, 10),
                            BackgroundColor = Color.FromRgb (234, 235, 235),
                        };
                        _this.Children.Add(_Line);
                        _Line.SetValue(Grid.RowProperty, 0);
                        _Line.SetValue(Grid.RowSpanProperty, 4);
                        _Line.SetValue(Grid.ColumnProperty, 1);
                    }
                    {
                        // The bottom separator fills the 1-high last row and spans both columns,
                        // so it also runs under the vertical line.
                        var _Line = new StackLayout
                        {

                            BackgroundColor = Color.FromRgb (234, 235, 235),
                        };
                        _this.Children.Add(_Line);
                        _Line.SetValue(Grid.RowProperty, 4);
                        _Line.SetValue(Grid.ColumnProperty, 0);
                        _Line.SetValue(Grid.ColumnSpanProperty, 2);
                    }
                }

                return _this;
            }
        }

        /// <summary>
        /// Holds the column of the most recently tapped cell and is overwritten on every tap.
        /// </summary>
        int number = 0;

        async void text_Click(object sender, EventArgs e)
        {
            var parent = (Grid)sender;
            // Reads the cell's column inside its parent grid. A cell with no column set gets the
            // default of 0, so it maps to AllData[0].
            int gridNumber = Grid.GetColumn(parent);
           
            BengFangKZPageVM _temperatureMetricVM = new BengFangKZPageVM();
            number = gridNumber;
            // AllData must hold an entry at the tapped column's index.
            _temperatureMetricVM.AllData = AllData;

            // If a child at these positions is not of the expected type, the as-cast yields null
            // and reading its Text or Source below throws.
            _temperatureMetricVM.Name = parent.Children[0] as Label;
            _temperatureMetricVM.Image = parent.Children[1] as Image;
            _temperatureMetricVM.BooleanLamp = parent.Children[2] as Label;
            _temperatureMetricVM.UpdateTime = parent.Children[3] as Label;

            // Passes the displayed values, then metrics in the order 3, 2, 1, 6, 9, 8, 7, 0, 5, 4.
            // This needs at least ten metrics on the entry. After them come the entry's Id,
            // CmdSendprotocol and readType.
            await AppViewModel.MainViewModel.RootView.PushAsync(new BengFangKZDescPage(_temperatureMetricVM.Name.Text, _temperatureMetricVM.Image.Source, _temperatureMetricVM.BooleanLamp.Text, _temperatureMetricVM.UpdateTime.Text, _temperatureMetricVM.AllData[number].Metric[3].Value, _temperatureMetricVM.AllData[number].Metric[2].Value, _temperatureMetricVM.AllData[number].Metric[1].Value, _temperatureMetricVM.AllData[number].Metric[6].Value, _temperatureMetricVM.AllData[number].Metric[9].Value, _temperatureMetricVM.AllData[number].Metric[8].Value, _temperatureMetricVM.AllData[number].Metric[7].Value, _temperatureMetricVM.AllData[number].Metric[0].Value, _temperatureMetricVM.AllData[number].Metric[5].Value, _temperatureMetricVM.AllData[number].Metric[4].Value, _temperatureMetricVM.AllData[number].Id, CmdSendprotocol, readType));
        }
    }
}
