/*
 * Fetches a device program's valve statistics from the API, using the device and program ids given
 * to the constructor, and shows them in a list. OnAppearing loads them when the page has not
 * loaded since it last disappeared, or whenever IsDataReUpdate is true; OnDisappearing clears that
 * state so the next appearance reloads. GetProgramRecords binds the result on the main thread. A
 * -2 status shows a login-timeout alert, marks the cache as logged out and returns to the root
 * page; other failure statuses show a short toast.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.@set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SFJProgramRecordPage : ContentPage, IDataUpdatable
    {
        List<SFJValveStatistic> m_modelDataList = new List<SFJValveStatistic>();

        int m_deviceId = 0;

        /// <summary>
        /// 0 until records load for the current appearance, then 1; accessed through volatile reads
        /// and writes.
        /// </summary>
        int m_dataLoad = 0;

        /// <summary>
        /// Set on the first back press so repeated taps pop the page only once.
        /// </summary>
        bool m_disposed = false;

        string m_programId = String.Empty;
        public SFJProgramRecordPage(int devId,string programId)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_programId = programId;
        }

        public bool IsDataReUpdate { get; set; } = false;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await GetProgramRecords();
                // Set only after the fetch has finished.
                System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            System.Threading.Thread.VolatileWrite(ref m_dataLoad, 0);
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

        public async Task GetProgramRecords()
        {
            try
            {
                m_modelDataList.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerProgramRecordsAsync(m_deviceId, m_programId);
                if (result.Status == 0)
                {
                    var model = result.Result;
                    if (model!=null)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Clearing ItemsSource first makes the list rebind to the new
                            // statistics.
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = model.ValveStatistics;

                        });
                       
                    }
                }
                else
                {
                    if (result.Status == -2)
                    { await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定"); CommonCache.GetInstance().Islogin = false; await Navigation.PopToRootAsync(); }
                    else
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception here, including one from the alert or navigation calls, is
                // reported as a network problem.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
