/*
 * Shows the app's name and version, opens info pages, and lets the user switch an advanced-mode
 * section and a home-layout preference. The advanced flag lives in the shared CommonCache
 * singleton, and the layout flag is stored in user preferences under "homemodel". The private
 * update flow jumps to a download link on iOS. On Android it subscribes to MessagingCenter
 * progress and permission replies, downloads the APK behind a progress overlay, and installs it
 * once the label reads 100. m_disposed, checked under lock(this), marks the page as leaving so
 * that later callbacks and repeated back presses do nothing.
 */
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using IOTPlatform.Server;
using IOTPlatform.Services;
using System.Threading.Tasks;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Me
{
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutTZPage : ContentPage
    {
        private bool m_disposed = false; //赋初值只会在构造函数中运行一次

        /// <summary>
        /// Set when OnAppearing changes swHomeModel programmatically, so the Toggled event that
        /// follows is skipped instead of being saved as a user choice.
        /// </summary>
        private bool b_firstload = false;
        /// <summary>
        /// True once an APK download has started; the back handlers remove the MessagingCenter
        /// subscriptions only when this is set.
        /// </summary>
        private bool b_showProgress = false;

        public AboutTZPage()
		{
			InitializeComponent();
            // Wired here rather than in markup; updateModeViews also sets this switch, which can
            // re-enter the handler with the same value.
            swNetwork.Toggled += ChkRememberPassword_CheckedChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lbl_name.Text = DependencyService.Get<IAppInfos>().AppPackageName;
            string sVersion = DependencyService.Get<IAppInfos>().AppVersion;
            lbl_version.Text = "Version" + sVersion;
            lbl_cur_version.Text = sVersion;

            // Syncs the section's visibility and swNetwork with the cached flag each time the page
            // appears.
            if (CommonCache.GetInstance().IsAdvancedMode)
            {
                updateModeViews(true);
            }
            else
            {
                updateModeViews(false);
            }

            bool b_model = DependencyService.Get<IUserPreferences>().GetBoolean("homemodel");
            // Assigning IsToggled raises Toggled only when the value differs, so b_firstload is
            // armed only in that case; otherwise the flag would stay set and swallow the user's
            // next real toggle.
            if (b_model != swHomeModel.IsToggled)
                b_firstload = true;
            swHomeModel.IsToggled = b_model;
        }

        void IbtnBack_Click(object sender, EventArgs e)
		{
            // The lock and m_disposed make this run once: a second tap after PopAsync does
            // nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                    {
                        MessagingCenter.Unsubscribe<AboutTZPage, double>(this, "AppUpdate");
                        MessagingCenter.Unsubscribe<AboutTZPage, bool>(this, "file_return");
                        MessagingCenter.Unsubscribe<AboutTZPage, bool>(this, "allFiles_return");
                    }
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            StackLayout stack = sender as StackLayout;
            if (stack != null)
            {
                string title = "";
                string url = "";
                // The version row returns without navigating. A StackLayout that matches none of
                // these pushes AboutusPage with empty title and url.
                if (stack == stack_about)
                {
                    title = "关于我们";
                    url = "http://www.company.example/";
                }
                else if (stack == stack_service)
                {
                    title = "服务协议";
                    url = IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:6021/ServiceAgree");
                }
                else if (stack == stack_private)
                {
                    title = "隐私政策";
                    url = IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.10:6021/PrivatePolycy");
                }
                else if (stack == stack_version)
                {
                    return;
                }
                await Navigation.PushAsync(new AboutusPage(title, url));
            }
        }

        void Change_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (CommonCache.GetInstance().IsAdvancedMode)
            {
                // Already on: only notifies. Otherwise it sets the flag and shows the section.
                // Setting swNetwork on raises its Toggled handler, which writes the same true
                // value again.
                DependencyService.Get<IMessage>().ShortAlert("当前已为高级模式");
            }
            else
            {
                CommonCache.GetInstance().IsAdvancedMode = true;
                DependencyService.Get<IMessage>().ShortAlert("高级模式已开启");
                updateModeViews(true);
            }
        }

        void ChkRememberPassword_CheckedChanged(object sender, ToggledEventArgs e)
        {
            bool advancMode = e.Value;
            updateModeViews(advancMode);
            CommonCache.GetInstance().IsAdvancedMode = advancMode;
        }

        void updateModeViews(bool bshow)
        {
            stack_mode.IsVisible = bshow;
            model_line.IsVisible = bshow;
            swNetwork.IsToggled = bshow;
        }

        async void swHomeModel_Toggled(object sender, ToggledEventArgs e)
        {
            // Consumes the one programmatic toggle flagged in OnAppearing, then resets so later
            // user toggles are handled.
            if (b_firstload)
            {
                b_firstload = false;
                return;
            }
            // Saved before asking; choosing cancel keeps the new preference but stays logged in.
            DependencyService.Get<IUserPreferences>().SetBoolean("homemodel", e.Value);
            if (await DisplayAlert(string.Empty, "首页分区布局已修改，重新登录有效，是否重新登录?", "确定", "取消"))
            {
                // Clearing Islogin and popping to the root page is how a re-login is triggered for
                // the layout to take effect.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
        }

        private async Task<bool> CheckUpdate()
        {
            // Returns true when the user accepts the update, including on Android when the
            // permission check fails. Any exception is swallowed and gives false.
            bool bRet = false;
            try
            {
                ShowProgressView(false);
                if (await DisplayAlert("提示", "新版本已发布，是否更新升级?", "立即更新", "以后再说"))
                {
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            string AppPackageName = DependencyService.Get<IAppInfos>().AppPackageName;
                            if (AppPackageName.Contains("内测"))
                            {
                                DependencyService.Get<IAppInfos>().AppJumpDownLoad("itms-services://?action=download-manifest&url=https://downloads.example/test-app/version_apk/manifest.plist");
                            }
                            else
                            {
                                DependencyService.Get<IAppInfos>().AppJumpDownLoad("https://apps.apple.com/cn/app/example-app/idYOUR_APP_ID");
                            }
                            break;
                        case Device.Android:
                            // Subscriptions are added before the permission check so that a later
                            // "file_return" or "allFiles_return" reply can start the download.
                            AddNotify();
                            if (DependencyService.Get<IPermission>().CheckFileReadWritePerssion(this))
                                UpdateAnroidApk();
                            else
                                return true;
                            break;
                    }
                    bRet = true;
                }
            }
            catch
            {

            }
            return bRet;
        }

        private void UpdateAnroidApk()
        {
            // Marks that subscriptions exist so leaving the page removes them.
            b_showProgress = true;
            ShowProgressView(true);
            DependencyService.Get<IVersionManager>().Update(IOTPlatform.Common.ComConstants.ServerUrl("http://203.0.113.20:6606/ota/sxApp/") + DependencyService.Get<IAppInfos>().AppPackageID + ".apk", this);
        }

        private void ShowProgressView(bool show)
        {
            bgStack.IsVisible = show;
            groupView.IsVisible = show;
            stack_list.IsVisible = show;
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<AboutTZPage, double>(this, "AppUpdate", (sender, value) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Values below -1 are treated as a failed download; any other
                                // value drives the bar and the labels.
                                if (value < -1)
                                {
                                    ShowProgressView(false);
                                    DependencyService.Get<IMessage>().ShortAlert("升级失败，请确认服务端是否有新版本");
                                }
                                else
                                {
                                    if (value == 100)
                                    {
                                        ShowProgressView(false);
                                    }
                                    progress_bar.Progress = value;
                                    // The value is scaled by 100 and rounded: 0.5 gives "50" and
                                    // 1.0 gives "100", which is the text Install_Tapped waits for.
                                    int num = Convert.ToInt32(value * 100);
                                    lbl_bar_value1.Text = num.ToString();
                                    lbl_bar_value2.Text = num.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                ShowProgressView(false);
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);

            MessagingCenter.Subscribe<AboutTZPage, bool>(this, "file_return", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Both permission replies are handled the same way: granted starts the
                    // download, denied shows a hint to enable file access in settings.
                    if (model)
                    {
                        UpdateAnroidApk();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您申请文件权限被拒绝，请在设置中开启权限");
                    }
                });
            }, null);

            MessagingCenter.Subscribe<AboutTZPage, bool>(this, "allFiles_return", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (model)
                    {
                        UpdateAnroidApk();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您申请文件权限被拒绝，请在设置中开启权限");
                    }
                });

            }, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // Mirrors IbtnBack_Click so the page is torn down only once, whichever back path is
            // used first.
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                    {
                        MessagingCenter.Unsubscribe<AboutTZPage, double>(this, "AppUpdate");
                        MessagingCenter.Unsubscribe<AboutTZPage, bool>(this, "file_return");
                        MessagingCenter.Unsubscribe<AboutTZPage, bool>(this, "allFiles_return");
                    }
                    m_disposed = true;
                }
                else
                {
                    // Returning true reports the press as handled, so a second press after
                    // teardown does not navigate again.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void Install_Tapped(System.Object sender, System.EventArgs e)
        {
            // Empty label text counts as 0, so install is refused until a progress update has
            // written exactly 100. Non-numeric text would make Convert.ToInt32 throw.
            int bar_value = 0;
            string value2 = lbl_bar_value2.Text;
            if (!string.IsNullOrEmpty(value2))
            {
                bar_value = Convert.ToInt32(value2);
            }
            if (bar_value != 100)
            {
                DependencyService.Get<IMessage>().ShortAlert("请耐心等待下载完成");
                return;
            }
            DependencyService.Get<IVersionManager>().InstallApk();
        }

        private void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            // Stops the download and hides the overlay. The subscriptions stay until the page is
            // left.
            DependencyService.Get<IVersionManager>().AbortDownload();
            ShowProgressView(false);
        }
    }
}
