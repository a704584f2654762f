/*
 * Edits a device's model: the constructor fills the entry with the current value, any edit enables
 * saving, and saving sends the trimmed text with the stored id to the API. Success updates the
 * shared device-setting cache and pops back, status -2 marks the session logged out and returns to
 * the root page, and other statuses show the server's message.
 */
namespace IOTPlatform.Pages.Device.Setting
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelModifyPage : ContentPage
    {
        private int m_id;

        private string m_model;

        public ModelModifyPage(int id, string model)
        {
            this.InitializeComponent();

            this.m_id = id;
            this.m_model = model;

            // The text is set before the handler is attached, so filling in the current value does
            // not enable saving.
            this.edtValue.Text = this.m_model;
            this.edtValue.TextChanged += this.EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit changes the button, and later edits skip this block.
            if (!this.btnSave.IsEnabled)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Empty or whitespace-only input shows a prompt and makes no request.
            if (string.IsNullOrWhiteSpace(this.edtValue.Text))
            {
                await this.DisplayAlert(string.Empty, "请输入型号", "确定");
                return;
            }

            string model = this.edtValue.Text.Trim();

            Iiot.Api.Result result = await Iiot.Api.ApiClient.GetInstance().ModifyDeviceModelAsync(this.m_id, model);
            if (result.Status == 0)
            {
                // The cache is written only after the server accepts the change.
                DataLogic.DeviceSetting.GetInstance().Model = model;

                await this.Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");

                DataLogic.CommonCache.GetInstance().Islogin = false;

                await this.Navigation.PopToRootAsync();
            }
            else
            {
                await this.DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
