/*
 * Loads the devices of one type group from the API the first time the page appears, turns each
 * record into a DeviceListItemModel, shows the count of online devices in the title and binds the
 * list. Selecting a row copies that device's fields into the CommonCache singleton and then pushes
 * a detail page chosen by TypeId. For some types the detail page is chosen from a second
 * GetDeviceAsync call, by Protocol or Model, and DevicePage is pushed when nothing matches. The
 * search button hands the same list instance to DeviceSearchPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Pages.Home.DataTypeTemplate;
using IOTPlatform.Model;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device.MeasuringPoint;
using IOTPlatform.Pages.Me.TimingProgram;
using IOTPlatform.Pages.Device.ShuifeiJi;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypeGroupingPage : ContentPage
    {
        /// <summary>
        /// Group id from the constructor; it is sent to GetDevicesGroupStatusAsync when the page
        /// first appears.
        /// </summary>
        readonly int m_typeId;
        /// <summary>
        /// Starts true and is cleared only after the first RequestDataList call has finished, so
        /// coming back from a pushed detail page fires OnAppearing again without reloading the
        /// list.
        /// </summary>
        private bool m_firstLoad;
        /// <summary>
        /// A single list instance that is cleared and refilled by each request; the same reference
        /// becomes the ListView source and is also passed to DeviceSearchPage.
        /// </summary>
        private List<DeviceListItemModel> m_deviceList = new List<DeviceListItemModel>();

        public DeviceTypeGroupingPage(int TypeId)
        {
            InitializeComponent();

            m_typeId = TypeId;
            m_firstLoad = true;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs inside OnAppearing, so the first request starts when the page is shown
            // and not when it is built.
            if(m_firstLoad)
            {
                await RequestDataList(m_typeId);
                m_firstLoad = false;
            }
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="group">类型</param>
        public async Task RequestDataList(int group)
        {
            // The list is cleared before the request, so a failed call or a non-zero Status leaves
            // an empty list rather than stale rows.
            m_deviceList.Clear();

            try
            {
                var result = await ApiClient.GetInstance().GetDevicesGroupStatusAsync(group);
                // Rows are built only when Status is 0 and Result is not null; any other response
                // falls through to binding the empty list.
                if (result.Status == 0 && result.Result != null)
                {
                    // Counts the devices whose OffAlm is false, which is the online count shown in
                    // the title.
                    int count = 0;
                    var devices = result.Result;

                    foreach (var item in devices)
                    {
                        DateTime dttime;

                        // Maps one API record to a row; LastDate and DevImage are normalised so
                        // the bound text is never null.
                        var model = new DeviceListItemModel()
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            DeviceType = item.DeviceType,
                            LastDate = DateTime.TryParse(item.Time, out dttime) ? dttime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            IsOnline = !item.OffAlm,
                            VideoId = item.VideoId,
                            TypeId = item.TypeId,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                            Power = item.Power,
                            Signal = item.Signal
                        };

                        m_deviceList.Add(model);

                        //设备在线状态，true表示不报警,false为报警
                        if (!item.OffAlm)
                        {
                            count++;
                        }
                        // The title is rewritten on every pass, and the last pass leaves the final
                        // figures. For example, 3 online devices out of 5 gives "设备(3/5)". If
                        // Result is empty, the loop never runs and the title keeps its previous
                        // text.
                        lblTitle.Text = $"设备({count}/{devices.Length})";
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the call or the mapping shows a short toast, and the rows
                // added before the failure stay in the list.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Setting the source to null first makes the ListView take the list again, even though
            // the same reference is assigned.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = m_deviceList;
            // Height is 50 units per row. For example, 12 devices give 600, and an empty list
            // collapses to 0.
            lvwDevices.HeightRequest = m_deviceList.Count * 50;
            // The busy indicator is hidden whether the request succeeded or failed.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {
            // The search page gets the current list as it stands; it is empty if the load has not
            // finished or has failed.
            this.Navigation.PushAsync(new DeviceSearchPage(m_deviceList));
        }

        /// <summary>
        /// 设备列表点击
        /// </summary>
        private void LvwDevices_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            // SelectedItem is null when the handler fires again after the reset at the end of this
            // method, and that call does nothing but reset it again.
            var model = e.SelectedItem as DeviceListItemModel;
            if (model != null)
            {
                // These values are written before navigation starts, so they describe the tapped
                // device; Offline is the inverse of IsOnline.
                CommonCache.GetInstance().DeviceId = model.Id;
                CommonCache.GetInstance().DeviceName = model.Name;
                CommonCache.GetInstance().DeviceCode = model.ComCode;
                CommonCache.GetInstance().VideoId = model.VideoId;
                CommonCache.GetInstance().Offline = !model.IsOnline;
                CommonCache.GetInstance().TypeId = model.TypeId;
                // IsScan is set to false on this path because the device was picked from the list.
                CommonCache.GetInstance().IsScan = false;

                //页面跳转
                JumpPageByDeviceType(model);
            }
            // Clearing the selection lets the same row be tapped again; the null selection this
            // raises is skipped by the guard above.
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// 根据设备类型跳转设备详情页面
        /// </summary>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            // TypeId picks the detail page. Cases 0, 2, 18, 21, 33, 40, 41 and 50 push a page at
            // once. Cases 48, 49, 28, 19 and 57 fetch the device detail first and fall back to
            // DevicePage when no branch matches.
            int TypeId = device.TypeId;
            switch (TypeId)
            {
                //活体传感器
                case 0:
                    {
                        await this.Navigation.PushAsync(new LinkDevicePage(device.Id, device.Name));
                        break;
                    }
                //气象监测点
                case 2:
                    {
                        await this.Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                        break;
                    }
                // 电动通风机控制设备
                case 18:
                    {
                        await this.Navigation.PushAsync(new DianDongTyperPage(device.Id));
                        break;
                    }
                //双控喷头
                case 21:
                    {
                        await this.Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                        break;
                    }
                //六段式监测点
                case 33:
                    {
                        await this.Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                        break;
                    }
                //公厕
                case 40:
                    {
                        // This is the only case that passes the whole row model instead of single
                        // fields.
                        await this.Navigation.PushAsync(new PublicToiletPage(device));
                        break;
                    }
                //我的ZY-LWQ0201控制器
                case 41:
                    {
                        await this.Navigation.PushAsync(new TestControlPage(device.Id));
                        break;
                    }
                //汇邦灭虫灯
                case 48:
                    {
                        // Records whether a specific page was pushed; it stays false if the fetch
                        // fails, Status is non-zero, Result is null or the value does not match.
                        bool bRet = false;
                        var resultDetail = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (resultDetail != null && resultDetail.Status == 0)
                        {
                            var deviceDetail = resultDetail.Result;
                            // Only the exact Protocol string "Modbus" leads to the lamp page; any
                            // other value, or a null detail, ends at DevicePage.
                            if (deviceDetail != null && deviceDetail.Protocol == "Modbus")
                            {
                                bRet = true;
                                await this.Navigation.PushAsync(new Pages.Home.DateTypeTemplate.KillLampPointPage(device.Name, device.Id));
                            }

                        }
                        //暂时跳转到设备界面
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                        }

                        break;
                    }
                //汇邦天气站
                case 49:
                    {
                        bool bRet = false;
                        var resultDetail = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (resultDetail != null && resultDetail.Status == 0)
                        {
                            var deviceDetail = resultDetail.Result;
                            if (deviceDetail != null)
                            {
                                // The match is an exact, case-sensitive string switch: "CQCB" and
                                // "CQCB1" open different pages, and anything else falls back.
                                switch (deviceDetail.Protocol)
                                {
                                    case "CQCB":
                                        {
                                            bRet = true;
                                            // The values for this page come from the fetched
                                            // detail, not from the list row.
                                            await this.Navigation.PushAsync(new Pages.Home.DateTypeTemplate.PlantConditionPage(deviceDetail.Name, deviceDetail.ComCode, deviceDetail.Id));
                                            break;
                                        }
                                    case "CQCB1":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new Pages.Home.DateTypeTemplate.PlantConditionPage1(deviceDetail.Name, deviceDetail.ComCode, deviceDetail.Id));
                                            break;

                                        }
                                    default:
                                        break;
                                }
                            }
                        }

                        //暂时跳转到设备界面
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                        }

                        break;
                    }
                //汇邦保放控制器
                case 50:
                    {
                        await this.Navigation.PushAsync(new Pages.Home.BengFangKZPage(device.Name, device.Id));
                        break;
                    }
                case 28:
                    {
                        // A ComCode that begins with "05" goes straight to the control page
                        // without fetching details. The return skips the fallback push below.
                        if (device.ComCode.StartsWith("05"))
                        {
                            await this.Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id));
                            return;
                        }

                        bool bRet = false;
                        var resultDetail = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (resultDetail != null && resultDetail.Status == 0)
                        {
                            var deviceDetail = resultDetail.Result;
                            if (deviceDetail != null)
                            {
                                switch (deviceDetail.Protocol)
                                {
                                    // Here the match is on Protocol, and only "OneNET_HB" and
                                    // "MQTT_CDZP" get their own pages.
                                    case "OneNET_HB":
                                        {
                                            bRet = true;
                                            // LinkUrl from the detail is passed on, so this page
                                            // receives whatever the server holds, even if it is
                                            // empty.
                                            await this.Navigation.PushAsync(new Pages.Home.DataTypeTemplate.DantongdaoShuifeijiPage(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                                            break;
                                        }
                                    case "MQTT_CDZP"://喷灌机
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new Pages.Home.DateTypeTemplate.MQTTDevicePage(deviceDetail.Name, deviceDetail.Id));
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                        }

                        //暂时跳转到设备界面
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                        }
                        break;
                    }
                case 19:
                    {
                        bool bRet = false;
                        var resultDetail = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (resultDetail != null && resultDetail.Status == 0)
                        {
                            var deviceDetail = resultDetail.Result;
                            if (deviceDetail != null)
                            {
                                // Type 19 is told apart by the Model string, not by Protocol; the
                                // four "19汇邦PLC-TypeN" values each map to one page.
                                switch (deviceDetail.Model)
                                {
                                    case "19汇邦PLC-Type1":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new SXWenShiDaPeng1Page(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type2":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new SXWenShiDaPeng2Page(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type3":
                                        {
                                            bRet = true;
                                            // Type3 uses the same ChuShuiGuanPage as case 57,
                                            // given the name, id and LinkUrl.
                                            await this.Navigation.PushAsync(new ChuShuiGuanPage(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                                            break;
                                        }
                                    case "19汇邦PLC-Type4":
                                        {
                                            bRet = true;
                                            await this.Navigation.PushAsync(new HBHengyaGongshuiPage(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                        }

                        //暂时跳转到设备界面
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                        }
                        break;
                    }
                //预制手动蝇蛆设备
                case 57:
                    {
                        bool bRet = false;
                        var resultDetail = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (resultDetail != null && resultDetail.Status == 0)
                        {
                            var deviceDetail = resultDetail.Result;
                            // The page is opened only when LinkUrl is non-empty; a missing link
                            // sends the user to DevicePage.
                            if (deviceDetail != null && !string.IsNullOrEmpty(deviceDetail.LinkUrl))
                            {
                                bRet = true;
                                //跳转到H5
                                await this.Navigation.PushAsync(new ChuShuiGuanPage(deviceDetail.Name, deviceDetail.Id, deviceDetail.LinkUrl));
                            }
                        }

                        //暂时跳转到设备界面
                        if (!bRet)
                        {
                            await this.Navigation.PushAsync(new DevicePage());
                        }
                        break;
                    }
                default:
                    {
                        // Any TypeId not listed above, such as 1 or 3, opens the generic
                        // DevicePage.
                        await this.Navigation.PushAsync(new DevicePage());
                        break;
                    }
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // PopAsync is started and not awaited, so the handler returns before the pop animation
            // ends.
            this.Navigation.PopAsync();
        }
    }
}
