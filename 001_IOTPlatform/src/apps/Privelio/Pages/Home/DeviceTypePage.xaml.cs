/*
 * Builds a list row cell entirely in code. It nests a grid inside a tappable stack layout and
 * returns it as a ViewCell. The left column holds a device image with an online dot over it. The
 * other columns hold name, rain, update time, code, power and signal views. Every visible value
 * comes from a string binding path resolved against the row's BindingContext. A tap anywhere on
 * the row goes to the enclosing page's `Swichground_Tapped` handler through `root`.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public partial class DeviceTypePage : ContentPage
    {
        private sealed partial class ul
        {
            /// <summary>
            /// Builds a new, independent view tree on each call and returns it typed as object.
            /// Binding paths are plain strings, so renaming a property on the row item breaks that
            /// view's binding with no compile error.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                var rowLayout = new StackLayout();

                // The recognizer sits on the outer StackLayout rather than on any child, so a tap
                // on any part of the row raises the same handler.
                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapGestureRecognizer.Tapped += root.Swichground_Tapped;
                rowLayout.GestureRecognizers.Add(tapGestureRecognizer);

                // Two fixed rows give a 64-unit row body (24 + 40), with no spacing between them.
                // Column 0 is a fixed 48 units wide, and the remaining width is split evenly
                // between columns 1 and 2.
                var mainGrid = new Grid
                {
                    Padding = new Thickness(10d, 0d),
                    RowSpacing = 0d
                };
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Spanning both rows keeps the image vertically centred against the full 64-unit
                // height.
                var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                Grid.SetRowSpan(imageLayout, 2);

                var deviceImage = new Image
                {
                    HeightRequest = 45d,
                    Aspect = Aspect.AspectFit
                };
                // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) are proportional, so the
                // image fills the whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                deviceImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(deviceImage);

                var onlineDot = new BoxView
                {
                    Color = Color.FromRgb(118, 238, 0),
                    WidthRequest = 10d,
                    HeightRequest = 10d,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags set to None, these bounds are absolute units. The 10x10 dot sits at x
                // 39 along the top edge, over the image's upper-right area. Its colour is fixed;
                // only its visibility follows IsOnline.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39d, 0d, 10d, 10d));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                mainGrid.Children.Add(imageLayout);

                // Aligned to the bottom of the 24-unit top row, so the name rests just above the
                // code line beneath it.
                var nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 14d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                mainGrid.Children.Add(nameLabel);

                // Sits in the lower row of the right column, pushed to the right edge.
                var updateTimeLabel = new Label
                {
                    FontSize = 13d,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                mainGrid.Children.Add(updateTimeLabel);

                // Shares the top row with the name but sits in the right column, right-aligned and
                // bold green.
                var rainLabel = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    FontSize = 14d
                };
                Grid.SetRow(rainLabel, 0);
                Grid.SetColumn(rainLabel, 2);
                rainLabel.SetBinding(Label.TextProperty, "Rain");
                mainGrid.Children.Add(rainLabel);

                // Splits the 40-unit lower row of column 1 into two equal star rows. The code
                // takes the top half and the power/signal strip the bottom half.
                var codeGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(codeGrid, 1);
                Grid.SetColumn(codeGrid, 1);
                codeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                codeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                codeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var codeLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 14d,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(codeLabel, 0);
                Grid.SetColumn(codeLabel, 0);
                codeLabel.SetBinding(Label.TextProperty, "Code");
                codeGrid.Children.Add(codeLabel);

                // A one-cell grid where all four power and signal views overlap in the same cell.
                // They are separated only by margins and horizontal alignment: the power image at
                // the start, its label 20 units in, and the signal image and label centred.
                var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 0);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Scale shrinks the rendered image to half size without shrinking its layout slot.
                // The -8 left margin pulls the visible icon back toward the edge.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-8d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerString");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12d,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20d, 0d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Start
                };
                // No row is set, so the label stays in the default row 0, the same cell as the
                // power image.
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTest");
                statusGrid.Children.Add(powerLabel);

                // The 35-unit right margin moves the centred signal icon left of centre, which
                // keeps it clear of the signal label centred in the same cell.
                var signalImage = new Image
                {
                    Scale = 0.7,
                    Margin = new Thickness(0d, 0d, 35d, 0d),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalString");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTest");
                statusGrid.Children.Add(signalLabel);

                // Views added later in the same grid cell are drawn over earlier ones. The nesting
                // must be finished before the row is attached to the cell.
                codeGrid.Children.Add(statusGrid);
                mainGrid.Children.Add(codeGrid);
                rowLayout.Children.Add(mainGrid);
                // The StackLayout, with the tap recognizer attached, becomes the cell's single
                // root view.
                viewCell.View = rowLayout;
                return viewCell;
            }
        }
    }
}
