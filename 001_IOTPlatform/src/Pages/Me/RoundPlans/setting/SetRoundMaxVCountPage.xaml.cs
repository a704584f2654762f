/*
 * Lets the user edit the maxVCount for the item identified by id, starting from the value passed
 * in. The save button is enabled only after the text has been edited. On save, the handler checks
 * role level, non-empty text, a parsable integer and the 1 to 16 range, then sends the value
 * through the API client. The page closes on status 0, returns to the navigation root after
 * clearing the cached login flag on status -2, and otherwise shows the server message.
 */
namespace IOTPlatform.Pages.Me.RoundPlans.setting
{
    using System;
    using Xamarin.Forms;
    using IOTPlatform.DataLogic;
    using Iiot.Api;

    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SetRoundMaxVCountPage : global::Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Kept only to identify the item in the modify call on save.
        /// </summary>
        private readonly int m_id;

        public SetRoundMaxVCountPage(int id, int maxVCount)
        {
            this.InitializeComponent();

            this.m_id = id;
            this.edtValue.Text = maxVCount.ToString();
            // The handler is attached after the initial text is set, so prefilling does not enable
            // saving.
            this.edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button; later edits find it already enabled.
            if (this.btnSave.IsEnabled == false)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            var roleLevel = ApiClient.GetInstance().Level;

            // A level above 3 is refused before any input check or API call; for example, level 4
            // only sees the alert.
            if (roleLevel > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (String.IsNullOrEmpty(this.edtValue.Text))
            {
                await this.DisplayAlert(String.Empty, "请输入最大开阀数", "确定");
                return;
            }

            int maxVCount;

            if (!int.TryParse(this.edtValue.Text.Trim(), out maxVCount))
            {
                await this.DisplayAlert(String.Empty, "最大开阀数无效", "确定");
                return;
            }

            // Only 1 through 16 passes; "0" and "17" parse but are rejected, while " 5 " passes
            // because of the Trim.
            if (maxVCount <= 0 || maxVCount > 16)
            {
                await this.DisplayAlert(String.Empty, "最大开阀数应在1到16之间", "确定");
                return;
            }

            var retval = await Iiot.Api.ApiClient.GetInstance().ModifyRoundmaxVCountPathAsync(this.m_id, maxVCount);

            if (retval.Status == 0)
            {
                await Navigation.PopAsync();
                return;
            }

            if (retval.Status == -2)
            {
                await this.DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
                return;
            }

            // Any status other than 0 or -2 shows the returned Msg and keeps the page open for
            // another try.
            await this.DisplayAlert(String.Empty, retval.Msg, "确定");
        }
    }
}
