/*
 * Edits a device's installation address. Both public constructors feed the private one, taking the
 * data either from a Device object or from the DeviceSetting singleton. Saving checks the user
 * level and rejects blank text. It then sends the id, the unchanged coordinates and the trimmed
 * address. On success it writes the address back to DeviceSetting and pops the page; status -2
 * marks the session as logged out and returns to the root page.
 */
using System;
using Iiot.Api;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    /// <summary>
    /// 修改安装地址
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetAddressModifyPage : ContentPage
    {
        private readonly int m_id;
        /// <summary>
        /// The coordinates are kept only so they can be resent unchanged with the new address.
        /// </summary>
        private readonly double m_lng;
        private readonly double m_lat;

        public SetAddressModifyPage(Iiot.Api.Models.Device device)
            : this(device.Id, device.Lng, device.Lat, device.Address)
        {
        }

        public SetAddressModifyPage()
            : this(DeviceSetting.GetInstance().DeviceId, DeviceSetting.GetInstance().Lng, DeviceSetting.GetInstance().Lat, DeviceSetting.GetInstance().SetAddress)
        {
        }

        private SetAddressModifyPage(int id, double lng, double lat, string address)
        {
            InitializeComponent();
            m_id = id;
            m_lng = lng;
            m_lat = lat;
            edtValue.Text = address;
            // The handler is attached after the initial text is set, so filling in the current
            // address does not enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled on the first edit only and stays enabled even if the text is
            // changed back.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Any level above 3 is refused: level 4 gets the alert, level 3 continues.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Whitespace-only input is rejected here, so the trimmed address sent below is never
            // empty.
            if (string.IsNullOrWhiteSpace(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入安装地址", "确定");
                return;
            }
            string address = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyDevicePositionAsync(m_id, m_lng, m_lat, address);
            if (result.Status == 0)
            {
                // DeviceSetting is updated even when the page was opened from a Device object.
                DeviceSetting.GetInstance().SetAddress = address;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // The login flag is cleared before going back to the root page.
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
