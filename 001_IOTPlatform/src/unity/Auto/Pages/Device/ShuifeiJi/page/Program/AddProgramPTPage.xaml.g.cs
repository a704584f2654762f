using Xamarin.Forms;

namespace IOTPlatform.Pages.Setting {
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\Device\\ShuifeiJi\\page\\Program\\AddProgramPTPage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : Xamarin.Forms.ContentPage, IOTPlatform.Services.IDataReturnBack {
        
        private ViewCell CreateDeviceCell() {
            var grid = new Grid {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var checkBox = new CheckBox {
                IsChecked = false,
                Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                Color = Color.FromHex("#32AC38")
            };
            Grid.SetRow(checkBox, 0);
            Grid.SetColumn(checkBox, 0);
            Grid.SetRowSpan(checkBox, 2);
            checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
            grid.Children.Add(checkBox);

            var deviceNameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            Grid.SetRow(deviceNameLabel, 0);
            Grid.SetColumn(deviceNameLabel, 1);
            grid.Children.Add(deviceNameLabel);

            var deviceCodeLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
            Grid.SetRow(deviceCodeLabel, 1);
            Grid.SetColumn(deviceCodeLabel, 1);
            grid.Children.Add(deviceCodeLabel);

            var nameLabel = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            Grid.SetRowSpan(nameLabel, 2);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        }
    }
}
