/*
 * Shows one camera's details. On appearing, it fetches the video record whose id is held in
 * CommonCache, fills the labels and keeps the record for later taps. Tapping the name opens a
 * rename page and passes it this page. The delete tap checks the client's Level, asks for
 * confirmation and calls the delete API. On success it pops the page and sends MsgDeleteVideo.
 */
using System;
using Iiot.Api;
using Iiot.Api.Models;
using zaldeVia.Services;
using IOTPlatform.Common;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device.Setting;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoInfoPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set once the back button has popped the page, so later taps do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Starts at 0 and becomes 1 after the first load attempt, so later appearances skip
        /// reloading.
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// Stays null until a fetch succeeds; the name tap does nothing while it is null.
        /// </summary>
        private Video m_currentVideo;

        /// <summary>
        /// When true, the next appearance reloads even after the first load, and the flag is then
        /// cleared.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        public VideoInfoPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await InitializeAsync();
                IsDataReUpdate = false;
                // This is set even if the fetch failed, so a failed first load is retried only
                // when IsDataReUpdate is set.
                System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async System.Threading.Tasks.Task InitializeAsync()
        {
            var getRet = await ApiClient.GetInstance().GetVideoAsync(CommonCache.GetInstance().VideoId);

            // On any other status, the labels and m_currentVideo keep their previous values.
            if (getRet.Status == Iiot.Api.OperatingStatus.Successfully)
            {
                m_currentVideo = getRet.Result;
                lbl_type.Text = m_currentVideo.DeviceType;

                lblModel.Text = m_currentVideo.Model;

                lblProtocol.Text = m_currentVideo.Protocol;

                lblDeviceName.Text = m_currentVideo.Name;

                lblDeviceCode.Text = m_currentVideo.ComCode;
            }
        }

        void DeviceName_Tapped(System.Object sender, System.EventArgs e)
        {
            if (m_currentVideo == null)
                return;
            Navigation.PushAsync(new VideoNameModifyPage(m_currentVideo.Name, m_currentVideo.Id,this));
        }

        /// <summary>
        /// 页面返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            // The lock and the flag together make the pop happen at most once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
       

        async void RemoveVideo_Tapped(System.Object sender, System.EventArgs e)
        {
            // Levels above 3 are refused before the confirmation dialog appears.
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(String.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                var isDel = await DisplayAlert(String.Empty, "是否删除摄像机?", "是", "否");
                if (isDel)
                {
                    var deleteRet = await ApiClient.GetInstance().DeleteVideoAsync(CommonCache.GetInstance().VideoId);
                    if (deleteRet.Status == OperatingStatus.Successfully)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                            //通知视频列表修改
                            MessagingCenter.Send<VideoInfoPage>(this, ComConstants.MsgDeleteVideo);
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the dialog or the delete call is reported as a network error
                // toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

    }
}
