/*
 * Shows one point's history over a chosen date range as a chart, a list and summary figures. The
 * constructor stores the point id, name and unit. The first OnAppearing sets the end date to
 * tomorrow, runs one load, and only then wires both date pickers, so each later pick is checked
 * and then triggers a new query. UpdateDataAsync fetches the records and maps "开"/"关" to 1/0 and
 * other values to numbers for the chart. It then shows either the average, maximum and minimum of
 * numeric values or the total switched-on time, using the stat fields, which it resets on every
 * load.
 */
using zaldeVia.Services;
using zaldeVia.Views;
using Iiot.Api;
using Iiot.Api.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalDataPage : ContentPage
    {
        private readonly int m_pointId;
        private readonly string m_name;
        private bool m_disposed;

        /// <summary>
        /// Unit text appended to the average, maximum and minimum labels.
        /// </summary>
        private readonly string m_nuit;
        /// <summary>
        /// 0 until the first load has finished and 1 after, read and written with volatile access.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Running stats for numeric points; the sentinel starting values let the first parsed
        /// value replace both bounds.
        /// </summary>
        private double SumValue = 0.0;
        private double MaxValue = double.MinValue;
        private double MinValue = double.MaxValue;

        public HistoricalDataPage(int pointId, string name, string unit)
        {
            this.InitializeComponent();
            m_pointId = pointId;
            m_name = name;
            m_nuit = unit;

            lblTitle.Text = m_name;
            lvwData.ItemsSource = null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the load completes, so returning to this page from
            // another page does not query again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await IntializeAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task IntializeAsync()
        {
            // Subscribing to DateSelected after this assignment and the first load keeps the
            // assignment from starting a second query.
            dpEndDate.Date = DateTime.Now.AddDays(1);
            await UpdateDataAsync();
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate.DateSelected += DatePicker_Selected;
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make repeated back taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            // The check rejects a start date later than the end date and shows a short alert.
            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }
            var startTs = new TimeSpan(dpStartDate.Date.Ticks);
            var endTs = new TimeSpan(dpEndDate.Date.Ticks);
            // Duration makes the span positive whatever the order, and only ranges over 30 whole
            // days are rejected. For example, Jan 1 to Jan 31 is 30 days and runs the query, while
            // Jan 1 to Feb 1 is 31 days and is refused.
            var subTs = startTs.Subtract(endTs).Duration();
            if (subTs.Days > 30)
            {
                DependencyService.Get<IMessage>().ShortAlert("历史数据查询不超过1个月");
                return;
            }
            await UpdateDataAsync();
        }

        private async Task UpdateDataAsync()
        {
            try
            {
                // The reset stops one range's totals from carrying into the next query.
                SumValue = 0.0;
                MaxValue = double.MinValue;
                MinValue = double.MaxValue;

                // Only the date part of each picker is sent, as yyyy-MM-dd, with the fixed
                // arguments 1 and 100000.
                var result = await ApiClient.GetInstance().GetPointHistAsync(m_pointId, dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.ToString("yyyy-MM-dd"), 1, 100000);
                if (result.Status == 0 && result.Result != null && result.Result.Length > 0)
                {
                    List<PointValue> list = new List<PointValue>();
                    list.AddRange(result.Result);
                    var chartDatas = new DataValue[result.Result.Length];
                    var index = 0;
                    foreach (var item in result.Result)
                    {
                        chartDatas[index++] = new DataValue()
                        {
                            Time = item.Time,
                            Value = (item.Value == "开" ? 1 : (item.Value == "关" ? 0 : Convert.ToSingle(item.Value)))
                        };
                        // Visibility is set per record, so after the loop the last record's kind
                        // decides which summary panel shows.
                        if (item.Value == "开" || item.Value == "关")
                        {
                            AnalogPointDataInfo.IsVisible = false;
                            DigtialPointDataInfo.IsVisible = true;
                            MaxValue = double.MinValue;
                            MinValue = double.MaxValue;
                        }
                        else
                        {
                            AnalogPointDataInfo.IsVisible = true;
                            DigtialPointDataInfo.IsVisible = false;

                            // With values "3", "5" and "1", the minimum ends at 1, the maximum at
                            // 5 and the sum at 9.
                            if (double.TryParse(item.Value, out var value))
                            {
                                if (value != 0)
                                {
                                    if (MaxValue == double.MinValue && MinValue == double.MaxValue)
                                    {
                                        MaxValue = value;
                                        MinValue = value;
                                    }
                                }
                                if (MinValue > value)
                                {
                                    MinValue = value;
                                }
                                if (MaxValue < value)
                                {
                                    MaxValue = value;
                                }
                                SumValue += value;
                            }
                        }
                    }
                    if (AnalogPointDataInfo.IsVisible)
                    {
                        // The divisor is the count of all records, so the example gives 9 / 3,
                        // shown as "3.00".
                        SumValue /= result.Result.Length;
                        lblAverage.Text = SumValue.ToString("#0.00") + m_nuit;
                        lblMax.Text = MaxValue.ToString() + m_nuit;
                        lblMin.Text = MinValue.ToString() + m_nuit;
                    }

                    if (DigtialPointDataInfo.IsVisible)
                    {
                        if (chartDatas.Length == 0)
                        {
                            lblOpenSpan.Text = "0小时0分钟";
                        }
                        else if (chartDatas.Length == 1)
                        {
                            // With one record, an off value gives zero time, and an on value with
                            // a readable time gives the hours and minutes since then.
                            if (chartDatas[0].Value == 0)
                            {
                                lblOpenSpan.Text = "0小时0分钟";
                            }
                            else
                            {
                                DateTime dt;
                                if (chartDatas[0].Value == 1 && DateTime.TryParse(chartDatas[0].Time, out dt))
                                {
                                    var ts = DateTime.Now - dt;
                                    lblOpenSpan.Text = string.Format("{0}小时{1}分钟", ts.Hours, ts.Minutes);
                                }
                            }
                        }
                        else
                        {
                            TimeSpan timeSpan = new TimeSpan(0);

                            DateTime dt = dpStartDate.Date;
                            bool isOpen = false;
                            // The loop walks from the last index down to 0. An on record opens an
                            // interval at its time, and the next off record with a readable time
                            // closes it and adds the difference.
                            for (var i = chartDatas.Length - 1; i >= 0; i--)
                            {
                                if (chartDatas[i].Value == 1 && !isOpen)
                                {
                                    isOpen = true;
                                    DateTime.TryParse(chartDatas[i].Time, out dt);
                                }
                                DateTime dtStop;
                                if (isOpen && chartDatas[i].Value == 0 && DateTime.TryParse(chartDatas[i].Time, out dtStop))
                                {
                                    timeSpan = timeSpan.Add(dtStop - dt);
                                    isOpen = false;
                                }
                            }
                            // If index 0 is on, the interval still open is counted up to now. For
                            // example, index 2 on at 08:00, index 1 off at 10:00 and index 0 on at
                            // 11:00 give 2 hours plus the time since 11:00.
                            if (chartDatas[0].Value==1)
                            {
                                timeSpan = timeSpan.Add(DateTime.Now - dt);
                            }
                            lblOpenSpan.Text = string.Format("{0}天{1}小时{2}分钟", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
                        }
                    }
                    // The chart and the list are handed over on the main thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        chartView.Chart(chartDatas);
                        lvwData.ItemsSource = list;
                    });
                }
                else
                {
                    // A nonzero status or an empty result clears the chart and the list and sets
                    // the three stat labels to "0".
                    chartView.Chart(null);
                    lvwData.ItemsSource = null;
                    lblMax.Text = "0";
                    lblMin.Text = "0";
                    lblAverage.Text = "0";
                }
            }
            catch
            {
                // On any exception the activity indicator is stopped and a network-error alert is
                // shown.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Both the success path and the failure path end here with the indicator stopped and
            // hidden.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }
    }
}
