/*
 * Shows a short-term weather forecast list for the location held in company settings. On first
 * appearance the page requests the forecast for the key passed to its constructor. It then fills
 * the notice and time labels and binds one list row per forecast entry. An API error code shows a
 * short toast, while exceptions are swallowed and leave the list unchanged. The back button pops
 * the page at most once.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherPercentPage : ContentPage
    {    
        private bool m_disposed;    //视图是否已销毁
        private readonly string m_weatherkey = "";
        private readonly int m_icon;
        /// <summary>
        /// Stays 0 until the first forecast load finishes, and is then set to 1 so later
        /// appearances skip the request; it is accessed with volatile reads and writes.
        /// </summary>
        private int m_dataLoad;
        public WeatherPercentPage(string weatherKey,int icon)
        {
            InitializeComponent();
            m_icon = icon;
            m_weatherkey = weatherKey;           
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitWeathPercent(m_weatherkey,m_icon);
                // Set only after the awaited load returns, so a load that throws internally still
                // counts as done.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task InitWeathPercent(string weatherKey, int icon)
        {
            List<Percent> source = new List<Percent>();
            try
            {
                ALResult<ArraySFCALDate> result = await ApiClient.GetInstance().ShortforecastAssync(
                            CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, weatherKey);
                if (result != null && result.Code == 0)
                {
                    Sfc data = result.Data?.sfc;
                    if (data != null && data.percent != null && data.percent.Count() > 0)
                    {                        
                        lblnotice.Text =data.Notice;
                        lblTime.Text = Convert.ToString(DateTime.Now);
                        int index = 0;
                        foreach (Percent dt in data.percent)
                        {
                            // Each row's image is built from the icon number, so icon 3 gives
                            // "W3.png". Row times step one minute from now by index and are
                            // formatted as " HH:mm" with a leading space. If now is 14:05, the
                            // third row shows " 14:07".
                            source.Add(new Percent() { Desc = dt.Desc, percent = dt.percent, Image = "W" + icon.ToString() + ".png",
                                Time = DateTime.TryParse(Convert.ToString(DateTime.Now.AddMinutes(index++)),out DateTime time)?time.ToString(" HH:mm"): "00:00"
                                
                            });
                        }
                        // Clearing ItemsSource before assigning the new copy makes the list rebind
                        // its rows.
                        lvwDevices.ItemsSource = null;
                        lvwDevices.ItemsSource = source.ToList();

                        return;
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 后退
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnBack_Click(object sender, EventArgs e)
        {

            lock (this)
            {
                // Guards against a second tap calling PopAsync again after the page has already
                // been popped.
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// 选择设备事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }
    }

}
