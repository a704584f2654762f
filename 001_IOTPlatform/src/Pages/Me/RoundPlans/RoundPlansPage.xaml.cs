/*
 * Shows the round plans in a list. Each time the page appears, it fetches up to 10000 plans in one
 * request, rewrites their date and time strings into display formats and binds them to the list
 * view. Tapping a row opens a detail page for that plan's id. Tapping the add control opens a page
 * for adding a plan.
 */
using Iiot.Api;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundPlansPage : ContentPage
    {
        bool m_disposed = false;
        public RoundPlansPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await UpdateAlarmData();
        }

        /// <summary>
        /// Any exception, from the request or from parsing a date string, ends in a short alert. In
        /// that case ItemsSource is not reassigned, so the list keeps its earlier rows. A nonzero
        /// status also leaves the list unchanged.
        /// </summary>
        async Task UpdateAlarmData()
        {
            List<IOTPlatform.Api.Models.Round> list = new List<IOTPlatform.Api.Models.Round>();
            try
            {
                PageResult<IOTPlatform.Api.Models.Round> Result = await ApiClient.GetInstance().GetRoundPlansAsync(1, 10000);
                if (Result.Status == 0)
                {
                    if (Result.Result != null)
                    {
                        foreach (var task in Result.Result)
                        {
                            task.StartDate = Convert.ToDateTime(task.StartDate).ToString("yyyy-MM-dd");
                            task.StartTime = Convert.ToDateTime(task.StartTime).ToString("HH:mm");
                            task.CreatedTime = Convert.ToDateTime(task.CreatedTime).ToString("yyyy-MM-dd HH:mm:ss");
                            // A null or empty action time becomes the fixed text 1970-01-01
                            // 00:00:00 instead of being parsed, which would throw.
                            task.ActTime = string.IsNullOrEmpty(task.ActTime) ? "1970-01-01 00:00:00" : Convert.ToDateTime(task.ActTime).ToString("yyyy-MM-dd HH:mm:ss");
                            task.MaxVCount = task.MaxVCount;
                            task.RoundIndex = task.RoundIndex;
                            task.Interval = task.Interval;
                            task.CycleTimes = task.CycleTimes;
                            list.Add(task);
                        }
                    }
                    // A zero status with a null result still binds the empty list, which clears
                    // any earlier rows.
                    lvwDevices.ItemsSource = list;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Takes the year, month and day from startDate and the hour, minute and second from
        /// startTime, and joins them into one DateTime.
        /// </summary>
        private DateTime InitCountTime(string startDate, string startTime)
        {
            DateTime sd = Convert.ToDateTime(startDate);
            DateTime st = Convert.ToDateTime(startTime);
            return new DateTime(sd.Year, sd.Month, sd.Day, st.Hour, st.Minute, st.Second);
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag lets repeated back taps pop the page only once, and nothing resets it.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private void AddTiming_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddRoundPlansPage());
        }
        private async void LvwDevices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var device = e.Item as IOTPlatform.Api.Models.Round;
            if (device != null)
            {
                await Navigation.PushAsync(new RoundInfoPage(device.Id));
            }
            // Clearing the selection lets the same row be tapped again after returning.
            lvwDevices.SelectedItem = null;
        }
    }
}
