/*
 * A Xamarin.Forms modal page where the user picks a source provider and a target device/com pair,
 * copying each choice into on-screen labels and into the AddOneMorePageViewModel created as its
 * BindingContext. The source comes from the recent list or the point list, and the target comes
 * from the view model's SelectedParemeter event. Several handlers cast BindingContext back to
 * AddOneMorePageViewModel, so it must keep that type. Two DataTemplate builders make list cells,
 * and the device-check cell feeds its checkbox state into the view model's CheckedViewList.
 */
using System;
using IOTPlatform.Models;
using IOTPlatform.Pages.BindDevice;
using IOTPlatform.Pages.CommunityManage;
using IOTPlatform.ViewModels.Me.Link;
using IOTPlatform.ViewModels.Others;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        /// <summary>
        /// Holds the provider of the last tapped recent item, and becomes null when that list's
        /// selection is cleared.
        /// </summary>
        private providerInfoModel _currentItemSource;
        public AddOneMorePage()
        {
            InitializeComponent();
            BindingContext = new AddOneMorePageViewModel();
            // The back button pops a modal page, so the page has to be shown with a modal push.
            NavigationView.BtnCommand = new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    await Navigation.PopModalAsync();
                })
            };
            pointLstView.ItemSelected += PointLstView_ItemSelected;
            recentLstView.ItemSelected += RecentLstView_ItemSelected;
            ((AddOneMorePageViewModel) BindingContext).SelectedParemeter += SelectedParameter;
        }

        private void RecentLstView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, so model is null and the ?.
            // reads give null.
            var model = (PrincipalModel) e.SelectedItem;
            fromCode.Text = model?.provider.comCode;
            // Concatenating with "" turns a null name into an empty string; fromCode above can
            // still get null.
            fromName.Text = "" + model?.provider.name;
            _currentItemSource = model?.provider;
        }

        private void SelectedParameter(object sender, EventArgs e)
        {
            // The sender is cast to the chooser view model, so raising this event from any other
            // type throws InvalidCastException.
            var g = (ViewModels.Operate.ApplyDevice.ChooseDeviceParemeterViewModel) sender;
            // Both a device and a com are required, and if either is missing the labels and view
            // model stay unchanged.
            if (g.ChooseDevice == null || g.ChooseCom == null) return;
            toName.Text = "" + g.ChooseDevice.name;
            toCode.Text = g.ChooseCom.comCode;
            ToCode.PutText(g.ChooseCom.comCode);
            ((AddOneMorePageViewModel) BindingContext).DeviceComId = g.ChooseCom?.id;
            ((AddOneMorePageViewModel) BindingContext).ChooseDevice = g.ChooseDevice;
            ((AddOneMorePageViewModel) BindingContext).ChooseCom = g.ChooseCom;
        }

        private async void PointLstView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Unlike the recent list, this handler does not check for null before reading comCode.
            var g = (providerInfoModel) e.SelectedItem;
            // An item with an empty comCode is ignored, and the page stays open.
            if (g.comCode == "") return;
            fromCode.Text = g.comCode;
            fromName.Text = g.name;
            ((AddOneMorePageViewModel) BindingContext).Provider = g;
            // The page closes only after a valid provider has been stored in the view model.
            await Navigation.PopModalAsync();
        }
        /// <summary>
        /// Keeps CheckedViewList in step with the checkboxes by adding the checkbox view when it is
        /// checked and removing it when it is unchecked.
        /// </summary>
        public void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (BindingContext == null) return;
            var g = ((AddOneMorePageViewModel) BindingContext).CheckedViewList;
            if (e.Value)
                g.Add((View) sender);
            else
                g.Remove((View) sender);
        }

        /// <summary>
        /// The cell is a 2×3 grid: a 40-unit checkbox column spanning both rows, then DeviceName
        /// above DeviceComCode, then Name centred across both rows.
        /// </summary>
        private DataTemplate CreateDeviceCheckTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var checkBox = new CheckBox
                {
                    IsChecked = false,
                    Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                    Color = Color.FromRgb(50, 172, 56)
                };
                // Each generated checkbox reports to Point_CheckBox_CheckedChanged, which stores
                // the checkbox itself rather than its bound item.
                checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
                Grid.SetRow(checkBox, 0);
                Grid.SetColumn(checkBox, 0);
                Grid.SetRowSpan(checkBox, 2);
                grid.Children.Add(checkBox);

                var deviceName = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceName.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetRow(deviceName, 0);
                Grid.SetColumn(deviceName, 1);
                grid.Children.Add(deviceName);

                var deviceComCode = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                deviceComCode.SetBinding(Label.TextProperty, "DeviceComCode");
                Grid.SetRow(deviceComCode, 1);
                Grid.SetColumn(deviceComCode, 1);
                grid.Children.Add(deviceComCode);

                var name = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                name.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(name, 0);
                Grid.SetColumn(name, 2);
                Grid.SetRowSpan(name, 2);
                grid.Children.Add(name);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Builds a cell that holds a single centred label bound to the item's Name.
        /// </summary>
        private DataTemplate CreateNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var lblName = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                lblName.SetBinding(Label.TextProperty, "Name");
                return new ViewCell { View = lblName };
            });
        }

    }
    }
