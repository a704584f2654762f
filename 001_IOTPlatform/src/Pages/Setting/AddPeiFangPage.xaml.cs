/*
 * A form page that adds a formula for one device. Save checks the name, EC and PH inputs in order,
 * stopping with a toast at the first failure. It then packs nine checkbox states into one integer
 * and posts everything through the API client. On success it marks the parent page for reload and
 * navigates back; on failure it shows the server's message or a network notice.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;

using Iiot.Api;
using IOTPlatform.Services;
using IOTPlatform.Utils;


namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPeiFangPage : ContentPage
    {
        /// <summary>
        /// Device the new formula belongs to; set once by the constructor and sent with the
        /// request.
        /// </summary>
        private int m_deviceId = 0;
        /// <summary>
        /// Parent page that is told to refresh after a successful add; it must be non-null when a
        /// save succeeds.
        /// </summary>
        private IDataUpdatable m_parentReload = null;


        public AddPeiFangPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_parentReload = dataUpdatable;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 保存配方
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void BtnSave_Click(object sender, EventArgs e)
        {
            // 配方名称
            string srt_name = entry_name.Text;
            if (string.IsNullOrEmpty(srt_name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入配方名称");
                return;
            }
            // EC 目标值
            string srt_ec = entry_ec.Text;
            double db_ec = 0;
            // Empty or non-numeric text gets the same message as an out-of-range value, so every
            // invalid EC input is reported as a range error.
            if (!string.IsNullOrEmpty(srt_ec) && BitUtils.IsNumeric(srt_ec))
            {
                db_ec = Convert.ToDouble(srt_ec);
                // Bounds are inclusive, so 0 and 2 are both accepted.
                if (db_ec < 0 || db_ec > 2)
                {
                    DependencyService.Get<IMessage>().ShortAlert("EC值输入错误，范围0-2");
                    return;
                }
            }else
            {
                DependencyService.Get<IMessage>().ShortAlert("EC值输入错误，范围0-2");
                return;
            }
            // PH 目标值
            string srt_ph = entry_ph.Text;
            double db_ph = 0;
            if (!string.IsNullOrEmpty(srt_ph) && BitUtils.IsNumeric(srt_ph))
            {
                db_ph = Convert.ToDouble(srt_ph);
                // Same inclusive check as EC, over 0 to 14.
                if (db_ph < 0 || db_ph > 14)
                {
                    DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                    return;
                }
            }else
            {
                DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                return;
            }
            int bit0 = Convert.ToInt32(suan_cbox.IsChecked);
            int bit1 = Convert.ToInt32(a_cbox.IsChecked);
            int bit2 = Convert.ToInt32(b_cbox.IsChecked);
            int bit3 = Convert.ToInt32(c_cbox.IsChecked);
            int bit4 = Convert.ToInt32(d_cbox.IsChecked);
            int bit5 = Convert.ToInt32(e_cbox.IsChecked);
            int bit6 = Convert.ToInt32(f_cbox.IsChecked);
            int bit7 = Convert.ToInt32(g_cbox.IsChecked);
            int bit8 = Convert.ToInt32(h_cbox.IsChecked);
            // Builds a binary string with h_cbox as the highest bit and suan_cbox as the lowest,
            // then parses it in base 2. For example, only suan_cbox and b_cbox checked gives
            // "000000101", which is 5. The result ranges from 0 to 511.
            int bucket = Convert.ToInt32(bit8.ToString() + bit7.ToString() + bit6.ToString() + bit5.ToString() + bit4.ToString() + bit3.ToString() + bit2.ToString() + bit1.ToString() + bit0.ToString(), 2);
            // 请求添加配方
            await RequestAddFormula(srt_name, db_ec, db_ph, 0, bucket);
        }

        /// <summary>
        /// 请求添加配方
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ecValue"></param>
        /// <param name="phValue"></param>
        /// <returns></returns>
        async Task RequestAddFormula(string name, double ecValue, double phValue,int time, int bucket)
        {
            try
            {
                // The time argument is always 0 when called from the save handler.
                Result result = await ApiClient.GetInstance().PostFormulaDataAsync(m_deviceId, name, ecValue, phValue, time, bucket);
                // A status of 0 means success; any other status shows the server's Msg text and
                // keeps the page open.
                if (result.Status == 0)
                {
                    // The flag is set before popping, so it is already true when the parent page
                    // shows again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("配方添加成功");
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



    }
}
