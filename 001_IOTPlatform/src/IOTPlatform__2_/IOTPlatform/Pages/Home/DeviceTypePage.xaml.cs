/*
 * Shows the device list from DeviceDataService.getDevic() in a ListView whose rows are built in
 * code, without the navigation bar. Pull-to-refresh reloads the whole list. Each row binds to one
 * list item for its picture, online dot, name, value, point name, update time, code, power and
 * signal. Tapping a row opens a popup built from that row's item.
 */
using IOTPlatform.CustomControls;
using IOTPlatform.DAL.DataService;
using IOTPlatform.DAL.Model;
using IOTPlatform.Pages.Busstation;
using IOTPlatform.Pages.Home.Quantity;
using IOTPlatform.Pages.Home.Quantity.Gateway;
using IOTPlatform.Pages.Pointmeter;
using IOTPlatform.Tools;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceTypePage : ContentPage
	{

		public DeviceTypePage()
		{
			InitializeComponent();
			//导航栏
			NavigationPage.SetHasNavigationBar(this, false);

			// The DataTemplate calls CreateDeviceCell for every cell it makes, so each row gets
			// its own controls and its own tap recognizer.
			listView.ItemTemplate = new DataTemplate(CreateDeviceCell);
			listView.ItemsSource = DeviceDataService.getDevic();
			// Refresh replaces ItemsSource with a fresh result rather than updating items in
			// place. IsRefreshing is cleared right after getDevic returns, which stops the
			// spinner.
			listView.RefreshCommand = new Xamarin.Forms.Command(() =>
			{
				listView.IsRefreshing = true;
				listView.ItemsSource = DeviceDataService.getDevic();
				listView.IsRefreshing = false;
			});
		}

		//设备列表项
		private ViewCell CreateDeviceCell()
		{
			// This recognizer is attached to the outer stack further down, so the sender in the
			// handler is that StackLayout.
			var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tap.Tapped += Swichground_Tapped;

			var mainGrid = new Grid
			{
				Padding = new Thickness(10, 0),
				RowSpacing = 0
			};
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
			// Column 0 is a fixed 48 units wide for the picture, and the remaining width is split
			// equally between columns 1 and 2.
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			//设备图片和在线状态
			var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(imageLayout, 0);
			Grid.SetColumn(imageLayout, 0);
			// Spanning both rows gives the picture block 24 + 40 = 64 units of height.
			Grid.SetRowSpan(imageLayout, 2);

			var devImage = new Image { HeightRequest = 45, Aspect = Aspect.AspectFit };
			AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
			devImage.SetBinding(Image.SourceProperty, "DevImage");
			imageLayout.Children.Add(devImage);

			var onlineDot = new BoxView
			{
				Color = Color.FromHex("#76EE00"),
				WidthRequest = 10,
				HeightRequest = 10,
				CornerRadius = new CornerRadius(5),
				VerticalOptions = LayoutOptions.Center
			};
			// With AbsoluteLayoutFlags.None these bounds are absolute units: x 39 plus width 10
			// puts the right edge at 49, at the top-right corner of the 48-wide picture column.
			AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
			AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
			onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
			imageLayout.Children.Add(onlineDot);
			mainGrid.Children.Add(imageLayout);

			var nameLabel = new Label
			{
				IsEnabled = false,
				FontSize = 14,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(nameLabel, 0);
			Grid.SetColumn(nameLabel, 1);
			nameLabel.SetBinding(Label.TextProperty, "Name");
			mainGrid.Children.Add(nameLabel);

			var valueLabel = new Label
			{
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#23AC38"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End
			};
			// The value label shares row 0, column 2 with the point-name label below. The value is
			// centred and the point name is right-aligned, so long text in either can overlap.
			Grid.SetRow(valueLabel, 0);
			Grid.SetColumn(valueLabel, 2);
			valueLabel.SetBinding(Label.TextProperty, "FullValue");
			mainGrid.Children.Add(valueLabel);

			var timeLabel = new Label
			{
				FontSize = 13,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(timeLabel, 1);
			Grid.SetColumn(timeLabel, 2);
			timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
			mainGrid.Children.Add(timeLabel);

			var pointLabel = new Label
			{
				VerticalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.End
			};
			Grid.SetRow(pointLabel, 0);
			Grid.SetColumn(pointLabel, 2);
			pointLabel.SetBinding(Label.TextProperty, "PointName");
			mainGrid.Children.Add(pointLabel);

			//编号、电量和信号
			var infoGrid = new Grid { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(infoGrid, 1);
			Grid.SetColumn(infoGrid, 1);
			infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var codeLabel = new Label
			{
				FontSize = 13,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(codeLabel, 0);
			Grid.SetColumn(codeLabel, 0);
			codeLabel.SetBinding(Label.TextProperty, "Code");
			infoGrid.Children.Add(codeLabel);

			// Power image, power label, signal image and signal label all sit in this grid's
			// single cell and are kept apart only by margins and alignment.
			var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(statusGrid, 1);
			Grid.SetColumn(statusGrid, 0);
			statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var powerImage = new Image
			{
				Scale = 0.6,
				Margin = new Thickness(-5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start
			};
			Grid.SetRow(powerImage, 0);
			Grid.SetColumn(powerImage, 0);
			powerImage.SetBinding(Image.SourceProperty, "PowerString");
			statusGrid.Children.Add(powerImage);

			var powerLabel = new Label
			{
				FontSize = 12,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(25, 0, 0, 0),
				HorizontalOptions = LayoutOptions.Start
			};
			// No row is set, so the label takes the default row 0, the only row this grid has.
			Grid.SetColumn(powerLabel, 0);
			powerLabel.SetBinding(Label.TextProperty, "PowerTest");
			statusGrid.Children.Add(powerLabel);

			var signalImage = new Image
			{
				Scale = 0.7,
				Margin = new Thickness(0, 0, 30, 0),
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(signalImage, 0);
			Grid.SetColumn(signalImage, 0);
			signalImage.SetBinding(Image.SourceProperty, "SignalString");
			statusGrid.Children.Add(signalImage);

			var signalLabel = new Label
			{
				TextColor = Color.Black,
				FontSize = 12,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(signalLabel, 0);
			signalLabel.SetBinding(Label.TextProperty, "SignalTest");
			statusGrid.Children.Add(signalLabel);

			infoGrid.Children.Add(statusGrid);
			mainGrid.Children.Add(infoGrid);

			// Wrapping the grid in this stack lets the tap recognizer cover the whole row.
			var stack = new StackLayout();
			stack.GestureRecognizers.Add(tap);
			stack.Children.Add(mainGrid);

			return new ViewCell { View = stack };
		}

		//切换图标
		private void Swichground_Tapped(object sender, EventArgs e)
		{
			// The stack takes its BindingContext from the ViewCell, so it is the list item of the
			// tapped row.
			Device m = (sender as StackLayout).BindingContext as Device;
			var page = new deviceDetailsPopupPage(m);
			// ShowPopup is the Rg.Plugins.Popup extension that shows the details page over the
			// current page.
			Navigation.ShowPopup(page);
		}
	}
}
