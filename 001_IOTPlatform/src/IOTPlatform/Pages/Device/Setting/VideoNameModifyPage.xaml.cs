/*
 * Renames a camera. Saving checks the user level, rejects blank text and sends the trimmed name
 * with the camera id. On success it sets IsDataReUpdate on the VideoInfoPage that opened it and
 * pops back to that page. Status -2 clears the login flag and returns to the root page; any other
 * failure shows the server's message.
 */
using System;
using Iiot.Api;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    /// <summary>
    /// 修改摄像机名称
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoNameModifyPage : ContentPage
    {
        private readonly int m_id;
        /// <summary>
        /// The page that opened this one; it is flagged after a successful rename.
        /// </summary>
        private readonly VideoInfoPage m_infoPage;

        public VideoNameModifyPage(string name, int id, VideoInfoPage infoPage)
        {
            InitializeComponent();
            m_id = id;
            m_infoPage = infoPage;
            edtValue.Text = name;
            // The handler is attached after the current name is filled in, so the save button
            // starts disabled until the user types.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled once and stays enabled even if the text is restored.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Levels above 3 are refused before any input check or request.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Whitespace-only names are rejected here, so the trimmed name is never empty.
            if (string.IsNullOrWhiteSpace(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            string name = edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyVideoNameAsync(m_id, name);
            if (result.Status == 0)
            {
                // Flagged only on status 0; failures leave the info page's flag untouched.
                m_infoPage.IsDataReUpdate = true;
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
