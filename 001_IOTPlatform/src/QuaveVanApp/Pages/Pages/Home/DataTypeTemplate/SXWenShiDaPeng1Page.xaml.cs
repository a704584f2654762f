/*
 * Builds one tile in code: a five-row, two-column Grid whose top and fourth labels bind to Name
 * and UpdateTime on the binding context, with a fixed image and fixed status text between them. A
 * single-tap recognizer on the grid sends taps to this class's text_Click handler. Grey stack
 * layouts fill the 1-unit right column and the 1-unit bottom row, acting as divider lines.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SXWenShiDaPeng1Page : ContentPage
	{
	    private object LoadDataTemplate() {
	        Grid grid = new Grid
	        {
	            RowSpacing = 0.0,
	            ColumnSpacing = 0.0,
	            HeightRequest = 100.0
	        };
	        // Rows 0, 2 and 3 share what is left after the fixed rows. With HeightRequest 100 and
	        // zero spacing, each star row gets about (100 - 20 - 1) / 3 ≈ 26 units.
	        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
	        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20.0) });
	        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
	        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
	        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0) });
	        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
	        // Column 1 is only 1 unit wide and is reserved for the vertical divider added below.
	        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0) });

	        // The recognizer sits on the grid itself, so a tap anywhere on the tile reaches
	        // text_Click.
	        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
	        tapGestureRecognizer.Tapped += text_Click;
	        grid.GestureRecognizers.Add(tapGestureRecognizer);

	        Label lbl_name = new Label
	        {
	            HorizontalTextAlignment = TextAlignment.Center,
	            TextColor = Color.Black
	        };
	        Grid.SetRow(lbl_name, 0);
	        Grid.SetColumn(lbl_name, 0);
	        // The text comes from whatever BindingContext the grid gets.
	        lbl_name.SetBinding(Label.TextProperty, "Name");
	        grid.Children.Add(lbl_name);

	        // The image and the status label below are constant, so every tile shows the same
	        // state whatever item is bound.
	        Image image = new Image { Source = ImageSource.FromFile("bz_auto_open.png") };
	        Grid.SetRow(image, 1);
	        Grid.SetColumn(image, 0);
	        grid.Children.Add(image);

	        Label label = new Label
	        {
	            Text = "开到位",
	            HorizontalOptions = LayoutOptions.Center,
	            TextColor = new Color(0.19607843458652496, 0.6745098233222961, 0.21960784494876862, 1.0),
	            FontAttributes = FontAttributes.Bold,
	            FontSize = 14.0
	        };
	        Grid.SetRow(label, 2);
	        Grid.SetColumn(label, 0);
	        grid.Children.Add(label);

	        Label lbl_updateTime = new Label
	        {
	            FontSize = 12.0,
	            HorizontalTextAlignment = TextAlignment.Center
	        };
	        Grid.SetRow(lbl_updateTime, 3);
	        Grid.SetColumn(lbl_updateTime, 0);
	        lbl_updateTime.SetBinding(Label.TextProperty, "UpdateTime");
	        grid.Children.Add(lbl_updateTime);

	        // The 10-unit top and bottom margins keep the vertical divider shorter than the tile.
	        // Its row span stops before row 4.
	        StackLayout stackLayout = new StackLayout
	        {
	            Margin = new Thickness(0.0, 10.0, 0.0, 10.0),
	            BackgroundColor = new Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1.0)
	        };
	        Grid.SetRow(stackLayout, 0);
	        Grid.SetColumn(stackLayout, 1);
	        Grid.SetRowSpan(stackLayout, 4);
	        grid.Children.Add(stackLayout);

	        StackLayout stackLayout2 = new StackLayout
	        {
	            BackgroundColor = new Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1.0)
	        };
	        Grid.SetRow(stackLayout2, 4);
	        Grid.SetColumn(stackLayout2, 0);
	        // Spanning both columns makes the bottom line run under the vertical divider too.
	        Grid.SetColumnSpan(stackLayout2, 2);
	        grid.Children.Add(stackLayout2);

	        return grid;
	    }
	}
}
