/*
 * Lets the user change an end date for the record identified by the id passed in. When the page
 * appears, the passed date string fills the date picker, and a change handler is attached that
 * enables the save button. Saving sends the picked date, formatted as text, with the id through
 * the API client. A status of 0 pops the page; other statuses show a failure alert, and exceptions
 * show a short network message.
 */
using Iiot.Api;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace IOTPlatform.Pages.Me.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyTimingEndTimePage : ContentPage
    {
        readonly long m_id;
        readonly String m_review = String.Empty;
        public ModifyTimingEndTimePage(long id, String Review)
        {
            InitializeComponent();
            m_id = id;
            m_review = Review;


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // With an empty value the picker keeps its default and no change handler is attached.
            if (string.IsNullOrEmpty(m_review)) return;
            // Parsed by the current culture's date rules.
            var vDate = System.Convert.ToDateTime(m_review);
            edtValue.Date = vDate;
            edtValue.DateSelected += new EventHandler<DateChangedEventArgs>(EdtValue_TextChanged);
        }

        private void EdtValue_TextChanged(object sender, DateChangedEventArgs e)
        {
            // Only the first change after the button was disabled enables it and sets its
            // background to white.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex(@"#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(edtValue.Date.ToString()))
            {
                await DisplayAlert(string.Empty, "没有输入日期，请重新填写", "确定");
                return;
            }
            // Zero-padded year-month-day text, the form sent to the API.
            string vTemp = edtValue.Date.ToString("yyyy-MM-dd");
            try
            {
                // Any exception thrown while awaiting this call falls to the catch below instead
                // of an alert.
                var vResult = await ApiClient.GetInstance().ModifyTimingEndDataPathAsync(m_id, vTemp);
                if (vResult.Status == 0)
                {
                    await Navigation.PopAsync();
                }
                else
                    await DisplayAlert(string.Empty, "修改失败", "确定");
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
