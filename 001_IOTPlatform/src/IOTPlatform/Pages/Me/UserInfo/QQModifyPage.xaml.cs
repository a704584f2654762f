/*
 * Edits the user's QQ number. The current value is filled in, and the first edit enables saving.
 * Saving rejects null or empty text and sends the trimmed value. Status 0 pops the page, status -2
 * clears the login flag and returns to root, and other statuses show the server's message.
 */
using IOTPlatform.DataLogic;
using Iiot.Api;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.UserInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QQModifyPage : ContentPage
    {
        public QQModifyPage(string qq)
        {
            InitializeComponent();
            edtValue.Text = qq;
            // The handler is attached after the initial value is set, so prefilling does not
            // enable the save button.
            edtValue.TextChanged += EdtValue_TextChanged;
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
            // Null or empty text is refused with a prompt before any request is made.
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入QQ号码", "确定");
                return;
            }
            var value = edtValue.Text.Trim();
            var result = await ApiClient.GetInstance().ModifyUserQQAsync(value);
            if (result.Status == 0)
            {
                // Nothing local is updated on success; the page just pops.
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // The login flag is cleared before returning to the root page.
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
