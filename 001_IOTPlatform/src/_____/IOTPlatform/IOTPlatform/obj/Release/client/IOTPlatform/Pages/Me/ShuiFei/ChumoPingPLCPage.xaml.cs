/*
 * Builds a Xamarin.Forms page entirely in code: a custom title bar, a run-mode label, three
 * CollectionView sections, three pump switch tiles and a hidden number-entry popup. Each section
 * binds its items to a view-model path and picks one of four DataTemplates through a
 * ChumoPingPLCDataTemplateSelector. InitializeComponent creates every named field and registers it
 * in the page's name scope.
 */
namespace IOTPlatform.Pages.Me.ShuiFei {
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;
	using IOTPlatform.Views;

	public partial class ChumoPingPLCPage : ContentPage {

		private Label lblTitle;
		private StackLayout Stack_Layout;
		private Label lbl_jiting;
		private StackLayout stack_control;
		private Grid sw_jiaoban;
		private ActivityIndicator indicator_1;
		private Grid sw_xifei;
		private ActivityIndicator indicator_2;
		private Grid sw_lixin;
		private ActivityIndicator indicator_3;
		private StackLayout bgStack;
		private BoxView groupView;
		private StackLayout pop_view;
		private CustomEntry Entry_Number;
		private Button Entry_Confirm;
		private Button Entry_Cancel;

		/// <summary>
		/// Each subclass's LoadDataTemplate is set as a DataTemplate's LoadTemplate callback, so a
		/// fresh view is built for each item from the page in root.
		/// </summary>
		private class TemplateLoader {
			internal object[] parentValues;
			internal ChumoPingPLCPage root;
		}

		private sealed class NormalTemplateLoader : TemplateLoader {
			internal object LoadDataTemplate() => root.CreateValueView(100);
		}

		private sealed class HigherTemplateLoader : TemplateLoader {
			internal object LoadDataTemplate() => root.CreateValueView(120);
		}

		private sealed class KaiguanTemplateLoader : TemplateLoader {
			internal object LoadDataTemplate() => root.CreatePointItemView();
		}

		private sealed class WriteTemplateLoader : TemplateLoader {
			internal object LoadDataTemplate() => root.CreateValueItemTemplate().CreateContent();
		}

