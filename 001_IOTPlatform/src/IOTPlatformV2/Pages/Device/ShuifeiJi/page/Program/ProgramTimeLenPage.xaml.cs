/*
 * Provides a Xamarin.Forms page whose constructor loads its XAML layout, plus a helper that builds
 * a list item template: a transparent one-column grid holding a bold, centered label whose text
 * and background come from each item's Name and BgkColor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramTimeLenPage : ContentPage
	{
		public ProgramTimeLenPage ()
		{
			// Builds the XAML-defined layout; named elements stay null until this runs.
			InitializeComponent ();
		}

        private static DataTemplate CreateRegionItemTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own grid and label.
            return new DataTemplate(() =>
            {
                // Alpha zero makes the grid fully transparent, so only the label's bound
                // background shows.
                var grid = new Grid
                {
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

                var label = new Label
                {
                    Margin = new Thickness(3, 0, 3, 0),
                    TextColor = Color.Black,
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, 0);
                // Bindings resolve against each item's BindingContext by string name, so renaming
                // those properties silently breaks them.
                label.SetBinding(VisualElement.BackgroundColorProperty, "BgkColor");
                label.SetBinding(Label.TextProperty, "Name");

                grid.Children.Add(label);
                return grid;
            });
        }
    }
}
