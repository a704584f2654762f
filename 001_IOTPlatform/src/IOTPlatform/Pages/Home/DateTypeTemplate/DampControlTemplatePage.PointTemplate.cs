/*
 * Nested helper that builds one grid cell per point, with its event handlers taken from the owning
 * page. The grid has an image column 48 wide and two equal star columns. Rows 0 to 3 come only
 * from the row indices passed to Children.Add, since no row definitions are added. Row 0 holds the
 * name and switch, row 1 the code and value, row 2 the time, and row 3 a parameter strip. Taps on
 * the switch area and on the parameter strip go to the page's own handlers.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    public partial class DampControlTemplatePage
    {
        /// <summary>
        /// 测点列表项模板：名称、开关、当前值、联动模式与上下限
        /// </summary>
        private sealed class PointTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because the tap handlers are subscribed
            /// from it.
            /// </summary>
            public DampControlTemplatePage root;

            public object LoadDataTemplate()
            {
                var grid = new Grid { Padding = new Thickness(10, 5), RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var image = new Image { Aspect = Aspect.AspectFit };
                image.SetBinding(Image.SourceProperty, "DevImage");
                grid.Children.Add(image, 0, 0);

                var nameLabel = new Label { FontSize = 14, TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 1, 0);

                var codeLabel = new Label { FontSize = 12 };
                codeLabel.SetBinding(Label.TextProperty, "Code");
                grid.Children.Add(codeLabel, 1, 1);

                // The switch is disabled, so taps land on this wrapper and go to the page's
                // Switch_Toggled.
                var switchLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                var switchTap = new TapGestureRecognizer();
                switchTap.Tapped += root.Switch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);
                var stateSwitch = new Switch { IsEnabled = false, OnColor = Color.FromHex("#23AC38") };
                stateSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                switchLayout.Children.Add(stateSwitch);
                // Added after the switch, so it is drawn over the switch while SwitchDianCi is
                // true, both for visibility and for spinning.
                var switchIndicator = new ActivityIndicator { Color = Color.FromHex("#23AC38") };
                switchIndicator.SetBinding(VisualElement.IsVisibleProperty, "SwitchDianCi");
                switchIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SwitchDianCi");
                switchLayout.Children.Add(switchIndicator);
                grid.Children.Add(switchLayout, 2, 0);

                var valueLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#23AC38") };
                // Shows the combined value-and-unit text rather than the raw value.
                valueLabel.SetBinding(Label.TextProperty, "FullValue2");
                grid.Children.Add(valueLabel, 2, 1);

                var timeLabel = new Label { FontSize = 12 };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 1, 2);

                // Columns 0 to 4 are created from the indices below: mode, "上限", Param3, "下限",
                // Param2.
                var modifyGrid = new Grid { ColumnSpacing = 5 };
                var modifyTap = new TapGestureRecognizer();
                modifyTap.Tapped += root.Modify_TapGestureRecognizer_Tapped;
                modifyGrid.GestureRecognizers.Add(modifyTap);
                var modeLabel = new Label { FontSize = 13, TextColor = Color.Black };
                modeLabel.SetBinding(Label.TextProperty, "Param1");
                modifyGrid.Children.Add(modeLabel, 0, 0);
                modifyGrid.Children.Add(new Label { Text = "上限", FontSize = 13 }, 1, 0);
                var highLabel = new Label { FontSize = 13, TextColor = Color.FromHex("#23AC38") };
                // The upper limit label shows Param3.
                highLabel.SetBinding(Label.TextProperty, "Param3");
                modifyGrid.Children.Add(highLabel, 2, 0);
                modifyGrid.Children.Add(new Label { Text = "下限", FontSize = 13 }, 3, 0);
                var lowLabel = new Label { FontSize = 13, TextColor = Color.FromHex("#23AC38") };
                // The lower limit label shows Param2.
                lowLabel.SetBinding(Label.TextProperty, "Param2");
                modifyGrid.Children.Add(lowLabel, 4, 0);
                // Spanning two columns from column 1 covers both star columns and leaves the image
                // column empty.
                Grid.SetColumnSpan(modifyGrid, 2);
                grid.Children.Add(modifyGrid, 1, 3);

                return new ViewCell { View = grid };
            }
        }
    }
}
