/*
 * Renames a round group by its id. The constructor prefills the entry with the current name, the
 * first edit enables saving, and saving checks the client level and the entry text before sending
 * the trimmed name.
 */
using Iiot.Api;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans.setting
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetRoundGroupNamePage : ContentPage
    {
        private readonly long m_id;
        public SetRoundGroupNamePage(long id, string name)
        {
            InitializeComponent();
            m_id = id;
            edtValue.Text = name;
            // Subscribing after the prefill means setting the initial name does not enable saving;
            // only later edits do.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change restyles and enables the button; later edits skip this block.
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
            // Clients whose level is above 3 are stopped here with an alert, before any request is
            // made.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            string name = edtValue.Text.Trim();
            Result res = await ApiClient.GetInstance().ModifyRoundGroupNameAsync(m_id, name);
            // Status 0 goes back one page, -2 clears the cached login flag and returns to the root
            // page, and any other status shows the server's message.
            if (res.Status == 0)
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
