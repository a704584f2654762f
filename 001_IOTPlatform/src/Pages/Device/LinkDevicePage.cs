/*
 * Shows the child devices under one link device and sends the user on to a page for each.
 * OnAppearing loads the children once through InitalizeAsync, which asks the API for devices whose
 * parent is m_deviceId and binds them to lvwDevices. Picking a row copies that device into the
 * shared CommonCache singleton, and JumpPageByDeviceType then pushes a page chosen by type id, and
 * for some types by protocol or model read from a second API call. Scanning a 13-character QR code
 * registers a new device under this link device and opens DevicePage. Any reply flagged as an
 * invalid token ends in ResultTokenInvalid, which returns to the navigation root.
 */
namespace IOTPlatform.Pages.Device {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using zaldeVia;
    using zaldeVia.Services;
    using Iiot.Api;
    using Iiot.Api.Models;
    using IOTPlatform.DataLogic;
    using IOTPlatform.Model;
    using IOTPlatform.Pages.Device.MeasuringPoint;
    using IOTPlatform.Pages.Home;
    using IOTPlatform.Pages.Home.DataTypeTemplate;
    using IOTPlatform.Pages.Home.DateTypeTemplate;
    using IOTPlatform.Pages.Me.TimingProgram;
    using IOTPlatform.Utils;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing;
    using ZXing.Mobile;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDevicePage : ContentPage {
        /// <summary>
        /// Path forwarded to ScanAddDevicesAsync when a scanned device is added. Only the
        /// four-argument constructor sets it; otherwise it stays empty.
        /// </summary>
        readonly string m_path = string.Empty;

        /// <summary>
        /// Name forwarded to ScanAddDevicesAsync next to m_path. It stays empty when the
        /// two-argument constructor is used.
        /// </summary>
        readonly string m_name = string.Empty;

        /// <summary>
        /// Set once the page has started leaving, so a second back press or back tap does not pop
        /// the stack again.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// Link device name, shown in the title and passed on to OfflineRecordPage.
        /// </summary>
        readonly string m_lineName = string.Empty;
        /// <summary>
        /// Id of the link device. It filters the child list and is the parent id sent when a
        /// scanned device is added.
        /// </summary>
        readonly int m_deviceId;
        /// <summary>
        /// Load flag: 0 until the first InitalizeAsync call has finished, then 1. It is read and
        /// written through Interlocked.
        /// </summary>
        int m_dataLoad = 0;
        /// <summary>
        /// Used by JumpPageByDeviceType when a listed child is itself a link device. m_name and
        /// m_path keep their empty defaults here.
        /// </summary>
        public LinkDevicePage(int linedeviceId, string deviceName)
        {
            this.InitializeComponent();
            this.m_deviceId = linedeviceId;
            this.m_lineName = deviceName;
        }
        /// <summary>
        /// Sets every field, including the name and path later sent with scanned devices, before
        /// the XAML is built.
        /// </summary>
        public LinkDevicePage(string currentName, string currentPath, string linkname, int linkDeviceId)
        {
            this.m_path = currentPath;
            this.m_name = currentName;
            this.m_deviceId = linkDeviceId;
            this.m_lineName = linkname;
            this.InitializeComponent();
        }
        /// <summary>
        /// The title is set on every appearance, but the list is fetched only on the first one.
        /// Coming back from a child page shows the list from that first load.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            this.lblTitle.Text = this.m_lineName;
            // CompareExchange with 0 and 0 never changes the value; it is used here as an atomic
            // read of the flag.
            if (Interlocked.CompareExchange(ref this.m_dataLoad, 0, 0) == 0)
            {
                
                await InitalizeAsync(m_deviceId);
               

                // Set after the await even when InitalizeAsync only showed an error, because that
                // method catches its own failures. A failed first load is therefore not retried on
                // later appearances.
                Interlocked.Exchange(ref this.m_dataLoad, 1);
            }
        }

