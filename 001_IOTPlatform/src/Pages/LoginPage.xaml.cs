/*
 * Runs the login screen. It checks the entered account and password, logs in through the shared
 * ApiClient against one of two server addresses chosen by a toggle, and on success saves the
 * credentials if asked and pushes one of two tabbed main pages chosen by a stored preference. A
 * successful login also starts a SignalR hub connection; incoming point, alarm, countdown and land
 * messages are deserialized and rebroadcast through MessagingCenter for other pages. Connection
 * state is an int field read and written with volatile operations, moving through IDLE,
 * CONNECTING, CONNECTED and STOPPING, and OnAppearing stops any earlier hub before a new login
 * starts another. The page also hosts the privacy-policy consent popup and an app-update flow with
 * a download progress view.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Server;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Public flag backed by the int m_sleep, because Thread.VolatileRead and VolatileWrite
        /// work on int; true maps to 1 and false to 0.
        /// </summary>
        public bool IsSleep
        {
            get { return Thread.VolatileRead(ref m_sleep) == 1; }
            set { Thread.VolatileWrite(ref m_sleep, value ? 1 : 0); }
        }

        /// <summary>
        /// Static, so the chosen server survives when the page is recreated. True selects the
        /// address the login code marks as the production server and false the test one;
        /// BtnText_Clicked flips it.
        /// </summary>
        private static bool m_csOrZs = true;
        /// <summary>
        /// Created by StartHubAsync and set to null by StopHubAsync; SetPointValue uses it only
        /// when the status is CONNECTED.
        /// </summary>
        HubConnection m_connection;
        /// <summary>
        /// Serializes the digital and analog handlers so the shared deserializer is used by one of
        /// those callbacks at a time.
        /// </summary>
        readonly object m_lock = new object();
        readonly IDescriablize m_descriablize;
        /// <summary>
        /// Holds one of the Status constants. Every access goes through Thread.VolatileRead or
        /// VolatileWrite because hub callbacks and UI code may touch it from different threads.
        /// </summary>
        int m_status = Status.IDLE;
        /// <summary>
        /// Cancelled by StopHubAsync to abort a pending StartAsync; replaced on each connect or
        /// reconnect attempt.
        /// </summary>
        CancellationTokenSource m_tokenSource;
        int m_sleep;
        /// <summary>
        /// Set once the APK download starts, so a back press knows there are update subscriptions
        /// to remove.
        /// </summary>
        bool b_showProgress = false;
        /// <summary>
        /// Set on the first back press; after that, further back presses are swallowed and queued
        /// progress updates are ignored.
        /// </summary>
        bool m_disposed = false;

        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);  // 隐藏Nav
            chkRememberPassword.CheckedChanged += ChkRememberPassword_CheckedChanged;
            // Resolved once here and reused by the hub handlers in StartHubAsync.
            m_descriablize = DependencyService.Get<IDescriablize>();
            // Black at 70% opacity, used as the dimmed backdrop behind the policy and progress
            // popups.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            // 显示网页
            cus_wkview.WebURL = Common.ComConstants.ServerUrl("http://203.0.113.10:6021/PrivatePolycy");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            bool bRet = false;
            entAccount.Focus();

            // A hub left over from an earlier visit is stopped first, so a later StartHubAsync
            // never runs over a live connection and the status starts again from IDLE.
            if (Thread.VolatileRead(ref m_status) != Status.IDLE)
            {
                await StopHubAsync();
            }

            // Refreshes the server label and hides the consent row if consent was saved earlier.
            UpdateBtn(m_csOrZs);

            // 跳过登录界面
            if (Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetBoolean("remember"))
            {
                // With "remember" saved, the stored account and password refill the fields. Auto
                // login runs only when CommonCache still reports the successful login that
                // LoginAsync records.
                chkRememberPassword.IsChecked = true;
                entAccount.Text = Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetString("account");
                entPassword.Text = Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetString("password");
                if (CommonCache.GetInstance().Islogin && !bRet)
                {
                    // 自动登录
                    await LoginAsync();
                }
            }
            else
            {
                chkRememberPassword.IsChecked = false;
            }
        }

        // 检查是否跳过登录界面
        void ChkRememberPassword_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking clears only the "remember" flag; the stored account and password stay and
            // are overwritten on the next remembered login.
            if (!chkRememberPassword.IsChecked)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetBoolean("remember", false);
            }
        }

        async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            // Both fields are checked before consent, so an empty field is reported first.
            if (string.IsNullOrEmpty(entAccount.Text))
            {
                await DisplayAlert(string.Empty, "请输入用户名", "确定");
                return;
            }

            if (string.IsNullOrEmpty(entPassword.Text))
            {
                await DisplayAlert(string.Empty, "请输入密码", "确定");
                return;
            }

            // The consent row stays visible until the policy is agreed, now or in an earlier
            // session, so login is refused with a short toast while it shows.
            if (stack_zhengce.IsVisible)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请确认用户协议和隐私政策是否已同意");
                return;
            }

            await LoginAsync();
        }

        private async Task LoginAsync()
        {
            // The base URL is set before every login because the toggle can change between
            // attempts; both branches pass through ComConstants.ServerUrl.
            if (m_csOrZs)
                ApiClient.GetInstance().Url = Common.ComConstants.ServerUrl("http://203.0.113.11:5001/");    // 正式服务器
            else
                ApiClient.GetInstance().Url = Common.ComConstants.ServerUrl("http://203.0.113.12:5001/");   // 测试服务器

            // check username and password
            try
            {
                var account = entAccount.Text;
                var password = entPassword.Text;
                indicator.IsRunning = true;
                indicator.IsVisible = true;
                // A false result means the credentials were rejected; a thrown exception, such as
                // a network failure, lands in the catch and shows the network alert instead.
                if (await ApiClient.GetInstance().LoginAsync(account, password))
                {
                    // The hub is started without awaiting, so navigation does not wait for a
                    // connection that may keep retrying; it relies on the token this login just
                    // obtained.
                    _ = StartHubAsync();
                    // Credentials are saved only on success and only when the box is checked.
                    if (chkRememberPassword.IsChecked)
                    {
                        Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetBoolean("remember", true);
                        Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetString("account", account);
                        Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetString("password", password);

                    }

                    CommonCache.GetInstance().Islogin = true;
                    // The "homemodel" preference chooses between the region tabbed page and the
                    // standard tabbed page.
                    if (Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetBoolean("homemodel"))
                    {
                        MainTabbedRegionPage page = new MainTabbedRegionPage();
                        await Navigation.PushAsync(page);
                    }
                    else
                    {
                        MainTabbedPage page = new MainTabbedPage();
                        await Navigation.PushAsync(page);
                    }

                    // The indicator is hidden only after the push completes.
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
                else
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    await DisplayAlert(string.Empty, "账号或密码错误", "确定");
                }
            }
            catch (Exception)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                await DisplayAlert(string.Empty, "网络异常", "确定");
            }
        }

        void BtnText_Clicked(object sender, EventArgs e)
        {
            // The toggle affects the next login only; a running hub connection is not touched.
            m_csOrZs = !m_csOrZs;
            UpdateBtn(m_csOrZs);
        }

        void UpdateBtn(bool zs)
        {
            string t;
            string server;
            if (zs)
            {
                t = "正式";
                server = "http://203.0.113.11:5001/".Replace("http://", " ");
            }
            else
            {
                t = "测试";
                server = "http://203.0.113.12:5001/".Replace("http://", " ");
            }

            var arr = server.Split(":5001/");
            if (arr != null && arr.Length > 0)
            {
                server = arr[0];
            }


            btnCS.Text = t + "服务器(" + server + ")";
            // Saved consent hides the consent row; a false value leaves its visibility unchanged.
            if (Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetBoolean("check_private"))
                stack_zhengce.IsVisible = false;
        }
        private void Private_Tapped(object sender, EventArgs e)
        {
            ShowPopWebView(true);
        }

        void ShowPopWebView(bool bShow)
        {
            // The policy popup, backdrop and group view are shown or hidden together.
            pop_webview.IsVisible = bShow;
            bgStack.IsVisible = bShow;
            this.groupView.IsVisible = bShow;
        }
        private void DisAgree_Tapped(object sender, EventArgs e)
        {
            // Declining records false and closes the popup but leaves the consent row visible, so
            // login stays blocked.
            DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetBoolean("check_private", false);
            ShowPopWebView(false);
        }
        private void Agree_Tapped(object sender, EventArgs e)
        {
            // Agreement is persisted, so UpdateBtn hides the consent row on later visits.
            DependencyService.Get<zaldeVia.Services.IUserPreferences>().SetBoolean("check_private", true);
            stack_zhengce.IsVisible = false;
            ShowPopWebView(false);
        }


        public async Task StartHubAsync()
        {
            try
            {
                // The status moves to CONNECTING before the connection is built, because
                // ConnectAsync keeps retrying only while it stays at that value.
                Thread.VolatileWrite(ref m_status, Status.CONNECTING);

                m_connection = new HubConnectionBuilder()
                    .WithUrl(ApiClient.GetInstance().GetMessageSendPath, options =>
                    {
                        // The provider reads the token from ApiClient each time it is called
                        // rather than capturing it once.
                        options.AccessTokenProvider = () => Task.FromResult(ApiClient.GetInstance().Token);
                    })
                    .Build();

                // Digital and analog messages are parsed under m_lock and rebroadcast with this
                // page as sender under the keys "Digital" and "Analog"; messages that fail to
                // parse are dropped.
                m_connection.On<string>("OnDigitalChanged", (message) =>
                {
                    lock (m_lock)
                    {
                        if (m_descriablize.TryDescriablizePointMessage(message, Common.ComConstants.MessageType.Digital, out MessagePushModel pointModel))
                        {
                            MessagingCenter.Send(this, "Digital", pointModel);
                        }
                    }
                });

                m_connection.On<string>("OnAnalogChanged", (message) =>
                {
                    lock (m_lock)
                    {
                        if (m_descriablize.TryDescriablizePointMessage(message, Common.ComConstants.MessageType.Analog, out MessagePushModel pointModel))
                        {
                            MessagingCenter.Send(this, "Analog", pointModel);
                        }
                    }
                });

                // Alarm text goes to the notification manager only when the "isPushSpeech"
                // preference is on; otherwise the message is ignored.
                m_connection.On<string>("OnMessage", (message) =>
                {
                    // 推送
                    bool bRet = DependencyService.Get<zaldeVia.Services.IUserPreferences>().GetBoolean("isPushSpeech");
                    if (bRet)
                    {
                        var m_Alarms = Xamarin.Forms.DependencyService.Get<IDescriablize>().DescriablizeMessageCenterResultFromJson(message);
                        if (m_Alarms != null)
                        {
                            NoificationManager.GetInstance().MessageReceived(m_Alarms.Content);
                        }
                    }
                });

                // Countdown and land messages are parsed without the lock and forwarded under
                // their own MessagingCenter keys.
                m_connection.On<string>("OnRoundActionChanged", (message) =>
                {
                    if (m_descriablize.TryDescriablizeTimeDownMessage(message, out MessagePushTimeDown timeDownModel))
                    {
                        MessagingCenter.Send(this, IOTPlatform.Common.ComConstants.MsgCenter_timeDownPage, timeDownModel);
                    }
                });


                m_connection.On<string>("OnLandWaterChanged", (message) =>
                {
                    if (m_descriablize.TryDescriablizePushLandMessage(message, out MessagePushLand timeDownModel))
                    {
                        MessagingCenter.Send(this, "Land", timeDownModel);
                    }
                });

                // The handlers above are registered before connecting, so no early message arrives
                // without one.
                m_tokenSource = new CancellationTokenSource();
                if (await ConnectAsync(m_tokenSource.Token))
                {
                    // Closed is subscribed only after the first successful start, so a failed or
                    // cancelled first attempt does not trigger reconnects.
                    ApiClient.GetInstance().SetLoginPage(this);
                    m_connection.Closed += Connection_Closed;
                    Thread.VolatileWrite(ref m_status, Status.CONNECTED);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task StopHubAsync()
        {
            // Stopping an idle hub does nothing, so the method can be called repeatedly.
            if (Thread.VolatileRead(ref m_status) == Status.IDLE)
            {
                return;
            }
            // STOPPING ends the retry loop in ConnectAsync, and cancelling the token aborts a
            // StartAsync in progress.
            Thread.VolatileWrite(ref m_status, Status.STOPPING);

            if (m_tokenSource != null)
            {
                m_tokenSource.Cancel();
            }

            if (m_connection != null)
            {
                // The Closed handler is detached before StopAsync so the deliberate close does not
                // start a reconnect.
                m_connection.Closed -= Connection_Closed;
                try
                {
                    // Errors from stopping are ignored; the connection is dropped either way and
                    // the status ends at IDLE.
                    await m_connection.StopAsync();
                }
                catch
                {

                }
                m_connection = null;
            }

            Thread.VolatileWrite(ref m_status, Status.IDLE);
        }

        public async Task<int> SetPointValue(long id, string value)
        {
            int result;
            // Returns -10 both when the hub is not connected and when the server call throws;
            // otherwise the server's own int result is passed back.
            if (Thread.VolatileRead(ref m_status) == Status.CONNECTED)
            {
                try
                {
                    result = await m_connection.InvokeAsync<int>("SetValue", id, value);
                }
                catch (Exception e)
                {
                    var str = e.StackTrace;
                    result = -10;
                }
            }
            else
            {
                result = -10;
            }

            return result;
        }

        private async Task<bool> ConnectAsync(CancellationToken token)
        {
            // After each failed attempt the loop waits 5 seconds and retries while the status is
            // still CONNECTING. The delay is not tied to the token, so a stop can take up to 5
            // seconds to end the loop; the changed status then makes it return false.
            while (Thread.VolatileRead(ref m_status) == Status.CONNECTING)
            {
                try
                {
                    await m_connection.StartAsync(token);
                    return true;
                }
                catch when (token.IsCancellationRequested)
                {
                    // Cancellation from StopHubAsync returns false at once instead of retrying.
                    return false;
                }
                catch (Exception)
                {
                    await Task.Delay(5000);
                }
            }

            return false;
        }

        private async Task Connection_Closed(Exception e)
        {
            // Only an unexpected close while CONNECTED triggers a reconnect; the new token source
            // lets StopHubAsync cancel this attempt too.
            if (Thread.VolatileRead(ref m_status) == Status.CONNECTED)
            {
                Thread.VolatileWrite(ref m_status, Status.CONNECTING);
                m_tokenSource = new CancellationTokenSource();
                if (await ConnectAsync(m_tokenSource.Token))
                {
                    Thread.VolatileWrite(ref m_status, Status.CONNECTED);
                }
            }
        }


        /// <summary>
        /// Returns true whenever the user accepts the update prompt, including when Android file
        /// permission must still be granted. Returns false when no update is offered, when the user
        /// postpones, or when an exception is swallowed.
        /// </summary>
        async Task<bool> CheckUpdate()
        {
            bool bRet = false;
            try
            {
                // Hides any progress view left from earlier before the prompt is shown.
                ShowProgressView(false);
                // 自动更新不强制用户升级
                if (await ApiClient.GetInstance().CheckAppUpdateAsync())
                {
                    if (await base.DisplayAlert("提示", "新版本已发布，是否更新升级?", "立即更新", "以后再说"))
                    {
                        switch (Xamarin.Forms.Device.RuntimePlatform)
                        {
                            // On iOS, whether the package name contains a marker string decides
                            // between the internal test manifest link and the store page.
                            case Xamarin.Forms.Device.iOS:
                                {
                                    // IOS更新
                                    if (DependencyService.Get<IAppInfos>().AppPackageName.Contains("内测"))
                                    {
                                        DependencyService.Get<IAppInfos>().AppJumpDownLoad("itms-services://?action=download-manifest&url=https://downloads.example/test-app/version_apk/manifest.plist");
                                    }
                                    else
                                    {
                                        DependencyService.Get<IAppInfos>().AppJumpDownLoad("https://apps.apple.com/cn/app/iot-platform/id0000000000");
                                    }
                                }
                                break;
                            // The progress and permission messages are subscribed before
                            // permission is checked, so a later grant can start the download
                            // through "file_return".
                            case Xamarin.Forms.Device.Android:
                                {
                                    // 升级添加消息接收
                                    AddNotify();
                                    // 检查权限
                                    if (DependencyService.Get<IPermission>().CheckFileReadWritePerssion(this))
                                    {
                                        UpdateAnroidApk();
                                    }
                                    else
                                    {
                                        return true;
                                    }
                                }
                                break;
                        }
                        bRet = true;
                    }
                }
            }
            catch
            {
            }
            return bRet;
        }

        private void UpdateAnroidApk()
        {
            // The flag is set before the download starts so a back press can unsubscribe the
            // update messages; the version manager is passed this page.
            b_showProgress = true;
            ShowProgressView(true);
            DependencyService.Get<IVersionManager>().Update("http://203.0.113.13:7004/AppUpdate/PostDownload?fileName=" + DependencyService.Get<IAppInfos>().AppPackageID, this);
        }

        protected override bool OnBackButtonPressed()
        {
            // The first back press removes the update subscriptions if a download was started and
            // marks the page disposed. Later presses return true, which tells Xamarin.Forms the
            // press was handled.
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                    {
                        MessagingCenter.Unsubscribe<LoginPage, double>(this, "AppUpdate");
                        MessagingCenter.Unsubscribe<LoginPage, bool>(this, "file_return");
                    }
                    m_disposed = true;
                }
                else
                    return true;

            }
            return base.OnBackButtonPressed();
        }

        private void SlBackground_Tapped(object sender, System.EventArgs e)
        {
            ShowProgressView(false);
        }

        private void ShowProgressView(bool show)
        {
            bgStack.IsVisible = show;
            this.groupView.IsVisible = show;
            stack_list.IsVisible = show;
        }

        // APP更新消息和权限接收
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, double>(this, "AppUpdate", (sender, value) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The lock and the m_disposed check drop updates that arrive after the page
                    // was left with back.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Values below -1 signal a failed download, and a value of exactly
                                // 100 hides the progress view. Values are shown scaled by 100, so
                                // 0.42 displays as 42.
                                if (value < -1)
                                {
                                    ShowProgressView(false);
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("升级失败，请确认服务端是否有新版本");
                                    return;
                                }

                                if (value == 100)
                                {
                                    ShowProgressView(false);
                                }
                                this.progress_bar.Progress = value;
                                int v = Convert.ToInt32(value * 100);
                                lbl_bar_value1.Text = v.ToString();
                                lbl_bar_value2.Text = v.ToString();
                            }
                            catch (Exception)
                            {
                                ShowProgressView(false);
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

            MessagingCenter.Subscribe<LoginPage, bool>(this, "file_return", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // True means permission was granted, so the download starts; false shows a
                    // toast asking the user to enable it in settings.
                    if (model)
                    {
                        UpdateAnroidApk();
                    }
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您申请文件权限被拒绝，请在设置中开启权限");
                    }
                });
            });
        }

        /// <summary>
        /// Plain int constants rather than an enum, so the state fits the int overloads of
        /// Thread.VolatileRead and VolatileWrite.
        /// </summary>
        struct Status
        {
            public const int IDLE = 0;
            public const int CONNECTING = 1;
            public const int CONNECTED = 2;
            public const int STOPPING = 3;
        }
    }
}
