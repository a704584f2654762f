/*
 * Edits a device's installer name and submits it. Typing enables the save button. Saving rejects
 * blank input, then sends the trimmed text with the device id held by DeviceSetting. Status 0
 * closes the page, -2 clears the login flag and returns to the root page, and any other status
 * shows the server message.
 */
using System;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetNameModifyPage : ContentPage
    {

        public SetNameModifyPage()
        {
            InitializeComponent();
            // The first edit unlocks the save button; later edits skip the branch because the
            // button is already enabled.
            this.edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 如果保存按钮不可用就设置为可用
            if (!this.btnSave.IsEnabled)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.edtValue.Text))
            {
                await this.DisplayAlert(string.Empty, "请输入安装人", "确定");
                return;
            }

            // Trimming happens only after the blank check, so "  Bob " is sent as "Bob".
            var value = this.edtValue.Text.Trim();

            // 请求修改
            var result = await Iiot.Api.ApiClient.GetInstance().ModifyDeviceInstallerAsync(DeviceSetting.GetInstance().DeviceId, value);
            if (result.Status==0)
            {
                await Navigation.PopAsync();
            }
            else if (result.Status==-2)
            {
                await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // Marks the session as logged out before the page stack unwinds to the root page.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await this.DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }

    }
}
