/*
 * Shows the history of six layers of a device as two charts, one labelled humidity and one
 * labelled temperature, for a chosen date range. DatePicker_Selected handles only device type 33.
 * For that type it works out the first layer's point id from the layer prefix of the page name,
 * queries six humidity ids, and starts RequstTemperature for the six ids that follow them. Each
 * reply is split into six chart series and also kept as rows in a list, which the detail buttons
 * hand to BottomDataPage. m_isShow and m_dateTime let OnAppearing keep the start date after
 * returning from a detail page instead of resetting the range.
 */
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using Iiot.Api;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Views;
namespace IOTPlatform.Pages.Device
{
    /// <summary>
    /// 多个测点历史数据页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        private readonly int m_pointId;
        private readonly string m_name;
        private readonly string m_nuit;
        /// <summary>
        /// Rows from the last successful humidity query, passed to the detail page.
        /// </summary>
        private readonly List<DoubleListChangeOneListModel> m_bottomList = new List<DoubleListChangeOneListModel>();

        /// <summary>
        /// Rows from the last successful temperature query, filled by RequstTemperature.
        /// </summary>
        private readonly List<DoubleListChangeOneListModel> m_bottomWenDuList = new List<DoubleListChangeOneListModel>();
        /// <summary>
        /// True until a detail page has been opened; it decides how OnAppearing sets the date
        /// pickers.
        /// </summary>
        private bool m_isShow;
        /// <summary>
        /// Set once the back button has popped the page, so later taps do nothing.
        /// </summary>
        private bool m_disposed;
        private readonly int m_devieTypeId;
        /// <summary>
        /// Start date saved when a detail page opens, and restored by OnAppearing on return.
        /// </summary>
        private DateTime m_dateTime;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pointId"></param>
        /// <param name="name"></param>
        /// <param name="unit"></param>
        /// <param name="DeviceTypeId"></param>
        public ManyHisDataPage(int pointId, string name, string unit, int DeviceTypeId, bool isShwo)
        {
            InitializeComponent();
            m_pointId = pointId;
            m_name = name;
            m_nuit = unit;
            m_devieTypeId = DeviceTypeId;
            Title = m_name;
            m_isShow = isShwo;
        }
        /// <summary>
        /// 显示时
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lblTitle.Text = m_name;
            // Both row lists are emptied on every appearance, including a return from a detail
            // page.
            m_bottomList.Clear();
            m_bottomWenDuList.Clear();
            if (m_isShow)
            {
                // On first display the end date is set to tomorrow, so today's data falls inside
                // the range.
                dpEndDate.Date = DateTime.Now.Date.AddDays(1);
            }
            else
            {
                dpStartDate.Date = DateTime.Now.AddDays(2);
                // After a detail page the start date goes back to the value saved by the button
                // handler.
                dpStartDate.Date = m_dateTime;
            }

        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag stop a double tap from calling PopAsync twice.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        ///  DatePicker选择时,查询数据
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        [System.Obsolete]
        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            indicator.IsRunning = true;
            indicator.IsVisible = true;
            // A start date later than the end date runs no query; the busy indicators are hidden
            // and the method returns.
            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                slIndicator.IsVisible = false;
                return;
            }

            try
            {
                // Only device type 33 is queried; for any other type the method just shows and
                // hides the indicator.
                if (m_devieTypeId == 33)
                {
                    int pid = 0;
                    // A name shorter than two characters throws here, and the outer catch shows
                    // the network alert. A prefix not listed below leaves pid at 0.
                    var aloneStr = m_name.Substring(0, 2);
                    // Each layer uses two consecutive ids, so pid steps back two per layer. For
                    // example "3层" with m_pointId 25 gives pid 21.
                    switch (aloneStr)
                    {
                        case "1层":
                            pid = m_pointId;
                            break;
                        case "2层":
                            pid = m_pointId - 2;
                            break;
                        case "3层":
                            pid = m_pointId - 4;
                            break;
                        case "4层":
                            pid = m_pointId - 6;
                            break;
                        case "5层":
                            pid = m_pointId - 8;
                            break;
                        case "6层":
                            pid = m_pointId - 10;
                            break;
                    }
                    // Even offsets from pid are the six humidity points; for pid 21 these are 21,
                    // 23, 25, 27, 29 and 31.
                    int[] point_ids = new int[] { pid, pid + 2, pid + 4, pid + 6, pid + 8, pid + 10 };
                    // The id just after each humidity point is its temperature point; for pid 21
                    // these are 22, 24 up to 32.
                    int[] t_ids = new int[] { pid + 1, pid + 2 + 1, pid + 4 + 1, pid + 6 + 1, pid + 8 + 1, pid + 10 + 1 };
                    try
                    {
                        // One day is added to the end date so that the chosen end day is fully
                        // included; dates are sent as yyyy-MM-dd.
                        var Result = await ApiClient.GetInstance().GetPointData6Async(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.AddDays(1).ToString("yyyy-MM-dd"), point_ids);
                        // Not awaited, so the temperature request runs alongside this one and the
                        // indicator can be hidden before its chart updates.
                        RequstTemperature(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.AddDays(1).ToString("yyyy-MM-dd"), t_ids);
                        // Cleared after the await so the list holds only this reply's rows.
                        m_bottomList.Clear();
                        if (Result.Status == 0 && Result.Result != null && Result.Result.Length != 0)
                        {
                            // Each reply row holds six values at one time; the rows are split into
                            // six series, with Value1 going to index 0.
                            List<DataValue>[] ylist = new List<DataValue>[6];
                            for (int i = 0; i < 6; i++)
                            {
                                ylist[i] = new List<DataValue>();
                            }
                            foreach (var point in Result.Result)
                            {
                                ylist[0].Add(new DataValue { Value = point.Value1, Time = point.Time });
                                ylist[1].Add(new DataValue { Value = point.Value2, Time = point.Time });
                                ylist[2].Add(new DataValue { Value = point.Value3, Time = point.Time });
                                ylist[3].Add(new DataValue { Value = point.Value4, Time = point.Time });
                                ylist[4].Add(new DataValue { Value = point.Value5, Time = point.Time });
                                ylist[5].Add(new DataValue { Value = point.Value6, Time = point.Time });

                            }
                            // The label at index i names series i, so Value1 is drawn as layer 1.
                            chartView.MoreCharts(ylist, new List<string>() { "1层湿度", "2层湿度", "3层湿度", "4层湿度", "5层湿度", "6层湿度" });
                            foreach (var result in Result.Result)
                            {
                                m_bottomList.Add(new DoubleListChangeOneListModel
                                {
                                    Value1 = result.Value1,
                                    Value2 = result.Value2,
                                    Value3 = result.Value3,
                                    Value4 = result.Value4,
                                    Value5 = result.Value5,
                                    Value6 = result.Value6,
                                    Time = result.Time
                                });
                            }
                        }
                        else
                        {
                            // A non-zero status, a null result or an empty result clears the chart
                            // and the table.
                            chartView.Chart(null);
                            lvwData.ItemsSource = null;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure of the request or of charting ends here with a short toast.
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Reached after success, empty data and both catch paths, so the indicator never stays
            // on.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
            slIndicator.IsVisible = false;
        }
        /// <summary>
        /// Same steps as the humidity branch, but for temp_chartView, lvwDataTwo and
        /// m_bottomWenDuList; errors are caught here because no caller awaits it.
        /// </summary>
        private async void RequstTemperature(string start, string end, int[] ids)
        {
            try
            {
            var Result = await ApiClient.GetInstance().GetPointData6Async(start, end, ids);
            m_bottomWenDuList.Clear();

            if (Result.Status == 0 && Result.Result != null && Result.Result.Length != 0)
            {
                List<DataValue>[] ylist = new List<DataValue>[6];
                for (int i = 0; i < 6; i++)
                {
                    ylist[i] = new List<DataValue>();
                }
                foreach (var point in Result.Result)
                {
                    ylist[0].Add(new DataValue { Value = point.Value1, Time = point.Time });
                    ylist[1].Add(new DataValue { Value = point.Value2, Time = point.Time });
                    ylist[2].Add(new DataValue { Value = point.Value3, Time = point.Time });
                    ylist[3].Add(new DataValue { Value = point.Value4, Time = point.Time });
                    ylist[4].Add(new DataValue { Value = point.Value5, Time = point.Time });
                    ylist[5].Add(new DataValue { Value = point.Value6, Time = point.Time });

                }
                // Series are labelled as layer temperatures in the same index order as the ids.
                temp_chartView.MoreCharts(ylist, new List<string>() { "1层温度", "2层温度", "3层温度", "4层温度", "5层温度", "6层温度" });
                foreach (var result in Result.Result)
                {
                    m_bottomWenDuList.Add(new DoubleListChangeOneListModel
                    {
                        Value1 = result.Value1,
                        Value2 = result.Value2,
                        Value3 = result.Value3,
                        Value4 = result.Value4,
                        Value5 = result.Value5,
                        Value6 = result.Value6,
                        Time = result.Time
                    });
                }
            }
            else
            {
                temp_chartView.Chart(null);
                lvwDataTwo.ItemsSource = null;
            }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        //查看详细数据
        private void BtnShowShi_Click(object sender, EventArgs e)
        {
            // Clearing m_isShow and saving the start date makes OnAppearing keep the range when
            // this page is shown again.
            m_isShow = false;
            m_dateTime = dpStartDate.Date;
            // The third argument is true for the humidity rows; the temperature button passes
            // false.
            Navigation.PushAsync(new BottomDataPage(m_bottomList, CommonCache.GetInstance().DeviceName, true));
        }

        private void BtnShowWen_Click(object sender, EventArgs e)
        {
            m_isShow = false;
            m_dateTime = dpStartDate.Date;
            Navigation.PushAsync(new BottomDataPage(m_bottomWenDuList, CommonCache.GetInstance().DeviceName, false));
        }
        #region 湿度显示隐藏修改
        /// <summary>
        /// Hides the humidity title and table and swaps which humidity button is visible.
        /// </summary>
        private void BtnHideShi_Click(object sender, EventArgs e)
        {
            DataTitle.IsVisible = false;
            lvwData.IsVisible = false;
            HideHumidity.IsVisible = false;
            ShowHumidity.IsVisible = true;
        }

        /// <summary>
        /// Same as the humidity handler, for the temperature title and second table.
        /// </summary>
        private void BtnHideWen_Click(object sender, EventArgs e)
        {
            ShowTemperature.IsVisible = true;
            HideTemperature.IsVisible = false;
            DataTitleTwo.IsVisible = false;
            lvwDataTwo.IsVisible = false;
        }
        #endregion
    }
}
