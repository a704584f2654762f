/*
 * Edits the start date of one data path's timing. The constructor parses the passed text into the
 * date picker. Picking a date enables the save button, and saving formats the date and sends it
 * with the id through ApiClient. A status of 0 closes the page; any other status shows an alert,
 * and an exception shows a short network message.
 */
using System;
using zaldeVia.Services;
using Iiot.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyTimingStartDateTime : ContentPage
    {
        /// <summary>
        /// 数据通路ID
        /// </summary>
        private readonly long m_id;

        private readonly string m_review = string.Empty;
        public ModifyTimingStartDateTime(long id, string Review)
        {
            InitializeComponent();

            m_id = id;
            m_review = Review;
            // Convert.ToDateTime throws a FormatException if Review is not a parsable date, so the
            // page cannot be built.
            var date = Convert.ToDateTime(m_review);
            edtValue.Date = date;
            // The handler is attached after the initial date is set, so loading the current value
            // does not enable saving.
            edtValue.DateSelected += EdtValue_TextChanged;
        }

        private void EdtValue_TextChanged(object sender, DateChangedEventArgs e)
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
            if (string.IsNullOrEmpty(edtValue.Date.ToString()))
            {
                await DisplayAlert(string.Empty, "没有输入日期，请重新填写", "确定");
                return;
            }

            var value = edtValue.Date.ToString("yyyy-MM-dd HH:mm:ss");
            try
            {
                var result = await ApiClient.GetInstance().ModifyTimingStartDataPathAsync(m_id, value);
                // Only status 0 counts as success; the page stays open for any other status so the
                // user can retry.
                if (result.Status == 0)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                }
            }
            catch (Exception)
            {
                //网络异常
                DependencyService.Get<IMessage>()
                    .ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
