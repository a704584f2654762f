/*
 * Shows one device's details, loaded from ApiClient by the id given to the constructor, and routes
 * taps to setting pages and server requests. Each time the page appears, InitializeAsync fetches
 * the device, copies its fields into the DeviceSetting singleton, fills the labels and shows or
 * hides rows by TypeId and advanced mode. The model, sort, address and network-card handlers read
 * the cached m_deviceInfo and return early while it is null. The init-parameter handler first
 * calls RequestWGLine, which checks online state and copies terminal or gateway data into
 * TzSetting. The restart and networking-switch handlers refuse users whose Level is above 3, then
 * call the server before updating the UI.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device.Setting;
using IOTPlatform.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    /// <summary>
    /// 设备详情演示页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicInfoPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set once in the constructor and used for every API call and most child pages;
        /// Model_Tapped passes m_deviceInfo.Id from the loaded record instead.
        /// </summary>
        private readonly int m_deviceId;                            // 设备ID
        /// <summary>
        /// Stays null until the first successful load, so an alarm page opened before that receives
        /// a null name.
        /// </summary>
        private string m_deviceName;                                // 设备名称
        private string m_createdTime = string.Empty;                // 添加时间
        /// <summary>
        /// Last device record returned with status 0. It is null until then, which is why several
        /// tap handlers return early on null. A later failed load keeps the previous record.
        /// </summary>
        private Iiot.Api.Models.Device m_deviceInfo;                // 设备详情
        /// <summary>
        /// Satisfies IDataUpdatable; Sort_Tapped hands this page itself to ModelSortPage.
        /// </summary>
        public bool IsDataReUpdate { get; set; }                    // 数据需要刷新
        public BasicInfoPage(int id)
        {
            InitializeComponent();
            // Only stores the id; nothing is fetched until OnAppearing.
            this.m_deviceId = id;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs on every appearance, including the return from pages pushed below,
            // so labels and DeviceSetting are refetched after each edit.
            await InitializeAsync();
        }
        /// <summary>
        /// 获取详情数据
        /// </summary>
        /// <returns></returns>
        private async Task InitializeAsync()
        {
            // 设备详情
            var result = await ApiClient.GetInstance().GetDeviceAsync(m_deviceId);
            // A null response changes nothing, so the page keeps whatever it showed before.
            if (result != null)
            {
                if (result.Status == 0)
                {

                    // Status 0 is the only branch that updates fields, labels and visibility.
                    m_deviceInfo = result.Result;
                    m_deviceName = m_deviceInfo.Name;

                    lblDeviceCode.Text = m_deviceInfo.ComCode;
                    lblDeviceName.Text = m_deviceInfo.Name;
                    // 保存设备配置
                    var setting = DeviceSetting.GetInstance();
                    // Device fields are copied into the DeviceSetting singleton, so they are held
                    // outside this page. The setting pages pushed below with no arguments, such as
                    // AcqCycleModifyPage and NameModifyPage, get nothing else from this page.
                    setting.DeviceId = m_deviceId;
                    setting.DeviceName = m_deviceInfo.Name;
                    setting.DeviceCode = m_deviceInfo.ComCode;
                    setting.DevGroup = m_deviceInfo.GroupName;                  // 分区
                    setting.DeviceType = m_deviceInfo.DeviceType;               // 设备类型
                    setting.Protocol = m_deviceInfo.Protocol;                   // 设备协议
                    // OffAlmLmt is stored as the acquisition cycle here and shown as that value in
                    // lblOffAlmLmt below.
                    setting.AcqCycle = m_deviceInfo.OffAlmLmt;                  // 采集周期
                    setting.Model = m_deviceInfo.Model;                         // 设备型号
                    setting.TypeId = m_deviceInfo.TypeId;                       // 设备类型编号
                    setting.OrderNo = m_deviceInfo.OrderNo;                     // 排序序号
                    setting.IsNetwork = m_deviceInfo.IsNetwork;                 // 是否组网
                    setting.SetAddress = m_deviceInfo.Address;                    // 安装地址
                    setting.Lat = m_deviceInfo.Lat;                             // 地址纬度
                    setting.Lng = m_deviceInfo.Lng;                             // 地址经度
                    DateTime CreatedTime;
                    // A parsable time is cut to its day in yyyy-MM-dd form, dropping the time of
                    // day. Null or unparsable text gives an empty string rather than the raw
                    // value.
                    if (DateTime.TryParse(m_deviceInfo.CreatedTime, out CreatedTime))
                    {
                        m_createdTime = CreatedTime.ToString("yyyy-MM-dd");
                    }
                    else
                    {
                        m_createdTime = string.Empty;
                    }
                    setting.DevImage = m_deviceInfo.Image;
                    lblSort.Text = m_deviceInfo.OrderNo.ToString();
                    lblDeviceName.Text = m_deviceInfo.Name;
                    lblDevGroup.Text = m_deviceInfo.GroupName;                  // 分区
                    lblDeviceType.Text = m_deviceInfo.DeviceType;               // 类型

                    // Rows are chosen by TypeId and advanced mode. With TypeId 0 and advanced
                    // mode, the frequency, restart and acquisition-cycle rows show and the
                    // networking row hides. With TypeId 1 and advanced mode, the networking and
                    // acquisition rows show and the frequency and restart rows hide. Without
                    // advanced mode, the acquisition row hides for both.
                    if (m_deviceInfo.TypeId == 0)
                    {
                        this.IsNetworking.IsVisible = false;                    // 水肥一体机组网不出现
                        // Switch_Tapped compares this label text later to pick its success
                        // messages.
                        this.lblGateway.Text = "水肥机";
                        this.StackSort.IsVisible = false;
                        this.lblGetdeviceInit.Text = "网关信息";                 // 初始化参数判断状态
                        this.stackDeviceModel.IsVisible = true;                 //设备型号出现
                        stack_pcomcode.IsVisible = false;
                        this.gprs_info.IsVisible = true;                        //卡号出现
                        this.gprs_line.IsVisible = true;                        //卡号出现的灰色线条
                        // Advanced mode is read from the CommonCache singleton on every load, so
                        // toggling it elsewhere takes effect when the page reappears.
                        if (CommonCache.GetInstance().IsAdvancedMode)           //是否开启高级模式
                        {
                            this.StackFrequency.IsVisible = true;               //修改频点
                            this.FrePoint_line.IsVisible = true;                // 出现频点界面以下的灰色线条
                            this.StackRestartd.IsVisible = true;                // 出现重启网关
                            this.Gateway_line.IsVisible = true;                // 出现重启界面以下的灰色线条
                            this.SLOffAlmLmt.IsVisible = true;                //采集周期
                            this.sloff_line.IsVisible = true;                //采集周期以下的灰色线条

                        }
                        else
                        {
                            this.StackFrequency.IsVisible = false;               //修改频点
                            this.FrePoint_line.IsVisible = false;                // 出现频点界面以下的灰色线条
                            this.StackRestartd.IsVisible = false;                // 出现重启网关
                            this.Gateway_line.IsVisible = false;                // 出现重启界面以下的灰色线条
                            this.SLOffAlmLmt.IsVisible = false;                 //采集周期不出现
                            this.sloff_line.IsVisible = false;                 //采集周期以下的灰色线条

                        }

                    }
                    else
                    {
                        // This row is only ever hidden here. A non-empty PComCode leaves the
                        // visibility it already had.
                        if (string.IsNullOrEmpty(m_deviceInfo.PComCode))
                        {
                            stack_pcomcode.IsVisible = false;
                        }
                        gprs_info.IsVisible = false;
                        gprs_line.IsVisible = false;
                        StackFrequency.IsVisible = false;                       //修改频点不出现
                        FrePoint_line.IsVisible = false;                        // 出现频点界面以下的灰色线条不出现
                        StackRestartd.IsVisible = false;                        // 出现重启网关不出现
                        Gateway_line.IsVisible = false;                         // 出现重启界面以下的灰色线条不出现

                        // Only non-zero types can show the networking switch, and only in advanced
                        // mode.
                        if (CommonCache.GetInstance().IsAdvancedMode)           //是否开启高级模式
                        {
                            IsNetworking.IsVisible = true;                      // 出现水肥一体机组网
                            this.SLOffAlmLmt.IsVisible = true;                  //采集周期
                            this.sloff_line.IsVisible = true;                   //采集周期以下的灰色线条
                        }
                        else
                        {
                            IsNetworking.IsVisible = false;                     // 水肥一体机组网不出现
                            this.SLOffAlmLmt.IsVisible = false;                  //采集周期
                            this.sloff_line.IsVisible = false;                   //采集周期以下的灰色线条
                        }
                    }

                    // These labels are filled for both types, whether or not their rows are
                    // visible.
                    lbl_pComCode.Text = m_deviceInfo.PComCode;                  // 网关编码
                    lblProtocol.Text = m_deviceInfo.Protocol;                   // 设备协议
                    lblModel.Text = m_deviceInfo.Model;                         // 设备型号
                    lblOffAlmLmt.Text = m_deviceInfo.OffAlmLmt.ToString();      // 采集周期
                    swNetwork.IsToggled = m_deviceInfo.IsNetwork;
                    // An empty image leaves the current source unchanged.
                    if (!string.IsNullOrEmpty(m_deviceInfo.Image))
                    {
                        rriDevImage.Source = m_deviceInfo.Image;
                    }
                }
                else if (result.Status == -2)//登录失效
                {
                    // For status -2, the alert is awaited first so it shows before the login flag
                    // is cleared and the stack is popped to its root.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else if (result.Status == -10)
                {
                    // For status -10 only a short toast appears; any other non-zero status is
                    // ignored silently.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
                }


            }
        }
        /// <summary>
        /// 返回上一级
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // Not awaited; the handler returns at once.
            Navigation.PopAsync();
        }
        /// <summary>
        /// 报警信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnAlarms_Click(object sender, EventArgs e)
        {
            // Passes the cached name, which is null if the device has not loaded yet.
            Navigation.PushAsync(new AlarmPage(this.m_deviceId, this.m_deviceName));
        }
        /// <summary>
        /// 修改采集周期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OffAlmLmt_Tapped(object sender, System.EventArgs e)
        {
            // Opens with no arguments.
            Navigation.PushAsync(new AcqCycleModifyPage());
        }
        /// <summary>
        /// 修改设备名称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DeviceName_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new NameModifyPage());
        }
        /// <summary>
        /// 修改设备图像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DevImage_Tapped(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 修改模型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Model_Tapped(object sender, System.EventArgs e)
        {
            if (m_deviceInfo == null) return;
            // Uses the record's own Id and current model as the page's starting values.
            Navigation.PushAsync(new ModelModifyPage(m_deviceInfo.Id, this.m_deviceInfo.Model));
        }
        /// <summary>
        /// 修改终端初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void GetdeviceInit_Tapped(object sender, System.EventArgs e)
        {
            // RequestWGLine stops this spinner on its offline and exception paths; this method
            // stops it on the online path.
            indicator.IsRunning = true;
            if (await RequestWGLine())                                                      //在线
            {
                indicator.IsRunning = false;
                bool state = false;
                // The init page gets true for TypeId 0 devices and false otherwise, plus the
                // displayed device name.
                if (m_deviceInfo.TypeId == 0)
                {
                    state = true;
                }
                await Navigation.PushAsync(new GetInitModifyPage(this.lblDeviceName.Text, state));
            }
            else//不在线
            {
                // Reached whenever RequestWGLine returns false.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备不在线");
            }

        }
        /// <summary>
        /// 网关终端请求
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RequestWGLine()
        {
            // The try wraps both requests, so a network exception becomes a toast and a false
            // result instead of escaping the async void callers.
            try
            {
                // TypeId picks the endpoint: non-zero types query terminal details, and TypeId 0
                // queries gateway details.
                if (this.m_deviceInfo.TypeId != 0)
                {
                    // 物联网终端详情
                    var tzresult = await ApiClient.GetInstance().GetTZDeviceAsync(this.m_deviceId);

                    // A non-zero status skips the copy into TzSetting, and control still reaches
                    // the true return at the end.
                    if (tzresult.Status == 0)
                    {
                        var result = tzresult.Result;
                        // When offline, the method stops both spinners and returns false before
                        // TzSetting is touched, so TzSetting keeps values from any earlier check.
                        if (!result.IsOnline)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备不在线");
                            this.wangka_indicator.IsRunning = false;
                            indicator.IsRunning = false;
                            return false;
                        }
                        // 设备在线状态
                        TzSetting.GetInstance().IsOnline = result.IsOnline;
                        // 网关mac网络
                        TzSetting.GetInstance().GatewayMac = result.GatewayMac;
                        // 标频
                        TzSetting.GetInstance().FrePoint = result.FrePoint;
                        // 信号强度
                        TzSetting.GetInstance().Signal = result.Signal;
                        // 通信信道
                        TzSetting.GetInstance().Channel = result.Channel;
                        //发射功率
                        TzSetting.GetInstance().Power = result.Power;
                        // 软件版本号
                        TzSetting.GetInstance().Version = result.Version;
                        // 温度
                        TzSetting.GetInstance().Temperature = result.Temperature;
                    }
                }
                else
                {
                    // 网关详情
                    var Wgresult = await ApiClient.GetInstance().GetDevicegatewayAsync(this.m_deviceId);

                    // The gateway branch fills the four frequency points, version and network card
                    // of the same TzSetting singleton; terminal-only fields such as Signal keep
                    // older values.
                    if (Wgresult.Status == 0)
                    {
                        var result = Wgresult.Result;
                        if (!result.IsOnline)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备不在线");
                            indicator.IsRunning = false;
                            this.wangka_indicator.IsRunning = false;
                            return false;
                        }
                        // 设备在线状态
                        TzSetting.GetInstance().IsOnline = result.IsOnline;
                        // 频点1
                        TzSetting.GetInstance().FrePoint1 = result.FrePoint1;
                        // 频点2
                        TzSetting.GetInstance().FrePoint2 = result.FrePoint2;
                        // 频点3
                        TzSetting.GetInstance().FrePoint3 = result.FrePoint3;
                        // 频点4
                        TzSetting.GetInstance().FrePoint4 = result.FrePoint4;
                        // 软件版本号
                        TzSetting.GetInstance().Version = result.Version;
                        // 网卡
                        TzSetting.GetInstance().NetCard = result.NetCard;
                    }
                }

                // Reached for online devices and for non-zero statuses.
                return true;
            }
            catch (Exception)
            {
                // Both spinners are stopped because callers may have started either one.
                indicator.IsRunning = false;
                this.wangka_indicator.IsRunning = false;
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            return false;
        }
        /// <summary>
        ///重启网关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Restartd_Tapped(object sender, System.EventArgs e)
        {
            // Any Level above 3 is refused before the confirm prompt; for example, Level 4 sees
            // the no-permission alert and nothing is sent.
            if (ApiClient.GetInstance().Level > 3)                                                      //超级管理员，管理员
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                //弹出提示,点击确定重启网关
                bool answer = await this.DisplayAlert(string.Empty, "重启网关?", "是", "否");
                // Choosing the second button returns false, so no request is sent.
                if (answer)
                {

                    var result = await ApiClient.GetInstance().ModifyRestartdAsync(this.m_deviceId);
                    // 修改成功
                    if (result.Status == 0)
                    {
                        // With status 0, the success toast needs a null Msg; a non-null Msg shows
                        // nothing.
                        if (result.Msg == null)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网关重启成功");
                        }
                    }
                    //修改失败                   
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网关重启失败");
                    }
                }

            }
            catch (Exception)
            {
                // Any exception from the prompt or the request lands here.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 组网开关
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Switch_Tapped(object sender, EventArgs e)
        {

            // Same permission rule as the restart handler: Level above 3 is refused.
            if (ApiClient.GetInstance().Level > 3)                                       //超级管理员，管理员
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The indicators spinner doubles as a busy flag. It is set before the request, so a
            // second tap during the call only gets a toast.
            if (indicators.IsRunning)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                return;
            }
            try
            {
                indicators.IsRunning = true;
                // 修改设备组网状态
                var result = await ApiClient.GetInstance().ModifyDeviceNetworkAsync(this.m_deviceId, !this.swNetwork.IsToggled);
                if (result.Status == 0)
                {
                    this.swNetwork.IsToggled = !this.swNetwork.IsToggled;
                    indicators.IsRunning = false;
                    // The message depends on lblGateway text. If the text is neither value, the
                    // switch still flips but no alert appears.
                    if (lblGateway.Text == "组网")
                    {
                        if (this.swNetwork.IsToggled)
                        {
                            await DisplayAlert(string.Empty, "组网成功", "确定");
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "删除组网成功", "确定");
                        }
                    }
                    else if (lblGateway.Text == "水肥机")
                    {
                        if (this.swNetwork.IsToggled)
                        {
                            await DisplayAlert(string.Empty, "开启成功", "确定");
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "关闭成功", "确定");
                        }
                    }
                }
                else
                {
                    indicators.IsRunning = false;
                    // On failure, the server's own Msg is shown.
                    await DisplayAlert("提示", result.Msg, "确定");
                }


            }
            catch (Exception)
            {
                // Stops both spinners, matching the cleanup in RequestWGLine.
                indicators.IsRunning = false;
                this.wangka_indicator.IsRunning = false;
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 修改频点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FrePoint_Tapped(object sender, EventArgs e)
        {
            // Passes only the device id.
            Navigation.PushAsync(new FrePointModifyPage(this.m_deviceId));

        }
        /// <summary>
        /// 排序序号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Sort_Tapped(object sender, EventArgs e)
        {
            if (m_deviceInfo == null) return;
            // Passes the current order number and this page as its IDataUpdatable.
            Navigation.PushAsync(new ModelSortPage(this.m_deviceId, this.m_deviceInfo.OrderNo, this));
        }
        /// <summary>
        /// 物联网卡号码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void gprs_info_Tapped(object sender, EventArgs e)
        {
            if (m_deviceInfo == null) return;
            // The card query runs only for TypeId 0, the same type for which InitializeAsync shows
            // the gprs_info row.
            wangka_indicator.IsRunning = true;

            if (m_deviceInfo.TypeId == 0)
            {
                // 物联网卡号码
                var result = await ApiClient.GetInstance().GetDeviceNetCardAsync(m_deviceId);
                // Status 0 with a blank card number gives a toast; a non-zero status shows
                // nothing. Both paths stop the spinner below.
                if (result.Status == 0)
                {
                    var NetCard = result.Result;
                    if (!string.IsNullOrWhiteSpace(NetCard))
                    {
                        await Navigation.PushAsync(new GPRSDetailPage(NetCard));
                    }
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("物联网卡编号不存在");
                    }
                }
                wangka_indicator.IsRunning = false;
            }
        }
        /// <summary>
        /// 修改安装信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SetInfo_Tapped(object sender, EventArgs e)
        {
            if (m_deviceInfo == null) return;
            // Passes the whole cached device record, not just its address.
            Navigation.PushAsync(new SetAddressModifyPage(this.m_deviceInfo));
        }
    }
}
