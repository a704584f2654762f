/*
 * Lets the user edit and submit their phone number through the API client, turning the save button
 * on after the first edit; the returned status then decides whether the page closes, logs out to
 * the root page, or shows the server's message.
 */
using System;
using Iiot.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.UserInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneModifyPage : ContentPage
    {
        public PhoneModifyPage(string phone)
        {
            InitializeComponent();
            edtValue.Text = phone;
            // Subscribing after the prefill keeps the initial text from enabling the save button.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change while disabled does anything; later keystrokes leave the
            // button as is.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Whitespace-only text passes this check and is sent as an empty string after the
            // trim.
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入电话号码", "确定");
                return;
            }
            var str = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyUserPhoneAsync(str);
            if (result.Status == 0)
            {
                await Navigation.PopAsync(); //返回上一页
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                DataLogic.CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
