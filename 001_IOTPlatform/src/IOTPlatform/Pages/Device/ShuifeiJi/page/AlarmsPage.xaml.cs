/*
 * Shows a device's water-fertilizer alarms for a date range picked with two date pickers. The page
 * opens on the seven days ending today and loads alarms each time it appears. The save button
 * reloads them after checking that the start date is not after the end date. Both paths go through
 * UpdateAlarmData, which fetches alarms from ApiClient, maps each one into a list item and
 * switches between the list and the no-data label.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zaldeVia.Services;
using IOTPlatform.Model;
using Iiot.Api;
using IOTPlatform.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsPage : ContentPage
    {
        /// <summary>
        /// Device id passed to every alarm query on this page.
        /// </summary>
        int m_deviceId;
        /// <summary>
        /// Set on the first back click so that repeated clicks pop the page only once.
        /// </summary>
        bool m_disposed = false;

        public AlarmsPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
            this.dpEndDate.Date = DateTime.Now;
            // The default range runs from seven days before today up to today.
            this.dpStartDate.Date = DateTime.Now.AddDays(-7);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every reappearance and reuses whatever range the pickers hold, so a range
            // the user chose earlier is kept.
            await UpdateAlarmData(dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.ToString("yyyy-MM-dd"));
        }

        async Task UpdateAlarmData(string start, string end)
        {
            try
            {
                List<MsgListItemModel> datas = new List<MsgListItemModel>();

                var alarmResult = await ApiClient.GetInstance().GetWaterFertilizerAlarmsDataAsync(m_deviceId, start, end);
                // Status 0 counts as success; any other status shows the server's Msg as an alert.
                if (alarmResult.Status == 0)
                {
                    if (alarmResult.Result != null)
                    {
                        foreach (var a in alarmResult.Result)
                        {
                            // Time is reformatted to second precision; if Convert.ToDateTime
                            // cannot parse it, the exception goes to the catch and no list is
                            // shown.
                            var m = new MsgListItemModel()
                            {
                                Id = a.Id,
                                Name = a.Name,
                                AlarmTime = Convert.ToDateTime(a.Time).ToString("yyyy-MM-dd HH:mm:ss"),
                                Category = a.Category,
                                Type = a.Type,
                                Level = a.Level,
                                Source = a.Source,
                                Content = a.Content
                            };
                            datas.Add(m);
                        }
                    }

                    // An empty or null Result shows the no-data label instead of the list.
                    if (datas == null || datas.Count == 0)
                    {
                        lvwAlarms.IsVisible = false;
                        lbl_nodata.IsVisible = true;
                    }
                    else
                    {
                        lvwAlarms.ItemsSource = datas;
                        lvwAlarms.IsVisible = true;
                        lbl_nodata.IsVisible = false;
                    }
                }
                else
                {
                    // On a non-zero status the list stays visible with whatever items it already
                    // had.
                    lvwAlarms.IsVisible = true;
                    lbl_nodata.IsVisible = false;
                    DependencyService.Get<IMessage>().ShortAlert(alarmResult.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, parse errors included, shows this same network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            DateTime start = this.dpStartDate.Date;
            DateTime end = this.dpEndDate.Date;
            // CompareTo returns a positive value only when start is later, so equal dates pass and
            // query a single day.
            if (start.CompareTo(end) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }

            await UpdateAlarmData(start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
        }
    }
}
