/*
 * Lets the user pick a date and save it as the current device's install time through the API. The
 * save button becomes usable once a date is selected. Saving sends the date with the device id
 * from DeviceSetting, then closes the page, returns to the root page after a login timeout, or
 * shows the server's message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetTimeModifyPage : ContentPage
    {
        public SetTimeModifyPage()
        {
            InitializeComponent();
            this.dpValue.DateSelected += new EventHandler<DateChangedEventArgs>(this.DpValue_DateSelected);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void DpValue_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the first selection changes the button; later picks find it already enabled.
            if (!this.btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // The picker's date is sent as text, for example 2021-03-05.
            string newValue = this.dpValue.Date.ToString("yyyy-MM-dd");
            var result = await Iiot.Api.ApiClient.GetInstance().ModifyDeviceInstallTimeAsync(DeviceSetting.GetInstance().DeviceId, newValue);
            // Status 0 means the change was accepted.
            if (result.Status == 0)
            {
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)                                           //未登录
            {
                await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // The cached login flag is cleared before returning to the root page.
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
