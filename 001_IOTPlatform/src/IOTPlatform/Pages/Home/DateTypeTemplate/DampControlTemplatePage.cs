/*
 * Builds this page entirely in code: a custom title bar with a tappable back image, a point list
 * rendered through PointTemplate, and a hidden dialog with a switch, two humidity entries and
 * confirm/cancel buttons, overlaid by an AbsoluteLayout.
 */
using System;
using System.Linq;

using Microsoft.AspNetCore.SignalR.Client;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    using Device = Xamarin.Forms.Device;
    public partial class DampControlTemplatePage : ContentPage
    {
        private Label lblTitle;
        private ActivityIndicator indicator;
        private ListView lvwPoints;
        private StackLayout bgStack;
        private BoxView groupView;
        private Grid groupStack;
        /// <summary>
        /// Its toggled state is bound to "BooleanValue" on whatever binding context the page or
        /// switch receives.
        /// </summary>
        private Switch sw_tog;
        private Entry entry_high;
        private Entry entry_low;

        public DampControlTemplatePage()
        {
            InitializeComponent();

            // The indicator is created already running, so it is hidden here until loading needs
            // it.
            indicator.IsVisible = false;
        }

        private void InitializeComponent()
        {
            var themeColor = Color.FromHex("#23AC38");
            var clearColor = new Color(0, 0, 0, 0);

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backStack = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack, 0, 0);

            lblTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(lblTitle, 1, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page content
            var rootLayout = new AbsoluteLayout();

            var listStack = new StackLayout { BackgroundColor = Color.White };
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);

            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = clearColor,
                Color = themeColor
            };
            listStack.Children.Add(indicator);

            lvwPoints = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 110,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwPoints.ItemSelected += LvwPoints_ItemSelected;
            var pointTemplate = new PointTemplate { root = this };
            lvwPoints.ItemTemplate = new DataTemplate(pointTemplate.LoadDataTemplate);
            listStack.Children.Add(lvwPoints);
            rootLayout.Children.Add(listStack);

            // Dialog background
            bgStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Dialog
            groupStack = new Grid
            {
                IsVisible = false,
                RowSpacing = 3,
                ColumnSpacing = 0,
                Padding = new Thickness(20, 10, 20, 0)
            };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var switchLabel = new Label
            {
                Text = "联动开关",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            groupStack.Children.Add(switchLabel, 0, 0);

            sw_tog = new Switch
            {
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = themeColor
            };
            sw_tog.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
            {
                sw_tog.Scale = 1.2;
            }
            groupStack.Children.Add(sw_tog, 1, 0);

            var highLabel = new Label
            {
                Text = "湿度上限(%)",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            groupStack.Children.Add(highLabel, 0, 1);

            entry_high = new Entry
            {
                Text = "",
                Placeholder = "0~100",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            groupStack.Children.Add(entry_high, 1, 1);

            var lowLabel = new Label
            {
                Text = "湿度下限(%)",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            groupStack.Children.Add(lowLabel, 0, 2);

            entry_low = new Entry
            {
                Text = "",
                Placeholder = "0~100",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            groupStack.Children.Add(entry_low, 1, 2);

            var lineStack = new StackLayout { Padding = new Thickness(0, 0, 0, 4) };
            lineStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#EAEBEB"),
                VerticalOptions = LayoutOptions.EndAndExpand
            });
            groupStack.Children.Add(lineStack, 0, 3);
            Grid.SetColumnSpan(lineStack, 2);

            var confirmButton = new Button
            {
                Text = "确定",
                TextColor = themeColor,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = clearColor,
                FontSize = 14
            };
            confirmButton.Clicked += ConfirmButton_Clicked;
            groupStack.Children.Add(confirmButton, 1, 4);

            var cancelButton = new Button
            {
                Text = "取消",
                TextColor = themeColor,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = clearColor,
                FontSize = 14
            };
            cancelButton.Clicked += SlBackground_Tapped;
            groupStack.Children.Add(cancelButton, 0, 4);

            rootLayout.Children.Add(groupStack);

            Content = rootLayout;
        }
    }
}
