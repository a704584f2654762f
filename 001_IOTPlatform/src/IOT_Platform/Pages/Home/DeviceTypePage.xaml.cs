/*
 * Shows a list of device types and supplies two code-built row templates for device lists. The
 * constructor hides the navigation bar on the page returned by GetParentPage, creates its
 * services, makes the page its own binding context and fills ControlPageListView from
 * DataService.GetDeviceTypes. LoadDataTemplate builds an on/off status row bound to DevImage,
 * IsOnline, Name and UpdateTime. LoadValueDataTemplate builds a reading row bound to Name,
 * FullValue and UpdateTime. The two templates are static and use no page state, and they share the
 * same four-column layout so their columns line up.
 */
using IOTPlatform.Models;
using IOTPlatform.Services;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        DataService _dataService;
        ApiService _apiService;
        public DeviceTypePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this.GetParentPage(), false);

            _dataService = new DataService();
            _apiService = new ApiService();
            // Bindings declared in the XAML resolve against the page's own properties, not against
            // a separate view model.
            this.BindingContext = this;
            // This must come after InitializeComponent, because that call creates the
            // ControlPageListView field; before it the field is null.
            ControlPageListView.ItemsSource = _dataService.GetDeviceTypes();
        }

        internal static DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every row gets its
            // own set of controls.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 0
                };

                // The two star columns split the width left over after the fixed 140 and 10
                // columns. For example, a 360-wide cell loses 20 to the horizontal padding,
                // leaving 340; 340 - 150 = 190, so each star column gets 95.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 140 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

                Image deviceImage = new Image();
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                // The image, the dot and the name label set no column, so all three land in column
                // 0, row 0, and are drawn on top of each other in the order they are added.
                grid.Children.Add(deviceImage);

                BoxView onlineDot = new BoxView
                {
                    Color = Color.FromRgb(118, 238, 0),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                // The green dot shows only while the bound IsOnline is true.
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                grid.Children.Add(onlineDot);

                Label nameLabel = new Label
                {
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                AbsoluteLayout statusLayout = new AbsoluteLayout();
                Grid.SetColumn(statusLayout, 1);

                // The switch is disabled, so it only mirrors IsOnline and cannot be toggled by the
                // user.
                Switch onlineSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromRgb(176, 196, 222),
                    OnColor = Color.FromRgb(35, 172, 56),
                    Scale = 1.2
                };
                // With AbsoluteLayoutFlags.All the rectangle is read as proportions, so (1, 1, 1,
                // 1) makes the switch fill the whole status layout.
                AbsoluteLayout.SetLayoutBounds(onlineSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(onlineSwitch, AbsoluteLayoutFlags.All);
                onlineSwitch.SetBinding(Switch.IsToggledProperty, "IsOnline");
                statusLayout.Children.Add(onlineSwitch);

                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                    Margin = new Thickness(80, 0, 0, 0),
                    Scale = 1.5,
                    Color = Color.FromRgb(35, 172, 56)
                };
                // The indicator gets the same full-size proportional bounds and sits over the
                // switch, and its 80-unit left margin pushes it toward the right.
                AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.All);
                statusLayout.Children.Add(activityIndicator);

                grid.Children.Add(statusLayout);

                Label updateTimeLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                Image arrowImage = new Image
                {
                    Source = "arrows.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                // The StyleId tags cells built by this template; the value template sets none.
                var viewCell = new ViewCell { View = grid, StyleId = "SwitchView" };

                return viewCell;
            });
        }

        internal static DataTemplate LoadValueDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Red
                };

                // The column widths match LoadDataTemplate exactly, so name, status or value, time
                // and arrow line up across both row kinds.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 140 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

                Label nameLabel = new Label
                {
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                Label valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(valueLabel, 1);
                // The bold green value is right-aligned in column 1, the column the other template
                // uses for its status switch.
                valueLabel.SetBinding(Label.TextProperty, "FullValue");
                grid.Children.Add(valueLabel);

                Label updateTimeLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                Image arrowImage = new Image
                {
                    Source = "arrows.png",
                    Aspect = Aspect.AspectFit,
                    Scale = 1.2
                };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                return new ViewCell { View = grid };
            });
        }
    }
}
