/*
 * Runs a password-change form: the save button is enabled once the confirmation field is edited,
 * and tapping it checks the user's level and the three inputs before sending the old and new
 * passwords through the shared API client. The reply status decides whether the page closes,
 * returns to the root after a session timeout, or shows the server's message.
 */
using System;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordModifyPage : ContentPage
    {
        /// <summary>
        /// Set once the back handler has popped the page and never reset, so later back taps do
        /// nothing.
        /// </summary>
        private bool m_disposed = false;

        public PasswordModifyPage()
        {
            InitializeComponent();
            // Only edits to the confirmation field enable saving; typing in the other two fields
            // alone leaves the button disabled.
            this.entDstPwd2.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag together let rapid repeated taps pop the page once; the flag is
            // set without awaiting the pop.
            lock (this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Once enabled, the button stays enabled even if the field is cleared.
            if (this.btnSave.IsEnabled == false)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused, e.g. level 4 sees the alert while level 3
            // continues.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (string.IsNullOrEmpty(this.entSrcPwd.Text))
            {
                await DisplayAlert(string.Empty, "没有输入旧密码，请重新填写", "确定");
                return;
            }

            if (string.IsNullOrEmpty(this.entDstPwd.Text))
            {
                await DisplayAlert(string.Empty, "没有输入新密码，请重新填写", "确定");
                return;
            }

            if (string.IsNullOrEmpty(this.entDstPwd2.Text))
            {
                await DisplayAlert(string.Empty, "没有输入确认密码，请重新填写", "确定");
                return;
            }

            // Trimming happens only after the empty checks, so "abc " and "abc" count as the same
            // password.
            var srcPwd = this.entSrcPwd.Text.Trim();
            var dstPwd = this.entDstPwd.Text.Trim();
            var dstPwd2 = this.entDstPwd2.Text.Trim();

            if (dstPwd.Equals(dstPwd2) == false)
            {
                await DisplayAlert(string.Empty, "两次密码输入不一致，请重新填写", "确定");
                return;
            }

            // 发送修改密码请求
            var reply = await Iiot.Api.ApiClient.GetInstance().ModifyUserPasswordAsync(srcPwd, dstPwd);
            if (reply.Status == 0)
            {
                await Navigation.PopAsync();
                return;
            }
            else if (reply.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // Clears the shared login flag before returning to the root page.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
                return;
            }
            else
            {
                await DisplayAlert(string.Empty, reply.Msg, "确定");
                return;
            }
        }
    }
}
