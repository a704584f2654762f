/*
 * Code-built list cell templates for a Xamarin.Forms page, used in place of XAML, with two row
 * kinds: an on/off row and a value row. Both share a four-column grid that holds the bound name,
 * the update time and an arrow. Taps on the on/off row's control area go to Switch_Tapped, which
 * runs SwitchCommand on the BengFangConfigureViewModel instance registered in SimpleIoc. Row
 * contents come from bindings to Name, BooleanValue, Switching1, FullValue and UpdateTime on each
 * cell's binding context.
 */
using GalaSoft.MvvmLight.Ioc;
using IOTPlatform.Pages.Device.Page;
using IOTPlatform.SmartConfig;
using IOTPlatform.SmartConfig.Methods;
using IOTPlatform.SmartConfig.UDP;
using IOTPlatform.ViewModel.Device;
using IOTPlatform.ViewModel.Device.Shuifeiji;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
    public partial class BengFangSetingPage : ContentPage
    {
        public BengFangSetingPage()
        {
            InitializeComponent();
        }
        void Switch_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The view model is resolved from the container on every tap rather than read from
                // the tapped cell, and the command gets a null parameter, so it cannot tell from
                // its argument which row was tapped.
                var views = SimpleIoc.Default.GetInstance<BengFangConfigureViewModel>();
                views.SwitchCommand.Execute(null);
            }
            catch (Exception ex) { }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Shared by the switch's on color, the busy spinner and the value text, so the two row
        /// kinds match.
        /// </summary>
        private static readonly Color AccentGreen = Color.FromRgb(35, 172, 56);

        /// <summary>
        /// Columns are name, switch or value, update time, then arrow. On a 360-wide row, the 20 of
        /// padding and 150 of fixed columns leave 190, split 95 and 95 between the two star columns
        /// before column spacing.
        /// </summary>
        private static Grid CreateRowGrid()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            return grid;
        }

        private static void AddNameLabel(Grid grid)
        {
            var nameLabel = new Label { TextColor = Color.Black };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);
        }

        private static void AddUpdateTimeAndArrow(Grid grid)
        {
            // End alignment pushes the time against the arrow column.
            var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid.Children.Add(timeLabel);

            var arrow = new Image
            {
                Source = ImageSource.FromFile("arrows.png"),
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            // Column 3 is only 10 wide, so Scale 1.2 enlarges the arrow visually without widening
            // the column.
            Grid.SetColumn(arrow, 3);
            grid.Children.Add(arrow);
        }

        private object CreateSwitchCellTemplate()
        {
            var switchView = new ViewCell();
            var nameScope = new NameScope();
            // The cell gets its own name scope so that each templated row registers "SwitchView"
            // separately.
            NameScope.SetNameScope(switchView, nameScope);
            ((INameScope)nameScope).RegisterName("SwitchView", switchView);
            if (switchView.StyleId == null)
            {
                switchView.StyleId = "SwitchView";
            }

            var grid = CreateRowGrid();
            grid.RowSpacing = 0;
            AddNameLabel(grid);

            var switchLayout = new AbsoluteLayout { BackgroundColor = new Color(0, 0, 0, 0) };
            Grid.SetColumn(switchLayout, 1);
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += Switch_Tapped;
            switchLayout.GestureRecognizers.Add(tap);

            // The switch is disabled so its state changes only through the BooleanValue binding.
            // The user's intent reaches the view model through the tap recognizer on the enclosing
            // layout.
            var toggle = new Switch
            {
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                ThumbColor = Color.FromRgb(176, 196, 222),
                OnColor = AccentGreen,
                Scale = 1.3
            };
            // With All flags, bounds (1,1,1,1) are proportional, so the control fills the whole
            // AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(toggle, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(toggle, AbsoluteLayoutFlags.All);
            toggle.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            switchLayout.Children.Add(toggle);

            // It is added after the switch, so it draws over the switch while Switching1 is true.
            // The left margin shifts it right of the switch's center.
            var busy = new ActivityIndicator
            {
                Margin = new Thickness(30, 0, 0, 0),
                Color = AccentGreen,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutBounds(busy, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(busy, AbsoluteLayoutFlags.All);
            // Both visibility and spinning follow the same flag, so the spinner is hidden whenever
            // it is idle.
            busy.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
            busy.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
            switchLayout.Children.Add(busy);

            grid.Children.Add(switchLayout);
            AddUpdateTimeAndArrow(grid);

            switchView.View = grid;
            return switchView;
        }

        private object CreateValueCellTemplate()
        {
            var cell = new ViewCell();
            // This row has no gesture recognizer, so its value label only displays FullValue.
            NameScope.SetNameScope(cell, new NameScope());

            var grid = CreateRowGrid();
            AddNameLabel(grid);

            var valueLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = AccentGreen,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(valueLabel, 1);
            valueLabel.SetBinding(Label.TextProperty, "FullValue");
            grid.Children.Add(valueLabel);

            AddUpdateTimeAndArrow(grid);

            cell.View = grid;
            return cell;
        }

    }
}
