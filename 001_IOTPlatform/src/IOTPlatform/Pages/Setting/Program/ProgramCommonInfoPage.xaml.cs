/*
 * Builds this settings page's interface at runtime and supplies two item templates that are built
 * in code. First the page's XAML is loaded and each named element is stored in a field. Then one
 * template makes list rows for points, with the device name, the point name and a remove button.
 * The other template makes weekday image buttons. Button presses in both templates go to this
 * class's RemovePoin_Tapped and Weekday_Clicked handlers, which find the tapped item through the
 * button's inherited binding context.
 */
using System;
using System.Diagnostics;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Loads the page's XAML, then resolves each named element into a field. Loading must come
        /// first, because the names exist only after the XAML has been parsed. Any field read
        /// before this method runs is still unset.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml<ProgramCommonInfoPage>(this, typeof(ProgramCommonInfoPage));
            // Each lookup string must exactly match an x:Name in the XAML, and the type argument
            // must match that element's type. If either side is renamed without the other, the
            // field stays unset.
            lbl_title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "lbl_title");
            entry_name = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "entry_name");
            entry_condition = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IOTPlatform.Views.CustomEntry>((global::Xamarin.Forms.Element)this, "entry_condition");
            sw_rain = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>((global::Xamarin.Forms.Element)this, "sw_rain");
            grig_start_stop = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)this, "grig_start_stop");
            entry_open = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "entry_open");
            grid_aboutpoint = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "grid_aboutpoint");
            lvwPoint = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>((global::Xamarin.Forms.Element)this, "lvwPoint");
            stack_weekDay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "stack_weekDay");
            SegmentedControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Segmented.Control.SegmentedControl>((global::Xamarin.Forms.Element)this, "SegmentedControl");
            cg_collview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>((global::Xamarin.Forms.Element)this, "cg_collview");
            stack_jiange = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)this, "stack_jiange");
            time_collection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>((global::Xamarin.Forms.Element)this, "time_collection");
            entry_peifang = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IOTPlatform.Views.CustomEntry>((global::Xamarin.Forms.Element)this, "entry_peifang");
            entry_maxv = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "entry_maxv");
            lbl_slider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Span>((global::Xamarin.Forms.Element)this, "lbl_slider");
            slider_view = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Slider>((global::Xamarin.Forms.Element)this, "slider_view");
            bgStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "bgStack");
            groupView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>((global::Xamarin.Forms.Element)this, "groupView");
            pop_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "pop_listview");
            peifang_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>((global::Xamarin.Forms.Element)this, "peifang_listview");
            pointStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "pointStack");
            more_point_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>((global::Xamarin.Forms.Element)this, "more_point_listview");
            stack_btn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "stack_btn");
            Entry_Confirm = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>((global::Xamarin.Forms.Element)this, "Entry_Confirm");
            Entry_Cancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>((global::Xamarin.Forms.Element)this, "Entry_Cancel");
            customView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>((global::Xamarin.Forms.Element)this, "customView");
            new_timepicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::IOTPlatform.Views.CustomTimePicker>((global::Xamarin.Forms.Element)this, "new_timepicker");
        }

        /// <summary>
        /// The factory lambda runs once for each cell the list creates. Every row therefore gets
        /// its own controls and its own Clicked subscription, not a shared instance.
        /// </summary>
        private DataTemplate CreatePointItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // Both star columns split whatever width is left after the fixed 50-unit button
                // column. For a 300-wide row, the 10-unit padding on each side leaves 280. Taking
                // 50 from that leaves 230, so each label column gets 115.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path is resolved against the row item bound to the cell. If the item has no
                // DeviceName property, the label simply stays blank.
                deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetColumn(deviceLabel, 0);
                grid.Children.Add(deviceLabel);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // Shows the item's Name next to the device name. MaxLines of 1 keeps each row a
                // single line high, even for long names.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(nameLabel, 1);
                grid.Children.Add(nameLabel);

                // The transparent background leaves only the image visible. A height of 25 inside
                // a 50-wide column keeps the tap target small.
                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // The handler receives this button as sender. Its BindingContext is the row's
                // item, which is how the handler can tell which point to remove.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                // A ListView template must produce a Cell, so the grid is wrapped in a ViewCell.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Returns a bare view instead of a Cell, so this template suits item views such as
        /// CollectionView, not a ListView.
        /// </summary>
        private DataTemplate CreateWeekdayItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var stack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };

                var dayButton = new ImageButton
                {
                    WidthRequest = 40,
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Aspect = Aspect.AspectFit,
                    Scale = 1
                };
                // The picture for each day follows the item's Source value, so a day's look is set
                // by its data item, not by the button.
                dayButton.SetBinding(ImageButton.SourceProperty, "Source");
                // As with the point rows, the handler can tell which day was pressed only through
                // the sender's BindingContext.
                dayButton.Clicked += Weekday_Clicked;
                stack.Children.Add(dayButton);

                return stack;
            });
        }
    }
}
