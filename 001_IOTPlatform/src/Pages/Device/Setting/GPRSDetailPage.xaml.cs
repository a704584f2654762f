/*
 * Shows the GPRS data usage and status of one network card whose number is passed to the
 * constructor. Each time the page appears, it writes the number to a label, asks the API client
 * for that card's details, and fills the labels from the returned map. A nonzero request code or
 * any exception shows a short alert instead. The back button pops the page once, guarded by a
 * flag.
 */
using System;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPRSDetailPage : ContentPage
    {
        private string m_netcard;
        private bool m_disposed = false; //是否已返回上一页

        public GPRSDetailPage(string ic_card)
        {
            InitializeComponent();
            m_netcard = ic_card;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lbl_card.Text = m_netcard;
            // This runs on every appearance, so coming back to this page re-requests and refreshes
            // the figures.
            await RequestWGLine();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Together with the lock, this makes repeated back taps pop the page only once;
                // later taps do nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 请求物联网线路
        /// </summary>
        private async Task RequestWGLine()
        {
            try
            {
                GPRSModel result = await ApiClient.GetInstance().GetGPRSAsync(m_netcard);
                // Only a code equal to 0 fills the labels; any other value shows the server's
                // message.
                if (Convert.ToInt32(result.RequestCode) == 0)
                {
                    GPRSMap map = result.ResultMap;
                    // A successful response with no map leaves the labels as they were and shows
                    // no alert.
                    if (map != null)
                    {
                        lbl_retain.Text = map.remainGprs.ToString();//剩余
                        lbl_count.Text = map.totalGprs.ToString();//总
                        lbl_tc.Text = map.comboValue.ToString();//套餐
                        lbl_tctype.Text = map.comboType;//套餐类型
                        lbl_state.Text = map.workingCondition;//卡状态
                        lbl_valid.Text = map.deadLineDate;//有效
                        lbl_canValue.Text = map.activateDate;//激活
                        lbl_nowstate.Text = map.state;//状态
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.RequestMsg);
                }
            }
            catch (Exception)
            {
                // A null result or a non-numeric code also throws here, so it gets this generic
                // network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
