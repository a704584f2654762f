/*
 * Lets the user edit their email: the field is prefilled, the first edit enables saving, and
 * saving sends the trimmed text to the API, then goes back a page or, on an expired login, back to
 * the root.
 */
using Iiot.Api;
using IOTPlatform.Pages.Me.Setting;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.UserInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailModifyPage : ContentPage
    {
        public EmailModifyPage(string email)
        {
            InitializeComponent();
            edtValue.Text = email;
            // Subscribed after the prefill so that setting Text here does not enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;                 
        }

        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button; later edits find it already enabled.
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF"); ;
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, System.EventArgs e)
        {
            // Whitespace-only input passes this check and is sent as an empty string once trimmed.
            if (string.IsNullOrEmpty(edtValue.Text))
            {

                await DisplayAlert(string.Empty, "请输入邮箱", "确定");
                return;
            }
           
            

            var currentEmail = edtValue.Text.Trim();
            var result = await ApiClient.GetInstance().ModifyUserEmailAsync(currentEmail);
            // Status 0 is success; -2 is treated as an expired login; any other status shows the
            // returned message.
            if (result.Status == 0)
            {
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await  DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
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
