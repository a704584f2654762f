/*
 * Builds a form page in code for adding a plan: a title bar with back and save buttons, input
 * rows, and a device-group section that collects operation items. Overlays for a time picker and a
 * gateway list sit on top of the form in one AbsoluteLayout and start hidden. The constructor
 * builds the controls, then fills the shared list with gateways and equipment types, and shows the
 * stored open time.
 */
using System;
using System.Collections.Generic;
using IOTPlatform.APIServices;
using IOTPlatform.Models;
using IOTPlatform.Pages.Equipment.designTime;
using IOTPlatform.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddRoudPlansPage : ContentPage {

		private Button btnSave;
		private Entry lbl_pointsName;
		private DatePicker dpStartDate;
		private StackLayout start_layout;
		private Label start_label;
		private Entry lblMaxVCount;
		private Entry lblCycleTimes;
		private Label lblBingingGateway;
		private Entry lblInterval;
		private StackLayout Interval_layout;
		private Label Interval_label;
		private StackLayout OperationStack;
		private StackLayout operation_layout;
		private StackLayout customView;
		private CustomTimePicker new_timepicker;
		private StackLayout bgStack;
		private BoxView groupView;
		private StackLayout typeGroupStack;
		private ImageButton ibtnGroupBack;
		private Label lblParentGroup;
		private ListView type_listview;


		public AddRoudPlansPage() {
			InitializeComponent();

			LoadGateway();
			LoadDataType();
			UpdateLabelOpenTime();
		}


		/// <summary>
		/// Children of the AbsoluteLayout draw in the order they are added, so the masks and popup
		/// panels, added last, cover the form when made visible; save starts disabled.
		/// </summary>
		private void InitializeComponent() {
			Color green = Color.FromHex("#23AC38");
			Color lineColor = Color.FromHex("#EAEBEB");

			StackLayout Separator(double height) {
				return new StackLayout {
					HeightRequest = height,
					Margin = new Thickness(10, 0, 0, 0),
					BackgroundColor = lineColor
				};
			}

			StackLayout Row(Thickness padding) {
				return new StackLayout {
					Padding = padding,
					HeightRequest = 50,
					Margin = new Thickness(0),
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = Color.White
				};
			}

			Label Caption(string text) {
				return new Label {
					Text = text,
					FontSize = 14,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center,
					TextColor = Color.Black
				};
			}

			// 标题栏
			Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
			titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

			StackLayout backStack = new StackLayout();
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
			titleGrid.Children.Add(backStack, 0, 0);

			titleGrid.Children.Add(new Label {
				Text = "添加轮灌程序",
				TextColor = Color.White,
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			}, 1, 0);

			btnSave = new Button {
				Text = "保存",
				FontSize = 14,
				WidthRequest = 60,
				HeightRequest = 36,
				TextColor = green,
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.White
			};
			btnSave.Clicked += BtnNext_Clicked;
			titleGrid.Children.Add(btnSave, 2, 0);

			NavigationPage.SetTitleView(this, titleGrid);
			NavigationPage.SetHasBackButton(this, false);

			AbsoluteLayout root = new AbsoluteLayout { BackgroundColor = lineColor };

			// 表单
			StackLayout formStack = new StackLayout { Spacing = 0 };
			AbsoluteLayout.SetLayoutBounds(formStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(formStack, AbsoluteLayoutFlags.All);

			StackLayout nameRow = Row(new Thickness(10, 0));
			nameRow.Children.Add(Caption("轮灌名称 "));
			lbl_pointsName = new Entry {
				WidthRequest = 230,
				Placeholder = "请输入名称",
				TextColor = Color.Black,
				FontSize = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			nameRow.Children.Add(lbl_pointsName);
			formStack.Children.Add(nameRow);
			formStack.Children.Add(Separator(1));

			StackLayout dateRow = Row(new Thickness(10, 0));
			dateRow.Children.Add(Caption("开始日期"));
			dpStartDate = new DatePicker {
				Format = "yyyy-MM-dd",
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0)
			};
			dateRow.Children.Add(dpStartDate);
			dateRow.Children.Add(new Label {
				Text = "开启时间",
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(10, 0, 0, 0)
			});
			start_layout = new StackLayout {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 0, 10, 0)
			};
			TapGestureRecognizer startTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			startTap.Tapped += TapOpenTime_Tapped;
			start_layout.GestureRecognizers.Add(startTap);
			start_label = new Label {
				FontSize = 14,
				TextColor = Color.Black,
				Text = "00:00",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			start_layout.Children.Add(start_label);
			dateRow.Children.Add(start_layout);
			formStack.Children.Add(dateRow);
			formStack.Children.Add(Separator(1));

			StackLayout maxRow = Row(new Thickness(10, 0));
			maxRow.Children.Add(Caption("最大开阀数"));
			lblMaxVCount = new Entry {
				WidthRequest = 230,
				Placeholder = "请输入最大开阀数",
				Keyboard = Keyboard.Telephone,
				TextColor = Color.Black,
				FontSize = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			lblMaxVCount.TextChanged += Lbl_TextChanged;
			maxRow.Children.Add(lblMaxVCount);
			formStack.Children.Add(maxRow);
			formStack.Children.Add(Separator(1));

			StackLayout cycleRow = Row(new Thickness(10, 0));
			cycleRow.Children.Add(Caption("循环次数 "));
			lblCycleTimes = new Entry {
				WidthRequest = 230,
				Placeholder = "请输入循环次数",
				Keyboard = Keyboard.Telephone,
				TextColor = Color.Black,
				FontSize = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			lblCycleTimes.TextChanged += Lbl_TextChanged;
			cycleRow.Children.Add(lblCycleTimes);
			formStack.Children.Add(cycleRow);
			formStack.Children.Add(Separator(1));

			StackLayout gatewayRow = Row(new Thickness(10, 0, 10, 0));
			gatewayRow.Children.Add(Caption("绑定网关 "));
			lblBingingGateway = new Label {
				Text = "请选择网关",
				TextColor = Color.Black,
				FontSize = 14,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 0, 10, 0)
			};
			TapGestureRecognizer gatewayTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			gatewayTap.Tapped += Gateway_Tapped;
			lblBingingGateway.GestureRecognizers.Add(gatewayTap);
			gatewayRow.Children.Add(lblBingingGateway);
			formStack.Children.Add(gatewayRow);
			formStack.Children.Add(Separator(1));

			StackLayout intervalRow = Row(new Thickness(10, 0, 10, 0));
			intervalRow.Children.Add(Caption("间隔时间"));
			lblInterval = new Entry {
				WidthRequest = 230,
				Placeholder = "请输入间隔时间",
				TextColor = Color.Black,
				FontSize = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				IsVisible = false
			};
			intervalRow.Children.Add(lblInterval);
			Interval_layout = new StackLayout {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(0, 0, 15, 0),
				WidthRequest = 200
			};
			TapGestureRecognizer intervalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			intervalTap.Tapped += TapOpenTime_Tapped;
			Interval_layout.GestureRecognizers.Add(intervalTap);
			Interval_label = new Label {
				FontSize = 14,
				TextColor = Color.Black,
				Text = "0 分钟",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			Interval_layout.Children.Add(Interval_label);
			intervalRow.Children.Add(Interval_layout);
			formStack.Children.Add(intervalRow);
			formStack.Children.Add(Separator(8));

			StackLayout groupHeader = new StackLayout {
				HeightRequest = 40,
				BackgroundColor = Color.White,
				Padding = new Thickness(0, 10, 0, 0)
			};
			Grid groupHeaderGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
			groupHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
			groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
			groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
			groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 5 });
			groupHeaderGrid.Children.Add(new Label {
				Text = "添加设备组",
				TextColor = Color.Black,
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			}, 1, 0);
			ImageButton addButton = new ImageButton {
				Source = "Increase.png",
				Scale = 0.8,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			addButton.Clicked += AddOperation_Click;
			groupHeaderGrid.Children.Add(addButton, 2, 0);
			groupHeader.Children.Add(groupHeaderGrid);
			formStack.Children.Add(groupHeader);
			operation_layout = new StackLayout { Spacing = 0 };
			formStack.Children.Add(operation_layout);

			root.Children.Add(formStack);

			// 时间选择遮罩
			OperationStack = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(OperationStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(OperationStack, AbsoluteLayoutFlags.All);
			TapGestureRecognizer operationTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			operationTap.Tapped += SlBackground_Tapped;
			OperationStack.GestureRecognizers.Add(operationTap);
			root.Children.Add(OperationStack);

			// 时间选择窗口
			customView = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(customView, new Rectangle(0.5, 0.5, 0.8, 0.7));
			AbsoluteLayout.SetLayoutFlags(customView, AbsoluteLayoutFlags.All);
			StackLayout pickerPanel = new StackLayout { BackgroundColor = Color.White };
			Grid pickerGrid = new Grid();
			pickerGrid.RowDefinitions.Add(new RowDefinition { Height = 200 });
			pickerGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
			pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			new_timepicker = new CustomTimePicker();
			pickerGrid.Children.Add(new_timepicker, 0, 3, 0, 1);
			Button confirmButton = new Button {
				Text = "确定",
				BackgroundColor = Color.Transparent,
				TextColor = green,
				FontSize = 16
			};
			confirmButton.Clicked += ConfirmButton_Clicked;
			pickerGrid.Children.Add(confirmButton, 2, 1);
			Button cancelButton = new Button {
				Text = "取消",
				BackgroundColor = Color.Transparent,
				TextColor = green,
				FontSize = 16
			};
			cancelButton.Clicked += SlBackground_Tapped;
			pickerGrid.Children.Add(cancelButton, 1, 1);
			pickerPanel.Children.Add(pickerGrid);
			customView.Children.Add(pickerPanel);
			root.Children.Add(customView);

			// 网关选择遮罩
			bgStack = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
			TapGestureRecognizer bgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			bgTap.Tapped += SlBack_Tapped;
			bgStack.GestureRecognizers.Add(bgTap);
			root.Children.Add(bgStack);

			groupView = new BoxView {
				BackgroundColor = Color.White,
				IsVisible = false,
				CornerRadius = 10
			};
			AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.8));
			AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
			root.Children.Add(groupView);

			// 网关选择列表
			typeGroupStack = new StackLayout { IsVisible = false };
			AbsoluteLayout.SetLayoutBounds(typeGroupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
			AbsoluteLayout.SetLayoutFlags(typeGroupStack, AbsoluteLayoutFlags.All);
			StackLayout listHeader = new StackLayout {
				HeightRequest = 40,
				Margin = new Thickness(5, 5, 5, 0)
			};
			Grid listHeaderGrid = new Grid { Padding = new Thickness(4) };
			listHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
			listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
			listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
			ibtnGroupBack = new ImageButton {
				WidthRequest = 24,
				Source = "back.png",
				Aspect = Aspect.AspectFit,
				Padding = new Thickness(0, 8, 8, 8),
				BackgroundColor = Color.Transparent,
				IsVisible = false
			};
			listHeaderGrid.Children.Add(ibtnGroupBack, 0, 0);
			lblParentGroup = new Label {
				Margin = new Thickness(0, 5, 0, 0),
				Text = "选择网关",
				HeightRequest = 30,
				FontSize = 14,
				TextColor = Color.FromHex("#32AC38"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			lblParentGroup.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1 });
			listHeaderGrid.Children.Add(lblParentGroup, 1, 0);
			listHeader.Children.Add(listHeaderGrid);
			listHeader.Children.Add(new StackLayout {
				Margin = new Thickness(5, 0, 5, 0),
				HeightRequest = 1,
				BackgroundColor = lineColor
			});
			typeGroupStack.Children.Add(listHeader);

			type_listview = new ListView {
				Margin = new Thickness(10, 0),
				RowHeight = 45,
				HeightRequest = 300,
				SelectionMode = ListViewSelectionMode.None,
				IsVisible = true,
				ItemTemplate = new DataTemplate(CreateTypeItemCell)
			};
			type_listview.ItemTapped += DataType_listView_ItemSelected;
			typeGroupStack.Children.Add(type_listview);
			root.Children.Add(typeGroupStack);

			Content = root;
		}


		/// <summary>
		/// The list is filled after the awaited request returns, so if that happens after
		/// LoadDataType has run, the gateways replace the equipment types.
		/// </summary>
		private async void LoadGateway() {
			List<Gateway> gatewayies = await new APIService().GetGateway();


			type_listview.ItemsSource = gatewayies;
		}


		private void LoadDataType() {
			List<EquipmentType> types = new List<EquipmentType>();
			types.Add(new EquipmentType() {
				Facility_Name = "变频泵",
				Facility_Type = "bpb"
			});
			types.Add(new EquipmentType() {
				Facility_Name = "液位仪",
				Facility_Type = "ywy"
			});

			types.Add(new EquipmentType() {
				Facility_Name = "智能电表",
				Facility_Type = "dbzn"
			});
			types.Add(new EquipmentType() {
				Facility_Name = "变压器",
				Facility_Type = "byq"
			});

			types.Add(new EquipmentType() {
				Facility_Name = "压力仪",
				Facility_Type = "pressure"
			});
			types.Add(new EquipmentType() {
				Facility_Name = "土壤仪",
				Facility_Type = "vwc"
			});
	


			
			// Clearing the source first makes the ListView rebind even when a list is already set.
			type_listview.ItemsSource = null;
			type_listview.ItemsSource = types;
		}


		protected override void OnAppearing() {
			base.OnAppearing();


			loadGroup();
		}


		/// <summary>
		/// Runs on every appearance, so the group list is fetched again each time the page is
		/// shown.
		/// </summary>
		private async void loadGroup() {
			groups = await new APIService().GetGroupEquipment();
			litParentGroup.ItemsSource = null;
			litParentGroup.ItemsSource = groups;
		}

		private async void UpdateLabelOpenTime() {
			// A missing value gives 0, since Convert.ToInt32 of a null string returns 0; a failed
			// read also gives 0.
			int openTime = await SecureStorage.GetAsync("openTime").ContinueWith(task => {
				if (task.IsCompletedSuccessfully)
					return Convert.ToInt32(task.Result);
				return 0;
			});

			// Falls back to 180 when the read fails or nothing is stored.
			int setCloseTime = await SecureStorage.GetAsync("setCloseTime").ContinueWith(task => {
				if (task.IsCompletedSuccessfully && task.Result != null)
					return Convert.ToInt32(task.Result);
				return 180;
			});
			ClosedTime = setCloseTime;
			// For a stored "15" this shows "15 分钟".
			Interval_label.Text = $"{openTime} 分钟";
		}


		private void OpenPopup(string title) {
			LabelTitle = title;
			groupView.IsVisible = true;
			bgStack.IsVisible = true;
		}


		#region 操作流程

		/// <summary>
		///     添加设备
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddOperation_Click(object sender, EventArgs e) {
			// Each item is added to both the layout and Operations, and its Remove event keeps the
			// two in step.
			OperationItem item = new OperationItem();
			item.Remove += OnOperationItemRemove;
			operation_layout.Children.Add(item);
			Operations.Add(item);
		}

		/// <summary>
		///     监听删除控件
		/// </summary>
		/// <param name="view"></param>
		/// <param name="e"></param>
		private void OnOperationItemRemove(Xamarin.Forms.View view, EventArgs e) {
			// The Contains check makes a repeated Remove event for the same view do nothing.
			if (operation_layout.Children.Contains(view)) {
				operation_layout.Children.Remove(view);
				Operations.Remove((OperationItem)view);
			}
		}

		#endregion

		#region 添加设备组

		/// <summary>
		///     打开添加设备组窗口
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Btn_AddGroup_Click(object sender, TappedEventArgs e) {
			OpenPopup("添加分组");
		}

		/// <summary>
		///     确定添加分组
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConfirmButton_Clicked(object sender, EventArgs e) {
			// Both overlays are hidden before CreateGroup runs.
			this.groupView.IsVisible = false;
			this.bgStack.IsVisible = false;

			this.CreateGroup();
		}

		#endregion



	}
}
