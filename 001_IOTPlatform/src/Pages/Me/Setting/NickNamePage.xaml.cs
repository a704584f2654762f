/*
 * Lets the user edit a nickname and save it through the shared API client, closing the page only
 * when the server reports status zero.
 */
using Iiot.Api;
using zaldeVia.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NickNamePage : ContentPage
    {
        public NickNamePage(string nickName)
        {
            InitializeComponent();

            edtValue.Text = nickName;
            // The handler is attached after Text is set, so the initial value does not enable
            // saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only input is rejected before any request is sent.
            if (string.IsNullOrWhiteSpace(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "没有输入昵称，请重新填写", "确定");
                return;
            }

            string nickName = edtValue.Text.Trim();
            try
            {
                Result result = await ApiClient.GetInstance().ModifyUserNickNameAsync(nickName);
                if (result.Status == 0)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // A nonzero status keeps the page open and shows the server's message.
                    await DisplayAlert(string.Empty, result.Msg, "确定");
                }
            }
            catch (Exception)
            {
                // Any exception from the request ends up in this toast, not only network failures.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The guard makes enabling happen once; later edits find the button already enabled.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

    }
}
