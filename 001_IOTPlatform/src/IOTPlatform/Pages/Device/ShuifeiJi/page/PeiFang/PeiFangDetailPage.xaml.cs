/*
 * Edits or deletes one formula belonging to a device. When the page appears, it binds the formula
 * and unpacks its Bucket bitmask into nine check boxes. On save, it checks the name, EC and pH,
 * packs the boxes back into a bitmask and sends an update through the ApiClient singleton. Delete
 * first checks the client's Level and then asks for confirmation. When either call succeeds, it
 * sets the parent's IsDataReUpdate flag and pops the page, and any exception is shown as a
 * network-error toast.
 */
using System;
using System.Threading.Tasks;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeiFangDetailPage : ContentPage
    {
        /// <summary>
        /// Both API calls use this device id together with m_currentFormula.Id to identify the
        /// record.
        /// </summary>
        private int m_deviceId;
        private Api.Models.Formula m_currentFormula = null;
        /// <summary>
        /// Setting IsDataReUpdate on this object is the only way the page reports a change back to
        /// the page that opened it.
        /// </summary>
        private IDataUpdatable m_parentReload;


        public PeiFangDetailPage(int id, Api.Models.Formula formula, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = id;
            this.m_currentFormula = formula;
            this.m_parentReload = dataUpdatable;
        }

     
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so the bindings and check boxes always show the
            // current state of m_currentFormula.
            BindingContext = m_currentFormula;


           // Bit 0 maps to suan_cbox and bits 1 to 8 map to a_cbox through h_cbox. For example,
           // Bucket 5 (binary 101) checks suan and b.
           int  bucket = m_currentFormula.Bucket;

            suan_cbox.IsChecked = ((bucket & 1) ==1);
            a_cbox.IsChecked = ((bucket >> 1 & 1) ==1);
            b_cbox.IsChecked = ((bucket >> 2 & 1) ==1);
            c_cbox.IsChecked = ((bucket >> 3 & 1) ==1);
            d_cbox.IsChecked = ((bucket >> 4 & 1) ==1);
            e_cbox.IsChecked = ((bucket >> 5 & 1) ==1);
            f_cbox.IsChecked = ((bucket >> 6 & 1) ==1);
            g_cbox.IsChecked = ((bucket >> 7 & 1) ==1);
            h_cbox.IsChecked = ((bucket >> 8 & 1) == 1);


        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {

            Navigation.PopAsync();
        }


        private async void BtnSave_Click(object sender, EventArgs args)
        {
            string name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入配方名称");
                return;
            }

            string ecValueString = entry_ec.Text;
            double ecValue ;
            if (!string.IsNullOrEmpty(ecValueString) && BitUtils.IsNumeric(ecValueString))
            {
                ecValue = Convert.ToDouble(ecValueString);
                if ( ecValue < 0.00 || ecValue > 2.00 )
                {
                    DependencyService.Get<IMessage>().ShortAlert("EC值输入错误，范围0-2");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("EC值输入错误，范围0-2");
                return;
            }

            string phValueString = entry_ph.Text;
            double phValue;
            if (!string.IsNullOrEmpty(phValueString) && BitUtils.IsNumeric(phValueString))
            {
                phValue = Convert.ToDouble(phValueString);
                if ( phValue < 0.00 || phValue > 14.00)
                {
                    DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                return;
            }

            // The time sent to the server is always 0.
            int time = 0; //暂时不用

            // Convert.ToInt32 on a bool gives 1 or 0, so each variable is a single bit.
            int suan = Convert.ToInt32(suan_cbox.IsChecked);
            int a = Convert.ToInt32(a_cbox.IsChecked) ;
            int b = Convert.ToInt32(b_cbox.IsChecked) ;
            int c = Convert.ToInt32(c_cbox.IsChecked) ;
            int d = Convert.ToInt32(d_cbox.IsChecked) ;
            int e = Convert.ToInt32(e_cbox.IsChecked) ;
            int f = Convert.ToInt32(f_cbox.IsChecked) ;
            int g = Convert.ToInt32(g_cbox.IsChecked) ;
            int h = Convert.ToInt32(h_cbox.IsChecked);

            // The digits are written highest bit first and parsed in base 2, the reverse of the
            // unpacking in OnAppearing. For example, with only suan and b checked, the string is
            // "000000101", which gives 5.
            int bucket = Convert.ToInt32($"{h}{g}{f}{e}{d}{c}{b}{a}{suan}",2);
            await RequestModifyFormula(name, ecValue, phValue, time, bucket);
        }

        private async Task RequestModifyFormula(string name,double ecValue,double phValue,int time,int bucket)
        {
            try
            {
                // The fields of m_currentFormula are not changed here; the new values reach the
                // list only when the parent reloads.
                Iiot.Api.Result result = await Iiot.Api.ApiClient.GetInstance().PutFormulaDataAsync(m_deviceId, m_currentFormula.Id, name, ecValue, phValue, time, bucket);

                if (result.Status == 0)
                {
                    // The flag is set before the pop so that the parent can see it when it appears
                    // again.
                    this.m_parentReload.IsDataReUpdate = true;

                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("配方修改成功");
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



        private async void Delete_PeiFang_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused before any confirmation dialog is shown.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }

          
            try
            {
                bool processContinued = await DisplayAlert("", "是否要删除配方?", "是", "否");


                if (processContinued)
                {
                    Iiot.Api.Result result =  await Iiot.Api.ApiClient.GetInstance().DeleteWaterFertilizerFormulaAsync(m_deviceId, m_currentFormula.Id);

                    if (0 == result.Status)
                    {
                        // On success, the flag, the pop and the toast are queued on the main
                        // thread, and the pop is not awaited.
                        Device.BeginInvokeOnMainThread(() => {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });

                    }
                    else
                    {
                        // A non-zero status still closes the page before the server message is
                        // shown.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception )
            {
                // Every exception from the dialog or the API call ends here with the same network
                // message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

    }
}
