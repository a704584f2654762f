/*
 * Shows one device's history on a page whose controls are built in code: a line chart of hourly
 * readings and, when the data carries number values, a second threshold chart drawn by
 * HistoryDrowView. The constructor builds the controls and then starts OnLoaded. OnLoaded
 * configures the chart, sets the date range to the last seven days, awaits GetData and turns the
 * returned tuple into chart points and list sources. GetData fetches the user's device list and
 * this device's history, then turns each device's records into ManyHisDataItemModel rows, keyed by
 * hours before the current hour, or ManyHisDataItem2Model rows. Four tap handlers switch which
 * chart and which show/hide row is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zaldeVia.API;
using zaldeVia.Enums;
using zaldeVia.Views;
using IOTPlatform.Models.Device;
using IOTPlatform.Models.Redis;
using IOTPlatform.Models.Tcps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        /// <summary>
        /// These controls are created by InitializeComponent; the chartView group sits under the
        /// humidity comment in the layout and the temp_chartView group under the temperature
        /// comment.
        /// </summary>
        private Label lblTitle;
        private DatePicker dpStartDate;
        private DatePicker dpEndDate;
        private ChartView chartView;
        /// <summary>
        /// Each Show/Hide pair is switched together by the tap handlers, so one row of a pair is
        /// visible at a time.
        /// </summary>
        private StackLayout ShowHumidity;
        private StackLayout HideHumidity;
        private StackLayout DataTitle;
        private ListView lvwData;
        private ChartView temp_chartView;
        private StackLayout ShowTemperature;
        private StackLayout HideTemperature;
        private StackLayout DataTitleTwo;
        private ListView lvwDataTwo;
        /// <summary>
        /// Transparent overlay stretched over the whole page while OnLoaded runs; OnLoaded's
        /// finally block hides it again.
        /// </summary>
        private StackLayout slIndicator;
        private ActivityIndicator indicator;

        /// <summary>
        /// 设备
        /// </summary>
        List<DeviceSummaryModel> devicelist;
        /// <summary>
        /// 数据列表
        /// </summary>
        List<ManyHisDataItemModel> manyHisDataItems;
        /// <summary>
        /// 数据列表2
        /// </summary>
        List<ManyHisDataItem2Model> manyHisDataItems2;


        /// <summary>
        /// Device being viewed: its ID filters the history request, its Name becomes the title, and
        /// its target values and limit deltas set the reference line and threshold bands.
        /// </summary>
        DeviceSummaryModel model;
        /// <summary>
        /// True only when model.IsHasNumberValue compares equal to true; any other value gives
        /// false.
        /// </summary>
        public bool IsGeneric { get; set; } = false;
        public ManyHisDataPage(DeviceSummaryModel model)
        {
            // Must run first, because OnLoaded and OnAppearing use controls that it creates.
            InitializeComponent();

            this.model = model;
            if (model.IsHasNumberValue == true)
            {
                this.IsGeneric = true;
            }
            else
            {
               
                this.IsGeneric = false;
            }

            // OnLoaded is async void, so the constructor returns before data arrives; OnLoaded
            // catches its own exceptions.
            OnLoaded();
        }

        /// <summary>
        ///  页面显示时设置标题
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the title always shows model.Name.
            lblTitle.Text = model.Name;


        }

        async void OnLoaded()
        {

            try
            {
                chartView.ChartType = ChartType.Line;
                chartView.IsMonochrome = true;
                chartView.IsColorBlock = true;
                chartView.ItemColor = "#2196F3";
                chartView.IsReference = true;
                // Horizontal reference line at the device's upper target value, stepped in
                // increments of 1.
                chartView.YReferenceData = new YReferenceData()
                {
                    Increment = 1,
                    Y = model.UpperTargetVal,

                };
                // Y above 60 gets 20% headroom, otherwise 10 is added, then the result is divided
                // by Increment and by 10: Y=80 gives 96/1/10 = 9.6; Y=30 gives 40/10 = 4.
                chartView.MaxValueRatio =
                    (chartView.YReferenceData.Y > 60 ? chartView.YReferenceData.Y * 1.2m : chartView.YReferenceData.Y + 10)
                    / chartView.YReferenceData.Increment / 10;
                // Tapping a point opens an alert with that point's label, via HandleTouch.
                chartView.handle1 = (PointTouch)HandleTouch;

                // Must come before GetData, which reads both pickers to build the request range.
                dpStartDate.Date = dpEndDate.Date.AddDays(-7);
                indicator.IsRunning = true;
                slIndicator.IsVisible = true;
                // If GetData returns null lists, the queries below throw on them and control jumps
                // to the catch, so the charts keep whatever they showed before.
                var data = await GetData();
                manyHisDataItems = data.Item2;
                manyHisDataItems2 = data.Item3;
                lvwData.ItemsSource = manyHisDataItems;
                lvwDataTwo.ItemsSource = manyHisDataItems2;

                List<int> points = new List<int>();
                // Hour offsets sorted ascending; the query is lazy and runs again each time ToList
                // is called on it.
                var list = from p in data.Item2
                           orderby p.V2
                           select p.V2;
                IEnumerable<ManyHisDataItemModel> Item1 = from p in data.Item2
                            orderby p.V2
                            select p;
                points = list.ToList();
                int starPoint = 0;
                if (points.Count > 0)
                {
                    // The smallest offset, i.e. the most recent reading, becomes the chart origin.
                    starPoint = points.FirstOrDefault();
                }

                var Maxint = points.Count > 0 ? points.Max() : 0;


                List<Point> pointList = new List<Point>();
                // The predicate reads pointList while the loop below fills it, so enumeration
                // stops once 51 points exist (counts 0 through 50 pass).
                Item1 = Item1.TakeWhile((p, i) => pointList.Count <= 50);

                foreach (var it in Item1)
                {

                    // X is relative to the first offset: offsets 3, 5 and 9 give X values 0, 2 and
                    // 6. The label shows the time, the hour offset and the Y value.
                    var p2 = new Point((decimal)(it.V2 - starPoint), (decimal)it.Yd1)
                    {
                        DateTime = Convert.ToDateTime(it.V1),
                        label = $"{ it.V1 }\r\nX轴：{ it.V2}小时\r\nY轴：{ it.Yd1 }"
                    };

                    pointList.Add(p2);

                }
                if (pointList.Count == 0)
                {
                    // Placeholder point so the chart always has at least one point to draw.
                    pointList.Add(new Point(0, 0));
                }
                chartView.StarPoint = starPoint;

                List<ChartDataItem> chartDatas = new List<ChartDataItem>();
                ChartDataItem chartData = new ChartDataItem()
                {
                    Points = pointList,
                    StrokeColor = "#2196F3"
                };
                chartDatas.Add(chartData);

                //刷新图表
                chartView.ChartDataItems = chartDatas;
                // Forces a repaint with the new data.
                chartView.InvalidateSurface();



                // Item4 is true only when a device with number values had records in the response.
                if ((bool)data.Item4)
                {
                    temp_chartView.IsVisible = true;
                    List<track_data_t> track_datas = new List<track_data_t>();
                    // Bands around the targets: UpperTargetVal 30 with UpperLimitDelta 5 gives
                    // good up to 30 and bad from 35; LowerTargetVal 10 with LowerLimitDelta 5
                    // gives bad at 5.
                    track_data_t track_1 = new track_data_t()
                    {
                        track_good_max = model.UpperTargetVal,
                        track_bad_mix = model.UpperTargetVal + model.UpperLimitDelta,
                        track_good_min = model.LowerTargetVal,
                        track_bad_max = model.LowerTargetVal - model.LowerLimitDelta,
                        modbus = 119
                    };
                    track_data_t track_2 = new track_data_t()
                    {
                        track_good_max = model.UpperTargetVal,
                        track_bad_mix = model.UpperTargetVal + model.UpperLimitDelta,
                        track_good_min = model.LowerTargetVal,
                        track_bad_max = model.LowerTargetVal - model.LowerLimitDelta,
                        modbus = 119
                    };
                    track_datas.Add(track_1);
                    track_datas.Add(track_2);
                    List<List<int>> track_points = new List<List<int>>();
                    track_points.Add(list.ToList());
                    // Second series: whole hours between the current hour and each V2 time, taken
                    // in string order of V2.
                    track_points.Add((from p in data.Item3
                                      orderby p.V2
                                      select (int)(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH") + ":00:00") - Convert.ToDateTime(p.V2)).TotalHours).ToList());
                    int starPoint_1 = 0;
                    if (track_points.Count > 0)
                    {
                        if (track_points[0].Count > 0)
                        {
                            // The drawing starts from the first (smallest) offset of the first
                            // series, or 0 when it is empty.
                            starPoint_1 = track_points[0][0];
                        }
                    }

                    new HistoryDrowView().HistoryDataDrow(temp_chartView, track_datas, track_points, starPoint_1);


                }






            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on both success and failure, so the loading overlay never stays up.
                indicator.IsRunning = false;
                slIndicator.IsVisible = false;
            }

        }

        private void HandleTouch(Point point)
        {
            // The alert is not awaited; the handler returns at once.
            DisplayAlert("交流", point.label, "确定");
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Assumes this page was pushed onto the modal stack.
            App.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// 显示数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnShowShi_Click(object sender, EventArgs e)
        {
            // Ignores the tap while the previous task has not completed. The async method contains
            // no await, so it runs to completion before returning.
            if (BtnShowShi_Task != null && !BtnShowShi_Task.IsCompleted)
                return;

            BtnShowShi_Task = BtnShowShi_ClickAsync();

        }
        /// <summary>
        ///显示数据任务
        /// </summary>
        Task BtnShowShi_Task;
        /// <summary>
        /// 显示数据-异步
        /// </summary>
        /// <returns></returns>
        public async Task BtnShowShi_ClickAsync()
        {
            try
            {
                // Humidity expanded (hide row and chart shown), temperature collapsed. The header
                // rows and lists are set hidden in all four handlers.
                ShowHumidity.IsVisible = false;
                HideHumidity.IsVisible = true;
                chartView.IsVisible = true;
                DataTitle.IsVisible = false;
                lvwData.IsVisible = false;


                ShowTemperature.IsVisible = true;
                HideTemperature.IsVisible = false;
                temp_chartView.IsVisible = false;
                DataTitleTwo.IsVisible = false;
                lvwDataTwo.IsVisible = false;


            }
            catch (Exception ex)
            {
            }
            finally
            {

                // Runs before the caller's assignment, which then stores the returned completed
                // task.
                BtnShowShi_Task = null;
            }

        }

        private void BtnShowWen_Click(object sender, EventArgs e)
        {
            if (BtnShowWen_Task != null && !BtnShowWen_Task.IsCompleted)
                return;

            BtnShowWen_Task = BtnShowWen_ClickAsync();
        }
        /// <summary>
        ///显示数据任务
        /// </summary>
        Task BtnShowWen_Task;
        /// <summary>
        /// 显示温度-异步
        /// </summary>
        /// <returns></returns>
        public async Task BtnShowWen_ClickAsync()
        {
            try
            {
                // Temperature expanded, humidity collapsed with its chart hidden.
                ShowHumidity.IsVisible = true;
                HideHumidity.IsVisible = false;
                chartView.IsVisible = false;
                DataTitle.IsVisible = false;
                lvwData.IsVisible = false;


                ShowTemperature.IsVisible = false;
                HideTemperature.IsVisible = true;
                temp_chartView.IsVisible = true;
                DataTitleTwo.IsVisible = false;
                lvwDataTwo.IsVisible = false;
            }
            catch (Exception ex)
            {
            }
            finally
            {

                BtnShowWen_Task = null;
            }

        }
        /// <summary>
        /// 隐藏数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHideShi_Click(object sender, EventArgs e)
        {
            if (BtnHideShi_Task != null && !BtnHideShi_Task.IsCompleted)
                return;

            BtnHideShi_Task = BtnHideShi_ClickAsync();

        }
        /// <summary>
        ///隐藏数据任务
        /// </summary>
        Task BtnHideShi_Task;
        /// <summary>
        /// 隐藏数据-异步
        /// </summary>
        /// <returns></returns>
        public async Task BtnHideShi_ClickAsync()
        {
            try
            {
                // Both sections collapsed: both charts hidden and both Show rows visible.
                ShowHumidity.IsVisible = true;
                HideHumidity.IsVisible = false;
                chartView.IsVisible = false;
                DataTitle.IsVisible = false;
                lvwData.IsVisible = false;


                ShowTemperature.IsVisible = true;
                HideTemperature.IsVisible = false;
                temp_chartView.IsVisible = false;
                DataTitleTwo.IsVisible = false;
                lvwDataTwo.IsVisible = false;
            }
            catch (Exception ex)
            {
            }
            finally
            {

                BtnHideShi_Task = null;
            }

        }

        /// <summary>
        /// 隐藏数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHideWen_Click(object sender, EventArgs e)
        {
            if (BtnHideWen_Task != null && !BtnHideWen_Task.IsCompleted)
                return;

            BtnHideWen_Task = BtnHideWen_ClickAsync();

        }
        /// <summary>
        ///隐藏数据任务
        /// </summary>
        Task BtnHideWen_Task;
        /// <summary>
        /// 隐藏数据-异步
        /// </summary>
        /// <returns></returns>
        public async Task BtnHideWen_ClickAsync()
        {
            try
            {
                // Same final state as the humidity hide handler: everything collapsed.
                ShowHumidity.IsVisible = true;
                HideHumidity.IsVisible = false;
                chartView.IsVisible = false;
                DataTitle.IsVisible = false;
                lvwData.IsVisible = false;


                ShowTemperature.IsVisible = true;
                HideTemperature.IsVisible = false;
                temp_chartView.IsVisible = false;
                DataTitleTwo.IsVisible = false;
                lvwDataTwo.IsVisible = false;
            }
            catch (Exception ex)
            {
            }
            finally
            {

                BtnHideWen_Task = null;
            }

        }

        #region 数据加载

        /// <summary>
        /// Returns (devices, hourly rows, number-value rows, has-number-value flag). An invalid
        /// response gives all nulls and false; an exception partway through gives the lists built
        /// so far and false.
        /// </summary>
        private async Task<Tuple<List<DeviceSummaryModel>, List<ManyHisDataItemModel>, List<ManyHisDataItem2Model>, bool>> GetData()
        {
            List<ManyHisDataItemModel> manyHisDataItems = new List<ManyHisDataItemModel>();
            List<ManyHisDataItem2Model> manyHisDataItems2 = new List<ManyHisDataItem2Model>();
            // Outside the try, so a failure here propagates to OnLoaded's catch.
            List<DeviceSummaryModel> devicelist = await API.API.GetSummaryListAsync(null, zaldeViaUserInfoStatic.Current.UserInfo.ID);
            try
            {
                // One day is added to the end date so that readings on the end date itself fall
                // inside the range.
                var task = API.API.GetManyHisDataAsync(new List<string>() { model.ID },
                   dpStartDate.Date, dpEndDate.Date.AddDays(1));
                SignalRObj signalRObj = await task;
                // Accepts only a ManyHisData reply that has content.
                if (signalRObj == null ||
                    signalRObj.HType != HandlerType.ManyHisData ||
                    signalRObj.Content == null)
                {
                    return new Tuple<List<DeviceSummaryModel>, List<ManyHisDataItemModel>, List<ManyHisDataItem2Model>, bool>(null, null, null, false);
                }
                // The as cast gives null for any other content type; Where then throws and the
                // catch returns partial results.
                var Manydata = signalRObj.Content as List<ManyHisDataModel>;

                int MinValue = 0;

                bool hasNumberValue = false;
                // Each device that has records adds at most one row, since rows are created only
                // from its first record.
                for (int i = 0; i < devicelist.Count; i++)
                {
                    var ItemList = Manydata.Where(p => p.KeyID == devicelist[i].ID).ToList();
                    if (ItemList == null || ItemList.Count == 0)
                    {
                        continue;
                    }
                    else if (devicelist[i].IsHasNumberValue == true)
                    {
                        hasNumberValue = true;
                        for (int k = 0; k < ItemList.Count; k++)
                        {
                            if (k == 0)
                            {


                                // Row built from the device's first record; Color2 cycles through
                                // five colours by device index.
                                manyHisDataItems2.Add(new ManyHisDataItem2Model()
                                {
                                    V1 = ItemList[k].KeyID,
                                    V2 = $"{ItemList[k].V1}",
                                    Yd1 = $"{ (double)ItemList[k].V3}",
                                    Yd2 = $"{ (double)ItemList[k].V4}",
                                    Color1 = devicelist[i].Color,
                                    Color2 = new List<string>() { "#2196F3", "#C0C0C0", "#9961EF", "#FF8B13", "#4CAF50" }[i % 5]
                                });
                            }
                            // Finds the first row with this KeyID and overwrites Yd1 with each
                            // record in turn, so with V3 values 10, 12 and 15 it ends as "15".
                            var item = manyHisDataItems2.FirstOrDefault(p => p.V1 == ItemList[k].KeyID);
                            if (item != null)
                            {
                                item.Yd1 = $"{ (double)ItemList[k].V3}";
                            }
                        }
                    }
                    else
                    {

                        for (int k = 0; k < ItemList.Count; k++)
                        {
                            if (k == 0)
                            {
                                int V2 = 0;

                                DateTime oldDate = Convert.ToDateTime(ItemList[k].V1);
                                // Current time with minutes and seconds zeroed: 14:37 becomes
                                // 14:00.
                                DateTime nowsDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH") + ":00:00");



                                // The cast truncates: 14:00 minus 09:00 gives 5, and 14:00 minus
                                // 08:30 (5.5 hours) also gives 5. Records after the current hour
                                // give negative values.
                                V2 = (int)(nowsDate - oldDate).TotalHours;


                                // MinValue starts at 0 and only ever records negative offsets.
                                if (MinValue > V2)
                                {
                                    MinValue = V2;
                                }
                                // Color2 uses the same five colours as the number-value palette,
                                // in a different order.
                                manyHisDataItems.Add(new ManyHisDataItemModel()
                                {
                                    V1 = $"{ItemList[k].V1}",
                                    V2 = V2,

                                    Yd1 = (double)ItemList[k].V3,
                                    Yd2 = (double)ItemList[k].V4,
                                    Color1 = devicelist[i].Color,
                                    Color2 = new List<string>() { "#C0C0C0", "#2196F3", "#FF8B13", "#9961EF", "#4CAF50" }[i % 5]
                                });
                            }
                            // Searches the whole list, so a row from an earlier device with the
                            // same hour offset can be matched. Records with no matching offset are
                            // skipped.
                            var item = manyHisDataItems.FirstOrDefault(p => p.V2 == (int)(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH") + ":00:00") - Convert.ToDateTime(ItemList[k].V1)).TotalHours);
                            if (item != null)
                            {
                                item.Yd1 = (double)ItemList[k].V3;
                                item.Yd2 = (double)ItemList[k].V4;
                            }
                        }
                    }
                }
                return new Tuple<List<DeviceSummaryModel>, List<ManyHisDataItemModel>, List<ManyHisDataItem2Model>, bool>(devicelist, manyHisDataItems, manyHisDataItems2, hasNumberValue);
            }
            catch (Exception ex)
            {
                // No exception escapes, so OnLoaded always gets a tuple back from this point.
                return new Tuple<List<DeviceSummaryModel>, List<ManyHisDataItemModel>, List<ManyHisDataItem2Model>, bool>(devicelist, manyHisDataItems, manyHisDataItems2, false);
            }
        }

        #endregion

        #region 界面布局

        /// <summary>
        /// Builds the page in code: a custom title bar with a back button and the device name, a
        /// start/end date bar, then two sections that each hold a chart, a show/hide row pair, a
        /// hidden header grid with a time column and six layer columns, and a hidden list. An
        /// AbsoluteLayout places the loading overlay over all of it. The fields are assigned here,
        /// so the constructor calls this before anything else touches them.
        /// </summary>
        private void InitializeComponent()
        {
            Color pageBackground = Color.FromHex("#EAEBEB");
            Color transparent = Color.FromHex("#00000000");

            TapGestureRecognizer Tap(EventHandler handler)
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += handler;
                return tap;
            }

            StackLayout Spacer(double height) => new StackLayout
            {
                HeightRequest = height,
                BackgroundColor = pageBackground
            };

            ChartView Chart() => new ChartView
            {
                HeightRequest = 200,
                Margin = new Thickness(0, 2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            StackLayout ToggleRow(string text, string icon, bool visible, EventHandler handler)
            {
                var row = new StackLayout
                {
                    HeightRequest = 50,
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    IsVisible = visible
                };
                row.GestureRecognizers.Add(Tap(handler));
                row.Children.Add(new Label
                {
                    Text = text,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                });
                row.Children.Add(new Image
                {
                    Source = icon,
                    Margin = new Thickness(0, 0, 10, 0),
                    WidthRequest = 20,
                    Scale = 1.2,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                });
                return row;
            }

            StackLayout HeaderRow(string suffix, Thickness gridPadding)
            {
                var grid = new Grid { Padding = gridPadding, BackgroundColor = Color.White };
                grid.RowDefinitions.Add(new RowDefinition { Height = 36 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                for (int i = 1; i <= 6; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }
                grid.Children.Add(new Label { Text = "时间", TextColor = Color.Black, FontSize = 12 }, 0, 0);
                for (int i = 1; i <= 6; i++)
                {
                    grid.Children.Add(new Label { Text = $"{i}层{suffix}", TextColor = Color.Black, FontSize = 10 }, i, 0);
                }

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0),
                    BackgroundColor = Color.White,
                    HeightRequest = 24,
                    IsVisible = false
                };
                header.Children.Add(grid);
                return header;
            }

            ListView DataList(Func<object> loadTemplate) => new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 36,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.White,
                IsVisible = false,
                ItemTemplate = new DataTemplate(loadTemplate)
            };

            // 标题栏
            lblTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            var backButton = new StackLayout();
            backButton.GestureRecognizers.Add(Tap(IbtnBack_Click));
            backButton.Children.Add(new Image
            {
                Source = "back.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var titleView = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleView.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleView.Children.Add(backButton, 0, 0);
            titleView.Children.Add(lblTitle, 1, 0);
            NavigationPage.SetTitleView(this, titleView);
            NavigationPage.SetHasBackButton(this, false);

            // 日期选择
            dpStartDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = 14
            };
            dpEndDate.DateSelected += DatePicker_Selected;
            var dateBar = new StackLayout
            {
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 0)
            };
            dateBar.Children.Add(new Label
            {
                Text = "开始日期",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            dateBar.Children.Add(dpStartDate);
            dateBar.Children.Add(new Label
            {
                Text = "结束日期",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            dateBar.Children.Add(dpEndDate);

            // 湿度
            chartView = Chart();
            ShowHumidity = ToggleRow("显示数据", "Increase.png", true, BtnShowShi_Click);
            HideHumidity = ToggleRow("隐藏数据", "jianhao.png", false, BtnHideShi_Click);
            DataTitle = HeaderRow("湿度", new Thickness(10, 0));
            lvwData = DataList(LoadDataTemplate);

            // 温度
            temp_chartView = Chart();
            ShowTemperature = ToggleRow("显示数据", "Increase.png", true, BtnShowWen_Click);
            HideTemperature = ToggleRow("隐藏数据", "jianhao.png", false, BtnHideWen_Click);
            DataTitleTwo = HeaderRow("温度", new Thickness(10, 0, 0, 0));
            lvwDataTwo = DataList(LoadDataTemplateTwo);

            var content = new StackLayout
            {
                BackgroundColor = pageBackground,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            content.Children.Add(dateBar);
            content.Children.Add(chartView);
            content.Children.Add(Spacer(8));
            content.Children.Add(ShowHumidity);
            content.Children.Add(HideHumidity);
            content.Children.Add(Spacer(8));
            content.Children.Add(DataTitle);
            content.Children.Add(Spacer(1));
            content.Children.Add(lvwData);
            content.Children.Add(temp_chartView);
            content.Children.Add(Spacer(8));
            content.Children.Add(ShowTemperature);
            content.Children.Add(HideTemperature);
            content.Children.Add(Spacer(8));
            content.Children.Add(DataTitleTwo);
            content.Children.Add(Spacer(1));
            content.Children.Add(lvwDataTwo);

            // 加载提示
            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#23AC38")
            };
            slIndicator = new StackLayout { BackgroundColor = transparent };
            AbsoluteLayout.SetLayoutBounds(slIndicator, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(slIndicator, AbsoluteLayoutFlags.All);
            slIndicator.Children.Add(indicator);

            var root = new AbsoluteLayout { BackgroundColor = pageBackground };
            root.Children.Add(content);
            root.Children.Add(slIndicator);
            Content = root;
        }

        #endregion
    }
}
