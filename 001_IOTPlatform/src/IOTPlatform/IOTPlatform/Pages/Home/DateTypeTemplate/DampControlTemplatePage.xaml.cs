/*
 * Builds the row layout for a list of devices shown on this page and sends row taps to commands on
 * ViewModel. The constructor loads the XAML, then sets DevSource's item template to a factory that
 * creates a fresh Grid of bound controls for each row. Each row binds by property name to its
 * item: image, online dot, name and code, a switch with a busy spinner, values, power and signal
 * status, and three parameters. Taps on the switch area or the parameter strip call the two public
 * handlers, which forward to ViewModel commands with a fixed argument.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DampControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Only sets up the list's visual template. Data and behaviour come from bindings on each
        /// row's item and from the two tap handlers below.
        /// </summary>
        public DampControlTemplatePage()
        {
            // Runs first because DevSource, used at the end of the constructor, is the XAML-named
            // element that this call sets up.
            InitializeComponent();

            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and gesture recognizers. Bindings have no explicit source, so they resolve
            // against the cell's BindingContext, which is the row's item.
            var dataTemplate = new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.Padding = new Thickness(10, 0);
                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;
                // The star heights 1, 0.3 and 1 total 2.3, so the middle row gets about 13% of the
                // row height and the top and bottom rows about 43.5% each.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // A fixed 60-unit image column, then two star columns that split what is left
                // equally. For example, a 360-wide row minus 20 of padding and 60 for the image
                // leaves 140 for each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // The image and online dot share an AbsoluteLayout so the dot can overlap the
                // image. A row span of 2 keeps this block out of the bottom row, which holds the
                // parameter strip.
                var StateImage = new AbsoluteLayout() { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(StateImage, 0);
                Grid.SetColumn(StateImage, 0);
                Grid.SetRowSpan(StateImage, 2);
                var DevImage = new Image
                {
                    HeightRequest = 60,
                    Scale = 0.8,
                    Aspect = Aspect.AspectFill
                };
                DevImage.SetBinding(Image.SourceProperty, "DevImage");
                StateImage.Children.Add(DevImage);
                var OnlineBox = new BoxView
                {
                    BackgroundColor = Color.Green,
                    Color = Color.FromRgb(118, 238, 0),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                // Absolute, unscaled bounds place the 10x10 dot at x=39 from the layout's top.
                // CornerRadius 5 is half its side, so the dot draws as a circle.
                AbsoluteLayout.SetLayoutBounds(OnlineBox, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(OnlineBox, AbsoluteLayoutFlags.None);
                // The dot shows only while the item's IsOnline is true.
                OnlineBox.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                StateImage.Children.Add(OnlineBox);
                grid.Children.Add(StateImage);



                // Fixed rows of 30 and 15 put the name above the smaller code. A long name is
                // truncated at its end instead of wrapping.
                var TitleLayout = new Grid() { RowSpacing = 0 };
                Grid.SetRow(TitleLayout, 0);
                Grid.SetColumn(TitleLayout, 1);
                TitleLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                TitleLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                var NameLabel = new Label
                {
                    IsEnabled = false,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(NameLabel, 0);
                Grid.SetColumn(NameLabel, 0);
                NameLabel.SetBinding(Label.TextProperty, "Name");
                TitleLayout.Children.Add(NameLabel);
                var CodeLabel = new Label
                {
                    FontSize = 13
                };
                Grid.SetRow(CodeLabel, 1);
                Grid.SetColumn(CodeLabel, 0);
                CodeLabel.SetBinding(Label.TextProperty, "Code");
                TitleLayout.Children.Add(CodeLabel);
                grid.Children.Add(TitleLayout);



                // This layout shares row 0, column 2 with ValueLayout, which is added to the same
                // cell later.
                var AddRemove = new AbsoluteLayout() { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(AddRemove, 0);
                Grid.SetColumn(AddRemove, 2);

                // The tap recognizer sits on the layout, not the switch. A tap anywhere in this
                // area raises the page's Switch_Toggled, not a Toggled event from the switch.
                var TapGesture = new TapGestureRecognizer();
                TapGesture.NumberOfTapsRequired = 1;
                TapGesture.Tapped += Switch_Toggled;
                AddRemove.GestureRecognizers.Add(TapGesture);
                // The switch is disabled, so its position shows only the item's BooleanValue. The
                // scale is 1.4 on Android, 1.2 on iOS and 1 on any other platform.
                var StateSwitch = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.End,
                    ThumbColor = Color.FromRgb(176, 196, 222),
                    OnColor = Color.FromRgb(35, 172, 56),
                    Scale = Device.RuntimePlatform == Device.Android ? 1.4 : Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                };
                // With all flags proportional, a size of 1,1 fills the layout. Proportional x and
                // y are multiplied by the leftover space, which is zero here, so the switch fills
                // the whole area.
                AbsoluteLayout.SetLayoutBounds(StateSwitch, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(StateSwitch, AbsoluteLayoutFlags.All);
                StateSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                AddRemove.Children.Add(StateSwitch);
                // The left margin of 80 pushes the spinner right, toward the switch. Its
                // transparent background keeps the switch visible behind it.
                var SwitchIndicator = new ActivityIndicator()
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Color = Color.FromRgb(35, 172, 56),
                    Scale = 1.2,
                };
                AbsoluteLayout.SetLayoutBounds(SwitchIndicator, new Rectangle(1, 1, 1, 1));
                AbsoluteLayout.SetLayoutFlags(SwitchIndicator, AbsoluteLayoutFlags.All);
                // The same item property both shows the spinner and runs its animation, so the two
                // stay in step.
                SwitchIndicator.SetBinding(VisualElement.IsVisibleProperty, "SwitchDianCi");
                SwitchIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "SwitchDianCi");
                AddRemove.Children.Add(SwitchIndicator);
                grid.Children.Add(AddRemove);



                // Two equal star rows in the same cell as the switch area: the value with its unit
                // on top, FullValue2 below.
                var ValueLayout = new Grid() { RowSpacing = 0, VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(ValueLayout, 0);
                Grid.SetColumn(ValueLayout, 2);
                ValueLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                ValueLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                var ValueSpan = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                };
                ValueSpan.SetBinding(Span.TextProperty, "Value3");
                var UnitSpan = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12,
                };
                UnitSpan.SetBinding(Span.TextProperty, "Unit3");
                // FormattedText joins Value3 and Unit3 in one label. The number is drawn at 15 and
                // the unit at 12, both bold, with no separator added between them.
                var ValueLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromRgb(35, 172, 56),
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            ValueSpan,
                            UnitSpan
                        }
                    }
                };
                Grid.SetRow(ValueLabel, 0);
                Grid.SetColumn(ValueLabel, 0);
                ValueLayout.Children.Add(ValueLabel);

                var FullValueLabel = new Label
                {
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                Grid.SetRow(FullValueLabel, 1);
                Grid.SetColumn(FullValueLabel, 0);
                FullValueLabel.SetBinding(Label.TextProperty, "FullValue2");
                ValueLayout.Children.Add(FullValueLabel);
                grid.Children.Add(ValueLayout);

                // End alignment on both axes places the update time at the bottom right of the
                // middle row's value column.
                var ValueTime = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(ValueTime, 1);
                Grid.SetColumn(ValueTime, 2);
                ValueTime.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(ValueTime);

                // All four status children sit in one column and row. They are kept apart only by
                // alignment, margins and padding, so changing one of these can make them overlap.
                var StateGrid = new Grid()
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(StateGrid, 1);
                Grid.SetColumn(StateGrid, 1);
                StateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The negative horizontal margin and 0.5 scale pull the power icon toward the
                // cell's left edge.
                var PowerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-5, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(PowerImage, 0);
                Grid.SetColumn(PowerImage, 0);
                PowerImage.SetBinding(Image.SourceProperty, "PowerString");
                StateGrid.Children.Add(PowerImage);
                // Horizontal padding of 25 starts the power text to the right of the power icon at
                // the start of the cell. No row is set, so it takes row 0 like the icon.
                var PowerLabel = new Label()
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(25, 0)
                };
                Grid.SetColumn(PowerLabel, 0);
                PowerLabel.SetBinding(Label.TextProperty, "PowerTest");
                StateGrid.Children.Add(PowerLabel);
                // The signal icon is centred, and its right margin of 30 shifts its centre left of
                // the signal text.
                var SignalImage = new Image
                {
                    Scale = 0.7,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 30, 0),
                };
                Grid.SetRow(SignalImage, 0);
                Grid.SetColumn(SignalImage, 0);
                SignalImage.SetBinding(Image.SourceProperty, "SignalString");
                StateGrid.Children.Add(SignalImage);
                var SignalLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0),
                    FontSize = 12,
                };
                Grid.SetColumn(SignalLabel, 0);
                SignalLabel.SetBinding(Label.TextProperty, "SignalTest");
                StateGrid.Children.Add(SignalLabel);

                grid.Children.Add(StateGrid);

                // The parameter strip fills the bottom row across both star columns. This is the
                // only child placed in row 2.
                var ModifyGrid = new Grid()
                {
                    ColumnSpacing = 10,
                    RowSpacing = 0,
                };
                Grid.SetRow(ModifyGrid, 2);
                Grid.SetColumn(ModifyGrid, 1);
                Grid.SetColumnSpan(ModifyGrid, 2);
                ModifyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Auto columns take the width of the fixed caption labels. Columns 0, 2 and 4
                // split the remaining width equally among Param1, Param3 and Param2, with 10
                // spacing between columns.
                ModifyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                ModifyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                ModifyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                ModifyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The recognizer covers the whole strip, so a tap on any parameter or caption
                // raises the same handler.
                var TapGesture1 = new TapGestureRecognizer();
                TapGesture1.NumberOfTapsRequired = 1;
                TapGesture1.Tapped += Modify_TapGestureRecognizer_Tapped;
                ModifyGrid.GestureRecognizers.Add(TapGesture1);
                var Param1Label = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(Param1Label, 0);
                Param1Label.SetBinding(Label.TextProperty, "Param1");
                ModifyGrid.Children.Add(Param1Label);
                // The fixed caption 上限 sits in column 1, between Param1 and Param3.
                var UpperLabel = new Label
                {
                    FontSize = 13,
                    Text = "上限",
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(UpperLabel, 1);
                ModifyGrid.Children.Add(UpperLabel);
                var Param3Label = new Label
                {
                    FontSize = 13,
                    TextColor = Color.FromRgb(35, 172, 56),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(Param3Label, 2);
                Param3Label.SetBinding(Label.TextProperty, "Param3");
                ModifyGrid.Children.Add(Param3Label);
                // The fixed caption 下限 sits in column 3, between Param3 and Param2.
                var LowerLabel = new Label
                {
                    FontSize = 13,
                    Text = "下限",
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(LowerLabel, 3);
                ModifyGrid.Children.Add(LowerLabel);
                var Param2Label = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromRgb(35, 172, 56),
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(Param2Label, 4);
                Param2Label.SetBinding(Label.TextProperty, "Param2");
                ModifyGrid.Children.Add(Param2Label);
                grid.Children.Add(ModifyGrid);

                // Each call returns a new cell wrapping the grid, so controls are never shared
                // between rows.
                return new ViewCell { View = grid };
            });

               // Assigning the template here makes every row DevSource creates from now on use the
               // layout above.
               this.DevSource.ItemTemplate = dataTemplate;
        }
        /// <summary>
        /// Does not read sender or e, so the tapped row's item is not passed along. CanExecute is
        /// checked with null, but Execute is called with the constant 13 whichever row was tapped.
        /// </summary>
        public void Switch_Toggled(object sender, EventArgs e)
        {
            if (ViewModel.Switch_ToggledCommand.CanExecute(null))
            {
                ViewModel.Switch_ToggledCommand.Execute(13);
            }
        }
        /// <summary>
        /// Works like Switch_Toggled for the parameter strip. It ignores which row raised the tap
        /// and passes the constant 13 to the command only when CanExecute(null) returns true.
        /// </summary>
        public void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (ViewModel.Modify_TapGestureRecognizer_TappedCommand.CanExecute(null))
            {
                ViewModel.Modify_TapGestureRecognizer_TappedCommand.Execute(13);
            }
        }
    }

}
