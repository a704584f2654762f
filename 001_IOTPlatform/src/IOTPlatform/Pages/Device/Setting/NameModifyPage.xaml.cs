/*
 * Lets the user rename the current device. The field starts with the name held in DeviceSetting,
 * and an edit enables the save button if it is disabled. Saving sends the trimmed name with the
 * device id through ApiClient. Status 0 stores the name in both CommonCache and DeviceSetting and
 * goes back, -2 clears the login flag and returns to the root page, and any other status shows the
 * server's message.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NameModifyPage : ContentPage
    {
        public NameModifyPage()
        {
            InitializeComponent();
            this.edtValue.Text = DeviceSetting.GetInstance().DeviceName;
            // Subscribed after the initial text is set, so filling in the current name does not
            // enable saving.
            this.edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Empty or whitespace-only input shows an alert and sends no request.
            if (string.IsNullOrWhiteSpace(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            // Surrounding spaces are dropped, so " Pump 1 " is saved as "Pump 1".
            string name = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyDeviceNameAsync(DeviceSetting.GetInstance().DeviceId, name);

            if (result.Status == 0)
            {
                // Both stores take the new name, so pages reading either one see the same value.
                CommonCache.GetInstance().DeviceName = name;
                DeviceSetting.GetInstance().DeviceName = name;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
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
