/*
 * Edits the user's signature: the constructor fills the entry with the current value and attaches
 * a handler that enables saving on the first edit. Saving sends the trimmed text to the API, then
 * closes the page, clears the login flag and returns to the root, or shows the server's message,
 * depending on the status.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.UserInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignModifyPage : ContentPage
    {
        public SignModifyPage(string sign)
        {
            InitializeComponent();
            edtValue.Text = sign;
            // The handler is attached after the initial text is set, so prefilling the entry does
            // not enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Whitespace-only input passes this check and is sent as an empty string after
            // trimming.
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入签名", "确定");
                return;
            }
            string realName = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyUserSignAsync(realName);
            // Status -2 is treated as an expired login; any other non-zero status shows its
            // message.
            if (result.Status == 0)
            {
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
