/*
 * Lets the user search devices by name or code and open the detail page that fits each one. The
 * default constructor fills m_devices from the device status API, while the other constructor
 * reuses a list it is given. As the user types, Query filters that list into the ListView. Picking
 * a row stores the device's fields in CommonCache, then JumpPageByDeviceType picks a page by
 * TypeId, and for some types it first fetches the device details and checks Protocol or Model.
 */
using Iiot.Api;
using IOTPlatform.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceSearchPage : ContentPage
    {
        /// <summary>
        /// Lets the back button pop the page only once; once it is true, later taps do nothing, and
        /// nothing sets it back to false.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// The only list that Query searches; RequestDevices rebuilds it in place, and the second
        /// constructor swaps in the caller's list object itself.
        /// </summary>
        private List<DeviceListItemModel> m_devices = new List<DeviceListItemModel>();
        public DeviceSearchPage()
        {
            InitializeComponent();
            // RequestDevices is async void, so the constructor returns before any devices arrive;
            // the list empties right away and fills after the await, and the ListView only shows
            // the new items on the next text change.
            RequestDevices("1=1");
        }

        public DeviceSearchPage(List<DeviceListItemModel> list)
        {
            InitializeComponent();
            // No request is sent here; searching runs over exactly the entries the caller passed
            // in.
            m_devices = list;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the selection lets the user tap the same row again after coming back from a
            // detail page; focusing the entry gets the page ready for typing.
            lvwDevices.SelectedItem = null;
            entContent.Focus();
        }

        #region 按钮事件
        //返回事件
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock together with the flag keeps two quick taps from calling PopAsync twice.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        #endregion

        #region 网络请求

        /// <summary>
        /// 请求设备状态列表
        /// </summary>
        private async void RequestDevices(string condition)
        {
            // Runs before the first await, so a search made while the request is pending finds
            // nothing instead of old entries.
            m_devices.Clear();
            try
            {
                ArrayResult<Iiot.Api.Models.DeviceBrif> result = await ApiClient.GetInstance().GetDevicesStatusAsync(condition);
                // Success needs Status 0 and a non-null Result; a non-zero status, or Status 0
                // with a null Result, shows the server's Msg instead.
                if (result.Status == 0 && result.Result != null)
                {
                    var devices = result.Result;
                    // An empty array leaves the list empty and shows no message.
                    if (devices.Length != 0)
                    {
                        // Each record becomes a list item: an unparsable Time becomes 1975-01-01,
                        // so LastDate reads "1975-01-01 00:00:00"; IsOnline is the inverse of
                        // OffAlm; a null or empty Image becomes string.Empty, so later EndsWith
                        // calls on DevImage get a string.
                        foreach (var alarms in devices)
                        {
                            //最后连接时间转换
                            if (!DateTime.TryParse(alarms.Time, out DateTime time))
                                time = new DateTime(1975, 1, 1);

                            //设备列表项模型
                            DeviceListItemModel item = new DeviceListItemModel()
                            {
                                Id = alarms.Id,
                                ComCode = alarms.ComCode,
                                Name = alarms.Name,
                                TypeId = alarms.TypeId,
                                DeviceType = alarms.DeviceType,
                                LastDate = time.ToString("yyyy-MM-dd HH:mm:ss"),
                                IsOnline = !alarms.OffAlm,
                                VideoId = alarms.VideoId,
                                DevImage=string.IsNullOrEmpty(alarms.Image)?string.Empty:alarms.Image,
                            };
                            m_devices.Add(item);
                        }
                    }
                }
                else
                {
                    // The server's own message is shown as a short toast.
                    Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception ends up here, including a failed request and a null result whose
                // Status is read, and the user always gets the same network message.
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #endregion

        #region Enty输入事件
        private void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a truly empty box clears the list. Whitespace such as "  " trims to "", and
            // every string contains "", so all devices are shown.
            if (string.IsNullOrEmpty(entContent.Text))
                lvwDevices.ItemsSource = null;
            else
            {
                // ToList takes a snapshot, so the ListView does not change when m_devices later
                // changes, until the next keystroke.
                lvwDevices.ItemsSource = Query(entContent.Text.Trim()).ToList();
            }
        }
        #endregion


        #region 显示设备大图
        /// <summary>
        /// Works only when a RoundRectImage bound to a DeviceListItemModel raised the tap; any
        /// other sender or binding context is ignored.
        /// </summary>
        private void DeviceImage_Tapped(object sender, EventArgs e)
        {
            var image = sender as zaldeVia.Views.RoundRectImage;
            if(image!=null)
            {
                var device = image.BindingContext as DeviceListItemModel;
                // A DevImage that ends in "/" opens no page; any other value is passed to
                // DeviceImagePage as it is.
                if(device!=null&&!device.DevImage.EndsWith("/"))
                {
                    Navigation.PushAsync(new IOTPlatform.Pages.Device.DeviceImagePage(device.DevImage));
                }
            }
        }
        #endregion

        #region 列表事件

        /// <summary>
        /// Fired both by a real selection and by the reset at the end of this method.
        /// </summary>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as DeviceListItemModel;

            if (item != null)
            {
                // Copies the chosen device into the shared cache before navigating; Offline is
                // stored as the inverse of IsOnline.
                IOTPlatform.DataLogic.CommonCache.GetInstance().DeviceId = item.Id;
                IOTPlatform.DataLogic.CommonCache.GetInstance().DeviceName = item.Name;
                IOTPlatform.DataLogic.CommonCache.GetInstance().DeviceCode = item.ComCode;
                IOTPlatform.DataLogic.CommonCache.GetInstance().VideoId = item.VideoId;
                IOTPlatform.DataLogic.CommonCache.GetInstance().Offline = !item.IsOnline;
                IOTPlatform.DataLogic.CommonCache.GetInstance().TypeId = item.TypeId;
                //移动到设备详情页
                JumpPageByDeviceType(item);
            }
            // Setting the selection to null raises this handler again with a null SelectedItem,
            // which the null check skips, and lets the same row be picked again.
            lvwDevices.SelectedItem = null;
        }
        #endregion


        #region 根据设备类型,跳转到不同类型页面
        /// <summary>
        /// Chooses the destination from TypeId. Some types go straight to a page. Types 48, 49, 28,
        /// 19 and 57 first call GetDeviceAsync and look at Protocol, Model or LinkUrl, and fall
        /// back to DevicePage when the lookup fails or nothing matches.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            //判断设备类型
            switch (device.TypeId)
            {
                //设备类型显示设备链接页
                case 0:
                    await Navigation.PushAsync(new Device.LinkDevicePage(device.Id, device.Name));
                    break;
                case 2:
                    await Navigation.PushAsync(new Device.MeasuringPoint.WeatherPointPage(device.Id, device.Name));
                    break;
                //设备类型显示定向器界面
                case 18:
                    await Navigation.PushAsync(new Device.DianDongTyperPage(device.Id));
                    break;
                case 21:
                    await Navigation.PushAsync(new Device.ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                    break;
                //显示六要素详情界面
                case 33:
                    await Navigation.PushAsync(new Device.SixWarmHumidPointPage(device.Id, device.Name));
                    break;
                //显示公厕新风机详情界面
                case 40:
                    await Navigation.PushAsync(new Device.PublicToiletPage(device));
                    break;

                case 41:
                    await Navigation.PushAsync(new Me.TimingProgram.TestControlPage(device.Id));
                    break;
                // Type 48 opens KillLampPointPage only when the fetched Protocol is exactly
                // "Modbus"; a failed status, a null result or any other protocol leaves bRet false
                // and opens DevicePage.
                case 48:
                    {
                        bool bRet = false;
                        //获取设备属性
                        var devresult = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (devresult != null && devresult.Status == 0)
                        {
                            var dev = devresult.Result;
                            if (dev != null && dev.Protocol == "Modbus")
                            {
                                bRet = true;
                                await Navigation.PushAsync(new Home.DateTypeTemplate.KillLampPointPage(device.Name, device.Id));
                            }
                        }

                        if (bRet == false)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                    }
                    break;
                // The CQCB pages get Name, ComCode and Id from the fetched details, not from the
                // list item; a protocol other than the two listed falls back.
                case 49:
                    {
                        bool bRet = false;
                        //获取设备属性
                        var devresult = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (devresult != null && devresult.Status == 0)
                        {
                            var dev = devresult.Result;
                            if (dev != null)
                            {
                                switch (dev.Protocol)
                                {
                                    case "CQCB":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DateTypeTemplate.PlantConditionPage(dev.Name, dev.ComCode, dev.Id));
                                        break;
                                    case "CQCB1":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DateTypeTemplate.PlantConditionPage1(dev.Name, dev.ComCode, dev.Id));
                                        break;
                                }
                            }
                        }

                        if (bRet == false)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                    }
                    break;
                case 50:
                    {
                        await Navigation.PushAsync(new Home.BengFangKZPage(device.Name, device.Id));
                    }
                    break;
                case 28:
                    {
                        // Codes starting with "05" go straight to ShuifeiJiControlPage without a
                        // network call; this break leaves the outer switch, so the fallback below
                        // is skipped.
                        if (device.ComCode.StartsWith("05"))
                        {
                            await Navigation.PushAsync(new Device.ShuifeiJi.ShuifeiJiControlPage(device.Name, device.Id));
                            break;
                        }

                        // Any other code of type 28 picks its page from the fetched Protocol.
                        bool bRet = false;
                        //获取设备属性
                        var devresult = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (devresult != null && devresult.Status == 0)
                        {
                            var dev = devresult.Result;
                            if (dev != null)
                            {
                                switch (dev.Protocol)
                                {
                                    case "OneNET_HB":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DataTypeTemplate.DantongdaoShuifeijiPage(dev.Name, dev.Id, dev.LinkUrl));
                                        break;
                                    case "MQTT_CDZP":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DateTypeTemplate.MQTTDevicePage(dev.Name, dev.Id));
                                        break;
                                }
                            }
                        }

                        if (bRet == false)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                    }
                    break;
                // Type 19 picks by the fetched Model string, not by Protocol; each of the four
                // models maps to its own page, and Type3 opens the same ChuShuiGuanPage that type
                // 57 uses.
                case 19:
                    {
                        bool bRet = false;
                        //获取设备属性
                        var devresult = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (devresult != null && devresult.Status == 0)
                        {
                            var dev = devresult.Result;
                            if (dev != null)
                            {
                                switch (dev.Model)
                                {
                                    case "19汇邦PLC-Type1":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DataTypeTemplate.SXWenShiDaPeng1Page(dev.Name, dev.Id, dev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type2":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DataTypeTemplate.SXWenShiDaPeng2Page(dev.Name, dev.Id, dev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type3":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DataTypeTemplate.ChuShuiGuanPage(dev.Name, dev.Id, dev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type4":
                                        bRet = true;
                                        await Navigation.PushAsync(new Home.DataTypeTemplate.HBHengyaGongshuiPage(dev.Name, dev.Id, dev.LinkUrl));
                                        break;
                                }
                            }
                        }

                        if (bRet == false)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                    }
                    break;
                // Type 57 opens ChuShuiGuanPage when the fetched LinkUrl is non-empty.
                case 57:
                    {
                        bool bRet = false;
                        //获取设备属性
                        var devresult = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (devresult != null && devresult.Status == 0)
                        {
                            var dev = devresult.Result;
                            if (dev != null&&!string.IsNullOrEmpty(dev.LinkUrl))
                            {
                                await Navigation.PushAsync(new Home.DataTypeTemplate.ChuShuiGuanPage(dev.Name, dev.Id, dev.LinkUrl));
                                // This break leaves the switch, so bRet is never set here; the
                                // fallback below runs only when the lookup fails or LinkUrl is
                                // empty.
                                break;
                            }
                        }

                        if (bRet == false)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                    }
                    break;
                //设备类型显示设备服务界面
                default:
                    // Any TypeId not listed above, such as 1, opens the generic DevicePage.
                    await Navigation.PushAsync(new Device.DevicePage());
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Matches by case-sensitive substring on Name or ComCode, so "05" matches a ComCode such
        /// as "0512" but not "X5"; the query is deferred and reads m_devices only when enumerated,
        /// which the ToList call does.
        /// </summary>
        private IEnumerable<DeviceListItemModel> Query(string text)
        {
            var query = from item in m_devices
                        where item.Name.Contains(text) || item.ComCode.Contains(text)
                        select item;
            return query;
        }

    }
}
