/*
 * Lets the user edit their real name. The editor is pre-filled with the current name, and the
 * first edit enables the save button. Saving trims the text and sends it through the shared API
 * client. On success the page closes; on timeout the cached login flag is cleared and navigation
 * returns to the root; on any other status the server's message is shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Me.UserInfo
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RealNameModifyPage : ContentPage 
    {
        public RealNameModifyPage(string realName)
        {
            InitializeComponent();            
            edtValue.Text = realName;
            // The handler is attached after Text is set, so filling in the initial name does not
            // enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(Object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // The guard means only the first edit enables the button and sets its colour; later
            // edits change nothing.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(Object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(String.Empty, "请输入姓名", "确定");
                return;
            }

            String realName = edtValue.Text.Trim();

            var result = await ApiClient.GetInstance().ModifyUserRealNameAsync(realName);
            if (result.Status == ResultStatus.Success)
            {
                await Navigation.PopAsync();
            }
            else if (result.Status == ResultStatus.Timeout)
            {
                await DisplayAlert(String.Empty, "登录超时，请重新登录", "确定");
                // The flag is cleared before popping to root.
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
