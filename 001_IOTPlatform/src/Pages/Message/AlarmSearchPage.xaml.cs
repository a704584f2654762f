/*
 * Lets the user search alarm history by typing text. Each edit to the entry builds a filter over
 * alarm content and device name, queries the API, and shows matches in the list only if the entry
 * text has not changed meanwhile. A session-timeout status sends the user back to the root page.
 * The back handler and device-name tap handler guard against repeated taps.
 */
using System;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using Iiot.Api;

namespace IOTPlatform.Pages.Message
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmSearchPage : ContentPage
    {
        /// <summary>
        /// Time of the last accepted device-name tap; null until the first tap.
        /// </summary>
        private DateTime? m_firstTime;
        private bool m_disposed;

        public AlarmSearchPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the selection lets the same row be selected again later.
            lvwAlarms.SelectedItem = null;
        }


        /// <summary>
        /// The lock and flag make repeated back taps pop the page only once.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text returns early, so the previous results stay in the list.
            if (string.IsNullOrEmpty(entContent.Text))
            {
                return;
            }

            string searchText = entContent.Text;
            // Single quotes are doubled so the typed text stays inside the quoted literals.
            string filter = string.Format(" AlmCtt like '%25{0}%25' or DeviceName like '%25{0}%25'", entContent.Text.Trim().Replace("'", "''"));

            try
            {
                var result = await ApiClient.GetInstance().GetAlarmHistAsync(1, 10000, "", "", filter);
                // A newer keystroke has changed the text, so this stale result is dropped.
                if (searchText != entContent.Text)
                {
                    return;
                }

                if (result.Status == 0)
                {
                    HistAlarm[] messServs = result.Result;
                    lvwAlarms.ItemsSource = messServs;
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await this.Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void LvwAlarms_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void DeviceName_Tapped(object sender, EventArgs e)
        {
            if (m_firstTime != null)
            {
                TimeSpan diff = DateTime.Now - m_firstTime.Value;
                // Taps less than one second after the last accepted one are ignored and do not
                // reset the timer.
                if (diff.TotalSeconds < 1)
                {
                    return;
                }
            }

            m_firstTime = DateTime.Now;
        }
    }
}
