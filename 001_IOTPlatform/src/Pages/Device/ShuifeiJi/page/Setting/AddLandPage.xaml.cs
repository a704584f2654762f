/*
 * Builds the add-land page in code: a title bar, a land form, a point list and hidden popup
 * panels.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddLandPage : ContentPage
	{
		public AddLandPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The dimmed background and popup panels start hidden and sit above the form, because
		/// later absolute-layout children draw on top.
		/// </summary>
		private void InitializeComponent()
		{
			Color separatorColor = Color.FromHex("#EAEBEB");
			Color popupButtonColor = Color.FromHex("#3897F0");

			Label CreateCaption(string text) => new Label
			{
				Text = text,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			Entry CreateEntry() => new Entry
			{
				FontSize = 14,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center
			};

			// Title bar
			var titleGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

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

			titleGrid.Children.Add(new Label
			{
				Text = "添加水肥机地块",
				TextColor = Color.White,
				FontSize = 15,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			}, 1, 0);

			var saveButton = new Button
			{
				Text = "保存",
				FontSize = 14,
				WidthRequest = 60,
				HeightRequest = 36,
				TextColor = Color.FromHex("#23AC38"),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			saveButton.Clicked += BtnSave_Click;
			titleGrid.Children.Add(saveButton, 2, 0);

			NavigationPage.SetTitleView(this, titleGrid);
			NavigationPage.SetHasBackButton(this, false);

			var rootLayout = new AbsoluteLayout();

			// Main form
			var mainStack = new StackLayout { Spacing = 0, BackgroundColor = Color.FromHex("#EDEDED") };
			AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

			var formGrid = new Grid
			{
				Padding = new Thickness(10, 0, 10, 0),
				HeightRequest = 260,
				BackgroundColor = Color.White,
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			for (int row = 0; row < 5; row++)
			{
				formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				formGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
			}
			formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			void AddSeparator(int row)
			{
				var separator = new StackLayout { BackgroundColor = separatorColor };
				formGrid.Children.Add(separator, 0, row);
				Grid.SetColumnSpan(separator, 2);
			}

			entry_name = CreateEntry();
			formGrid.Children.Add(CreateCaption("地块名称"), 0, 0);
			formGrid.Children.Add(entry_name, 1, 0);
			AddSeparator(1);

			entry_crop = CreateEntry();
			formGrid.Children.Add(CreateCaption("种植作物"), 0, 2);
			formGrid.Children.Add(entry_crop, 1, 2);
			AddSeparator(3);

			entry_type = CreateEntry();
			formGrid.Children.Add(CreateCaption("土壤类型"), 0, 4);
			formGrid.Children.Add(entry_type, 1, 4);
			AddSeparator(5);

			entry_area = CreateEntry();
			formGrid.Children.Add(CreateCaption("面积(亩)"), 0, 6);
			formGrid.Children.Add(entry_area, 1, 6);
			AddSeparator(7);

			var dampGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
			dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			dampGrid.Children.Add(CreateCaption("湿度下限"), 0, 0);
			entry_dowmdamp = CreateEntry();
			entry_dowmdamp.WidthRequest = 50;
			dampGrid.Children.Add(entry_dowmdamp, 1, 0);
			dampGrid.Children.Add(CreateCaption("湿度上限"), 2, 0);
			entry_updamp = CreateEntry();
			dampGrid.Children.Add(entry_updamp, 3, 0);

			formGrid.Children.Add(dampGrid, 0, 8);
			Grid.SetColumnSpan(dampGrid, 2);
			AddSeparator(9);

			mainStack.Children.Add(formGrid);

			// Measuring point header
			var pointHeader = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0,
				Padding = new Thickness(10, 0, 15, 0),
				BackgroundColor = Color.White
			};
			pointHeader.RowDefinitions.Add(new RowDefinition { Height = 40 });
			pointHeader.RowDefinitions.Add(new RowDefinition { Height = 40 });
			pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

			pointHeader.Children.Add(new Label
			{
				Text = "测点",
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			}, 0, 0);

			var addPointButton = new ImageButton
			{
				Padding = new Thickness(3),
				Source = "Increase.png",
				Scale = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 0.9 : 1d,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = new Color(0, 0, 0, 0)
			};
			addPointButton.Clicked += AddPoint_Click;
			pointHeader.Children.Add(addPointButton, 2, 0);

			pointHeader.Children.Add(new Label
			{
				Text = "设备",
				VerticalOptions = LayoutOptions.Center
			}, 0, 1);
			pointHeader.Children.Add(new Label
			{
				Text = "控制点",
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Start
			}, 1, 1);
			pointHeader.Children.Add(new Label
			{
				Text = "操作",
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center
			}, 2, 1);

			mainStack.Children.Add(pointHeader);
			mainStack.Children.Add(new StackLayout
			{
				HeightRequest = 1,
				BackgroundColor = separatorColor,
				Margin = new Thickness(10, 0, 0, 0)
			});

			lvwPoint = new ListView
			{
				RowHeight = 50,
				SelectionMode = ListViewSelectionMode.Single,
				HeightRequest = 150,
				BackgroundColor = Color.White
			};
			var pointTemplate = new DataTemplate();
			((IDataTemplate)pointTemplate).LoadTemplate = new os
			{
				parentValues = new object[] { pointTemplate, lvwPoint, mainStack, rootLayout, this },
				root = this
			}.LoadDataTemplate;
			lvwPoint.ItemTemplate = pointTemplate;
			mainStack.Children.Add(lvwPoint);

			rootLayout.Children.Add(mainStack);

			// Dimmed background
			bgStack = new StackLayout
			{
				IsVisible = false,
				BackgroundColor = Color.FromRgba(0, 0, 0, 170)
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
				BackgroundColor = Color.White,
				CornerRadius = 10
			};
			AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.3, 0.8, 0.7));
			AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
			rootLayout.Children.Add(groupView);

			// Status selection panel
			conditionStack = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.3, 0.7, 0.7));
			AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);

			var conditionPanel = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};

			var conditionHeader = new StackLayout
			{
				HeightRequest = 40,
				Margin = new Thickness(5, 5, 5, 0)
			};
			var conditionTitleGrid = new Grid { Padding = new Thickness(4) };
			conditionTitleGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
			conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
			conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
			conditionTitleGrid.Children.Add(new Label
			{
				Margin = new Thickness(0, 5, 0, 0),
				Text = "请选择状态",
				HeightRequest = 30,
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 1, 0);
			conditionHeader.Children.Add(conditionTitleGrid);
			conditionHeader.Children.Add(new StackLayout
			{
				Margin = new Thickness(5, 0, 5, 0),
				HeightRequest = 1,
				BackgroundColor = separatorColor
			});
			conditionPanel.Children.Add(conditionHeader);

			condition_listview = new ListView
			{
				Margin = new Thickness(0, 10, 0, 0),
				IsVisible = true,
				BackgroundColor = Color.White,
				RowHeight = 50
			};
			condition_listview.ItemSelected += ConditionListview_ItemSelected;
			var conditionTemplate = new DataTemplate();
			((IDataTemplate)conditionTemplate).LoadTemplate = new ot
			{
				parentValues = new object[] { conditionTemplate, condition_listview, conditionPanel, conditionStack, rootLayout, this },
				root = this
			}.LoadDataTemplate;
			condition_listview.ItemTemplate = conditionTemplate;
			conditionPanel.Children.Add(condition_listview);

			conditionStack.Children.Add(conditionPanel);
			rootLayout.Children.Add(conditionStack);

			// Point selection panel
			point_stack = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(point_stack, new Rectangle(0.5, 0.3, 0.7, 0.7));
			AbsoluteLayout.SetLayoutFlags(point_stack, AbsoluteLayoutFlags.All);

			var pointPanel = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};

			more_point_listview = new ListView
			{
				Margin = new Thickness(0, 10, 0, 0),
				RowHeight = 60,
				IsVisible = true,
				BackgroundColor = Color.White,
				SelectionMode = ListViewSelectionMode.None
			};
			var morePointTemplate = new DataTemplate();
			((IDataTemplate)morePointTemplate).LoadTemplate = new ou
			{
				parentValues = new object[] { morePointTemplate, more_point_listview, pointPanel, point_stack, rootLayout, this },
				root = this
			}.LoadDataTemplate;
			more_point_listview.ItemTemplate = morePointTemplate;
			pointPanel.Children.Add(more_point_listview);

			stack_btn = new StackLayout
			{
				Margin = new Thickness(5, 0, 5, 0),
				IsVisible = false
			};
			var buttonGrid = new Grid { Padding = new Thickness(2) };
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			Entry_Confirm = new Button
			{
				WidthRequest = 80,
				Text = "确定",
				BackgroundColor = popupButtonColor,
				TextColor = Color.White
			};
			Entry_Confirm.Clicked += Entry_Confirm_Clicked;
			buttonGrid.Children.Add(Entry_Confirm, 0, 0);

			Entry_Cancel = new Button
			{
				WidthRequest = 80,
				Margin = new Thickness(10, 0, 0, 0),
				Text = "取消",
				BackgroundColor = popupButtonColor,
				TextColor = Color.White
			};
			Entry_Cancel.Clicked += Entry_Cancel_Clicked;
			buttonGrid.Children.Add(Entry_Cancel, 1, 0);

			stack_btn.Children.Add(buttonGrid);
			pointPanel.Children.Add(stack_btn);
			point_stack.Children.Add(pointPanel);
			rootLayout.Children.Add(point_stack);

			Content = rootLayout;
		}
	}
}
