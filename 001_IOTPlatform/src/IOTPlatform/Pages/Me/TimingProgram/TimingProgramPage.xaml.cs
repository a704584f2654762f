/*
 * Shows the timing programs fetched from the API in a list and opens pages to add a program or
 * view one. The list is rebuilt on every OnAppearing, so coming back from the add or detail page
 * reloads it. Each fetched item is copied into a new TimingPrograms with CreatedTime rewritten to
 * one fixed format before binding.
 */
using System;
using System.Collections.Generic;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingProgramPage : ContentPage
    {
        /// <summary>
        /// Set after the first back press so that repeated taps pop this page only once; the lock
        /// keeps the check and the set together.
        /// </summary>
        private bool m_disposed = false;

        public TimingProgramPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await UpdateAlarmData();
        }

        private async System.Threading.Tasks.Task UpdateAlarmData()
        {
            List<TimingPrograms> items = new List<TimingPrograms>();
            try
            {
                // Asks for page 1 with a page size of 10000, so the list holds everything within
                // that limit in one call.
                PageResult<TimingPrograms> result = await ApiClient.GetInstance().GetTimingProgramPageAsync(1, 10000, "1=1");
                // A non-zero status or a null result leaves the list empty, with no alert.
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (var item in result.Result)
                    {
                        DateTime time;
                        // CreatedTime is reparsed and written as yyyy-MM-dd HH:mm:ss; text that
                        // fails to parse gets the fixed fallback timestamp instead.
                        items.Add(new TimingPrograms()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            GatewayMac = item.GatewayMac,
                            WeekMode = item.WeekMode,
                            GatewayId = item.GatewayId,
                            Status = item.Status,
                            Description = item.Description,
                            CreatedTime = DateTime.TryParse(item.CreatedTime, out time) ? time.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00"
                        });
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Runs after failures too, so an error replaces any earlier rows with an empty list.
            lvwDevices.ItemsSource = items;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void AddTiming_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddTimingProgramPage());
        }

        private async void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is TimingPrograms item)
            {
                await Navigation.PushAsync(new TimingProgramInfoPage(item.Id));
            }
            // Clearing the selection lets the same row be tapped again; the null selection raises
            // this handler once more, and the type check skips it.
            lvwDevices.SelectedItem = null;
        }
    }
}
