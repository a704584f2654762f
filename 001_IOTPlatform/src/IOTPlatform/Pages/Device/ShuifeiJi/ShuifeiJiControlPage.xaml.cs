/*
 * Shows a device's dashboard: the constructor stores the device id and name, and each time the
 * page appears it fetches the device's land list and shows how many lands fall into each of three
 * status groups. Group membership comes from the lowest three bits of each land's Status, and each
 * group's count goes to its own label. The tap handlers push further pages, each given the stored
 * device id and, for some, the name. The back button pops this page at most once, guarded by the
 * m_disposed flag.
 */
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.page;
using IOTPlatform.Pages.Device.ShuifeiJi.set;
using IOTPlatform.Pages.Device.set;
using IOTPlatform.Pages.Setting;
using Iiot.Api;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuifeiJiControlPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped this page, and never reset, so later back taps do
        /// nothing.
        /// </summary>
        private bool m_disposed; // 资源是否释放
        private int m_deviceId; // 设备id
        private string m_name; //设备名称

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="devId"></param>
        /// <param name="name"></param>
        public ShuifeiJiControlPage(string name,int devId)
        {
            // InitializeComponent must run first so that lbl_title exists before its text is set.
            InitializeComponent();
            lbl_title.Text = name;
            m_deviceId = devId;
            m_name = name;
        }

        /// <summary>
        /// 视图展示到界面上后，加载数据
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from a pushed child page, so the counts
            // are fetched again each time.
            await RequestSFJLandData();
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together mean that two quick back taps pop only one page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 按条件获取地块列表
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task RequestSFJLandData()
        {
            try
            {
                // The request is keyed by the device id passed to the constructor. Any exception
                // here or in the label updates below ends in the generic network alert.
                var response = await ApiClient.GetInstance().GetWaterFertilizerLandsAsync(m_deviceId);


                // A Status of 0 means success, and any other value shows the server's Msg. If
                // Status is 0 but Result is null, no alert is shown and the labels keep their
                // previous text.
                if (response.Status == 0)
                {
                    SFJLand[] result = response.Result;
                    if (result != null)
                    {
                        List<SFJLand> landLevel_low = new List<SFJLand>();
                        List<SFJLand> landLevel_hight = new List<SFJLand>();
                        List<SFJLand> landLevel_water = new List<SFJLand>();
                        foreach (var item in result)
                        {
                            var status = item.Status;
                            // Each land is counted in at most one group, tested in the order bit
                            // 2, then bit 1, then bit 0. For example, Status 6 (binary 110) goes
                            // to the water list, 3 (011) to the high list, 1 to the low list, and
                            // 0 or 8 (1000) to none.
                            var low = (((status >> 0) & 1) == 1);
                            var shiduhigh = (((status >> 1) & 1) == 1);
                            var shiduhall = (((status >> 2) & 1) == 1);
                            if (shiduhall) landLevel_water.Add(item);
                            else if (shiduhigh) landLevel_hight.Add(item);
                            else if (low) landLevel_low.Add(item);
                        }
                        // A land with none of the lowest three bits set adds to no label, so the
                        // three counts can sum to less than the result length.
                        lbl_land_water.Text = landLevel_water.Count + "";
                        lbl_land_lowtemp.Text = landLevel_low.Count + "";
                        lbl_land_hightemp.Text = landLevel_hight.Count + "";
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                // A null response also ends here, because reading response.Status throws, so it
                // shows the same weak-network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 泵房设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Bengfang_Tapped(object sender, EventArgs e)
        {
            // PushAsync is not awaited, so the handler returns before navigation finishes. This
            // handler and the ShuifeiJi and device management handlers also pass the device name.
            Navigation.PushAsync(new BengFangSetingPage(m_deviceId, m_name));
        }

        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Rizhi_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LogsPage(m_deviceId));
        }

        /// <summary>
        /// 程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Chengxu_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProgramSetingPage(m_deviceId));
        }

        /// <summary>
        /// 配方
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Peifang_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PeiFangSettingPage(m_deviceId));
        }

        /// <summary>
        /// 水肥机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Shuifeiji_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ShuifeiJiSettingPage(m_deviceId, m_name));
        }

        /// <summary>
        /// 数据统计
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void History_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Device.set.SFJDataStatisticPage(m_deviceId));
        }

        /// <summary>
        /// 区域设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Land_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LandSetingPage(m_deviceId));
        }

        /// <summary>
        /// 设备管理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Shebei_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceControlPage(m_deviceId, m_name));
        }

        /// <summary>
        /// 报警
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Alarm_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmsPage(m_deviceId));
        }

        /// <summary>
        /// 更多
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Like every tap handler, this builds a new page instance on each tap, so no child
            // page is reused between visits.
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }
    }
}
