/*
 * Lets the user edit a round plan's cycle count. The constructor shows the current count and hooks
 * a text handler that enables the save button on the first edit. Saving checks the user's level
 * and the input, sends the id and the new count to the API client, and closes the page on success.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans.setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetRoundCycleTimesPage : ContentPage
    {
        private readonly int m_id;
        public SetRoundCycleTimesPage(int id, int cycletimes)
        {
            InitializeComponent();

            m_id = id;
            edtValue.Text = cycletimes.ToString();
            // The handler is attached after the initial text is set, so showing the starting value
            // does not enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button; later edits find it already enabled and do
            // nothing.
            if(!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void BtnSave_Click(System.Object sender, System.EventArgs e)
        {
            // Users with a level above 3 are refused before the input is checked.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入循环次数", "确定");
                return;
            }
            // Surrounding spaces are trimmed first, so " 8 " parses to 8, while "8.5" or "abc"
            // fails.
            if(!int.TryParse(edtValue.Text.Trim(),out int cycletimes))
            {
                await DisplayAlert(string.Empty, "循环次数无效", "确定");
                return;
            }
            // The valid range is 1 to 16 inclusive, so 0 and 17 are rejected.
            if(cycletimes<=0 || cycletimes >16)
            {
                await DisplayAlert(string.Empty, "循环次数应在1到16之间", "确定");
                return;
            }
            var res = await Iiot.Api.ApiClient.GetInstance().ModifyRoundCycleTimesPathAsync(m_id, cycletimes);
            if(res.Status == 0)
            {
                await Navigation.PopAsync();
            }
            else if (res.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                DataLogic.CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, res.Msg, "确定");
            }
        }
    }
}
