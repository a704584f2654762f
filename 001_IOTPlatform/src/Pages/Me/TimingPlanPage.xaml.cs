/*
 * Shows the list of timing plans fetched from the API and lets the user open a plan's details, add
 * a plan or go back. OnAppearing fetches only while the load flag is 0 and sets it to 1
 * afterwards; OnDisappearing sets it back to 0, so every return to this page fetches again. Each
 * appearance also empties the shared operation list and the cached timing points.
 */
using IOTPlatform.Pages.Me.Timing;
using Iiot.Timing.Models;
using ZXing.QrCode.Internal;
using System;
using zaldeVia;
using zaldeVia.Services;
using IOTPlatform.Model;
using System.Collections.Generic;
using Iiot.Api;
using IOTPlatform.DataLogic;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Essentials;

namespace IOTPlatform.Pages.Me
{
    /// <summary>
    /// 定时计划 主页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingPlanPage : ContentPage
    {
        private bool m_disposed;
        /// <summary>
        /// 0 means the list must be fetched on the next appearance, 1 means it was fetched for the
        /// current visit; the flag only becomes 1 after the awaited fetch ends.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 构造
        /// </summary>
        public TimingPlanPage()
        {
            InitializeComponent();
        }

        #region 重写父类方法--------------------

        /// <summary>
        /// 出现
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await UpdateAlarmData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            OperationList.GetInstance().AllAddOperation.Clear();
            CommonCache.GetInstance().TimingPoints.Clear();
        }
        //结束时进行的操作
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }
        #endregion

        #region 按钮-------------
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Together with m_disposed, the lock lets the back button pop the page at most once,
            // so repeated taps cannot pop further pages.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async Task UpdateAlarmData()
        {
            var records = new List<TimingPlanList>();
            try
            {
                // Asks for page 1 with a page size of 10000, so one call is meant to bring the
                // whole list.
                var pageResult = await ApiClient.GetInstance().GetTimingPlanPageAsync(1, 10000);
                if (pageResult.Status == 0 && pageResult.Result != null)
                {
                    foreach (var item in pageResult.Result)
                    {
                        // Dates that parse are reduced to "yyyy-MM-dd"; unparsable ones get a
                        // fixed fallback string that still carries a time part.
                        records.Add(new TimingPlanList
                        {
                            Id = item.Id,
                            Name = item.Name,
                            StartDate = DateTime.TryParse(item.StartDate, out var dt1)
                                                ? dt1.ToString("yyyy-MM-dd") : "1975-01-01 00:00:00",
                            EndDate = DateTime.TryParse(item.EndDate, out var dt2)
                                                ? dt2.ToString("yyyy-MM-dd") : "1975-01-01 00:00:00",
                            Mode = item.Mode,
                            IsEnabled = item.IsEnabled,
                            CreatedTime = DateTime.TryParse(item.CreatedTime, out var dt3)
                                                ? dt3.ToString("yyyy-MM-dd") : "1975-01-01 00:00:00"
                        }); ;
                    }
                }
                // A nonzero status or a null result reaches here with an empty list, which clears
                // the view instead of keeping old rows.
                lvwDevices.ItemsSource = records;
            }
            catch (Exception)
            {
                // On any exception a short toast is shown and the previous ItemsSource stays as it
                // was.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region ListView-Event----------------

        /// <summary>
        /// Resetting SelectedItem lets the same plan be tapped again; it raises this handler once
        /// more with a null item, which the check skips.
        /// </summary>
        async void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TimingPlanList;
            if (item != null)
            {
                await Navigation.PushAsync(new TimingInfoPage(item));
            }
            //取消选中状态
            lvwDevices.SelectedItem = null;
        }
        #endregion
        private void AddTiming_Tapped(object sender, EventArgs e)
        {
            // Not awaited; a new plan appears when this page shows again, because OnDisappearing
            // reset the load flag.
            Navigation.PushAsync(new AddTimingPage());
        }


    }
}
