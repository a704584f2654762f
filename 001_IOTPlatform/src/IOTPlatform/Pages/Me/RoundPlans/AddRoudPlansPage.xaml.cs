/*
 * Sets up the page from its compiled XAML and defines a list-cell template. The template shows
 * each bound item's Name above its ComCode, stacked vertically inside a ViewCell.
 */
using GalaSoft.MvvmLight.Command;
using IOTPlatform.Models.RoundPlan;
using IOTPlatform.Services.Loading;
using IOTPlatform.Services.Notify;
using IOTPlatform.Services.PageServices;
using IOTPlatform.ViewModels;
using IOTPlatform.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRoudPlansPage : ContentPage
    {
        public AddRoudPlansPage()
        {
            // Loads the XAML compiled at build time, as requested by the XamlCompilation
            // attribute. Elements named in the XAML are only usable after this call.
            InitializeComponent();
        }

        private static DataTemplate CreateTypeItemTemplate()
        {
            // The factory runs for each cell the list creates, so every cell gets its own labels
            // instead of sharing views.
            return new DataTemplate(() =>
            {
                var lbl_name = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The binding path resolves against the cell's BindingContext, which is the list
                // item.
                lbl_name.SetBinding(Label.TextProperty, new Binding("Name"));

                var lbl_code = new Label
                {
                    StyleId = "lbl_code",
                    FontSize = 14,
                    TextColor = Color.Black,
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };
                lbl_code.SetBinding(Label.TextProperty, new Binding("ComCode"));

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // The order of adding sets the display order, with the name on top and the code
                // below it.
                stack.Children.Add(lbl_name);
                stack.Children.Add(lbl_code);

                return new ViewCell { View = stack };
            });
        }
    }
}
