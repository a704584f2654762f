/*
 * Builds the page in code: a title bar with back and add taps, a two-segment switch, a list whose
 * rows come from three templates, and a hidden popup with two choices; the controls are then
 * stored in fields.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var labelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 14d },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            };
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0, 0, 0, 0) }
                }
            };
            resources.Add(imageStyle);

            var commonTemplate = new DataTemplate();
            var commonLoader = new CommonTemplateLoader
            {
                parentValues = new object[] { commonTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)commonTemplate).LoadTemplate = commonLoader.LoadDataTemplate;
            resources.Add("commonTemplate", commonTemplate);

            var commonLinkTemplate = new DataTemplate();
            var commonLinkLoader = new CommonLinkTemplateLoader
            {
                parentValues = new object[] { commonLinkTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)commonLinkTemplate).LoadTemplate = commonLinkLoader.LoadDataTemplate;
            resources.Add("commonLinkTemplate", commonLinkTemplate);

            var roundingTemplate = new DataTemplate();
            var roundingLoader = new RoundingTemplateLoader
            {
                parentValues = new object[] { roundingTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)roundingTemplate).LoadTemplate = roundingLoader.LoadDataTemplate;
            resources.Add("roundingTemplate", roundingTemplate);

            var programDataTemplateSelector = new ProgramDataTemplateSelector
            {
                CommonDataTemplate = commonTemplate,
                CommonLinkDataTemplate = commonLinkTemplate,
                RoundingDataTemplate = roundingTemplate
            };
            resources.Add("programDataTemplateSelector", programDataTemplateSelector);

            var backgroundColor = Color.FromHex("#EAEBEB");

            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backStack = new StackLayout();
            Grid.SetRow(backStack, 0);
            Grid.SetColumn(backStack, 0);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = ImageSource.FromFile("back.png"),
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack);

            var titleLabel = new Label
            {
                Text = "程序管理",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleGrid.Children.Add(titleLabel);

            var addStack = new StackLayout();
            Grid.SetRow(addStack, 0);
            Grid.SetColumn(addStack, 2);
            var addTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addTap.Tapped += AddProgram_Tapped;
            addStack.GestureRecognizers.Add(addTap);
            addStack.Children.Add(new Image
            {
                Source = ImageSource.FromFile("add.png"),
                Scale = 0.9,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(addStack);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { BackgroundColor = backgroundColor };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var segmentedControl = new global::Plugin.Segmented.Control.SegmentedControl
            {
                SelectedSegment = 0,
                TintColor = Color.FromHex("#40B8EC"),
                TextColor = Color.White,
                SelectedTextColor = Color.White,
                BorderColor = new Color(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#B8B8B8"),
                BorderWidth = 0,
                FontSize = 16,
                Margin = new Thickness(3)
            };
            segmentedControl.OnSegmentSelected += SegmentedControl_OnSegmentSelected;
            segmentedControl.Children.Add(new global::Plugin.Segmented.Control.SegmentedControlOption { Text = "普通程序" });
            segmentedControl.Children.Add(new global::Plugin.Segmented.Control.SegmentedControlOption { Text = "轮灌程序" });
            mainStack.Children.Add(segmentedControl);

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = new Color(0, 0, 0, 0),
                Color = Color.FromHex("#23AC38")
            };
            mainStack.Children.Add(activityIndicator);

            var programList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = programDataTemplateSelector,
                HasUnevenRows = true,
                BackgroundColor = backgroundColor,
                SelectionMode = ListViewSelectionMode.Single,
                SeparatorVisibility = SeparatorVisibility.None
            };
            programList.ItemTapped += LvwDevices_ItemTapped;
            mainStack.Children.Add(programList);
            rootLayout.Children.Add(mainStack);

            var backgroundStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(backgroundStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            backgroundStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(backgroundStack);

            var groupBox = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupBox, new Rectangle(0.5, 0.5, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(groupBox, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupBox);

            var groupLayout = new Grid
            {
                Padding = new Thickness(20),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(groupLayout, new Rectangle(0.5, 0.5, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(groupLayout, AbsoluteLayoutFlags.All);
            groupLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            groupLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            groupLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            groupLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var normalLabel = new Label
            {
                Text = "普通程序",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(normalLabel, 0);
            var normalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            normalTap.Tapped += Normal_Tapped;
            normalLabel.GestureRecognizers.Add(normalTap);
            groupLayout.Children.Add(normalLabel);

            var firstSeparator = new StackLayout { BackgroundColor = backgroundColor };
            Grid.SetRow(firstSeparator, 1);
            groupLayout.Children.Add(firstSeparator);

            var lunGuanLabel = new Label
            {
                Text = "轮灌程序",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lunGuanLabel, 2);
            var lunGuanTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            lunGuanTap.Tapped += LunGuan_Tapped;
            lunGuanLabel.GestureRecognizers.Add(lunGuanTap);
            groupLayout.Children.Add(lunGuanLabel);

            var secondSeparator = new StackLayout { BackgroundColor = backgroundColor };
            Grid.SetRow(secondSeparator, 3);
            groupLayout.Children.Add(secondSeparator);

            rootLayout.Children.Add(groupLayout);

            SegmentedControl = segmentedControl;
            indicator = activityIndicator;
            lvw_program = programList;
            bgStack = backgroundStack;
            groupView = groupBox;
            groupGrid = groupLayout;

            Content = rootLayout;
        }
    }
}
