/*
 * Builds the row templates for a Xamarin.Forms device list. Each of the two DataTemplate factories
 * produces a ViewCell on the same four-column grid: a bound name, a value, a bound update time and
 * an arrow image. The reading template shows "WeathValue" as a bold green label. The editable
 * template instead puts a CustomEntry bound to "Value" and wires its Focused event to
 * Blue_PWD_Focused.
 */
using GalaSoft.MvvmLight.Messaging;
using IOTPlatform.Community;
using IOTPlatform.Hellper;
using IOTPlatform.Models;
using IOTPlatform.ViewModels;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        /// <summary>
        /// Shared by both templates so read-only and editable values show the same green.
        /// </summary>
        private static readonly Color ValueColor = Color.FromRgb(35, 172, 56);

        public DevicePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Columns are 0 name, 1 value, 2 time and 3 arrow. The two star columns split what is left
        /// after the fixed 150 units. For example, a 400-wide row minus 20 padding leaves 380, and
        /// 380 minus 150 gives 115 each.
        /// </summary>
        private static Grid CreateRowGrid()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            return grid;
        }

        private static void AddNameLabel(Grid grid)
        {
            // No column is set, so the label falls into column 0; its text comes from the row's
            // Name.
            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);
        }

        private static void AddTimeAndArrow(Grid grid)
        {
            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            var arrow = new Image
            {
                Source = "arrows.png",
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            Grid.SetColumn(arrow, 3);
            grid.Children.Add(arrow);
        }

        private DataTemplate CreateReadingTemplate()
        {
            // The lambda runs for each cell the list creates, so every row gets its own grid and
            // controls.
            return new DataTemplate(() =>
            {
                var grid = CreateRowGrid();
                AddNameLabel(grid);

                var valueLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    TextColor = ValueColor,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLabel, 1);
                valueLabel.SetBinding(Label.TextProperty, "WeathValue");
                grid.Children.Add(valueLabel);

                AddTimeAndArrow(grid);
                return new ViewCell { View = grid };
            });
        }

        private DataTemplate CreateEditableTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = CreateRowGrid();
                AddNameLabel(grid);

                var valueHolder = new StackLayout();
                Grid.SetColumn(valueHolder, 1);
                var valueEntry = new CustomEntry
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    TextColor = ValueColor,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Entry.Text binds two-way by default, so typed text is written back to the item's
                // Value.
                valueEntry.SetBinding(Entry.TextProperty, "Value");
                // Every cell's entry raises the same page-level focus handler.
                valueEntry.Focused += Blue_PWD_Focused;
                valueHolder.Children.Add(valueEntry);
                grid.Children.Add(valueHolder);

                AddTimeAndArrow(grid);
                return new ViewCell { View = grid };
            });
        }
    }
}
