/*
 * Lists the devices of one device type and sends a tapped device to a detail page chosen by its
 * type id, protocol or code. The constructor sets the title and stores the type id. OnAppearing
 * fetches the devices through ApiClient until one load succeeds, maps each one into a
 * DeviceListItemModel and binds the list to lvwPoints. Selecting a row copies that device's
 * identity into the shared CommonCache before JumpPageByDeviceType pushes the next page, so that
 * page can read it. The back button and the hardware back path share m_disposed under a lock, so
 * the "Analog" unsubscription runs only once.
 */
namespace IOTPlatform.Pages.Home
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Iiot.Api;
    using Iiot.Api.Models;

    using zaldeVia.Services;
    using IOTPlatform.Model;
    using IOTPlatform.Pages.Device.MeasuringPoint;
    using IOTPlatform.Pages.Home.DateTypeTemplate;
    using IOTPlatform.Pages.Home.DataTypeTemplate;
    using IOTPlatform.DataLogic;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherStationTypePage : ContentPage
    {
        /// <summary>
        /// Set once the page has unsubscribed from "Analog" and started leaving; it is read and
        /// written only under lock(this).
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a device list has been bound, then becomes 1; volatile access lets every
        /// later OnAppearing skip the request.
        /// </summary>
        private int m_dataLoad;

        public WeatherStationTypePage(string name, int typeId)
        {
            InitializeComponent();
            lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A failed or empty request leaves the flag at 0, so coming back to the page retries
            // the load.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
            }
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceTypesAsync(typeId);

                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    // A null Result stops here with the spinner already hidden and no rows bound,
                    // and m_dataLoad stays 0.
                    if (null == result.Result)
                    {
                        return;
                    }

                    var deviceList = result.Result;
                    List<DeviceListItemModel> datasourceList = new List<DeviceListItemModel>();
                    foreach (var device in deviceList)
                    {
                        DateTime dt;
                        // A LastTime that fails to parse becomes the fixed text "1975-01-01
                        // 00:00:00", a Power of 0 is shown as 2, and a null Image becomes an empty
                        // string; IsOnline is the inverse of OffAlm.
                        datasourceList.Add(new DeviceListItemModel()
                        {
                            Id = device.Id,
                            ComCode = device.ComCode,
                            Name = device.Name,
                            DeviceType = device.DeviceType,
                            LastDate = DateTime.TryParse(device.LastTime, out dt) ? dt.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            IsOnline = !device.OffAlm,
                            TypeId = device.TypeId,
                            Power = device.Power == 0 ? 2 : device.Power,
                            Signal = device.Signal,
                            DevImage = string.IsNullOrEmpty(device.Image) ? string.Empty : device.Image,
                            TempletId = device.TempletId,
                            Model = device.Model,
                            LinkUrl = device.LinkUrl,
                            Protocol = device.Protocol,
                        });
                    }

                    this.lvwPoints.ItemsSource = datasourceList;
                    // The list requests 90 units of height per row, so 4 devices request a height
                    // of 360.
                    this.lvwPoints.HeightRequest = (double)(datasourceList.Count * 90);
                    // The page is marked loaded only after the list is bound.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                // Any exception from the request or the mapping ends in a short alert, and the
                // flag stays 0.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Only the first back action unsubscribes and pops the page; later clicks do
                // nothing.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                // Returning true reports the back press as handled, so a second press after
                // teardown does not navigate again.
                if (m_disposed)
                {
                    return true;
                }

                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                m_disposed = true;
            }

            // The base call runs outside the lock and lets the default back handling proceed.
            return base.OnBackButtonPressed();
        }

        private async void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceListItemModel deviceListItemModel)
            {
                // CommonCache is written before navigation so the pushed page can read the
                // selected device's name, id, code, video id and offline state.
                CommonCache.GetInstance().DeviceName = deviceListItemModel.Name;
                CommonCache.GetInstance().DeviceId = deviceListItemModel.Id;
                CommonCache.GetInstance().DeviceCode = deviceListItemModel.ComCode;
                CommonCache.GetInstance().VideoId = deviceListItemModel.VideoId;
                CommonCache.GetInstance().Offline = !deviceListItemModel.IsOnline;
                await JumpPageByDeviceType(deviceListItemModel);
            }
            // Clearing the selection lets the same row be tapped again; the event this raises
            // carries a null item and fails the type test above.
            this.lvwPoints.SelectedItem = null;
        }

        public async Task JumpPageByDeviceType(DeviceListItemModel device)
        {
            int iTypeId = device.TypeId;
            // The type id picks the page, and several ids branch further on Protocol or ComCode;
            // any unmatched id gets DevicePage with the type id.
            switch (iTypeId)
            {
                //气象站
                case 2:
                    {
                        await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    }
                    break;
                //防盗报警 --
                case 41:
                    await Navigation.PushAsync(new Me.TimingProgram.TestControlPage(device.Id));
                    break;
                case 40:
                    await Navigation.PushAsync(new Pages.Device.PublicToiletPage(device));
                    break;
                //太阳能路灯控制
                case 50:
                    await Navigation.PushAsync(new BengFangKZPage(device.Name, device.Id));
                    break;
                case 48:
                    // Only the exact string "Modbus" opens KillLampPointPage; any other protocol
                    // opens DevicePage without a type id.
                    if (device.Protocol == "Modbus")
                    {
                        await Navigation.PushAsync(new KillLampPointPage(device.Name, device.Id));
                    }
                    else
                    {
                        await Navigation.PushAsync(new Pages.Device.DevicePage());
                    }
                    break;
                case 49:

                    // "CQCB" and "CQCB1" choose PlantConditionPage or PlantConditionPage1, which
                    // also take ComCode; any other protocol falls back to DevicePage().
                    switch (device.Protocol)
                    {
                        case "CQCB":
                            await Navigation.PushAsync(new PlantConditionPage(device.Name, device.ComCode, device.Id));
                            break;
                        case "CQCB1":
                            await Navigation.PushAsync(new PlantConditionPage1(device.Name, device.ComCode, device.Id));
                            break;
                        default:
                            await Navigation.PushAsync(new Pages.Device.DevicePage());
                            break;
                    }
                    break;
                //超声波水位计
                case 28:
                    //上水配套，使用水位计界面
                    if (device.ComCode.StartsWith("05"))
                    {
                        // A ComCode starting with "05" comes here whatever its protocol, and this
                        // break leaves the outer switch.
                        await Navigation.PushAsync(new Pages.Device.ShuifeiJi.ShuifeiJiControlPage(device.Name, device.Id));
                        break;
                    }
                    else
                    {
                        // Other codes branch on protocol, and only "OneNET_HB" passes LinkUrl on
                        // to its page.
                        switch (device.Protocol)
                        {
                            case "OneNET_HB":
                                await Navigation.PushAsync(new DantongdaoShuifeijiPage(device.Name, device.Id, device.LinkUrl));
                                break;
                            case "MQTT_CDZP":
                                await Navigation.PushAsync(new Home.DateTypeTemplate.MQTTDevicePage(device.Name, device.Id));
                                break;
                            default:
                                await Navigation.PushAsync(new Pages.Device.DevicePage(device.TypeId));
                                break;
                        }
                        break;
                    }
                //智慧井盖
                case 57:
                    var bRet = false;
                    // This branch fetches the device again by id and uses the fresh record's name,
                    // id and LinkUrl, not those of the list item.
                    var result = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                    {
                        if (null != result && result.Status == 0)
                        {
                            var device1 = result.Result;
                            {
                                if (null != device1 && !string.IsNullOrEmpty(device1.LinkUrl))
                                {
                                    await Navigation.PushAsync(new ChuShuiGuanPage(device1.Name, device1.Id, device1.LinkUrl));

                                    bRet = true;
                                }
                            }
                        }
                    }

                    // bRet stays false when the call returns null, a nonzero Status, no Result or
                    // an empty LinkUrl, so the generic DevicePage opens instead.
                    if (!bRet)
                    {
                        await Navigation.PushAsync(new Pages.Device.DevicePage());
                    }
                    break;
                default:
                    {
                        await Navigation.PushAsync(new Pages.Device.DevicePage(device.TypeId));
                    }
                    break;
            }
        }
    }
}
