/*
 * Runs the app-upgrade flow when the page appears. On Android it shows a progress panel and
 * listens for "AppUpdate" messages that carry download progress. On iOS it opens a download
 * location chosen by the package name. The progress handler and back navigation share the
 * m_disposed flag under a lock on the page, so no update touches the views after the page has been
 * left.
 */
using System;
using System.Linq;
using zaldeVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeVersionPage : ContentPage { 
        /// <summary>
        /// Records whether the Android subscription was made, so back navigation unsubscribes only
        /// when there is something to remove.
        /// </summary>
        bool b_showProgress = false;
        bool m_disposed;
        public UpgradeVersionPage () {
            InitializeComponent();
            this.BackgroundColor = new Color(0,0,0,0.6);
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            CheckUpdate();
        }
        void CheckUpdate()
        {
            try
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        b_showProgress = true;
                        ShowProgressView(true);
                        this.AddNotify();
                        break;
                    case Device.iOS:
                        // Package names containing the marker text get the first download
                        // location, and all others get the second.
                        if (DependencyService.Get<IAppInfos>().AppPackageName.Contains("内测"))
                        {
                            DependencyService.Get<IAppInfos>().AppJumpDownLoad("http://203.0.113.10:7004/AppUpdate/ipaindex");
                            break;
                        }
                        DependencyService.Get<IAppInfos>().AppJumpDownLoad("https://apps.apple.com/cn/app/example-app/id0000000000");
                        break;
                }
            }
            catch { }
        }
        protected override bool OnBackButtonPressed() {
            // Only the first back press unsubscribes and defers to the base behaviour; later
            // presses return true, which consumes them.
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                        MessagingCenter.Unsubscribe<UpgradeVersionPage, double>(this, "AppUpdate");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }
            return true;
        }
        void ShowProgressView(bool show)
        {
            groupView.IsVisible = show;
            stack_list.IsVisible = show;
        }

        void AddNotify()
        {
            // A null source accepts "AppUpdate" messages from any UpgradeVersionPage sender, and
            // the handler moves to the main thread because it updates views.
            MessagingCenter.Subscribe<UpgradeVersionPage, double>(this, "AppUpdate", (sender, value) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {

                                // Values below -1 signal failure, so the panel hides and the user
                                // gets an alert.
                                if (value < -1)
                                {
                                    ShowProgressView(false);
                                    DependencyService.Get<IMessage>().ShortAlert("升级失败，请确认服务端是否有新版本");
                                    return;
                                }
                                progress_bar.Progress = value;
                                // The fraction becomes a whole percentage: 0.456 gives
                                // Convert.ToInt32(45.6) = 46.
                                lbl_bar_value.Text = "正在下载新版本( " + Convert.ToInt32(value * 100).ToString() + "% )";
                            }
                            catch (Exception)
                            {
                                // Any exception while updating the views hides the panel and shows
                                // a network alert.
                                ShowProgressView(false);
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);
        }
    }
}
