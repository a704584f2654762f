/*
 * A device settings page whose XAML layout binds to a fresh DeviceSetViewModel, plus code that
 * builds a list-cell template for one device item. The template factory lays out nested grids: an
 * image with an online dot, then a name and power/signal row, then a code and update-time row,
 * then three point name/value pairs. Three static helpers build the bound labels and the value
 * sub-grids. Every binding is a property-path string resolved against each item's binding context
 * at runtime, so the paths must match the item's property names.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Fill for the online indicator dot; static readonly, so one instance is shared by every
        /// cell the template creates.
        /// </summary>
        private static readonly Color OnlineColor = Color.FromHex("#76EE00");
        /// <summary>
        /// Text color for the three bold point values made by CreateValueLabel.
        /// </summary>
        private static readonly Color ValueColor = Color.FromHex("#23AC38");

        public DeviceControlPage()
        {
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against this view model;
            // each page instance gets its own.
            BindingContext = new DeviceSetViewModel();
        }

        /// <summary>
        /// The lambda passed to DataTemplate runs once per created cell, so each cell gets its own
        /// controls while sharing the static colors; the returned ViewCell takes the list item as
        /// its binding context.
        /// </summary>
        private static DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Rows are 30 and 80 high, so the content is 110 tall inside 10 of padding on each
                // side; column 0 is a fixed 60 and the other two split the remaining width
                // equally.
                var root = new Grid { Padding = new Thickness(10, 10), ColumnSpacing = 0, RowSpacing = 0 };
                root.RowDefinitions.Add(new RowDefinition { Height = 30 });
                root.RowDefinitions.Add(new RowDefinition { Height = 80 });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // An AbsoluteLayout lets the online dot sit on top of the device image in the same
                // 60-wide cell that spans both rows.
                var imageLayout = new AbsoluteLayout();
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    Scale = 0.8,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // With flags All, the bounds 0,0,1,1 are proportions, so the image fills the whole
                // layout before its 0.8 scale is applied.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = OnlineColor,
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                // Flags None make these bounds absolute units: a 10 by 10 square 39 from the left
                // edge, which CornerRadius 5 turns into a circle near the image's top-right
                // corner.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The dot is shown only while the item's IsOnline value is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                root.Children.Add(imageLayout);

                var nameLabel = CreateBoundLabel("Name", 16);
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.IsEnabled = false;
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.TextColor = Color.Black;
                root.Children.Add(nameLabel);

                // This grid has a single cell, so the power image, power label, signal image and
                // signal label all overlap; margins and alignment alone keep them apart, and the
                // 45 left margin pushes the whole group right.
                var statusGrid = new Grid { Margin = new Thickness(45, 0, 0, 0) };
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 2);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var powerImage = new Image
                {
                    Scale = 0.4,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(-15, 0, 0, 0)
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerString");
                statusGrid.Children.Add(powerImage);

                // No row is set, so it defaults to row 0; its 30 left margin places the text just
                // right of the power icon, whose own margin is -15.
                var powerLabel = CreateBoundLabel("PowerTest", 12);
                Grid.SetColumn(powerLabel, 0);
                powerLabel.TextColor = Color.Black;
                powerLabel.VerticalOptions = LayoutOptions.Center;
                powerLabel.Margin = new Thickness(30, 0, 0, 0);
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image
                {
                    Scale = 0.6,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(30, 0, 0, 0)
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalString");
                statusGrid.Children.Add(signalImage);

                // Aligned to the end with a 10 right margin, so the signal text sits at the right
                // edge after the centered signal icon.
                var signalLabel = CreateBoundLabel("SignalTest", 13);
                Grid.SetColumn(signalLabel, 0);
                signalLabel.TextColor = Color.Black;
                signalLabel.VerticalOptions = LayoutOptions.Center;
                signalLabel.HorizontalOptions = LayoutOptions.End;
                signalLabel.Margin = new Thickness(0, 0, 10, 0);
                statusGrid.Children.Add(signalLabel);
                root.Children.Add(statusGrid);

                // Its rows of 20 and 60 add up to the 80-high second row of the root grid, and it
                // spans both star columns.
                var detailGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                Grid.SetRow(detailGrid, 1);
                Grid.SetColumn(detailGrid, 1);
                Grid.SetColumnSpan(detailGrid, 2);
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var codeLabel = CreateBoundLabel("Code", 13);
                Grid.SetRow(codeLabel, 0);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.VerticalOptions = LayoutOptions.Start;
                detailGrid.Children.Add(codeLabel);

                // Spanning columns 1 and 2 and aligned to the end gives the update time two thirds
                // of the width, right-aligned.
                var updateTimeLabel = CreateBoundLabel("UpdateTime", 12);
                Grid.SetRow(updateTimeLabel, 0);
                Grid.SetColumn(updateTimeLabel, 1);
                Grid.SetColumnSpan(updateTimeLabel, 2);
                updateTimeLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                detailGrid.Children.Add(updateTimeLabel);

                // Each value grid fills one of the three equal columns in row 1; its bold value
                // sits in the 35-high top row and the point name in the 25-high row below it.
                var firstValueGrid = CreateValueGrid(0);
                var firstNameLabel = CreateBoundLabel("PointName", 15);
                Grid.SetRow(firstNameLabel, 1);
                Grid.SetColumn(firstNameLabel, 0);
                firstNameLabel.TextColor = Color.Black;
                firstNameLabel.VerticalOptions = LayoutOptions.End;
                firstValueGrid.Children.Add(firstNameLabel);
                var firstValueLabel = CreateValueLabel("FullValue");
                // Only the first value truncates with an ellipsis; the other two are centered
                // instead.
                firstValueLabel.LineBreakMode = LineBreakMode.TailTruncation;
                firstValueGrid.Children.Add(firstValueLabel);
                detailGrid.Children.Add(firstValueGrid);

                var secondValueGrid = CreateValueGrid(1);
                var secondNameLabel = CreateBoundLabel("PointName2", 15);
                Grid.SetRow(secondNameLabel, 1);
                Grid.SetColumn(secondNameLabel, 0);
                secondNameLabel.TextColor = Color.Black;
                secondNameLabel.VerticalOptions = LayoutOptions.End;
                secondNameLabel.HorizontalOptions = LayoutOptions.Center;
                secondValueGrid.Children.Add(secondNameLabel);
                var secondValueLabel = CreateValueLabel("FullValue2");
                secondValueLabel.HorizontalOptions = LayoutOptions.Center;
                secondValueGrid.Children.Add(secondValueLabel);
                detailGrid.Children.Add(secondValueGrid);

                var thirdValueGrid = CreateValueGrid(2);
                var thirdNameLabel = CreateBoundLabel("PointNames", 15);
                Grid.SetRow(thirdNameLabel, 1);
                Grid.SetColumn(thirdNameLabel, 0);
                thirdNameLabel.TextColor = Color.Black;
                thirdNameLabel.HorizontalOptions = LayoutOptions.Center;
                thirdNameLabel.VerticalOptions = LayoutOptions.End;
                thirdValueGrid.Children.Add(thirdNameLabel);
                var thirdValueLabel = CreateValueLabel("FullValueThree");
                thirdValueLabel.HorizontalOptions = LayoutOptions.Center;
                thirdValueGrid.Children.Add(thirdValueLabel);
                detailGrid.Children.Add(thirdValueGrid);

                root.Children.Add(detailGrid);

                return new ViewCell { View = root };
            });
        }

        /// <summary>
        /// Binds Text to the given path relative to the cell's binding context, so every call
        /// depends on the item having that property.
        /// </summary>
        private static Label CreateBoundLabel(string path, double fontSize)
        {
            var label = new Label { FontSize = fontSize };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Places the label in row 0 of a value grid at size 15, bold and in ValueColor, so the
        /// value shows above its point name in row 1.
        /// </summary>
        private static Label CreateValueLabel(string path)
        {
            var label = CreateBoundLabel(path, 15);
            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            label.FontAttributes = FontAttributes.Bold;
            label.TextColor = ValueColor;
            return label;
        }

        /// <summary>
        /// Puts the grid in row 1 of the detail grid at the given column, so the callers pass 0, 1
        /// and 2; the inner rows of 35 and 25 add up to that row's height of 60.
        /// </summary>
        private static Grid CreateValueGrid(int column)
        {
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.SetRow(grid, 1);
            Grid.SetColumn(grid, column);
            grid.RowDefinitions.Add(new RowDefinition { Height = 35 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 25 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return grid;
        }
    }
}
