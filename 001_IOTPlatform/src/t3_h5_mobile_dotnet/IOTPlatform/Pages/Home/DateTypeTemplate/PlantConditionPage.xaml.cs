/*
 * Builds the view side of a Xamarin.Forms page. One method loads the page's XAML at runtime and
 * fills fields with the named elements found in it. The other builds, in code, a cell layout for a
 * point item, binding its labels and image to item properties and sending a single tap anywhere on
 * the cell to text_Click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlFilePath("Pages\\Home\\DateTypeTemplate\\PlantConditionPage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {

        private void __InitComponentRuntime()
        {
            // LoadFromXaml must run first, because the FindByName lookups below search the name
            // scope that loading the XAML creates.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::IOTPlatform.Pages.Home.DateTypeTemplate.PlantConditionPage));
            // Each string must match an x:Name in the XAML file, and that element must be of the
            // requested type.
            lblTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTitle");
            Stack_Layout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Stack_Layout");
            grid_switch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "grid_switch");
            pestimg_grid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "pestimg_grid");
            lbl_kind = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbl_kind");
            lbl_total = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbl_total");
            CvwPoints = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "CvwPoints");
        }

        private View CreatePointItemView()
        {
            // The fixed height of 100 is split among the rows. Rows 1 and 4 take 20 and 1 units,
            // so with zero spacing the remaining 79 units are shared equally by the three star
            // rows, about 26.3 each.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            // Column 0 holds the content, and the 1-unit column 1 holds a vertical divider line.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

            // The recognizer sits on the grid itself, so a tap on any child or on an empty gap
            // raises text_Click.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += text_Click;
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            // Binding paths resolve against the cell's BindingContext, so item objects need
            // properties named Name, Image, FullValue and UpdateTime, and a missing property
            // leaves its view empty.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var image = new Image();
            image.SetBinding(Image.SourceProperty, "Image");
            Grid.SetRow(image, 1);
            Grid.SetColumn(image, 0);
            grid.Children.Add(image);

            var valueLabel = new Label
            {
                TextColor = Color.FromRgb(35, 172, 56),
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center
            };
            valueLabel.SetBinding(Label.TextProperty, "FullValue");
            Grid.SetRow(valueLabel, 2);
            Grid.SetColumn(valueLabel, 0);
            grid.Children.Add(valueLabel);

            var timeLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            Grid.SetRow(timeLabel, 3);
            Grid.SetColumn(timeLabel, 0);
            grid.Children.Add(timeLabel);

            // The 10-unit top and bottom margins keep the vertical divider off the cell edges. The
            // row span of 4 covers the content rows but not the bottom divider row.
            var columnSeparator = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.FromRgb(234, 235, 235)
            };
            Grid.SetRow(columnSeparator, 0);
            Grid.SetColumn(columnSeparator, 1);
            Grid.SetRowSpan(columnSeparator, 4);
            grid.Children.Add(columnSeparator);

            // Spans both columns in the 1-unit last row, drawing a full-width horizontal line
            // under the cell.
            var rowSeparator = new StackLayout
            {
                BackgroundColor = Color.FromRgb(234, 235, 235)
            };
            Grid.SetRow(rowSeparator, 4);
            Grid.SetColumn(rowSeparator, 0);
            Grid.SetColumnSpan(rowSeparator, 2);
            grid.Children.Add(rowSeparator);

            return grid;
        }
    }
}
