/*
 * Shows one video device, chosen by the id stored in CommonCache, and lets the user steer a
 * pan-tilt camera. On first appearance it loads the device record from the API, fills the labels,
 * and sets the player source from the record's url. For "球机" devices it also shows the control
 * panel and requests an access token. Each direction or zoom button sends a start command on press
 * and a stop command on release with the same direction code, using the token, serial and channel
 * saved during loading. Before loading succeeds, these values are still their defaults. A delete
 * message from VideoInfoPage clears the cached id and leaves the page.
 */
using System;
using IOTPlatform.DataLogic;
using Iiot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using FormsVideoLibrary;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has requested navigation, so later taps do nothing.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Stays 1 until a loaded record supplies the channel.
        /// </summary>
        private int m_channel = 1;
        /// <summary>
        /// Set from 0 to 1 only when InitializeAsync returns without throwing; a thrown error
        /// leaves it 0, so the next appearance tries again.
        /// </summary>
        private int m_dataLoad = 0;
        String m_appKey = String.Empty;
        String m_appSecret = String.Empty;
        String m_serial = String.Empty;
        /// <summary>
        /// Stays empty unless the device is "球机" and the token call returned Code 200; control
        /// commands are sent with whatever value it holds.
        /// </summary>
        String m_videoToken = String.Empty;

        public VideoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, but the data load below runs only until it succeeds once.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Removing the subscription before adding it again keeps a single handler on this page
            // across repeated appearances.
            MessagingCenter.Unsubscribe<VideoInfoPage>(this, Common.ComConstants.MsgDeleteVideo);
            MessagingCenter.Subscribe<VideoInfoPage>(this, Common.ComConstants.MsgDeleteVideo, (sender) =>
            {
                // The handler is moved to the main thread before it changes cached state and
                // navigates.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Resetting the id to 0 makes any later InitializeAsync skip loading until
                    // another id is stored.
                    CommonCache.GetInstance().VideoId = 0;
                    Navigation.PopAsync();
                });
            });
            // The flag is read and written with volatile operations.
            if (System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                try
                {
                    await InitializeAsync();
                    System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
                }
                catch (Exception ex)
                {
                    // A failed load is shown as a short alert and m_dataLoad stays 0.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(ex.Message);
                }
            }
        }

        async Task InitializeAsync()
        {
            // Users above level 3 (for example level 4) are refused; the method then returns
            // normally, so OnAppearing still marks the page as loaded.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // With no positive id, nothing is loaded and the labels keep their XAML values.
            if (CommonCache.GetInstance().VideoId > 0)
            {
                var r = await Iiot.Api.ApiClient.GetInstance().GetVideoAsync(CommonCache.GetInstance().VideoId);
                // Status 0 means success and -2 means the session expired; any other status is
                // ignored without a message.
                if (r.Status == 0)
                {
                    Video videoInfo = r.Result;
                    lblVideoName.Text = videoInfo.Name;
                    lblVideoType.Text = videoInfo.DeviceType;
                    m_appKey = videoInfo.AppKey;
                    m_appSecret = videoInfo.AppSecret;
                    m_channel = videoInfo.Channel;
                    m_serial = videoInfo.Serial;

                    //实时视频
                    if (videoInfo.DeviceType == "球机")
                    {
                        // The control panel is shown only for this device type; for other types
                        // its visibility is left as the XAML sets it.
                        StackControl.IsVisible = true;

                        // The token request uses the app key and secret just read from the record.
                        var rv = await Iiot.Api.ApiClient.GetInstance().GetVideoTokernStartAsync(m_appKey, m_appSecret);
                        if (rv.Code == 200)
                            m_videoToken = rv.Data.accessToken; 
                    }
                    // When the record has no url, the player source is left unchanged.
                    if (!string.IsNullOrEmpty(videoInfo.Url))
                    {
                        videoPlayer.Source = VideoSource.FromUri(videoInfo.Url);
                    }
                }
                else if (r.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    // The login flag is cleared before returning to the root page.
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
        }

        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            // The lock and m_disposed together make sure PopAsync is requested at most once, even
            // if the back button fires again before navigation finishes.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        //上下左右
        async void OnBtnPressUP(System.Object sender, System.EventArgs e)
        {
            // Only press handlers check the permission level; release handlers skip it, so a stop
            // command is still sent when the button is let go.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Direction codes are 0 for up, 1 for down, 2 for left, 3 for right, 8 for near and 9
            // for far; each release handler sends the stop command with the same code as its press
            // handler.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 0, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                // An empty or missing server message is replaced with a generic failure text.
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                // On success the button is tinted to show that movement is active; the release
                // handler turns it back to transparent.
                video_Up.BackgroundColor = Xamarin.Forms.Color.FromHex("#EAEBEB");
            }
        }

        async void OnBtnLiftUP(System.Object sender, System.EventArgs e)
        {
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 0);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                // "#00000000" has zero alpha, which removes the tint added on press.
                video_Up.BackgroundColor = Xamarin.Forms.Color.FromHex("#00000000");
            }
        }

        async void OnBtnPressLeft(System.Object sender, System.EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Left uses direction code 2 with the same last argument as up, down and right.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 2, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Left.BackgroundColor = Xamarin.Forms.Color.FromHex("#EAEBEB");
            }
        }

        async void OnBtnLiftLeft(System.Object sender, System.EventArgs e)
        {
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Left.BackgroundColor = Xamarin.Forms.Color.FromHex("#00000000");
            }
        }

        async void OnBtnPressRight(System.Object sender, System.EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Right uses direction code 3.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 3, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Right.BackgroundColor = Xamarin.Forms.Color.FromHex("#EAEBEB");
            }
        }

        async void OnBtnLiftRight(System.Object sender, System.EventArgs e)
        {
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 3);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Right.BackgroundColor = Xamarin.Forms.Color.FromHex("#00000000");
            }
        }

        async void OnBtnPressDown(System.Object sender, System.EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Down uses direction code 1.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 1, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Down.BackgroundColor = Xamarin.Forms.Color.FromHex("#EAEBEB");
            }
        }

        async void OnBtnLiftDown(System.Object sender, System.EventArgs e)
        {
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 1);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                Video_Down.BackgroundColor = Xamarin.Forms.Color.FromHex("#00000000");
            }
        }

        async void OnBtnPressNear(System.Object sender, System.EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The zoom buttons have no tint; success is reported with a short alert instead.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 8, 0);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("操纵成功");
            }
        }

        async void OnBtnLiftNear(System.Object sender, System.EventArgs e)
        {
            // Releasing a zoom button reports only failures; a successful stop shows nothing.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 8);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
        }

        async void OnBtnPressFar(System.Object sender, System.EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Far uses direction code 9.
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStartAsync(m_videoToken, m_serial, m_channel, 9, 2);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("操纵成功");
            }
        }

        async void OnBtnLiftFar(System.Object sender, System.EventArgs e)
        {
            var r = await Iiot.Api.ApiClient.GetInstance().GetVideoStopAsync(m_videoToken, m_serial, m_channel, 9);
            if (r.Code != 200)
            {
                var msg = r.Msg;
                if (msg == null || msg.Length == 0)
                    msg = "操纵失败";
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(msg);
            }
        }

        void IbtnMore_Click(System.Object sender, System.EventArgs e)
        {
            // VideoInfoPage can send the delete message that this page subscribed to in
            // OnAppearing, which pops this page too.
            Navigation.PushAsync(new VideoInfoPage());
        }
    }
}
