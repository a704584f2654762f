/*
 * Code-behind for a settings page that builds its list rows in code. __InitComponentRuntime loads
 * the page's XAML and then copies each named element into a field, so it must run before any of
 * those fields are read. The two template factories give list views their row layout: one makes a
 * three-column row with a remove button wired to RemovePoin_Tapped, and the other makes a single
 * centered label. Both rows bind by property name to the item each row shows.
 */
using IOTPlatform.Views;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    public partial class AddProgramLGPage : ContentPage, Services.IDataUpdatable
    {
        private void __InitComponentRuntime() {
            // The XAML has to be loaded first because the named elements only exist and can be
            // found after this call. Every lookup below depends on it.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(IOTPlatform.Pages.Setting.AddProgramLGPage));
            entry_name = this.FindByName<Xamarin.Forms.Entry>("entry_name");
            dpStartDate = this.FindByName<Xamarin.Forms.DatePicker>("dpStartDate");
            start_layout = this.FindByName<Xamarin.Forms.StackLayout>("start_layout");
            start_label = this.FindByName<Xamarin.Forms.Label>("start_label");
            entry_peifang = this.FindByName<IOTPlatform.Views.CustomEntry>("entry_peifang");
            lbl_interval = this.FindByName<Xamarin.Forms.Entry>("lbl_interval");
            entry_cycle = this.FindByName<Xamarin.Forms.Entry>("entry_cycle");
            entry_maxv = this.FindByName<Xamarin.Forms.Entry>("entry_maxv");
            entry_condition = this.FindByName<IOTPlatform.Views.CustomEntry>("entry_condition");
            sw_rain = this.FindByName<Xamarin.Forms.Switch>("sw_rain");
            grig_start_stop = this.FindByName<Xamarin.Forms.Grid>("grig_start_stop");
            entry_open = this.FindByName<Xamarin.Forms.Entry>("entry_open");
            grid_aboutpoint = this.FindByName<Xamarin.Forms.StackLayout>("grid_aboutpoint");
            lvwPoint = this.FindByName<Xamarin.Forms.ListView>("lvwPoint");
            // Unlike the others, this lookup returns a Span, which is a piece of formatted label
            // text rather than a view.
            lbl_slider = this.FindByName<Xamarin.Forms.Span>("lbl_slider");
            slider_view = this.FindByName<Xamarin.Forms.Slider>("slider_view");
            bgStack = this.FindByName<Xamarin.Forms.StackLayout>("bgStack");
            groupView = this.FindByName<Xamarin.Forms.BoxView>("groupView");
            pop_listview = this.FindByName<Xamarin.Forms.StackLayout>("pop_listview");
            peifang_listview = this.FindByName<Xamarin.Forms.ListView>("peifang_listview");
            pointStack = this.FindByName<Xamarin.Forms.StackLayout>("pointStack");
            more_point_listview = this.FindByName<Xamarin.Forms.ListView>("more_point_listview");
            stack_btn = this.FindByName<Xamarin.Forms.StackLayout>("stack_btn");
            Entry_Confirm = this.FindByName<Xamarin.Forms.Button>("Entry_Confirm");
            Entry_Cancel = this.FindByName<Xamarin.Forms.Button>("Entry_Cancel");
            customView = this.FindByName<Xamarin.Forms.StackLayout>("customView");
            new_timepicker = this.FindByName<IOTPlatform.Views.CustomTimePicker>("new_timepicker");
        }

        // Row of a chosen point: device name, point name and a remove button.
        private DataTemplate CreatePointItemTemplate()
        {
            // The factory lambda runs each time the list creates a cell, so each row gets its own
            // grid, labels and button subscription.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The two star columns share what is left after the fixed 50-unit button column.
                // For example, a 350-wide row minus 10 padding on each side leaves 330, minus 50
                // is 280, so each label column gets 140.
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
                Grid.SetColumn(deviceLabel, 0);
                // This binding resolves against the row item's DeviceName property. If the item
                // has no such property, the label simply stays empty.
                deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(deviceLabel);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // A zero alpha makes the background transparent, so only the image shows.
                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetColumn(removeButton, 2);
                // The button inherits the row's BindingContext, so inside the handler the sender
                // carries the item of the row that was clicked.
                removeButton.Clicked += RemovePoin_Tapped;
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }

        // Row showing a single centered name.
        private DataTemplate CreateNameItemTemplate()
        {
            // Each row binds only Name, so any item exposing a Name property can use this
            // template.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                return new ViewCell { View = nameLabel };
            });
        }
    }
}
