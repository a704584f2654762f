/*
 * Builds the device page's interface in code, including list templates, the title bar, and a
 * hidden input popup.
 */
using System;
using Xamarin.Forms;
using Plugin.SimpleAudioPlayer;
using IOTPlatform.ViewModels.Device;
using IOTPlatform.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
	public partial class DevicePage : ContentPage
	{
		/// <summary>
		/// Later AbsoluteLayout children draw on top, so bgStack, groupView and pop_view cover
		/// mainStack when made visible.
		/// </summary>
		private void InitializeComponent()
		{
			var labelStyle = new Style(typeof(Label));
			labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
			labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });

			var imageStyle = new Style(typeof(Image));
			imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });

			var resources = new ResourceDictionary();
			resources.Add(labelStyle);
			resources.Add(imageStyle);

			var digitalReadTemplate = new DataTemplate(LoadDigitalReadTemplate);
			resources.Add("digitalReadTemplate", digitalReadTemplate);
			var plcReadTemplate = new DataTemplate(LoadPlcReadTemplate);
			resources.Add("PLCReadTemplate", plcReadTemplate);
			var digitalWriteTemplate = new DataTemplate(LoadDigitalWriteTemplate);
			resources.Add("digtalWriteTemplate", digitalWriteTemplate);
			var analogReadTemplate = new DataTemplate(LoadAnalogReadTemplate);
			resources.Add("analogReadTemplate", analogReadTemplate);
			var weatherReadTemplate = new DataTemplate(LoadWeatherReadTemplate);
			resources.Add("weatherReadTemplate", weatherReadTemplate);
			var analogWriteTemplate = new DataTemplate(LoadAnalogWriteTemplate);
			resources.Add("analogWriteTemplate", analogWriteTemplate);
			var plcPopWriteTemplate = new DataTemplate(LoadPlcPopWriteTemplate);
			resources.Add("plcPopWriteTemplate", plcPopWriteTemplate);
			var analogReadHumidityTemplate = new DataTemplate(LoadAnalogReadHumidityTemplate);
			resources.Add("analogReadTemplateHumidity", analogReadHumidityTemplate);
			var noStoreTemplate = new DataTemplate(LoadNoStoreTemplate);
			resources.Add("noStoreTemplate", noStoreTemplate);

			var pointDataTemplateSelector = new PointDataTemplateSelector
			{
				DigitalReadTemplate = digitalReadTemplate,
				DigitalWriteTemplate = digitalWriteTemplate,
				AnalogReadTemplate = analogReadTemplate,
				LiuLuTemplate = analogReadHumidityTemplate,
				AnalogWriteTemplate = analogWriteTemplate,
				WeatherReadTemplate = weatherReadTemplate,
				PLCWriteTemplate = plcPopWriteTemplate,
				PLCReadTemplate = plcReadTemplate,
				NoStoreTemplate = noStoreTemplate
			};
			resources.Add("pointDataTemplateSelector", pointDataTemplateSelector);

			Resources = resources;
			Title = "实时数据";

			var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

			var backStack = new StackLayout();
			Grid.SetRow(backStack, 0);
			Grid.SetColumn(backStack, 0);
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
			titleGrid.Children.Add(backStack);

			lblTitle = new Label
			{
				TextColor = Color.White,
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(lblTitle, 0);
			Grid.SetColumn(lblTitle, 1);
			titleGrid.Children.Add(lblTitle);

			var moreStack = new StackLayout();
			Grid.SetRow(moreStack, 0);
			Grid.SetColumn(moreStack, 2);
			var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			moreTap.Tapped += IbtnMore_Click;
			moreStack.GestureRecognizers.Add(moreTap);
			moreStack.Children.Add(new Image
			{
				Source = "more.png",
				Scale = 0.7,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});
			titleGrid.Children.Add(moreStack);

			NavigationPage.SetTitleView(this, titleGrid);
			NavigationPage.SetHasBackButton(this, false);

			var mainStack = new StackLayout
			{
				BackgroundColor = Color.White,
				Spacing = 0
			};
			AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

			slVideo = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 0),
				HeightRequest = 56,
				BackgroundColor = Color.White
			};
			var videoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			videoTap.Tapped += Video_Tapped;
			slVideo.GestureRecognizers.Add(videoTap);
			slVideo.Children.Add(new Image
			{
				Source = "video.png",
				WidthRequest = 16,
				HeightRequest = 16,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 0, 10, 0)
			});
			slVideo.Children.Add(new Label
			{
				Text = "现场视频",
				TextColor = Color.Black
			});
			slVideo.Children.Add(new Image
			{
				Source = "arrows.png",
				WidthRequest = 10,
				HeightRequest = 16,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = Color.Transparent,
				Scale = 1.2
			});
			mainStack.Children.Add(slVideo);

			staParameter = new StackLayout { BackgroundColor = Color.White };

			indicator = new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.FromHex("#23AC38"),
				BackgroundColor = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS
					? Color.White
					: global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.Android ? Color.Transparent : Color.Default
			};
			staParameter.Children.Add(indicator);

			lvwPoints = new ListView(ListViewCachingStrategy.RecycleElement)
			{
				ItemTemplate = pointDataTemplateSelector,
				RowHeight = global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS ? 56 : 48,
				SelectionMode = ListViewSelectionMode.Single
			};
			lvwPoints.ItemSelected += LvwPoints_ItemSelected;
			staParameter.Children.Add(lvwPoints);
			mainStack.Children.Add(staParameter);

			var rootLayout = new AbsoluteLayout();
			rootLayout.Children.Add(mainStack);

			bgStack = new StackLayout
			{
				IsVisible = false,
				BackgroundColor = Color.FromHex("#AA000000")
			};
			AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
			var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backgroundTap.Tapped += SlBackground_Tapped;
			bgStack.GestureRecognizers.Add(backgroundTap);
			rootLayout.Children.Add(bgStack);

			groupView = new BoxView
			{
				IsVisible = false,
				CornerRadius = new CornerRadius(10)
			};
			AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.3, 0.8, 0.3));
			AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
			rootLayout.Children.Add(groupView);

			pop_view = new StackLayout
			{
				IsVisible = false,
				Padding = new Thickness(0, 10, 0, 10),
				BackgroundColor = Color.White
			};
			AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3));
			AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

			var popGrid = new Grid
			{
				RowSpacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			popGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			popGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });

			var promptLabel = new Label
			{
				Margin = new Thickness(0, 0, 0, 8),
				Text = "请输入数据",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Black,
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(promptLabel, 0);
			popGrid.Children.Add(promptLabel);

			Entry_Number = new CustomEntry
			{
				Margin = new Thickness(10, 0, 10, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				PlaceholderColor = Color.FromHex("#BABABA"),
				FontSize = 16
			};
			Grid.SetRow(Entry_Number, 1);
			popGrid.Children.Add(Entry_Number);

			var buttonStack = new StackLayout
			{
				Margin = new Thickness(10, 10, 10, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(buttonStack, 2);

			Entry_Confirm = new Button
			{
				WidthRequest = 80,
				Text = "确定",
				BackgroundColor = Color.FromHex("#3897F0"),
				TextColor = Color.White
			};
			Entry_Confirm.Clicked += Button_Clicked;
			buttonStack.Children.Add(Entry_Confirm);

			Entry_Cancel = new Button
			{
				WidthRequest = 80,
				Margin = new Thickness(10, 0, 0, 0),
				Text = "取消",
				BackgroundColor = Color.FromHex("#3897F0"),
				TextColor = Color.White
			};
			Entry_Cancel.Clicked += Button_Clicked;
			buttonStack.Children.Add(Entry_Cancel);

			popGrid.Children.Add(buttonStack);
			pop_view.Children.Add(popGrid);
			rootLayout.Children.Add(pop_view);

			Content = rootLayout;
		}
	}
}
