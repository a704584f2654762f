/*
 * Shows the time/value entries for one statistic point on one day. The constructor stores the
 * statistic and the day and sets the title. Each time the page appears, it asks the API for that
 * day's values, stamps each entry with the statistic's unit, and binds the entries to the list. If
 * no entries come back, it shows the no-data label instead. A status of -2 logs the user out and
 * returns to the root page.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using zaldeVia.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// 统计-用电量明细
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticSubDetailPage : ContentPage
    {
        private bool m_disposed;
        private Api.Models.Statistics m_statistics;
        /// <summary>
        /// The same list is reused for every load and cleared before each request, so repeated
        /// appearances do not pile up entries.
        /// </summary>
        private List<Api.Models.TimeValue> m_modelList = new List<Api.Models.TimeValue>();
        private string m_day;

        public StatisticSubDetailPage(Api.Models.Statistics statistic, string day)
        {
            InitializeComponent();

            m_statistics = statistic;
            m_day = day;

            lbl_title.Text = statistic.PointName;
        }

        /// <summary>
        /// This runs on every appearance, so coming back to this page reloads the data.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await GetStatisticDataDay(m_statistics.Id, m_day);
        }

        public async Task GetStatisticDataDay(string id, string day)
        {
            try
            {
                m_modelList.Clear();

                var res = await ApiClient.GetInstance().GetStatisticsDay(id, day);
                if (res.Status == 0)
                {
                    var gotResult = res.Result;
                    if (gotResult != null && gotResult.Length > 0)
                    {
                        foreach (var m in gotResult)
                        {
                            // The statistic's unit is copied onto each returned entry.
                            m.Unit = m_statistics.Unit;
                            m_modelList.Add(m);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            listview_day.IsVisible = true;

                            // Setting the source to null first makes the list view rebind, because
                            // the same list instance is assigned again.
                            listview_day.ItemsSource = null;
                            listview_day.ItemsSource = m_modelList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_day.IsVisible = false;
                    }
                }
                else if (res.Status == -2)//-2-->超时
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    // The cached login flag is cleared before popping to root, so the app treats
                    // the user as logged out.
                    DataLogic.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #region 事件
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // m_disposed lets the back action pop the page only once, even if the button is tapped
            // again before navigation finishes.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {

        }

        #endregion

    }
}
