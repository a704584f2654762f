/*
 * Lets the user change the LED switch time for one id and send it to the API. The constructor
 * fills the entry with the current time before hooking the change handler. Save runs its checks in
 * order (access level, empty text, integer parse, positive value), and each failed check shows an
 * alert and stops. On success it marks the caller for reload and pops the page. Status -2 clears
 * the login flag and returns to the root page.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDTimeModifyPage : ContentPage
    {
        private readonly int m_id;
        private IDataUpdatable m_parentReload;
        public LEDTimeModifyPage(int id, int time, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_id = id;
            edtValue.Text = Convert.ToString(time);
            // Subscribing after Text is set means the initial fill does not enable the save
            // button; only a user edit does.
            edtValue.TextChanged+= EdtValue_TextChanged; 
            m_parentReload = dataUpdatable;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Any level above 3 is refused before the input is even looked at.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(String.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (String.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(String.Empty, "请输入切换时间", "确定");
                return;
            }
            int time;
            // Trim lets " 15 " parse as 15, while "1.5" or "abc" fail here.
            if (!int.TryParse(edtValue.Text.Trim(), out time))
            {
                await DisplayAlert(String.Empty, "切换时间无效", "确定");
                return;
            }
            if (time <= 0)
            {
                await DisplayAlert(String.Empty, "切换时间应大于0", "确定");
                return;
            }
            Result result = await ApiClient.GetInstance().ModifyLEDSwitchTimeAsync(this.m_id, time);
            if (result.Status == 0)
            {
                // The parent reads this flag when it reappears, so it re-fetches and shows the new
                // time.
                this.m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(String.Empty, result.Msg, "确定");
            }
        }
    }
}
