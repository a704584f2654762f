/*
 * Loads four integer frequency points for one device id when the page appears, shows them in four
 * entry fields, and sends edited values back on save. The id passed to the constructor is used by
 * both the load and the save calls. Any exception in either path ends in the same network-error
 * alert.
 */
using System;
using Iiot.Api;
using zaldeVia.Services;
using Xamarin.Forms;
using Iiot.Timing.Models;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using System.Threading.Tasks;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FrePointModifyPage : ContentPage
    {
        /// <summary>
        /// Device id from the constructor, used by both GetFrepointsAsync and ModifyFrepointsAsync.
        /// </summary>
        private readonly int m_id;
        public FrePointModifyPage(int id)
        {
            InitializeComponent();
            m_id = id;
            btnSave.IsEnabled = true;
            btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Runs on every appearance, so returning to this page reloads the values and
                // overwrites unsaved edits.
                await InitializeAsync(m_id);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async Task InitializeAsync(int id)
        {
            var config = await ApiClient.GetInstance().GetFrepointsAsync(id);
            // Fields are filled only when Status is 0 and Result is non-null. Indexing assumes at
            // least four entries, and a shorter list throws into OnAppearing's catch.
            if (config.Status == 0 && config.Result != null)
            {
                edtfrePoint1.Text = config.Result[0].ToString();
                edtfrePoint2.Text = config.Result[1].ToString();
                edtfrePoint3.Text = config.Result[2].ToString();
                edtfrePoint4.Text = config.Result[3].ToString();
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Whitespace is trimmed first, so " 12 " parses as 12. Non-numeric or empty text
                // throws and shows the network-error alert.
                int fpoint1 = Convert.ToInt32(edtfrePoint1.Text.Trim());
                int fpoint2 = Convert.ToInt32(edtfrePoint2.Text.Trim());
                int fpoint3 = Convert.ToInt32(edtfrePoint3.Text.Trim());
                int fpoint4 = Convert.ToInt32(edtfrePoint4.Text.Trim());
                var config = await ApiClient.GetInstance().ModifyFrepointsAsync(m_id, fpoint1, fpoint2, fpoint3, fpoint4);
                if (config.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("保存成功");
                }
                else
                {
                    // A non-zero Status shows the server's own message instead.
                    DependencyService.Get<IMessage>().ShortAlert(config.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
