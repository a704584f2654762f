/*
 * Shows a device's water-fertilizer logs for a chosen date range. The constructor sets a default
 * range, and both the page appearing and any date change call RequestLogsData, which checks the
 * range, queries the API and binds the returned logs to the list or shows an alert. The back
 * button pops the page once.
 */
using System;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform;
using IOTPlatform.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    /// <summary>
    ///     开关日志页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        /// <summary>
        ///     释放标记
        /// </summary>
        private bool m_disposed;

        /// <summary>
        ///     设备ID
        /// </summary>
        private int m_deviceId = 0;

        /// <summary>
        ///     构造函数
        /// </summary>
        public LogsPage(int devId)
        {
            InitializeComponent();

            m_deviceId = devId;

            // The default range runs from three days before now to now, so a page opened on day 10
            // covers days 7 to 10.
            start_day.Date = DateTime.Now.AddDays(-3);
            end_day.Date = DateTime.Now;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RequestLogsData();
        }

        /// <summary>
        /// 请求日志数据
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task RequestLogsData()
        {
            try
            {
                var start = start_day.Date;
                var end = end_day.Date;
                // Only a start later than the end is rejected, so equal dates are allowed; a
                // rejected range leaves the list showing its previous items.
                if (start.CompareTo(end) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }

                // Both dates are sent as yyyy-MM-dd, so the time of day is dropped.
                var result = await ApiClient.GetInstance()
                    .GetWaterFertilizerLogsAsync(m_deviceId, start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
                // Status 0 counts as success; a null Result leaves the list unchanged.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var logs = result.Result;

                        lvw_normal.ItemsSource = logs;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, including one from the API call, is reported as a network
                // problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        private async void date_DateSelected(object sender, DateChangedEventArgs e)
        {
            await RequestLogsData();
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag stops a repeated tap from popping the page a second time; PopAsync is
                // not awaited.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