		/// <summary>
		/// The 20-unit image row is fixed, and the three star rows share the rest equally; at
		/// height 100 with zero spacing, each gets about 26.7.
		/// </summary>
		private View CreateValueView(double height) {
			Grid grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = height };
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			TapGestureRecognizer tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tap.Tapped += text_Click;
			grid.GestureRecognizers.Add(tap);
			Label nameLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black };
			nameLabel.SetBinding(Label.TextProperty, "Name");
			grid.Children.Add(nameLabel, 0, 0);
			Image image = new Image();
			image.SetBinding(Image.SourceProperty, "Image");
			grid.Children.Add(image, 0, 1);
			Label valueLabel = new Label { TextColor = Color.FromHex("#32AC38"), FontAttributes = FontAttributes.Bold, FontSize = 15, HorizontalOptions = LayoutOptions.Center };
			valueLabel.SetBinding(Label.TextProperty, "FullValue");
			grid.Children.Add(valueLabel, 0, 2);
			Label timeLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
			timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
			grid.Children.Add(timeLabel, 0, 3);
			return grid;
		}

		/// <summary>
		/// The pump switches are disabled, so taps reach each tile's recognizer and Switch_Toggled,
		/// while the switch itself only mirrors the bound BooleanValue.
		/// </summary>
		private void InitializeComponent() {
			Color panelColor = Color.FromHex("#F5F5F5");
			Color dividerColor = Color.FromHex("#EAEBEB");
			Color indicatorColor = Color.FromHex("#23AC38");
			Color switchOnColor = Color.FromHex("#32AC38");
			Color switchThumbColor = Color.FromHex("#B0C4DE");
			Color buttonColor = Color.FromHex("#3897F0");
			Color transparent = new Color(0, 0, 0, 0);
			bool isIOS = Device.RuntimePlatform == Device.iOS;

			ResourceDictionary resources = new ResourceDictionary();
			Resources = resources;

			Style labelStyle = new Style(typeof(Label));
			labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
			labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
			resources.Add(labelStyle);

			Style imageStyle = new Style(typeof(Image));
			imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = transparent });
			resources.Add(imageStyle);

			DataTemplate nomalTemplate = new DataTemplate();
			NormalTemplateLoader nomalLoader = new NormalTemplateLoader();
			nomalLoader.parentValues = new object[] { nomalTemplate, resources, this };
			nomalLoader.root = this;
			((IDataTemplate)nomalTemplate).LoadTemplate = nomalLoader.LoadDataTemplate;
			resources.Add("nomalTemplate", nomalTemplate);

			DataTemplate writeTemplate = new DataTemplate();
			WriteTemplateLoader writeLoader = new WriteTemplateLoader();
			writeLoader.parentValues = new object[] { writeTemplate, resources, this };
			writeLoader.root = this;
			((IDataTemplate)writeTemplate).LoadTemplate = writeLoader.LoadDataTemplate;
			resources.Add("writeTemplate", writeTemplate);

			DataTemplate higherTemplate = new DataTemplate();
			HigherTemplateLoader higherLoader = new HigherTemplateLoader();
			higherLoader.parentValues = new object[] { higherTemplate, resources, this };
			higherLoader.root = this;
			((IDataTemplate)higherTemplate).LoadTemplate = higherLoader.LoadDataTemplate;
			resources.Add("higherTemplate", higherTemplate);

			DataTemplate kaiguanTemplate = new DataTemplate();
			KaiguanTemplateLoader kaiguanLoader = new KaiguanTemplateLoader();
			kaiguanLoader.parentValues = new object[] { kaiguanTemplate, resources, this };
			kaiguanLoader.root = this;
			((IDataTemplate)kaiguanTemplate).LoadTemplate = kaiguanLoader.LoadDataTemplate;
			resources.Add("kaiguanTemplate", kaiguanTemplate);

			ChumoPingPLCDataTemplateSelector templateSelector = new ChumoPingPLCDataTemplateSelector();
			templateSelector.NormalTemplate = nomalTemplate;
			templateSelector.KaiGuanTemplate = kaiguanTemplate;
			templateSelector.WriteTemplate = writeTemplate;
			templateSelector.HigherTemplate = higherTemplate;
			resources.Add("cmpDataTemplateSelector", templateSelector);

			// Title bar
			Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

			StackLayout backStack = new StackLayout();
			Grid.SetRow(backStack, 0);
			Grid.SetColumn(backStack, 0);
			TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backTap.Tapped += IbtnBack_Click;
			backStack.GestureRecognizers.Add(backTap);
			backStack.Children.Add(new Image {
				Source = "back.png",
				Scale = 0.5,
				Margin = new Thickness(-10, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});
			titleGrid.Children.Add(backStack);

			lblTitle = new Label {
				Text = "泵房控制器",
				TextColor = Color.White,
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(lblTitle, 0);
			Grid.SetColumn(lblTitle, 1);
			titleGrid.Children.Add(lblTitle);

			StackLayout moreStack = new StackLayout();
			Grid.SetRow(moreStack, 0);
			Grid.SetColumn(moreStack, 2);
			TapGestureRecognizer moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			moreTap.Tapped += IbtnMore_Click;
			moreStack.GestureRecognizers.Add(moreTap);
			moreStack.Children.Add(new Image {
				Source = "more.png",
				Scale = 0.7,
				BackgroundColor = transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});
			titleGrid.Children.Add(moreStack);

			NavigationPage.SetTitleView(this, titleGrid);
			NavigationPage.SetHasBackButton(this, false);

			// Page content
			AbsoluteLayout rootLayout = new AbsoluteLayout();

			Stack_Layout = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
			AbsoluteLayout.SetLayoutBounds(Stack_Layout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(Stack_Layout, AbsoluteLayoutFlags.All);

			StackLayout modeOuter = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(5, 8, 5, 8) };
			StackLayout modeInner = new StackLayout {
				BackgroundColor = panelColor,
				Orientation = StackOrientation.Horizontal,
				HeightRequest = 50
			};
			modeInner.Children.Add(new Label {
				Text = "当前运行模式：",
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.DimGray,
				FontAttributes = FontAttributes.Bold,
				FontSize = 15,
				Margin = new Thickness(10, 5, 5, 5)
			});
			lbl_jiting = new Label {
				Text = "远程",
				TextColor = Color.Green,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = 15
			};
			modeInner.Children.Add(lbl_jiting);
			modeOuter.Children.Add(modeInner);
			Stack_Layout.Children.Add(modeOuter);

			StackLayout BuildSection(string title, Thickness padding, double androidHeight, double iosHeight, string itemsPath) {
				StackLayout outer = new StackLayout { BackgroundColor = Color.White, Padding = padding };
				StackLayout inner = new StackLayout { BackgroundColor = panelColor };
				inner.Children.Add(new Label {
					Text = title,
					HeightRequest = 45,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.DimGray,
					FontAttributes = FontAttributes.Bold,
					FontSize = 14,
					Padding = new Thickness(8)
				});
				CollectionView list = new CollectionView {
					ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
					VerticalScrollBarVisibility = ScrollBarVisibility.Never,
					BackgroundColor = panelColor,
					HeightRequest = isIOS ? iosHeight : androidHeight,
					ItemTemplate = templateSelector
				};
				list.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);
				inner.Children.Add(list);
				outer.Children.Add(inner);
				return outer;
			}

			Stack_Layout.Children.Add(BuildSection("蓄水池相关监测", new Thickness(5, 0, 5, 0), 520, 600, "NormalModels"));
			Stack_Layout.Children.Add(BuildSection("主管道数据监测", new Thickness(5, 8, 5, 0), 100, 120, "ZhuguanModels"));
			Stack_Layout.Children.Add(BuildSection("水肥数据监测", new Thickness(5, 8, 5, 0), 320, 380, "ShuifeiModels"));

			stack_control = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(5, 8, 5, 5) };
			StackLayout controlInner = new StackLayout { BackgroundColor = panelColor };
			Grid switchGrid = new Grid { ColumnSpacing = 3, RowSpacing = 0 };
			switchGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
			switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
			switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
			switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			StackLayout firstDivider = new StackLayout { Margin = new Thickness(0, 15, 0, 15), BackgroundColor = dividerColor };
			Grid.SetColumn(firstDivider, 1);
			switchGrid.Children.Add(firstDivider);
			StackLayout secondDivider = new StackLayout { Margin = new Thickness(0, 15, 0, 15), BackgroundColor = dividerColor };
			Grid.SetColumn(secondDivider, 3);
			switchGrid.Children.Add(secondDivider);

			Grid BuildPumpSwitch(int column, string title, string togglePath, out ActivityIndicator indicator) {
				Grid pump = new Grid {
					ColumnSpacing = 0,
					RowSpacing = 0,
					Margin = new Thickness(0, 10, 0, 0),
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(pump, column);
				pump.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				pump.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
				pump.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				pump.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				TapGestureRecognizer tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += Switch_Toggled;
				pump.GestureRecognizers.Add(tap);

				indicator = new ActivityIndicator {
					HorizontalOptions = LayoutOptions.End,
					IsRunning = false,
					BackgroundColor = transparent,
					Color = indicatorColor
				};
				Grid.SetRow(indicator, 0);
				Grid.SetColumn(indicator, 1);
				Grid.SetRowSpan(indicator, 2);
				pump.Children.Add(indicator);

				Label caption = new Label {
					Text = title,
					FontSize = 15,
					HorizontalTextAlignment = TextAlignment.End,
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow(caption, 0);
				Grid.SetColumn(caption, 0);
				pump.Children.Add(caption);

				Switch toggle = new Switch {
					HorizontalOptions = LayoutOptions.End,
					IsEnabled = false,
					Scale = isIOS ? 1.1 : 1.3,
					OnColor = switchOnColor,
					ThumbColor = switchThumbColor
				};
				toggle.SetBinding(Switch.IsToggledProperty, togglePath);
				Grid.SetRow(toggle, 1);
				Grid.SetColumn(toggle, 0);
				pump.Children.Add(toggle);
				return pump;
			}

			sw_jiaoban = BuildPumpSwitch(0, "搅拌泵开关", "JiaobanBengControlModel.BooleanValue", out indicator_1);
			switchGrid.Children.Add(sw_jiaoban);
			sw_xifei = BuildPumpSwitch(2, "吸肥泵开关", "XifeiBengControlModel.BooleanValue", out indicator_2);
			switchGrid.Children.Add(sw_xifei);
			sw_lixin = BuildPumpSwitch(4, "离心泵开关", "LixinBengControlModel.BooleanValue", out indicator_3);
			switchGrid.Children.Add(sw_lixin);

			controlInner.Children.Add(switchGrid);
			stack_control.Children.Add(controlInner);
			Stack_Layout.Children.Add(stack_control);
			rootLayout.Children.Add(Stack_Layout);

			// Popup background and dialog
			bgStack = new StackLayout { IsVisible = false, BackgroundColor = Color.FromHex("#AA000000") };
			AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
			TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backgroundTap.Tapped += SlBackground_Tapped;
			bgStack.GestureRecognizers.Add(backgroundTap);
			rootLayout.Children.Add(bgStack);

			groupView = new BoxView { BackgroundColor = Color.White, IsVisible = false, CornerRadius = new CornerRadius(2) };
			AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.2, 0.8, 0.15));
			AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
			rootLayout.Children.Add(groupView);

			pop_view = new StackLayout { IsVisible = false, Padding = new Thickness(0, 10, 0, 10), BackgroundColor = Color.White };
			AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.2, 0.8, 0.15));
			AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

			Grid popGrid = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.CenterAndExpand };
			popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			popGrid.RowDefinitions.Add(new RowDefinition { Height = 48 });

			Label promptLabel = new Label {
				Margin = new Thickness(0, 0, 0, 8),
				Text = "请输入数据",
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = Color.Black,
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(promptLabel, 0);
			popGrid.Children.Add(promptLabel);

			Entry_Number = new CustomEntry {
				Margin = new Thickness(10, 0, 10, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				PlaceholderColor = Color.FromHex("#BABABA"),
				FontSize = 16
			};
			Grid.SetRow(Entry_Number, 1);
			popGrid.Children.Add(Entry_Number);

			StackLayout buttonStack = new StackLayout {
				Margin = new Thickness(10, 10, 10, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(buttonStack, 2);
			Entry_Confirm = new Button {
				WidthRequest = 80,
				Text = "确定",
				BackgroundColor = buttonColor,
				TextColor = Color.White
			};
			Entry_Confirm.Clicked += Button_Clicked;
			buttonStack.Children.Add(Entry_Confirm);
			Entry_Cancel = new Button {
				WidthRequest = 80,
				Margin = new Thickness(10, 0, 0, 0),
				Text = "取消",
				BackgroundColor = buttonColor,
				TextColor = Color.White
			};
			Entry_Cancel.Clicked += Button_Clicked;
			buttonStack.Children.Add(Entry_Cancel);
			popGrid.Children.Add(buttonStack);

			pop_view.Children.Add(popGrid);
			rootLayout.Children.Add(pop_view);

			ScrollView scrollView = new ScrollView { Content = rootLayout };
			Content = scrollView;

			INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
			NameScope.SetNameScope(this, nameScope);
			void RegisterName(string name, Element element) {
				nameScope.RegisterName(name, element);
				if (element.StyleId == null)
					element.StyleId = name;
			}
			RegisterName("lblTitle", lblTitle);
			RegisterName("Stack_Layout", Stack_Layout);
			RegisterName("lbl_jiting", lbl_jiting);
			RegisterName("stack_control", stack_control);
			RegisterName("sw_jiaoban", sw_jiaoban);
			RegisterName("indicator_1", indicator_1);
			RegisterName("sw_xifei", sw_xifei);
			RegisterName("indicator_2", indicator_2);
			RegisterName("sw_lixin", sw_lixin);
			RegisterName("indicator_3", indicator_3);
			RegisterName("bgStack", bgStack);
			RegisterName("groupView", groupView);
			RegisterName("pop_view", pop_view);
			RegisterName("Entry_Number", Entry_Number);
			RegisterName("Entry_Confirm", Entry_Confirm);
			RegisterName("Entry_Cancel", Entry_Cancel);
		}
	}
}
