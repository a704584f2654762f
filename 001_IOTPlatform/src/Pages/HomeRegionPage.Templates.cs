/*
 * Builds the item templates for the home region page's lists in code: group rows with and without
 * a child arrow, weather forecast days, land regions, sub-regions and data types. Each loader
 * returns object so it can be handed to a DataTemplate as its factory. Every row shows its text
 * through BoundLabel, which binds to a property of the row's item.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public partial class HomeRegionPage
    {
        private string m_weatherKey;
        private Grid Weather_Grid;
        private Image wea_rq;
        private Label wea_tq, wea_loc, lbl_weather, labl_wea, lblPrec, lblWind_dir, lblWind_class, lblPercent_class;
        private CollectionView weather_forever, land_regions, sub_region;
        private ListView GroupListView, type_listview;
        private StackLayout groupStack, typeGroupStack;

        /// <summary>
        /// Creates a vertically centred label whose Text follows the named property of the row's
        /// binding context, optionally through a String.Format pattern. For example, with format
        /// "{0}℃" and TempDay 25 it shows 25℃.
        /// </summary>
        private static Label BoundLabel(string path, string format = null)
        {
            var label = new Label { VerticalOptions = LayoutOptions.Center };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            return label;
        }

        private object LoadHaschildTemplate()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0) };
            stack.Children.Add(BoundLabel("Name"));
            // The trailing ">" pushed to the row's end marks rows that lead to child entries;
            // LoadUnhaschildTemplate builds the same row without it.
            stack.Children.Add(new Label { Text = ">", HorizontalOptions = LayoutOptions.EndAndExpand });
            // A ListView template has to produce a Cell, hence the ViewCell here and in the other
            // ListView-style loaders. The forecast, land and sub-region loaders return a bare
            // layout instead, which item views such as CollectionView accept but a ListView does
            // not.
            return new ViewCell { View = stack };
        }

        private object LoadUnhaschildTemplate()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0) };
            stack.Children.Add(BoundLabel("Name"));
            return new ViewCell { View = stack };
        }

        private object LoadWeatherForecastTemplate()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
            stack.Children.Add(BoundLabel("Weekdays"));
            stack.Children.Add(BoundLabel("ConditionDay"));
            // Night and day temperatures sit side by side, so 18 and 25 read as "18~25℃".
            stack.Children.Add(BoundLabel("TempNight", "{0}~"));
            stack.Children.Add(BoundLabel("TempDay", "{0}℃"));
            return stack;
        }

        private object LoadLandRegionTemplate()
        {
            var stack = new StackLayout { Padding = new Thickness(10, 5) };
            // The background colour comes from each region's own BgkColor property, so rows can
            // differ in colour without the template choosing any.
            stack.SetBinding(VisualElement.BackgroundColorProperty, "BgkColor");
            stack.Children.Add(BoundLabel("Name"));
            return stack;
        }

        private object LoadSubRegionTemplate()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5) };
            stack.Children.Add(BoundLabel("Name"));
            // Device count with the 台 suffix; for example, 3 shows as "3台".
            stack.Children.Add(BoundLabel("SubDevicesCount", "{0}台"));
            return stack;
        }

        private object LoadDataTypeTemplate()
        {
            var stack = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 0) };
            stack.Children.Add(BoundLabel("Name"));
            return new ViewCell { View = stack };
        }
    }
}
