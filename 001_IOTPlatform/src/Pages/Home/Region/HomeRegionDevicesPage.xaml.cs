/*
 * Shows the devices under one device group and opens a detail page for the device the user taps.
 * The constructor keeps the group and sets the title. OnAppearing loads the list once through
 * DealwithData, using a filter on the group's path prefix. A tap copies the device's fields into
 * the shared CommonCache singleton, then JumpPageByDeviceType picks a page by TypeId. For some
 * types it first fetches the full device record and chooses by protocol, model or link URL,
 * falling back to the generic DevicePage. Both back paths share one flag, so the page is popped
 * only once.
 */
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Home.DateTypeTemplate;
using IOTPlatform.Pages.Home.DataTypeTemplate;
using IOTPlatform.Pages.Me.TimingProgram;
using Iiot.Api;
using Iiot.Api.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Pages.Device.ShuifeiJi;
using IOTPlatform.Pages.Device.MeasuringPoint;

namespace IOTPlatform.Pages.Home.Region
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionDevicesPage : ContentPage
    {
        /// <summary>
        /// Load guard: stays 0 until the first load in OnAppearing has finished, then becomes 1, so
        /// coming back from a detail page does not fetch the list again.
        /// </summary>
        int m_dataLoad = 0; //设备数据加载
        /// <summary>
        /// Cleared and refilled by DealwithData on each call, then bound as the list view's
        /// ItemsSource.
        /// </summary>
        List<DeviceListItemModel> m_devicesList = new List<DeviceListItemModel>();//当前分组下设备列表
        /// <summary>
        /// Group being shown: its Name becomes the title, its Path builds the query filter, and
        /// both are passed on to LinkDevicePage.
        /// </summary>
        private DevGroup m_current = null;

        /// <summary>
        /// Set when the page starts leaving by either back route, and read under lock(this) in both
        /// back handlers, so a repeated back request does nothing more.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// current is dereferenced at once for its Name, so it must not be null; no data is loaded
        /// until the page appears.
        /// </summary>
        public HomeRegionDevicesPage(DevGroup current)
        {
            InitializeComponent();

            m_current = current;
            lbl_title.Text = current.Name;
            
        }
        /*
         * 进入设备页面，初始化基本界面
         */
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is written only after the awaited load returns, so a load runs only while
            // the flag still reads 0.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Single quotes in the path are doubled so the path stays inside one quoted
                // literal, e.g. path A'B gives grouppath like'A''B%25'. A null Path counts as
                // empty, leaving only the trailing wildcard, written URL-encoded as %25.
                await DealwithData("grouppath like'" + (m_current.Path ?? "").Replace("'", "''") + "%25'");
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        /*
         * 设备点击事件，跳转设备页面
         */
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-cast yields null when the selection is cleared, including the clear below,
            // which raises this event again, so that pass is skipped.
            DeviceListItemModel devItem = e.SelectedItem as DeviceListItemModel;
            if (devItem != null)
            {
                // The cache is filled before navigating so that the target page can read the
                // current device from the CommonCache singleton; IsScan starts false and only case
                // 0 sets it true.
                CommonCache.GetInstance().DeviceId = devItem.Id;
                CommonCache.GetInstance().DeviceName = devItem.Name;
                CommonCache.GetInstance().DeviceCode = devItem.ComCode;
                CommonCache.GetInstance().VideoId = devItem.VideoId;
                CommonCache.GetInstance().Offline = !devItem.IsOnline;
                CommonCache.GetInstance().TypeId = devItem.TypeId;
                CommonCache.GetInstance().IsScan = false;
                JumpPageByDeviceType(devItem);
            }
            // Clearing the selection lets the same row be tapped again and still raise the event.
            lvwDevices.SelectedItem = null;
        }
        /// <summary>
        /// Fixed TypeIds push their page at once. Types 48, 49, 28, 19 and 57 first call
        /// GetDeviceAsync and choose by Protocol, Model or LinkUrl. A non-zero Status, a null
        /// result, an unmatched value or an unlisted TypeId all end on DevicePage.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            switch (device.TypeId)
            {
                case 0:
                    // Overrides the VideoId and IsScan already written in the tap handler, with
                    // IsScan set to true for this case only.
                    CommonCache.GetInstance().VideoId = device.VideoId;
                    CommonCache.GetInstance().IsScan = true;
                    // 无模板设备
                    await Navigation.PushAsync(new LinkDevicePage(m_current.Name, m_current.Path, device.Name, device.Id));
                    break;
                case 2:                    //气象记录
                    await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    break;
                case 18:
                    await Navigation.PushAsync(new DianDongTyperPage(device.Id));
                    break;
                case 21://双控电动机
                    await Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                    break;
                case 33:    //6号点设备
                    await Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    break;
                case 40://公厕
                    // PublicToiletPage receives the whole list item rather than just an Id and
                    // name.
                    CommonCache.GetInstance().IsScan = false;
                    await Navigation.PushAsync(new PublicToiletPage(device));
                    break;
                case 41://时控仪
                    await Navigation.PushAsync(new TestControlPage(device.Id));
                    break;
                case 48://48杀菌灯模板
                    // The flag stays false, and DevicePage is pushed, unless the call succeeds
                    // with Status 0 and the record's Protocol is exactly "Modbus".
                    bool bRet = false;
                    var result48 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (result48 != null && result48.Status == 0)
                    {
                        var deviceModbus = result48.Result;//获取这个device的属性，如果是杀菌灯就进入详情
                        if (deviceModbus != null && deviceModbus.Protocol == "Modbus")
                        {
                            bRet = true;
                            await Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id));
                        }
                    }
                    if (!bRet)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                case 49://电气火灾
                    // CQCB and CQCB1 each open their own page, built from the fetched record's
                    // name, code and Id rather than from the list item.
                    bool bRet49 = false;
                    var result49 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (result49 != null && result49.Status == 0)
                    {
                        var deviceModbus = result49.Result;//获取这个device的属性，如果是电气火灾就进入详情
                        if (deviceModbus != null)
                        {
                            if (deviceModbus.Protocol == "CQCB")
                            {
                                bRet49 = true;
                                await Navigation.PushAsync(new PlantConditionPage(deviceModbus.Name, deviceModbus.ComCode, deviceModbus.Id));
                            }
                            else if (deviceModbus.Protocol == "CQCB1")
                            {
                                bRet49 = true;
                                await Navigation.PushAsync(new PlantConditionPage1(deviceModbus.Name, deviceModbus.ComCode, deviceModbus.Id));
                            }
                        }
                    }
                    if (!bRet49)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                case 50://泵房控制仪
                    await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    break;
                case 28:    //水肥机设备
                    // A ComCode starting with "05" skips the lookup and returns straight away;
                    // other codes are sorted by protocol below.
                    if (device.ComCode.StartsWith("05"))
                    {
                        await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id));
                        return;
                    }
                    bool bRet28 = false;
                    var result28 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (result28 != null && result28.Status == 0)
                    {
                        var deviceMqtt = result28.Result;//获取这个device的属性，按协议进入详情
                        if (deviceMqtt != null)
                        {
                            if (deviceMqtt.Protocol == "OneNET_HB")
                            {
                                bRet28 = true;
                                await Navigation.PushAsync(new DantongdaoShuifeijiPage(deviceMqtt.Name, deviceMqtt.Id, deviceMqtt.LinkUrl));
                            }
                            else if (deviceMqtt.Protocol == "MQTT_CDZP")
                            {
                                bRet28 = true;
                                await Navigation.PushAsync(new MQTTDevicePage(deviceMqtt.Name, deviceMqtt.Id));
                            }
                        }
                    }
                    if (!bRet28)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                case 19://PLC设备，按型号进入详情
                    // Only the four exact model strings below count; the default branch leaves the
                    // flag false, which leads to DevicePage.
                    bool m_Run19 = false;
                    var result19 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (result19 != null && result19.Status == 0)
                    {
                        var deviceModbus = result19.Result;//获取这个device的属性，按型号进入详情
                        if (deviceModbus != null)
                        {
                            switch (deviceModbus.Model)
                            {
                                case "19汇邦PLC-Type1":
                                    m_Run19 = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng1Page(deviceModbus.Name, deviceModbus.Id, deviceModbus.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type2":
                                    m_Run19 = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng2Page(deviceModbus.Name, deviceModbus.Id, deviceModbus.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type3":
                                    m_Run19 = true;
                                    await Navigation.PushAsync(new ChuShuiGuanPage(deviceModbus.Name, deviceModbus.Id, deviceModbus.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type4":
                                    m_Run19 = true;
                                    await Navigation.PushAsync(new HBHengyaGongshuiPage(deviceModbus.Name, deviceModbus.Id, deviceModbus.LinkUrl));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    if (!m_Run19)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                case 57:
                    // Only a non-empty LinkUrl is needed here; it opens the same ChuShuiGuanPage
                    // that PLC Type3 uses.
                    bool bRet57 = false;
                    var result57 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (result57 != null && result57.Status == 0)
                    {
                        var deviceModbus = result57.Result;//获取这个device的属性
                        if (deviceModbus != null && !string.IsNullOrEmpty(deviceModbus.LinkUrl))
                        {
                            bRet57 = true;
                            await Navigation.PushAsync(new ChuShuiGuanPage(deviceModbus.Name, deviceModbus.Id, deviceModbus.LinkUrl));
                        }
                    }
                    if (!bRet57)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                default:
                    await Navigation.PushAsync(new DevicePage());
                    break;
            }
        }
        /*
         * 添加获取设备数据，列表初始化
         */
        public async Task DealwithData(string where)
        {
            // The list is cleared first, so a failed request shows an empty list rather than the
            // previous group's devices.
            m_devicesList.Clear();//设备列表
            try
            {
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync(where);
                // Status 0 means success; any other status shows the server's Msg as a short alert
                // and adds no rows.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (DeviceBrif item in result.Result)
                        {
                            // Time strings that parse are reformatted to yyyy-MM-dd HH:mm:ss;
                            // unparsable or missing ones become the fixed text 1975-01-01
                            // 00:00:00. IsOnline is the inverse of OffAlm.
                            DateTime temp;
                            m_devicesList.Add(new DeviceListItemModel
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                DeviceType = item.DeviceType,
                                LastDate = DateTime.TryParse(item.Time, out temp) ? temp.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !item.OffAlm,
                                VideoId = item.VideoId,
                                TypeId = item.TypeId,
                                DevImage = item.Image,
                                Power = item.Power,//电池电量
                                Signal = item.Signal//信号
                            });
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the request or the mapping gives one generic network alert;
                // rows added before the failure stay in the list.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Assigning the same List instance again would not count as a change, so setting null
            // first makes the list view rebuild its rows.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = m_devicesList;
        }
        //返回事件
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Together with the flag, the lock means PopAsync is called at most once even on
            // repeated taps; the pop is not awaited.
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
        /// The first hardware back press sets the flag and lets the base class pop the page; once
        /// either back path has set the flag, returning true marks the press as handled, so no
        /// second pop happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock(this)
            {
                if(!m_disposed)
                {
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
    }
}
