/*
 * Shows the devices of one device group or of one device type, lets the user move through the
 * group tree, opens a detail page that fits each device, and handles QR scans for adding devices.
 * On the first OnAppearing the page loads the root group tree from ApiClient and makes the root
 * current. It then fills the shared m_devicesList either by type id or by a group-path prefix
 * query, and both device list views bind to that one collection. The group picker overlay moves
 * m_current around the tree, and tapping a group reloads the list for that group. Selecting a
 * device first writes its identity into the CommonCache singleton, then JumpPageByDeviceType picks
 * the page to open from the device's TypeId.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Device.MeasuringPoint;
using IOTPlatform.Pages.Home.DataTypeTemplate;
using IOTPlatform.Pages.Home.DateTypeTemplate;
using IOTPlatform.Pages.Me;
using IOTPlatform.Pages.Me.TimingProgram;
using IOTPlatform.Utils;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage
    {
        /// <summary>
        /// Root of the group tree. InitalizeAsync builds it from the API result, or makes an empty
        /// DevGroup when the request fails or returns a non-zero status.
        /// </summary>
        private DataLogic.DevGroup m_root;
        /// <summary>
        /// Group currently selected in the picker. It is read by the list queries, the title label
        /// and the case-0 navigation, so it must be set before those run.
        /// </summary>
        private DataLogic.DevGroup m_current;
        /// <summary>
        /// Set by the first back tap so that later taps do not pop the page a second time. Nothing
        /// resets it.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Holds the trimmed text of the most recent scan. It is written before the length check,
        /// so it also keeps codes that are rejected.
        /// </summary>
        private string m_scanResult = string.Empty;
        /// <summary>
        /// Type id used in type mode. It is set only by the (TypeId, IsTypeDevice) constructor and
        /// stays 0 otherwise.
        /// </summary>
        private readonly int m_typeId;
        /// <summary>
        /// True selects type mode: the first load calls TypeDealwithData(int), and group queries
        /// gain a TypeId filter.
        /// </summary>
        private readonly bool m_isType;
        private int m_parentId;
        /// <summary>
        /// Load flag used as a boolean: 0 means OnAppearing still has to run InitalizeAsync, 1
        /// means loading is done or is not wanted.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Single collection shared by DealwithData and TypeDealwithData(int). It is rebound to
        /// whichever list view is showing and is copied by Search_Clicked.
        /// </summary>
        private readonly ObservableCollection<DeviceListItemModel> m_devicesList =
            new ObservableCollection<DeviceListItemModel>();

        /// <summary>
        ///     设备构造函数
        /// </summary>
        public DevicesPage()
        {
            InitializeComponent();
            // Black at 70% opacity, used as the dimming mask behind the group and type pickers.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);                      // 默认蒙板设置
            // Leaves the flag at 0 so the first OnAppearing loads the root group and the device
            // list.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        /// <summary>
        ///     按类型进行初始化
        /// </summary>
        /// <param name="TypeId"></param>
        public DevicesPage(int TypeId, bool IsTypeDevice)
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);                      // 默认蒙板设置
            m_typeId = TypeId;
            m_isType = IsTypeDevice;
            // Flag 0 means the first OnAppearing runs InitalizeAsync, which then replaces
            // m_current with the root group.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        /// <summary>
        ///     按分组进行初始化
        /// </summary>
        /// <param name="current"></param>
        public DevicesPage(DataLogic.DevGroup current)
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);                      // 默认蒙板设置
            m_current = current;
            // Flag 1 makes OnAppearing skip InitalizeAsync, so m_root stays null and the
            // all-groups tap does nothing until something sets it.
            Thread.VolatileWrite(ref m_dataLoad, 1);
        }

        /*******************************************************************/
        public async Task InitalizeAsync()
        {
            try
            {
                // 取得根设备组
                var result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // A status of 0 means success. Any other status still gives an empty tree, so
                // SetCurrentGroup below always gets a group.
                if (result.Status == 0)
                {
                    m_root = new DevGroup(result.Result);
                }
                else
                {
                    m_root = new DevGroup();
                }

                // Setting the current group first matters because RequestDataList does nothing
                // while m_current is null.
                SetCurrentGroup(m_root);
                await RequestDataList();
            }
            catch (Exception)
            {
                // On an exception SetCurrentGroup is not reached here, so m_current keeps its
                // earlier value.
                m_root = new DevGroup();
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // The busy indicator is hidden on both the success path and the failure path.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only the first appearance loads data. Coming back from a pushed detail page keeps
            // the list already shown.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await InitalizeAsync();
                // The flag is set only after the load has finished.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        ///     加载设备列表
        /// </summary>
        private async Task RequestDataList()
        {
            if (m_current != null)
            {
                // Type mode lists devices by type id and shows the type layout. Otherwise the list
                // is filtered by group path and the group layout is shown.
                if (m_isType)
                {
                    await TypeDealwithData(m_typeId);

                    StackDeviceType.IsVisible = true;
                    StackDevice.IsVisible = false;
                }
                else
                {
                    // Builds a prefix filter on the group path. Single quotes are doubled to
                    // escape the literal, and %25 is the percent-encoded % wildcard. For example,
                    // path A'B becomes grouppath like'A''B%25'.
                    await DealwithData("grouppath like'" + m_current.Path?.Replace("'", "''") + "%25'");
                    StackDeviceType.IsVisible = false;
                    StackDevice.IsVisible = true;
                }
            }
        }

        //查询
        private void Search_Clicked(object sender, EventArgs e)
        {
            // Passes a copy, so later clears and reloads of m_devicesList do not change what the
            // search page holds.
            var deviceList = new List<DeviceListItemModel>(m_devicesList);
            Navigation.PushAsync(new DeviceSearchPage(deviceList));
        }

        /// <summary>
        ///     根设备组点击事件处理
        /// </summary>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            // m_root is null when the page was built with a group and never initialised, so the
            // picker cannot open.
            if (m_root == null)
            {
                return;
            }
            ShowGroupList(true);
            SetCurrentGroup(m_root);

            // The picker lists the children of the root, and the back button is hidden because the
            // root is current.
            GroupListView.ItemsSource = m_current.Children;
        }

        /// <summary>
        ///     设备列表点击事件处理(线路视图)
        /// </summary>
        private void LvwLineDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, and this pattern
            // test skips that second call.
            if (e.SelectedItem is DeviceListItemModel deviceItem)
            {
                // 串联缓存
                CommonCache.GetInstance().DeviceId = deviceItem.Id;
                CommonCache.GetInstance().DeviceName = deviceItem.Name;
                CommonCache.GetInstance().DeviceCode = deviceItem.ComCode;
                CommonCache.GetInstance().VideoId = deviceItem.VideoId;
                CommonCache.GetInstance().Offline = !deviceItem.IsOnline;
                CommonCache.GetInstance().TypeId = deviceItem.TypeId;
                // IsScan is reset here, although JumpPageByDeviceType sets it back to true for
                // type 0 devices.
                CommonCache.GetInstance().IsScan = false;
                JumpPageByDeviceType(deviceItem);
                // Clearing the selection lets the same row be tapped again to open its page once
                // more.
                lvwDevicesType.SelectedItem = null;
            }
        }

        /// <summary>
        ///     设备列表点击事件处理
        /// </summary>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceListItemModel deviceItem)
            {
                // 串联缓存
                CommonCache.GetInstance().DeviceId = deviceItem.Id;
                CommonCache.GetInstance().DeviceName = deviceItem.Name;
                CommonCache.GetInstance().DeviceCode = deviceItem.ComCode;
                CommonCache.GetInstance().VideoId = deviceItem.VideoId;
                CommonCache.GetInstance().Offline = !deviceItem.IsOnline;
                CommonCache.GetInstance().TypeId = deviceItem.TypeId;
                CommonCache.GetInstance().IsScan = false;
                JumpPageByDeviceType(deviceItem);
            }
            // Runs for the null call too, which is harmless because the selection is already
            // cleared.
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        ///     根据设备类型跳转至对应设备页面
        /// </summary>
        /// <param name="device"></param>
        public async void JumpPageByDeviceType(DeviceListItemModel device)
        {
            // Routes by TypeId. Several cases fetch the full device record to choose a page by
            // Protocol or Model, and they fall back to the generic DevicePage when the fetch fails
            // or nothing matches.
            switch (device.TypeId)
            {
                //灯动
                case 0:
                    CommonCache.GetInstance().VideoId = device.VideoId;
                    CommonCache.GetInstance().IsScan = true;
                    // Needs m_current to be non-null, because the group name and path are passed
                    // to the linked-device page.
                    await Navigation.PushAsync(new LinkDevicePage(m_current.Name, m_current.Path, device.Name, device.Id));
                    break;
                //气象
                case 2:
                    await Navigation.PushAsync(new WeatherPointPage(device.Id, device.Name));
                    break;
                //电动
                case 18:
                    await Navigation.PushAsync(new DianDongTyperPage(device.Id));
                    break;
                //红外双控
                case 21:
                    await Navigation.PushAsync(new ShuangKongDDInfoPage(device.Id, device.Name, device.OffAlm));
                    break;
                //六参
                case 33:
                    await Navigation.PushAsync(new SixWarmHumidPointPage(device.Id, device.Name));
                    break;
                //公厕
                case 40:
                    CommonCache.GetInstance().IsScan = false;
                    await Navigation.PushAsync(new PublicToiletPage(device));
                    break;
                //测试设备
                case 41:
                    await Navigation.PushAsync(new TestControlPage(device.Id));
                    break;
                //杀虫灯
                case 48:
                    {
                        var isPush = false;
                        var v = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (v != null && v.Status == 0)
                        {
                            Iiot.Api.Models.Device hisDev = v.Result;
                            // Only the Modbus protocol gets the dedicated page. Any other
                            // protocol, or a failed lookup, opens DevicePage.
                            if (hisDev != null && hisDev.Protocol == "Modbus")
                            {
                                isPush = true;
                                await Navigation.PushAsync(new Home.DateTypeTemplate.KillLampPointPage(device.Name, device.Id));
                            }
                        }

                        if (!isPush)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                        break;
                    }
                //蔬菜大棚
                case 49:
                    {
                        var isPush = false;
                        var v = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (v != null && v.Status == 0)
                        {
                            Iiot.Api.Models.Device hisDev = v.Result;
                            if (hisDev != null)
                            {
                                switch (hisDev.Protocol)
                                {
                                    case "CQCB":
                                        isPush = true;
                                        await Navigation.PushAsync(new PlantConditionPage(hisDev.Name, hisDev.ComCode, hisDev.Id));
                                        break;
                                    case "CQCB1":
                                        isPush = true;
                                        await Navigation.PushAsync(new PlantConditionPage1(hisDev.Name, hisDev.ComCode, hisDev.Id));
                                        break;
                                }
                            }
                        }
                        if (!isPush)
                        {
                            await Navigation.PushAsync(new Device.DevicePage());
                        }
                        break;
                    }
                //本方控制器
                case 50:
                    {
                        await Navigation.PushAsync(new Home.BengFangKZPage(device.Name, device.Id));
                        break;
                    }
                //水肥机
                case 28:
                    {
                        // A ComCode starting with "05" opens the control page straight away, with
                        // no extra request. Other codes are routed by the fetched record's
                        // Protocol.
                        if (device.ComCode.StartsWith("05"))
                        {
                            await Navigation.PushAsync(new Device.ShuifeiJi.ShuifeiJiControlPage(device.Name, device.Id));
                        }
                        else
                        {
                            var isPush = false;
                            var v = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                            if (v != null && v.Status == 0)
                            {
                                Iiot.Api.Models.Device hisDev = v.Result;
                                if (hisDev != null)
                                {
                                    switch (hisDev.Protocol)
                                    {
                                        case "OneNET_HB":
                                            isPush = true;
                                            await Navigation.PushAsync(new DantongdaoShuifeijiPage(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                            break;
                                        case "MQTT_CDZP":
                                            isPush = true;
                                            await Navigation.PushAsync(new MQTTDevicePage(hisDev.Name, hisDev.Id));
                                            break;
                                    }
                                }
                            }

                            if (!isPush)
                            {
                                await Navigation.PushAsync(new Device.DevicePage());
                            }
                        }
                        break;
                    }
                //PLC设备
                case 19:
                    {
                        var isPush = false;
                        var v = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (v != null && v.Status == 0)
                        {
                            Iiot.Api.Models.Device hisDev = v.Result;
                            if (hisDev != null)
                            {
                                // PLC devices are routed by their Model string. Each known model
                                // opens its own page and receives the device's LinkUrl.
                                switch (hisDev.Model)
                                {
                                    case "19汇邦PLC-Type1":
                                        isPush = true;
                                        await Navigation.PushAsync(new SXWenShiDaPeng1Page(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type2":
                                        isPush = true;
                                        await Navigation.PushAsync(new SXWenShiDaPeng2Page(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type3":
                                        isPush = true;
                                        await Navigation.PushAsync(new ChuShuiGuanPage(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                        break;
                                    case "19汇邦PLC-Type4":
                                        isPush = true;
                                        await Navigation.PushAsync(new HBHengyaGongshuiPage(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                        break;
                                    case "439PLC-Type1":
                            isPush = true;
                            await Navigation.PushAsync(new PLC439Page(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                        break;
                                }
                            }
                        }
                        if (!isPush)
                            await Navigation.PushAsync(new Device.DevicePage());
                        break;
                    }
                //光控动水
                case 57:
                    {
                        var isPush = false;
                        var v = await ApiClient.GetInstance().GetDeviceAsync(device.Id);
                        if (v != null && v.Status == 0)
                        {
                            Iiot.Api.Models.Device hisDev = v.Result;
                            // A device without a LinkUrl falls through to the generic page.
                            if (hisDev != null && !string.IsNullOrEmpty(hisDev.LinkUrl))
                            {
                                await Navigation.PushAsync(new ChuShuiGuanPage(hisDev.Name, hisDev.Id, hisDev.LinkUrl));
                                // This break leaves the whole switch, so the fallback below is
                                // skipped even though isPush is still false.
                                break;
                            }
                        }
                        if (!isPush)
                            await Navigation.PushAsync(new Device.DevicePage());

                        break;
                    }
                default:                        // 设备详情界面
                    await Navigation.PushAsync(new DevicePage());
                    break;
            }
        }

        /// <summary>
        ///     点击设备图片，放大显示
        /// </summary>
        private void DeviceImage_Tapped(object sender, EventArgs e)
        {
            if (sender is zaldeVia.Views.RoundRectImage image)
            {
                if (image.BindingContext is DeviceListItemModel deviceItem)
                {
                    // An image path that ends in "/" is not opened in the image viewer.
                    if (!deviceItem.DevImage.EndsWith("/"))
                    {
                        Navigation.PushAsync(new DeviceImagePage(deviceItem.DevImage));
                    }
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(false);
        }

        private void ShowGroupList(bool bShow)
        {
            // The mask, the picker and its lines are always shown or hidden together.
            bgStack.IsVisible = bShow;               // 显示遮盖层
            groupStack.IsVisible = bShow;            // 显示选择组视图
            groupView.IsVisible = bShow;             // 显示组线条
        }

        /// <summary>
        ///     返回按钮
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // At the root, or with no current group, the back button does nothing. Moving up
            // changes only the picker and does not reload devices.
            if ((m_current != null) && !m_current.IsRoot)
            {
                SetCurrentGroup(m_current.Parent);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// 上级设备组
        /// </summary>
        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                // Reloads the device list for the group shown in the picker header and closes the
                // picker.
                await RequestSubWgOrPlc(m_current);
            }
        }

        /// <summary>
        /// 子设备组
        /// </summary>
        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout.BindingContext is DevGroup dev_group)
                {
                    // The tapped group becomes current before the query, so DealwithData shows its
                    // name in the title.
                    SetCurrentGroup(dev_group);
                    await RequestSubWgOrPlc(dev_group);
                }
            }
        }

        // 点击（上级设备组 || 子设备组）二选一
        private async Task RequestSubWgOrPlc(DevGroup group)
        {
            // Closes the picker first, then loads. In type mode the TypeId filter is added, for
            // example TypeId 33 with path A gives " TypeId=33 and grouppath like'A%25'".
            ShowGroupList(false);
            if (m_isType)
            {
                await DealwithData($" TypeId={m_typeId} and grouppath like'" + group.Path?.Replace("'", "''") + "%25'");
            }
            else
            {
                await DealwithData("grouppath like'" + group.Path?.Replace("'", "''") + "%25'");
            }
        }

        /// <summary>
        /// 向后按钮
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout.BindingContext is DevGroup deviceItem)
                {
                    // Moves deeper in the picker without closing it or loading any devices.
                    SwitchGroup(deviceItem);
                }
            }
        }

        /// <summary>
        /// 切换组
        /// </summary>
        /// <param name="group"></param>
        private void SwitchGroup(DevGroup group)
        {
            // Does the same as SetCurrentGroup, and also shows the new group's children in the
            // picker.
            m_current = group;
            lblParentGroup.Text = m_current.Name;
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
            GroupListView.ItemsSource = m_current.Children;
        }

        /// <summary>
        /// 处理设备数据
        /// </summary>
        public async Task DealwithData(string where)
        {
            // The list is cleared before the request, so a failed request leaves an empty list on
            // screen.
            m_devicesList.Clear();
            try
            {
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync(where);

                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        if (m_current != null)
                        {
                            lbl_GroupName.Text = m_current.Name;
                        }
                        // Each DeviceBrif becomes one row. A time that cannot be parsed is shown
                        // as "1975-01-01 00:00:00".
                        DeviceBrif[] deviceBrif = result.Result;
                        int offline = 0;
                        foreach (DeviceBrif device in deviceBrif)
                        {
                            DateTime lastTime;
                            m_devicesList.Add(new DeviceListItemModel
                            {
                                Id = device.Id,
                                ComCode = device.ComCode,
                                Name = device.Name,
                                DeviceType = device.DeviceType,
                                LastDate = DateTime.TryParse(device.Time, out lastTime) ? lastTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !device.OffAlm,
                                VideoId = device.VideoId,
                                TypeId = device.TypeId,
                                DevImage = string.IsNullOrEmpty(device.Image) ? string.Empty : device.Image,
                                Power = device.Power,
                                Signal = device.Signal,
                            });

                            // The counter counts devices whose OffAlm is false, which are the same
                            // ones marked IsOnline.
                            if (!device.OffAlm)
                            {
                                offline = offline + 1;
                            }
                        }

                        // Shows that count over the total. For example, 5 devices with 2 of them
                        // in OffAlm give 设备(3/5).
                        lblTitle.Text = $"设备({offline}/{deviceBrif.Length})";
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Setting the source to null first makes the ListView rebind the same collection
                // instance.
                lvwDevices.ItemsSource = null;
                lvwDevices.ItemsSource = m_devicesList;
                // The height is fixed at 80 per row so the list sizes to its content. For example,
                // 6 devices give a height of 480.
                lvwDevices.HeightRequest = m_devicesList.Count * 80;
            });
        }

        /// <summary>
        /// 处理按设备类型进行查询设备信息，显示处理数据
        /// </summary>
        public async Task TypeDealwithData(int TypeId)
        {
            m_devicesList.Clear();
            try
            {
                // Same row building as DealwithData, but it queries by type id and also copies
                // TempletId, Model, LinkUrl and Protocol. A non-zero status shows no alert.
                var result = await ApiClient.GetInstance().GetDeviceTypesAsync(TypeId);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        if (m_current != null)
                        {
                            lbl_GroupName.Text = m_current.Name;
                        }
                        Iiot.Api.Models.Device[] lDevice = result.Result;
                        int offline = 0;
                        foreach (Iiot.Api.Models.Device device in lDevice)
                        {
                            DateTime lastTime;
                            m_devicesList.Add(new DeviceListItemModel
                            {
                                Id = device.Id,
                                ComCode = device.ComCode,
                                Name = device.Name,
                                DeviceType = device.DeviceType,
                                LastDate = DateTime.TryParse(device.LastTime, out lastTime) ? lastTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !device.OffAlm,
                                TypeId = device.TypeId,
                                DevImage = string.IsNullOrEmpty(device.Image) ? string.Empty : device.Image,
                                TempletId = device.TempletId,
                                Model = device.Model,
                                LinkUrl = device.LinkUrl,
                                Protocol = device.Protocol,
                            });

                            if (!device.OffAlm)
                            {
                                offline = offline + 1;
                            }
                        }
                        // Same count-over-total title as DealwithData, counting devices whose
                        // OffAlm is false.
                        lblTitle.Text = $"设备({offline}/{lDevice.Length})";
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Binds to the type list view directly, with no main-thread dispatch and no height
            // set.
            lvwDevicesType.ItemsSource = null;
            lvwDevicesType.ItemsSource = m_devicesList;
        }

        /// <summary>
        /// The group must not be null, because its Name and IsRoot are read straight away. The back
        /// button is hidden at the root.
        /// </summary>
        public void SetCurrentGroup(DataLogic.DevGroup group)
        {
            m_current = group;
            lblParentGroup.Text = m_current.Name;
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        /***************************************************************/
        /******************  扫描添加设备事件处理  ***********************/
        /***************************************************************/
        /// <summary>
        ///     扫描设备二维码
        /// </summary>
        private async void Scan_Clicked(object sender, EventArgs e)
        {
            // Scanning starts only when BitUtils.CheckPerssion returns true.
            var person = await BitUtils.CheckPerssion();
            if (person)
            {
                var scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();

                // A null result means no code was read, so nothing happens.
                if (result != null)
                {
                    await Scan(result.Text);
                }
            }
        }

        /// <summary>
        ///     扫描添加设备
        /// </summary>
        /// <param name="Scane"></param>
        public async Task Scan(string Scane)
        {
            try
            {
                // Null input shows an alert. An exception thrown anywhere below is caught and
                // shown as a short alert.
                if (Scane != null)
                {
                    string Scane1 = Scane.Trim();
                    m_scanResult = Scane1;
                    // A valid code has exactly 13 characters: a 3-digit class, 8 hex characters,
                    // then a 2-character suffix.
                    int developLength = Scane1.Length;

                    /**************************************/
                    if (developLength != 13)
                    {
                        await DisplayAlert("该二维码有错误", "", "确定");
                        return;
                    }

                    // The first three characters must be digits. Otherwise Convert.ToInt32 throws
                    // and the catch shows the alert. For example, "0001a2b3c4dTZ" gives class 0.
                    int sbfl = Convert.ToInt32(Scane1.Substring(0, 3));
                    string sbbh = Scane1.Substring(3, 8).ToLower();

                    // Checks the 8 characters as four hex pairs, for example "1a", "2b", "3c",
                    // "4d".
                    for (int i = 0; i < sbbh.Length; i += 2)
                    {
                        if (BitUtils.IsIllegalHexadecimal(sbbh.Substring(i, 2)))
                        {
                            await DisplayAlert("该二维码有错误", "", "确定");
                            return;
                        }
                    }
                    // Inserts a dash after every pair. Each insert lengthens the string, which is
                    // why the step is 3: "1a2b3c4d" becomes "1a-2b-3c-4d" at i = 2, 5, 8.
                    for (int i = 2; i < sbbh.Length - 1; i += 3)
                    {
                        sbbh = sbbh.Insert(i, "-");
                    }
                    // The last two characters, positions 11 and 12.
                    string year = Scane1.Substring(11, 2);

                    /**************************************/
                    /********* 跳转灯动添加设备界面 *********/
                    /**************************************/
                    if (sbfl == 0)
                    {
                        // Only a class-0 code ending in "TZ" starts the scan request, with parent
                        // id 0. Other class-0 suffixes return silently.
                        if (year.Equals("TZ"))
                        {
                            m_parentId = 0;
                            await RequestScanDevice(m_parentId);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (sbfl == 2 || sbfl == 19  //19PLC控制器
                        || sbfl == 28 //5aa存储的水肥机
                        )
                    {
                        // Classes 2, 19 and 28 are refused with an alert.
                        await DisplayAlert("不能添加气象站、PLC、水肥机设备", "", "确定");
                    }
                    else
                    {
                        // Overload resolution picks the string TypeDealwithData, which opens the
                        // picker of type 0 devices in the current group. m_current must be set.
                        await TypeDealwithData("grouppath like'" + m_current.Path?.Replace("'", "''") + "%25'");
                    }
                }
                else
                {
                    await DisplayAlert("该二维码不能识别", "", "确定");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("该二维码不能识别");
            }

        }

        /// <summary>
        ///     查询分组下的灯动设备，显示设备选择列表
        /// </summary>
        /// <returns></returns>
        private async Task TypeDealwithData(string where)
        {
            // A fresh list, separate from m_devicesList, so the main device list is not touched.
            List<DeviceListItemModel> list = new List<DeviceListItemModel>();
            try
            {
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync(where);

                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        if (m_current != null)
                        {
                            lbl_GroupName.Text = m_current.Name;
                        }
                        foreach (Iiot.Api.Models.DeviceBrif device in result.Result)
                        {
                            // Only devices with TypeId 0 are offered in the picker.
                            if (device.TypeId == 0)
                            {
                                list.Add(new DeviceListItemModel
                                {
                                    Id = device.Id,
                                    Name = device.Name,
                                    ComCode = device.ComCode
                                });
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // 提示框
            try
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The overlay opens even after a failed request, and then shows an empty list.
                    UpdateDataTypeView(true);
                    type_listview.ItemsSource = null;
                    type_listview.ItemsSource = list;
                    // Each row is 50 high. For example, 4 devices give a height of 200.
                    type_listview.HeightRequest = list.Count * 50;
                });

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void UpdateDataTypeView(bool show)
        {
            // The mask and the type picker are switched together. The group picker is not changed.
            if (show)
            {
                bgStack.IsVisible = true;
                typeGroupStack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                typeGroupStack.IsVisible = false;
            }
        }


        /// <summary>
        /// 顶部返回按钮动作处理
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Only the first tap pops the page. The flag stays set, so later taps do nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
