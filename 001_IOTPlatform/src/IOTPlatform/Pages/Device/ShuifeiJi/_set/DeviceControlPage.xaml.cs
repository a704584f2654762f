/*
 * Builds a device page whose constructor loads the XAML-defined layout, plus a helper that
 * constructs one list row (a ViewCell) entirely in code. The row is a tappable StackLayout
 * wrapping a grid whose labels and images bind by name to properties of whatever object becomes
 * the cell's binding context: DevImage, IsOnline, Name, UpdateTime, Rain, Code, PowerString,
 * PowerTest, SignalString and SignalTest. Tapping anywhere on the row raises Swichground_Tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        public DeviceControlPage()
        {
            // Loads the page's XAML layout, which is compiled at build time because of the
            // XamlCompilation attribute on the class.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the cell typed as object. Every binding path uses the cell's inherited binding
        /// context, so the bound item must expose the property names used below or those views stay
        /// empty.
        /// </summary>
        private object LoadDeviceCellTemplate()
        {
            var cell = new ViewCell();
            var stack = new StackLayout();

            // The recognizer sits on the outer stack, so a single tap anywhere in the row fires
            // the handler, not only a tap on one label.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += Swichground_Tapped;
            stack.GestureRecognizers.Add(tap);

            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Fixed row heights of 24 and 40 give each row a constant height of 64 units plus
            // padding, whatever the bound text length.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            // Column 0 is a fixed 48 units for the icon. Columns 1 and 2 split the remaining width
            // equally.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            // Spanning both rows lets the icon sit vertically centred across the whole 64-unit
            // height.
            Grid.SetRowSpan(icon, 2);

            var devImage = new Image { HeightRequest = 45, Aspect = Aspect.AspectFit };
            // With AbsoluteLayoutFlags.All, the rectangle (0, 0, 1, 1) is proportional, so the
            // device image fills the whole icon area.
            AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
            devImage.SetBinding(Image.SourceProperty, "DevImage");
            icon.Children.Add(devImage);

            var onlineDot = new BoxView
            {
                Color = Color.FromHex("#76EE00"),
                WidthRequest = 10,
                HeightRequest = 10,
                CornerRadius = new CornerRadius(5),
                VerticalOptions = LayoutOptions.Center
            };
            // With flags None, these bounds are absolute units. They place the 10x10 dot at x =
            // 39, against the right edge of the 48-unit icon column, overlaying the image's top
            // corner.
            AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
            AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
            // The green dot appears only while IsOnline evaluates true.
            onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
            icon.Children.Add(onlineDot);
            grid.Children.Add(icon);

            var nameLabel = new Label
            {
                IsEnabled = false,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var updateTimeLabel = new Label
            {
                FontSize = 13,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            Grid.SetRow(updateTimeLabel, 1);
            Grid.SetColumn(updateTimeLabel, 2);
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(updateTimeLabel);

            var rainLabel = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#23AC38"),
                FontSize = 14
            };
            Grid.SetRow(rainLabel, 0);
            Grid.SetColumn(rainLabel, 2);
            rainLabel.SetBinding(Label.TextProperty, "Rain");
            grid.Children.Add(rainLabel);

            // The nested grid occupies the lower 40-unit row of column 1. Its two star rows split
            // that height into two rows of 20: the code label above and the power/signal strip
            // below.
            var infoGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(infoGrid, 1);
            Grid.SetColumn(infoGrid, 1);
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var codeLabel = new Label
            {
                IsEnabled = false,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(codeLabel, 0);
            Grid.SetColumn(codeLabel, 0);
            codeLabel.SetBinding(Label.TextProperty, "Code");
            infoGrid.Children.Add(codeLabel);

            // The status strip has a single cell. Power and signal content are layered in that
            // same cell and separated only by alignment and margins.
            var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(statusGrid, 1);
            Grid.SetColumn(statusGrid, 0);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Scale halves the power icon. The negative left margin pulls it left to offset the
            // blank space left by scaling.
            var powerImage = new Image
            {
                Scale = 0.5,
                Margin = new Thickness(-8, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(powerImage, 0);
            Grid.SetColumn(powerImage, 0);
            powerImage.SetBinding(Image.SourceProperty, "PowerString");
            statusGrid.Children.Add(powerImage);

            var powerLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start
            };
            // No row is set here, so the label uses the default row 0. The 20-unit left margin
            // places its text just right of the power icon.
            Grid.SetColumn(powerLabel, 0);
            powerLabel.SetBinding(Label.TextProperty, "PowerTest");
            statusGrid.Children.Add(powerLabel);

            // The signal icon is centred. Its 35-unit right margin shifts it left of the centred
            // signal label so the two do not overlap.
            var signalImage = new Image
            {
                Scale = 0.7,
                Margin = new Thickness(0, 0, 35, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(signalImage, 0);
            Grid.SetColumn(signalImage, 0);
            signalImage.SetBinding(Image.SourceProperty, "SignalString");
            statusGrid.Children.Add(signalImage);

            var signalLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(signalLabel, 0);
            signalLabel.SetBinding(Label.TextProperty, "SignalTest");
            statusGrid.Children.Add(signalLabel);

            // The status strip must be added to infoGrid before infoGrid joins the outer grid,
            // matching the row and column set on each earlier.
            infoGrid.Children.Add(statusGrid);
            grid.Children.Add(infoGrid);
            stack.Children.Add(grid);
            // The stack, not the grid, becomes the cell view, so the tap recognizer attached to it
            // covers the entire row.
            cell.View = stack;
            return cell;
        }
    }
}
