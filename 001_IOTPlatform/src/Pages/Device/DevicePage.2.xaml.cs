/*
 * Shows one device's attributes as a list, each row giving an attribute's name, value and update
 * time, with an edit control that appears only for a logged-in user. The constructor builds the
 * XAML tree and then attaches a code-built row template to DeviceAttrView. When the page appears,
 * the list scrolls to the last attribute in the view model, and a new binding context passes its
 * busy flag to the page.
 */
using System.Linq;
using IOTPlatform.Abstractions;
using IOTPlatform.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        public DevicePage()
        {
            InitializeComponent();
            // This runs after InitializeComponent because edit and DeviceAttrView exist only once
            // the XAML has been loaded.
            InitComp();

        }
        private void InitComp()
        {
            // App.IsLogin is read once, at construction, so a later login does not change this
            // visibility.
            edit.IsVisible = App.IsLogin;
            DataTemplate template = new DataTemplate(()=> {
                //创建ViewCell对象

                Grid grid = new Grid { Padding = new Thickness(10, 0) };
                grid.VerticalOptions = LayoutOptions.Center;
                //创建四列
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The time column is a fixed 140 units wide, and the 10-unit fourth column holds
                // no child, so it acts as a right margin.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                Label input = new Label { TextColor = Color.Black };
                input.SetBinding(Label.TextProperty, "Name");

                Label value = new Label { FontAttributes=FontAttributes.Bold, TextColor= Color.FromRgb(35, 172, 56), HorizontalOptions = LayoutOptions.Center };
                value.SetBinding(Label.TextProperty, "Value");
                // The name label sets no column, so it defaults to column 0.
                value.SetValue(Grid.ColumnProperty, 1);

                Label time = new Label { HorizontalTextAlignment = TextAlignment.End };
                time.SetBinding(Label.TextProperty, "UpdateTime");
                time.SetValue(Grid.ColumnProperty, 2);

                grid.Children.Add(input);
                grid.Children.Add(value);
                grid.Children.Add(time);

                var valuecell = new ViewCell { View= grid };
                return valuecell;
            });


            DeviceAttrView.ItemTemplate = template;
        }
        protected override void OnAppearing()
        {
            // The direct cast throws unless BindingContext is a DevicePageVM by the time the page
            // appears.
            var attrs = ((DevicePageVM)this.BindingContext).DeviceAttrs;
            // On an empty list there is nothing to scroll to, so the scroll is skipped.
            if (attrs.Any())
                DeviceAttrView.ScrollTo(attrs.Last(), ScrollToPosition.MakeVisible, true);
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var di = BindingContext as DevicePageVM;
            // The busy flag is copied once, so later changes to the view model's IsBusy do not
            // reach the page through this line.
            base.IsBusy = di.IsBusy;
        }

    }
}
