/*
 * Each time the page appears, it fetches the user's company through the API client and binds the
 * result as the page's BindingContext. A nonzero status shows the server's Msg in a short alert,
 * and any exception shows a network-error alert instead. The back button pops the page at most
 * once per instance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserCompanyInfoPage : ContentPage
    {
        /// <summary>
        /// Set after the first back tap, so later taps skip PopAsync.
        /// </summary>
        private bool m_disposed = false;
        private CompanySchema m_userCompany;

        public UserCompanyInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on every appearance, so returning to the page fetches the data again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RequestUserCompanyInfo();
        }

        private async Task RequestUserCompanyInfo()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetUserCompanyAsync();
                // Only status 0 replaces the bound company; on failure the previous binding stays.
                if (result.Status == 0)
                {
                    m_userCompany = result.Result;

                    //控件数据绑定
                    BindingContext = m_userCompany;
                }
                else
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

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
    }
}
