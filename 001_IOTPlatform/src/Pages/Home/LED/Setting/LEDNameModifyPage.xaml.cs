/*
 * Renames an LED entry. The editor is prefilled with the current name, and the save button turns
 * white and becomes enabled on the first edit. Saving refuses users whose level is above 3 and
 * refuses blank input, then sends the trimmed name with the stored id to the API. A status of 0
 * flags the parent for reload and goes back. A status of -2 clears the login flag and returns to
 * the root page, and any other status shows the server message.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDNameModifyPage : ContentPage
    {
        private readonly int m_id;
        private readonly IDataUpdatable m_parentReload;

        public LEDNameModifyPage(int id, string name, IDataUpdatable dataReload)
        {
            InitializeComponent();
            m_id = id;
            edtValue.Text = name;
            // Subscribing after the prefill keeps that initial assignment from enabling save on
            // its own.
            edtValue.TextChanged += EdtValue_TextChanged;
            m_parentReload = dataReload;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button; later edits find it already enabled.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        //保存修改
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrWhiteSpace(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }

            string newName = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyLEDNameAsync(m_id, newName);
            if (result.Status == 0)
            {
                // This is set before popping, so the parent page sees the flag when it reappears.
                m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
                return;
            }

            if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
                return;
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
