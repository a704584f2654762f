/*
 * Fetches statistics from the API client, shows them in the list view lv_statistic and opens a
 * detail page for the tapped entry. OnAppearing triggers GetStatistics, which replaces
 * m_modelDataList and rebinds the list on the main thread. A status of -2 logs the user out and
 * returns to the root page. Other failures show a short toast.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using zaldeVia.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Load flag: 0 means not loaded, 1 means loaded. It is read and written with volatile
        /// calls.
        /// </summary>
        int m_dataLoad = 0;
        /// <summary>
        /// Set once the back button has popped the page. It is never reset.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// Rows bound to lv_statistic. On success it is replaced by a new list with a trailing null
        /// entry.
        /// </summary>
        List<Statistics> m_modelDataList = new List<Statistics>();

        public DataStatisticPage()
        {
            InitializeComponent();
        }

        public bool IsDataReUpdate { get; set; }

        #region Response

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing resets the flag to 0, so any return to this page reloads.
            // IsDataReUpdate forces a reload even while the flag is still 1.
            if (0 == Thread.VolatileRead(ref m_dataLoad) || IsDataReUpdate)
            {
                await GetStatistics();
                // This runs even when the load failed, because GetStatistics catches its own
                // exceptions.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag let repeated taps pop the page only once.
            lock (this)
            {
                if(!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        #endregion

        #region Operation

        public async Task GetStatistics()
        {
            try
            {
                // 移除所有数据
                m_modelDataList.Clear();

                // 获取本地服务器上报数据
                var result = await ApiClient.GetInstance().GetStatisticsAsync();
                // Status 0 is success. If the data is null or empty, the list is cleared but the
                // view keeps its old rows.
                if (0 == result.Status)
                {
                    var data = result.Result;
                    if (null != data && 0 != data.Length)
                    {
                        // 存储到List
                        m_modelDataList = data.ToList();

                        // 更新视图
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            // Adds a null row after the data. Item selection skips it through the
                            // null check.
                            m_modelDataList.Add(null);
                            // Setting null first makes the list view rebind fully to the new list.
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                    }
                    return;
                }

                // 判断错误类型
                if (-2 == result.Status)
                {
                    // Status -2 is treated as an expired login.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                    return;
                }
                else
                {
                    // 简单错误提示
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }

            }
            catch (Exception)
            {
                // Any exception from the request or the handling is reported as a network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below fires this handler again with a null item, which the
            // null check ignores.
            Statistics itemData = e.SelectedItem as Statistics;
            if (null != itemData)
            {
                Navigation.PushAsync(new DataStatisticDetailPage(itemData));
            }
            // 清空选中项
            lv_statistic.SelectedItem = null;
        }

        private void AddStatisticRecognizer_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IMessage>().ShortAlert("功能暂未开放");
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }
    }
}
