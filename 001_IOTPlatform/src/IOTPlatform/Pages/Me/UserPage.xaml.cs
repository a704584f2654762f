/*
 * Shows the signed-in user's profile summary and routes taps on its menu entries to other pages.
 * On first appearance it fetches the user through the shared API client and fills the name, avatar
 * and signature labels. A session-expired reply clears the shared login flag and returns to the
 * root page, and a network failure shows a short toast. The exit and change buttons act on the app
 * process and on the shared cache.
 */
using System;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserPage : ContentPage
    {
        /// <summary>
        /// Set from 0 to 1 once InitializeAsync returns, whatever status it got, so later
        /// appearances skip the fetch; it stays 0 if the fetch throws.
        /// </summary>
        int m_dataLoad = 0;

        public UserPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitializeAsync();
                System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task InitializeAsync()
        {
            // Only three statuses get handling here; any other status leaves the view unchanged.
            var result = await ApiClient.GetInstance().GetUserAsync();
            if (result.Status == Status.OK)
            {
                var entity = result.Result;
                UpdateView(entity);
            }
            else if (result.Status == Status.Session_Expired)
            {
                await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // Clears the shared login flag before popping to the root of the navigation stack.
                CommonCache.GetInstance().Islogin = false;
                await this.Navigation.PopToRootAsync();
            }
            else if (result.Status == Status.Network_Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("网络异常");
            }
        }

        /// <summary>
        /// Display name falls back to Account when NickName is null or empty, e.g. NickName "" and
        /// Account "abc" shows "abc".
        /// </summary>
        private void UpdateView(Iiot.Api.Models.User user)
        {
            if (!string.IsNullOrEmpty(user.NickName))
            {
                lblAccount.Text = user.NickName;
            }
            else
            {
                lblAccount.Text = user.Account;
            }
            if (!string.IsNullOrEmpty(user.HeadPath))
            {
                try
                {
                    // The address is UserImagePath with HeadPath appended. If the joined text is
                    // not a valid absolute URI, the Uri constructor throws and the catch shows the
                    // bundled head.png at 0.8 scale. Caching is off, so the image is downloaded
                    // again whenever this source is set.
                    HeadPath.Source = new UriImageSource { CachingEnabled = false, Uri = new Uri($"{ApiClient.GetInstance().UserImagePath}{user.HeadPath}") };
                }
                catch (Exception)
                {
                    HeadPath.Source = "head.png";
                    HeadPath.Scale = 0.8;
                }
            }
            else
            {
                HeadPath.Source = "head.png";
                HeadPath.Scale = 0.8;
            }
            // An empty signature is replaced by fixed default text rather than left blank.
            if (!string.IsNullOrEmpty(user.Sign))
            {
                lblSign.Text = user.Sign;
            }
            else
            {
                lblSign.Text = "示例公司，只为优质服务";
            }
        }

        private void UserInfo_Tapped(object sender, EventArgs e)
        {
            // This and the other tap handlers push a new page instance each time without awaiting
            // PushAsync.
            Navigation.PushAsync(new Me.UserInfoPage());
        }

        private void ModifyPassword_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.PasswordModifyPage());
        }

        private void DeviceType_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Pages.Device.DeviceTypePage());
        }

        private void Setting_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.SetItemPage());
        }

        private void ShuiFeiYiTiHua_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Pages.Me.ShuiFei.ChumoPingPage());
        }

        private void OneMore_TapGestureRecognizer(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.Link.OneMoreLinkPage());
        }

        private void Videos_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.VideosPage());
        }

        private void AfterSales_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.AfterSalePage());
        }

        private void AboutUs_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.AboutTZPage());
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only when the accept button is chosen.
            if (await DisplayAlert(string.Empty, "退出后不会删除任何历史数据，下次登录依然可以使用本账号。", "确定", "取消"))
            {
                // Ends the whole process with exit code 0. Exit is queued on the main thread.
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    System.Environment.Exit(0);
                });
            }
        }

        private void Plan_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.TimingPlanPage());
        }

        private void RoundPlans_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.RoundPlans.RoundPlansPage());
        }

        private void AboutTest_Tapped(object sender, System.EventArgs e)
        {           
        }

        private void PLCTimingGroup_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.TimingProgram.TimingProgramPage());
        }

        private void Draw_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.DrawPage());
        }

        private void LED_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Home.LED.LEDPage());
        }

        private async void BtnChange_Clicked(object sender, System.EventArgs e)
        {
            // Turns off advanced mode and clears the login flag, then pops just the current page.
            CommonCache.GetInstance().IsAdvancedMode = false;
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopAsync();
        }
    }
}