        /// <summary>
        /// Fetches the children of devId and replaces the list contents. API errors and exceptions
        /// end in a toast or a token-expiry prompt and are never thrown to the caller.
        /// </summary>
        private async Task InitalizeAsync(int devId)
        {
            List<DeviceListItemModel> devices = new List<DeviceListItemModel>();
            try
            {
                // The filter is a query-style string, so devId 12 sends "parentId=12".
                var ret = await ApiClient.GetInstance().GetDevicesStatusAsync("parentId=" + devId.ToString());
                if (ret.Status == (int)ErrorCode.Success)
                {
                    if (ret.Result != null)
                    {
                        foreach (var item in ret.Result)
                        {
                            // A Time that cannot be parsed shows a fixed placeholder date instead
                            // of failing the row. A null Image becomes an empty string. Online
                            // status is the inverse of OffAlm.
                            devices.Add(new DeviceListItemModel() {
                                Id = item.Id,ComCode = item.ComCode,Name = item.Name,DeviceType = item.DeviceType,
                                LastDate = DateTime.TryParse(item.Time,out DateTime result)? result.ToString("yyyy-MM-dd HH:mm:ss"): "1975-01-01 00:00:00",
                                IsOnline = !item.OffAlm, VideoId = item.VideoId, TypeId = item.TypeId,
                                DevImage=string.IsNullOrEmpty(item.Image)?string.Empty:item.Image
                            });
                        }
                    }
                    // Clearing ItemsSource first makes the ListView rebind even if the new list
                    // has the same contents.
                    this.lvwDevices.ItemsSource = null;
                    this.lvwDevices.ItemsSource = devices.ToList();
                    // The list is sized at 50 units per row, so 4 children give a height of 200. A
                    // success reply with a null Result gives 0.
                    this.lvwDevices.HeightRequest = devices.Count * 50;
                }
                else if (ret.Status == (int)ErrorCode.TokenIsInvalid)
                {
                    await ResultTokenInvalid();
                }
                else
                {
                    // Any other status shows the server's own message as a short toast.
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception ex)
            {
                // Every exception, network or parsing, gets the same network-problem toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
           
        }

        /// <summary>
        /// The flag is set after PopAsync is started, so a quick second tap finds m_disposed true
        /// and does nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }
        /// <summary>
        /// The first press marks the page as leaving and lets the base class handle it. Any later
        /// press returns true, which tells Xamarin.Forms the press was handled, so nothing more is
        /// popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    this.m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the basic-info page for this link device, not for a selected child.
        /// </summary>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new BasicInfoPage(this.m_deviceId));
        }

        /// <summary>
        /// Reads the VideoId last cached by a row selection or a successful scan, not this link
        /// device's own value.
        /// </summary>
        private void Video_Tapped(object sender, EventArgs e)
        {
            if (CommonCache.GetInstance().VideoId > 0)
            {
                this.Navigation.PushAsync(new VideoPage());
            }
            else {
                DependencyService.Get<IMessage>().ShortAlert("此设备未关联摄像机");
            }
          }

        /// <summary>
        /// Scanning happens only when BitUtils.CheckPerssion reports true. A null scan result, such
        /// as a cancelled scan, is ignored.
        /// </summary>
        private async void Scan_Clicked(object sender, EventArgs e)
        {
            if (await BitUtils.CheckPerssion())
            {
                var scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                if (result != null)
                {
                    await Scan(result.Text);
                }
            }
          }
        /// <summary>
        /// Expects 13 characters after trimming: 3 digits of device type, 8 hex characters of
        /// communication code, then 2 more characters, of which the last 2 are sent as Random. A
        /// non-numeric type makes Convert.ToInt32 throw, and the outer catch reports an unreadable
        /// code.
        /// </summary>
        public async Task Scan(string Scane)
        {
            try
            {
                if (Scane != null)
                {
                    var scanValue = Scane.Trim();
                    // Any other length is rejected before parsing, so the Substring calls below
                    // stay within range.
                    if (scanValue.Length != 13)
                    {
                        await DisplayAlert("该二维码有错误", "", "确定");
                        return;
                    }
                    
                    int devicetpye = Convert.ToInt32(scanValue.Substring(0, 3));
                    var ComCode = scanValue.Substring(3, 8).ToLower();
                    // Checks the 8-character code in pairs at offsets 0, 2, 4 and 6, so all four
                    // bytes are validated.
                    for (int i = 0; i < ComCode.Length-1; i = i + 2)
                    {
                        if (BitUtils.IsIllegalHexadecimal(ComCode.Substring(i, 2)))
                        {
                            await DisplayAlert("该二维码有错误", "", "确定");
                            return;
                        }
                    }
                    // Each insert lengthens the string, which is why the step is 3. "0a1b2c3d"
                    // becomes "0a-1b-2c-3d" after inserts at 2, 5 and 8; at i = 11 the length is
                    // 11, and the loop stops.
                    for (int i = 2; i < ComCode.Length-1; i = i + 3)
                    {
                        ComCode = ComCode.Insert(i, "-");//装配设备序列号
                    }
                    var Random = scanValue.Substring(scanValue.Length - 2, 2);
                    // Type 000 is refused: a link device cannot be added under another link device
                    // from here.
                    if (devicetpye == 0)
                    {
                        await DisplayAlert("设备为链路设备", "", "确定");
                        return;
                    }
                    try
                    {
                        // The new device is registered with this page's device as parent, plus the
                        // name and path given to the constructor.
                        var ret = await ApiClient.GetInstance().ScanAddDevicesAsync(ComCode, devicetpye, Random, m_deviceId,m_name,m_path);
                        if (ret.Status==(int)ErrorCode.Success)
                        {
                            DeviceBrif deviceinfo = ret.Result;
                            // After the add succeeds, the full record is fetched by the returned
                            // id before the cache is filled and DevicePage opens.
                            var device = await ApiClient.GetInstance().GetDeviceAsync(deviceinfo.Id);
                            if (device.Status == (int)ErrorCode.Success)
                            {
                                CommonCache.GetInstance().DeviceId = deviceinfo.Id;
                                CommonCache.GetInstance().DeviceName = deviceinfo.Name;
                                CommonCache.GetInstance().DeviceCode = deviceinfo.ComCode;
                                CommonCache.GetInstance().VideoId = deviceinfo.VideoId;
                                // IsScan is cleared only for devices that are not link devices;
                                // for a link device the cached value is left as it was.
                                if (deviceinfo.TypeId != (int)GovDeviceType.LinktoDevice)
                                {
                                    CommonCache.GetInstance().IsScan = false;
                                }
                                await this.Navigation.PushAsync(new DevicePage());
                            }
                            else if(device.Status==(int)ErrorCode.TokenIsInvalid)
                            {
                                await ResultTokenInvalid();
                            }
                        }
                        else
                        {
                            if (ret.Status == (int)ErrorCode.TokenIsInvalid)
                            {
                                await ResultTokenInvalid();
                            }
                            else {
                                await DisplayAlert(ret.Msg, "", "确定");
                            }
                        }
                        // Returning here keeps the outer catch out of it for any outcome that did
                        // not throw.
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Failures in the API calls or navigation get the network toast. Earlier
                        // parsing failures reach the outer catch instead.
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("该二维码不能识别");
            }

           }
        /// <summary>
        /// 检查id对应的设备是否存在
        /// </summary>
        /// <param name="scanId"></param>
        /// <returns></returns>
        public async Task<bool> CheckDeviceDataById(int scanId)
        {
            // Searches the whole unfiltered device list ("1=1") for scanId one item at a time. It
            // returns false when the id is missing, when the call fails or when it throws, showing
            // a toast or token prompt in the failing cases.
            try
            {
                var ret = await ApiClient.GetInstance().GetDevicesStatusAsync("1=1");
                if (ret.Status == (int)ErrorCode.Success)
                {
                    if (ret.Result != null)
                    {
                        foreach (var item in ret.Result)
                        {
                            if (item.Id == scanId)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (ret.Status == (int)ErrorCode.TokenIsInvalid)
                {
                    await ResultTokenInvalid();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            return false;
        }

        /// <summary>
        /// 提示登录超时
        /// </summary>
        /// <returns></returns>
        private async Task ResultTokenInvalid()
        {
            // The alert is awaited first, so the login flag is cleared and the stack popped only
            // after the user confirms.
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            CommonCache.GetInstance().Islogin = false;
            await this.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Fills every CommonCache field before navigating, so the cache already describes the
        /// chosen device when the next page is pushed. IsScan is always cleared for list
        /// selections.
        /// </summary>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as DeviceListItemModel;
            if (item != null)
            {
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceCode = item.ComCode;
                CommonCache.GetInstance().VideoId = item.VideoId;
                CommonCache.GetInstance().Offline = !(item.IsOnline);
                CommonCache.GetInstance().IsScan = false;
                CommonCache.GetInstance().DeviceType = item.DeviceType;
                CommonCache.GetInstance().TypeId = item.TypeId;
                // Not awaited: JumpPageByDeviceType is async void, so the selection is cleared
                // while navigation may still be running.
                this.JumpPageByDeviceType(item);
                // Clearing the selection lets the same row be picked again. The ItemSelected event
                // that this raises carries null and is skipped by the check above.
                this.lvwDevices.SelectedItem = null;
            }
        }
        /// <summary>
        /// Chooses a page by TypeId. Some types need a second GetDeviceAsync call to read Protocol
        /// or Model. In those branches bRet records whether a specific page was pushed, and
        /// DevicePage is the fallback for unknown values or failed lookups. Exceptions, including
        /// those from the lookups, end in the network toast.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            try
            {
            switch (device.TypeId)
            {
                case (int)GovDeviceType.LinktoDevice:
                    // A child that is itself a link device opens a new instance of this page, so
                    // nested link devices can be browsed level by level.
                    await this.Navigation.PushAsync(new LinkDevicePage(device.Id,device.Name));
                    break;
                case (int)GovDeviceType.WeatherStation:
                    await this.Navigation.PushAsync(new WeatherPointPage(device.Id,device.Name));
                    break;
                case (int)GovDeviceType.NoiseSensor:
                    await this.Navigation.PushAsync(new DianDongTyperPage(device.Id));
                    break;
                case (int)GovDeviceType.GarbageBin:
                    await this.Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                    break;
                case (int)GovDeviceType.CricketRearing://蟋蟀养殖
                    await this.Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    break;
                case (int)GovDeviceType.Toilet://公共厕所
                    await this.Navigation.PushAsync(new PublicToiletPage(device));
                    break;
                case (int)GovDeviceType.SP_IR_Control:
                    await this.Navigation.PushAsync(new TestControlPage(device.Id));
                    break;
                case (int)GovDeviceType.KillLampBox://杀虫灯
                    {
                        bool bRet = false;
                        var ret = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        // Only a successful reply whose Protocol is exactly "Modbus" opens the
                        // lamp page; any other reply falls back to DevicePage.
                        if (ret != null && ret.Status == (int)ErrorCode.Success)
                        {
                            Iiot.Api.Models.Device infos = ret.Result;
                            if (infos != null && infos.Protocol == "Modbus")
                            {
                                bRet = true;
                                await this.Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id));
                            }
                        }
                        if (!bRet)
                            await this.Navigation.PushAsync(new DevicePage());
                    }
                    break;
                case (int)GovDeviceType.EnvWeatherDetector://植物生长
                    {
                        bool bRet = false;
                        var ret = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (ret != null && ret.Status == (int)ErrorCode.Success)
                        {
                            Iiot.Api.Models.Device infos = ret.Result;
                            if (infos != null)
                            {
                                // Protocol matching is exact and case-sensitive: "CQCB" and
                                // "CQCB1" open different pages, and any other value leaves bRet
                                // false.
                                switch (infos.Protocol)
                                {
                                    case "CQCB":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new PlantConditionPage(infos.Name, infos.ComCode, infos.Id));
                                            break;
                                        }
                                    case "CQCB1":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new PlantConditionPage1(infos.Name, infos.ComCode, infos.Id));
                                            break;
                                        }
                                }

                            }
                        }
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                            
                        }

                        break;
                    }
                case (int)GovDeviceType.ArtificialcloudToppingSystem://人工造云装置
                    {
                        await this.Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                        break;
                    }
                case (int)GovDeviceType.Water_Level://水泵控制
                    {
                        // Communication codes starting with "05" go straight to the ShuifeiJi
                        // control page without an API lookup. Only other codes are looked up by
                        // protocol.
                        if (device.ComCode.StartsWith("05"))
                        {
                            await this.Navigation.PushAsync(new ShuifeiJi.ShuifeiJiControlPage(device.Name, device.Id));
                        }
                        else
                        {
                            bool bRet = false;
                            var ret = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                            if (ret != null && ret.Status == (int)ErrorCode.Success)
                            {
                                Iiot.Api.Models.Device infos = ret.Result;
                                if (infos != null)
                                {
                                    switch (infos.Protocol)
                                    {
                                        case "OneNET_HB":
                                            {
                                                bRet = true;
                                                await this.Navigation.PushAsync(new DantongdaoShuifeijiPage(infos.Name, infos.Id, infos.LinkUrl));
                                                break;
                                            }
                                        case "MQTT_CDZP":
                                            {
                                                bRet = true;
                                                await this.Navigation.PushAsync(new MQTTDevicePage(infos.Name, infos.Id));
                                                break;
                                            }
                                    }

                                }
                            }
                            if (!bRet)
                            {
                                await this.Navigation.PushAsync(new DevicePage());

                            }
                        }
                        break;
                    }
                case (int)GovDeviceType.DTU:
                    {
                        bool bRet = false;
                        var ret = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (ret != null && ret.Status == (int)ErrorCode.Success)
                        {
                            Iiot.Api.Models.Device infos = ret.Result;
                            if (infos != null)
                            {
                                // Here the page is chosen by the device Model string rather than
                                // Protocol, with four known models and DevicePage for the rest.
                                switch (infos.Model)
                                {

                                    case "19汇邦PLC-Type1":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new SXWenShiDaPeng1Page(infos.Name, infos.Id, infos.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type2":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new SXWenShiDaPeng2Page(infos.Name, infos.Id, infos.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type3":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new ChuShuiGuanPage(infos.Name, infos.Id, infos.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type4":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new HBHengyaGongshuiPage(infos.Name, infos.Id, infos.LinkUrl));
                                            break;
                                        }
                                }

                            }
                        }
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());

                        }
                        break;
                    }
                case (int)GovDeviceType.SOLAR_Drying_OneKey://烤烟设备  57
                    {
                        bool bRet = false;
                        var ret = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (ret != null && ret.Status == (int)ErrorCode.Success)
                        {
                            Iiot.Api.Models.Device infos = ret.Result;
                            if (infos != null)
                            {
                                // A non-empty LinkUrl opens ChuShuiGuanPage, and the break leaves
                                // the outer switch at once. bRet is never set in this branch, so
                                // the check below only runs when there is no usable LinkUrl.
                                if (!string.IsNullOrEmpty(infos.LinkUrl))
                                {
                                    await this.Navigation.PushAsync(new ChuShuiGuanPage(infos.Name, infos.Id, infos.LinkUrl));
                                    break;
                                }
                            }
                        }
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());

                        }
                        break;
                    }
                default:
                    await this.Navigation.PushAsync(new DevicePage());
                    break;
                   
            }



            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void DeviceImage_Tapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the offline records for this link device, using its id and name rather than a
        /// selected child's.
        /// </summary>
        private void Offline_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new OfflineRecordPage(this.m_deviceId, this.m_lineName));
        }
    }
}
