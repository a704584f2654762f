/*
 * Shows link records for one device point between two picked dates. When the page appears, it sets
 * the end date, loads once, and then subscribes both date pickers so each new date reloads the
 * list. Each load turns the API results into display rows with reformatted timestamps, binds them
 * and sizes the list to fit; a failed request shows a short alert instead.
 */
using Iiot.Api;
using Iiot.Api.Models;
using zaldeVia.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineRecordPage : ContentPage
    {
        bool m_disposed = false;
        int m_pointId = 0;

        public OfflineRecordPage(int id, string name)
        {
            InitializeComponent();

            m_pointId = id;
            lbllineName.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await IntializeAsync();
        }

        private async System.Threading.Tasks.Task IntializeAsync()
        {
            // Set before the picker handlers are attached, so this change does not start a second
            // load.
            dpEndDate.Date = DateTime.Now.AddDays(1);
            await UpdateDataAsync();
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate.DateSelected += DatePicker_Selected;
        }

        async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            await UpdateDataAsync();
        }

        private async System.Threading.Tasks.Task UpdateDataAsync()
        {
            try
            {
                // Page 1 with a size of 100000 fetches the whole date range in one request.
                var record = await ApiClient.GetInstance().GetDevLinkRecordAsync(m_pointId,
                    dpStartDate.Date.ToString("yyyy-MM-dd"),
                    dpEndDate.Date.ToString("yyyy-MM-dd"),
                    1, 100000);
                if (record.Status == 0 && record.Result != null && record.Result.Length>0)
                {
                    var list = new List<DevLinkRecord>();
                    foreach (var item in record.Result)
                    {
                        // Times that cannot be parsed get a fixed placeholder so every row still
                        // has a value to show.
                        var sDate = DateTime.TryParse(item.CreatedTime, out var date)
                            ? date.ToString("yyyy-MM-dd HH:mm:ss")
                            : "1975-01-01 00:00:00";
                        list.Add(new DevLinkRecord
                        {
                            Name = item.Name,
                            Content = item.Content,
                            DeviceId = item.DeviceId,
                            CreatedTime = sDate
                        });
                    }

                    // Clearing first makes the list rebind even if it is given an equal list.
                    lvwOffLine.ItemsSource = null;
                    lvwOffLine.ItemsSource = list;
                    // Sizes the list to its rows, e.g. 5 rows at RowHeight 40 gives 200.
                    lvwOffLine.HeightRequest = list.Count * lvwOffLine.RowHeight;
                }
                else if (record.Status == 0)
                {
                    lvwOffLine.ItemsSource = null;
                    lvwOffLine.HeightRequest = 0;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Runs after both success and failure, so the spinner always stops.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag means repeated taps pop the page only once.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
