/*
 * Lists the devices of one device type, keeps their values current from pushed messages, and opens
 * a page for a device when its row is tapped. On appearing, the page loads the device points for
 * its type and fills a dictionary keyed by device Id whose values also feed the list. Only after a
 * successful load does it subscribe to "Digital" messages from LoginPage. Each push is moved to
 * the main thread and updates the matching entry's value and time. The title-bar back button and
 * the hardware back button share a lock and a disposed flag, so the subscription is removed and
 * the page is closed only once. Selecting a row writes the device to CommonCache and picks a page
 * by type id, fetching device details first for some types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Model;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device;
using Iiot.Api.Models;
using IOTPlatform.Pages.Device.ShuifeiJi;
using IOTPlatform.Pages.Home.DataTypeTemplate;
using IOTPlatform.Pages.Device.MeasuringPoint;
using IOTPlatform.Pages.Me.TimingProgram;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLCDeviceTemplatePage : ContentPage
    {

        /// <summary>
        /// Set once the page has unsubscribed on back navigation. It is read and written under
        /// lock(this), so push callbacks that arrive afterwards change nothing.
        /// </summary>
        private bool m_disposed = false;

        private readonly int m_typeId;

        /// <summary>
        /// Holds one entry per device Id, and the list shows these same objects. The push handler
        /// changes Value and UpdateTime on entries found here.
        /// </summary>
        private readonly ConcurrentDictionary<int, TwoWayControlList> m_dictionary = new ConcurrentDictionary<int, TwoWayControlList>();

        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1, using VolatileRead and VolatileWrite.
        /// While it is 0, each appearance retries the load. Once it is 1, later appearances neither
        /// reload nor subscribe again.
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// The name becomes the page title and is later copied into each row's DeviceType. The
        /// typeId chooses which device points are requested.
        /// </summary>
        public PLCDeviceTemplatePage(string name, int typeId)
        {
            InitializeComponent();

            m_typeId = typeId;

            lblTitle.Text = name;
        }

        /// <summary>
        /// 页面出现时, 数据更新事件...
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);

                // The flag is checked again after the await because RequestDeviceTypeData catches
                // its own failures. A failed request or a non-zero status leaves the flag at 0, so
                // no subscription is added and the next appearance retries.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // Pushed models are matched by model.DeviceId against the dictionary keys. A push for
            // a device that is not in this list is dropped.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Updates to the bound list entries are made on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // This check uses the same lock as the back handlers. A push that was
                        // queued before unsubscribing therefore cannot change the page after it
                        // has closed.
                        if (m_disposed == false)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out TwoWayControlList item))
                                {
                                    item.Value = model.Value;

                                    item.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// The title-bar back button unsubscribes and pops the page once. A second tap finds
        /// m_disposed already set and does nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_disposed == false)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");

                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// If IbtnBack_Click already ran, this returns true, which consumes the press so no second
        /// pop happens. Otherwise it unsubscribes, marks the page, and lets the base class navigate
        /// back. The base call runs outside the lock.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_disposed == true)
                {
                    return true;
                }

                MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");

                m_disposed = true;
            }

            return base.OnBackButtonPressed();
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                // If this call throws, the catch shows the network alert and the busy indicator
                // keeps running, because the indicator is only hidden after the call returns.
                var result = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);

                indicator.IsRunning = false;

                indicator.IsVisible = false;

                // Success means status 0 with a non-null result. Any other status leaves the list
                // and the load flag unchanged and shows no alert.
                if (result.Status == 0 && result.Result != null)
                {
                    var received = result.Result;

                    m_dictionary.Clear();

                    TwoWayControlList viewModel = new TwoWayControlList();

                    int number = 0;

                    for (int i = 0; i < received.Length; ++i)
                    {
                        var item = received[i];

                        viewModel = new TwoWayControlList()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            DeviceType = lblTitle.Text,
                            Code = item.ComCode,
                            SignalType = item.DataType,
                            DevImage = string.IsNullOrEmpty(item.Image)?string.Empty:item.Image,
                            Value = item.Value,
                            OffAlm = item.OffAlm,
                            Unit = item.Unit,
                            PointId = item.PointId,
                            PointName = item.PointName,
                            UpdateTime = item.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId=item.VideoId,
                            Power=item.Power,
                            Signal=item.Signal
                        };

                        viewModel.Id2 = item.Id;

                        // number holds the last Id that differed from the one before it, so
                        // repeated consecutive Ids are skipped. For example, with Ids 5, 5, 7, 5:
                        // index 0 adds 5 with OrderNo 0, index 1 is skipped, and index 2 adds 7
                        // with OrderNo 2. Index 3 fails TryAdd because 5 is already present, so
                        // the first record is kept. Since number starts at 0, an item with Id 0 at
                        // index 0 is skipped.
                        if (number != item.Id)
                        {
                            viewModel.OrderNo = i;

                            number = item.Id;

                            m_dictionary.TryAdd(viewModel.Id, viewModel);
                        }
                    }

                    // Dictionary enumeration order is not defined, so rows are sorted by OrderNo.
                    // OrderNo is the received index of each device's first added record, so the
                    // list follows the received order.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item=>item.OrderNo).ToList();

                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            TwoWayControlList item = e.SelectedItem as TwoWayControlList;

            if (item != null)
            {
                // Stores the selected device's name, Id, code and video Id in CommonCache before
                // navigating.
                CommonCache.GetInstance().DeviceName = item.Name;

                CommonCache.GetInstance().DeviceId = item.Id;

                CommonCache.GetInstance().DeviceCode = item.Code;

                CommonCache.GetInstance().VideoId = item.VideoId;
                // IsOnline is the inverse of the row's OffAlm flag.
                JumpPageByDeviceType(new DeviceListItemModel()
                {
                    Id = item.Id,
                    Name = item.Name,
                    TypeId = item.DeviceTypeId,
                    ComCode = item.Code,
                    IsOnline = !item.OffAlm
                });
            }

            // Clearing the selection lets the same row be tapped again. Doing so raises
            // ItemSelected with a null item, which the null check above ignores.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Chooses a page by TypeId. Types 0, 2, 18, 21, 33, 40, 41 and 50 open a page directly.
        /// Types 48, 49, 28 and 19 first fetch the device and choose a page by its Protocol or
        /// Model. They fall back to DevicePage when the status is non-zero, the result is null, or
        /// nothing matches. Any other type id also opens DevicePage. The method is async void, so
        /// callers cannot await it.
        /// </summary>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            switch (device.TypeId)
            {
                #region//0-联网监控
                case 0:
                    {
                        await Navigation.PushAsync(new LinkDevicePage(device.Id, device.Name));
                    }
                    break;
                #endregion

                #region//2-综合气象监测
                case 2:
                    {
                        await Navigation.PushAsync(new WeatherPointPage(device.Id,device.Name));
                    }
                    break;
                #endregion

                #region//18-电动排气扇
                case 18:
                    {
                        await Navigation.PushAsync(new DianDongTyperPage(device.Id));
                    }
                    break;
                #endregion

                #region//21 -排烟机
                case 21:
                    {
                        await Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                    }
                    break;
                #endregion

                #region//33-环境温湿度监测（6路）
                case 33:
                    {
                        await Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    }
                    break;
                #endregion

                #region//40-公共厕所
                case 40:
                    {
                        await Navigation.PushAsync(new PublicToiletPage(device));
                    }
                    break;
                #endregion

                #region //41-通风控制设备
                case 41:
                    {
                        await Navigation.PushAsync(new TestControlPage(device.Id));
                    }
                    break;
                #endregion
                #region//48-Modbus杀菌灯
                // Only a Protocol of exactly "Modbus" opens KillLampPointPage.
                case 48:
                    bool ret48 = false;
                    var device48 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (device48 != null && device48.Status == 0)
                    {
                        var de = device48.Result;
                        if (de != null)
                        {
                            if (de.Protocol == "Modbus")
                            {
                                ret48 = true;
                                await Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id));
                            }
                        }
                    }
                    // ret48 is still false when no page was pushed above, so the generic page is
                    // used instead.
                    if (!ret48)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                #endregion
                #region//49-作物
                case 49:
                    bool ret49 = false;
                    var device49 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (device49 != null && device49.Status == 0)
                    {
                        var de = device49.Result;
                        if (de != null)
                        {
                            // Two protocols map to two variants of the plant condition page, and
                            // each receives the fetched name, code and Id.
                            switch (de.Protocol)
                            {
                                case "CQCB":
                                    ret49 = true;
                                    await Navigation.PushAsync(new PlantConditionPage(de.Name, de.ComCode, de.Id));
                                    break;
                                case "CQCB1":
                                    ret49 = true;
                                    await Navigation.PushAsync(new PlantConditionPage1(de.Name, de.ComCode, de.Id));
                                    break;
                            }
                        }
                    }
                    if (!ret49)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                #endregion
                #region//50-棚房
                case 50:
                    {
                        await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    }
                    break;
                #endregion
                #region//28-水肥机
                // A ComCode starting with "05" opens ShuifeiJiControlPage without fetching the
                // device. The return skips the fallback below.
                case 28: 
                    if(device.ComCode.StartsWith("05"))
                    {
                        await Navigation.PushAsync(new ShuifeiJiControlPage(device.Name, device.Id));
                        return;
                    }
                    bool ret28 = false;
                    var device28 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (device28 != null && device28.Status == 0)
                    {
                        var de = device28.Result;
                        if (de != null)
                        {
                            // OneNET_HB passes the device's LinkUrl to its page. Any other
                            // protocol falls through to DevicePage.
                            switch (de.Protocol)
                            {
                                case "OneNET_HB":
                                    ret28 = true;
                                    await Navigation.PushAsync(new DantongdaoShuifeijiPage(de.Name, de.Id, de.LinkUrl));
                                    break;
                                case "MQTT_CDZP":
                                    ret28 = true;
                                    await Navigation.PushAsync(new MQTTDevicePage(de.Name, de.Id));
                                    break;
                            }
                        }
                    }
                    if (!ret28)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                #endregion
                #region//19-PLC设备
                case 19:
                    bool ret19 = false;
                    var device19 = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    if (device19 != null && device19.Status == 0)
                    {
                        var de = device19.Result;
                        if (de != null)
                        {
                            // For this type the page is chosen by the Model string, not by
                            // Protocol. Each of the four model names opens its own page, and each
                            // page receives LinkUrl.
                            switch (de.Model)
                            {
                                case "19汇邦PLC-Type1":
                                    ret19 = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng1Page(de.Name, de.Id, de.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type2":
                                    ret19 = true;
                                    await Navigation.PushAsync(new SXWenShiDaPeng2Page(de.Name, de.Id, de.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type3":
                                    ret19 = true;
                                    await Navigation.PushAsync(new ChuShuiGuanPage(de.Name, de.Id, de.LinkUrl));
                                    break;
                                case "19汇邦PLC-Type4":
                                    ret19 = true;
                                    await Navigation.PushAsync(new HBHengyaGongshuiPage(de.Name, de.Id, de.LinkUrl));
                                    break;
                            }
                        }
                    }
                    if (!ret19)
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
                #endregion
                // Type ids with no case above open the generic device page.
                default:
                    {
                        await Navigation.PushAsync(new DevicePage());
                    }
                    break;
            }
        }
    }
}
