/*
 * Shows the GPS points of the land held in MainPage.SelectedLand in a list view and lets the user
 * delete them. The constructor loads the XAML, walks the point list, then builds each row in code:
 * device name over device code on the left, the bound Name in the middle, and a delete image
 * button on the right. The delete handler asks for confirmation, rebuilds the list without the
 * tapped point's DeviceID, writes it back to the shared SelectedLand and rebinds the list view.
 */
using IOTPlatform.Models;
using IOTPlatform.Pages.Device.Ixrivik;
using IOTPlatform.Pages.Device.Ixrivik.Helper;
using IOTPlatform.Storage;
using IOTPlatform.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
        public LandDetailPage()
        {
            // InitializeComponent must run first because it assigns lvwPoint, which the template
            // assignment below uses.
            InitializeComponent();
            InitPointData();
            lvwPoint.ItemTemplate = new DataTemplate(() =>
            {
                //DataTemplate 中的第一元素 ViewCell
                var cell = new ViewCell();
                // Two equal-height rows and three columns: two star columns share the remaining
                // width equally, and a fixed 50-unit column holds the delete button.
                var grid = new Grid
                {
                    RowSpacing = 0.0,
                    ColumnSpacing = 0.0,
                    Padding = new Thickness(10, 0, 10, 0),
                    RowDefinitions =
                                    {
                                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    },
                    ColumnDefinitions =
                                    {
                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                            new ColumnDefinition { Width = new GridLength(50) }
                                    }
                };
                var Deviceslabel = new Label
                {
                    MaxLines = 1,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14.0
                };
                Grid.SetRow(Deviceslabel, 0);
                Grid.SetColumn(Deviceslabel, 0);
                // Bindings resolve against the row's PointObject, the cell's binding context, so
                // these property names must match its members.
                Deviceslabel.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(Deviceslabel);

                var CodeLabel = new Label
                {
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14.0
                };
                Grid.SetRow(CodeLabel, 1);
                Grid.SetColumn(CodeLabel, 0);
                CodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
                grid.Children.Add(CodeLabel);

                var EnvirLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14.0
                };
                Grid.SetRow(EnvirLabel, 0);
                Grid.SetColumn(EnvirLabel, 1);
                // Spanning both rows centers Name vertically beside the stacked name and code
                // labels.
                Grid.SetRowSpan(EnvirLabel, 2);
                EnvirLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(EnvirLabel);

                var btn = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile("jianhao.png"),
                    Scale = 1.0,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                Grid.SetRow(btn, 0);
                Grid.SetColumn(btn, 2);
                Grid.SetRowSpan(btn, 2);
                // The template is shared by every row, so the handler finds the tapped point from
                // the button's binding context rather than from a captured variable.
                btn.Clicked += RemovePoin_Tapped;
                grid.Children.Add(btn);

                cell.View = grid;
                return cell;
            });

        }
        //初始化GPS点
        private void InitPointData()
        {
            Double LatSum = 0.0;
            Double LongSum = 0.0;
            // The null and empty check skips the loop; otherwise double.Parse throws
            // FormatException if any Latitude or Longitude string is not a number in the current
            // culture. The sums stay local to this method.
            if (MainPage.SelectedLand.PointList != null && MainPage.SelectedLand.PointList.Count > 0)
            {
                foreach (PointObject item in MainPage.SelectedLand.PointList)
                {
                    LatSum = LatSum + double.Parse(item.Latitude);
                    LongSum = LongSum + double.Parse(item.Longitude);
                }
            }
        }

        //增加GPS点
        private async void AddPoint_Tapped(object sender, EventArgs e)
        {
            await DisplayAlert("", "功能开发中", "确认");
        }
        private async void RemovePoin_Tapped(object sender, EventArgs args)
        {
            // The result is true only when the user picks the first button; cancelling leaves the
            // list untouched.
            bool isOK = await DisplayAlert("", "确定要删除?", "是", "取消");
            if (!isOK)
            {
                return;
            };
            // The button's parent is the row grid, which inherits the cell's BindingContext, so
            // this yields the row's PointObject.
            PointObject pointObject = (PointObject)(((ImageButton)sender).Parent.BindingContext);
            List<PointObject> pointObjects = new List<PointObject>();
            foreach (PointObject item in MainPage.SelectedLand.PointList)
            {
                // Matching is by DeviceID, so every point with the tapped point's DeviceID is
                // dropped, not just this row; for IDs [A, B, A], tapping either A leaves [B].
                if (item.DeviceID != pointObject.DeviceID)
                {
                    pointObjects.Add(item);
                }
            }
            MainPage.SelectedLand.PointList = pointObjects;
            // The filtered result is a new list instance, so ItemsSource must be reassigned for
            // the view to show the change.
            lvwPoint.ItemsSource = MainPage.SelectedLand.PointList;
        }
    }
}
