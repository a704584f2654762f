/*
 * Lets the user edit the device's acquisition cycle. The constructor fills the entry from the
 * shared DeviceSetting, and any edit enables the save button. Saving validates the text, sends it
 * through ApiClient, and writes it back to DeviceSetting and closes the page only on success.
 */
using System;
using IOTPlatform.DataLogic;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.Setting
{
    public partial class AcqCycleModifyPage : ContentPage
    {
        public AcqCycleModifyPage()
        {
            InitializeComponent();

            // The text is set before the handler is attached, so loading the current value does
            // not enable the save button.
            edtValue.Text = DeviceSetting.GetInstance().AcqCycle.ToString();

            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The guard restyles and enables the button only on the first edit after the page
            // opens.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users whose Level exceeds 3 are refused before any input is checked.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入采集周期", "确定");
                return;
            }

            // The text is trimmed first, so " 30 " parses as 30, while "30s" fails here.
            if (!int.TryParse(edtValue.Text.Trim(), out int acqCycle))
            {
                await DisplayAlert(string.Empty, "采集周期无效", "确定");
                return;
            }

            if (acqCycle <= 0)
            {
                await DisplayAlert(string.Empty, "采集周期应大于0", "确定");
                return;
            }

            Iiot.Api.Result result = await Iiot.Api.ApiClient.GetInstance().ModifyDeviceOffAlmLmtAsync(DeviceSetting.GetInstance().DeviceId, acqCycle);
            if (result.Status == 0)
            {
                // The local setting changes only after the server reports status 0.
                DeviceSetting.GetInstance().AcqCycle = acqCycle;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");

                // Status -2 clears the login flag and returns to the root page.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
