/*
 * Shows alarm history for a date range picked on the page. The list loads once when the page first
 * appears and again whenever either date picker changes. Every load goes through UpdateAlarmData,
 * which fills the list, sends the user back to the root page when the login has expired, or shows
 * a short alert otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api;

using IOTPlatform.Api.Models;
using zaldeVia.Services;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmPage : ContentPage
    {
        private bool m_disposed = false;
        private int m_dataLoad = 0;
        private int m_deviceId;
        private string m_deviceName;

        public AlarmPage(int devId, string name)
        {            
            InitializeComponent();           

            this.m_deviceId = devId;
            this.m_deviceName = name;
            // The start date defaults to one day before now. The handlers are attached after this,
            // so setting the date here does not start a load.
            dpStartDate.Date = DateTime.Now.AddDays(-1);

            dpStartDate.DateSelected += DpStartDate_Click;
            dpEndDate.DateSelected += DpEndDate_Click;

            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            lblDeviceName.Text = m_deviceName;

            // The flag stays 0 until the first load finishes, so coming back to this page later
            // does not reload it.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await UpdateAlarmData();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag makes sure only the first tap pops the page, even when the back button
                // is tapped several times.
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }

        private async void DpStartDate_Click(object sender, DateChangedEventArgs e)
        {
            await UpdateAlarmData();
        }

        private async void DpEndDate_Click(object sender, DateChangedEventArgs e)
        {
            await UpdateAlarmData();
        }

        private async Task UpdateAlarmData()
        {
            ApiClient apiClient = ApiClient.GetInstance();

            int pageIndex = 1;
            int pageSize = 1000;

            // Only page 1 of up to 1000 alarms is requested. The end date is sent as the following
            // day so that alarms on the chosen end day are included.
            PageResult<HistAlarm> result = await apiClient.GetAlarmHistAsync(pageIndex, pageSize, dpStartDate.Date.ToString("yyyy-MM-dd"), dpEndDate.Date.AddDays(1).ToString("yyyy-MM-dd"), "");

            if (result.Status == 0)
            {
                HistAlarm[] alarms = result.Result;

                lvwAlarms.ItemsSource = alarms;
                
            }
            else if (result.Status == -2)
            {
                // Status -2 means the login timed out. The login flag is cleared before returning
                // to the root page.
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                IMessage m = DependencyService.Get<IMessage>();
                m.ShortAlert(result.Msg);
            }
        }

        private void LvwAlarms_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           
        }

        private void DeviceName_Tapped(object sender, EventArgs e)
        {
           
        }
    }
}
