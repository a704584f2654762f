/*
 * Collects an acknowledgment message for one alarm and sends it, with a handled or not-handled
 * choice, through the API client. Save is enabled by the first text edit. A status of 0 flags the
 * parent page for reload and pops this page; -2 clears the login flag and returns to the root
 * page. Any other status shows the server's message. The two tap handlers keep the checkboxes
 * mutually exclusive.
 */
using System;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmAckPage : ContentPage
    {
        readonly string m_alarmId;
        IDataUpdatable m_parentReload;//父页面刷新接



        /// <summary>
        /// The alarm id is kept as given and passed unchanged to AckAlarmAsync.
        /// </summary>
        public AlarmAckPage(string alarmId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_alarmId = alarmId;
            m_parentReload = dataUpdatable;

            edtValue.TextChanged += EdtValue_TextChanged;
        }

        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        void EdtValue_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Only the first edit changes anything; later edits find the button already enabled.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        async void BtnSave_Click(System.Object sender, System.EventArgs e)
        {
            // Whitespace-only text passes this check and is sent as an empty string after Trim.
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入报警确认信息", "确定");
                return;
            }

            string ackMsg = edtValue.Text.Trim();
            // The status sent is 1 when the handled box is checked and 0 otherwise.
            int alarmStatus = 0;

            if (check_handle.IsChecked)
            {
                alarmStatus = 1;
            }
            var result = await Iiot.Api.ApiClient.GetInstance().AckAlarmAsync(m_alarmId, ackMsg, alarmStatus);
            if (result.Status == 0)
            {
                m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // The login flag is cleared before popping to root.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
                return;
            }
        }

        void Handle_Tapped(System.Object sender, System.EventArgs e)
        {
            // After a tap, the other box is set to the opposite state, so exactly one box ends up
            // checked.
            check_handle.IsChecked = !check_handle.IsChecked;
            if (check_handle.IsChecked)
            {
                check_no.IsChecked = false;
            }
            else
            {
                check_no.IsChecked = true;
            }
        }

        void NoHandle_Tapped(System.Object sender, System.EventArgs e)
        {
            check_no.IsChecked = !check_no.IsChecked;
            if (check_no.IsChecked)
            {
                check_handle.IsChecked = false;
            }
            else
            {
                check_handle.IsChecked = true;
            }
        }
    }
}
