/*
 * Shows the lands of the selected device group as polygons on a map and its devices as markers,
 * and lets the user move through groups, pick a land, filter device categories and open device
 * pages. When the page appears and needs a refresh, it loads the group tree and draws the lands
 * first. It then loads the device-type groups, which sort device TypeIds into five category lists.
 * After that it loads the current group's devices, splits them by those lists into m_allDevices
 * and draws the visible categories; cameras come from a separate video query. Lands are flattened
 * into m_listLandData in the same order as the polygons sent to the map, so a polygon index from a
 * click or a pushed status update maps straight back to a land. m_current is the selected group
 * that the requests, the search page and the group picker all read and change.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using IOTPlatform.Api.Models;
using IOTPlatform.Views;
using IOTPlatform.DataLogic;
using System.Collections.Concurrent;
using IOTPlatform.Pages.Device;
using System.Linq;
using IOTPlatform.Pages.Map;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Services;
using static IOTPlatform.Pages.Device.MapLandSearchPage;
using Iiot.Api.Models;
using IOTPlatform.Model;
using System.Threading;
using System.IO;
using System.Reflection;
using Plugin.SimpleAudioPlayer;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        #region Constructor

        /// <summary>
        /// Registers the map click and marker handlers and seeds the category popup. It sets
        /// NeedFreshMap so the first OnAppearing does a full load.
        /// </summary>
        public MapPage()
        {
            InitializeComponent();
            // The popup's item template is built in code rather than taken from the XAML.
            dev_pop_devtype.ItemTemplate = CreateDevTypeItemTemplate();

            DeviceSetting.GetInstance().NeedFreshMap = true;
            // A black backdrop at 70% alpha for the overlay views.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            main_mapView.MapDoubleClicked += MapView_MapDoubleClicked;
            main_mapView.MapSingleClicked += MapView_MapSingleClicked;
            main_mapView.MarkerClicked += MapView_MarkerClicked;

            // The six category keys 0 to 5 match the MapType constants below. Only category 0
            // starts visible, so only its markers are drawn on the first load. DevCount is filled
            // in later, once devices are fetched.
            m_DeviceImageInfoDict.TryAdd(0, new NameImageModel { Id = 0, Name = "阀门", Image = "icon_dcf.png", DevCount = 0, bShow = true });//阀门
            m_DeviceImageInfoDict.TryAdd(2, new NameImageModel { Id = 2, Name = "气象站", Image = "icon_qxz.png", DevCount = 0, bShow = false });
            m_DeviceImageInfoDict.TryAdd(1, new NameImageModel { Id = 1, Name = "传感器", Image = "icon_cgq.png", DevCount = 0, bShow = false });//传感器
            m_DeviceImageInfoDict.TryAdd(3, new NameImageModel { Id = 3, Name = "水肥机", Image = "icon_sfj.png", DevCount = 0, bShow = false });//水肥机
            m_DeviceImageInfoDict.TryAdd(4, new NameImageModel { Id = 4, Name = "摄像头", Image = "icon_sxt.png", DevCount = 0, bShow = false });//摄像头
            m_DeviceImageInfoDict.TryAdd(5, new NameImageModel { Id = 5, Name = "首部", Image = "icon_sb.png", DevCount = 0, bShow = false });//首部
        }
        #endregion Constructor

        #region ContentPage

        /// <summary>
        /// A full reload runs only when NeedFreshMap or IsDataReUpdate is set; otherwise the page
        /// keeps what it already shows. The steps run in a fixed order. InitializeAsync sets m_root
        /// and m_current, which RequestTypeListData reads. GetDeviceType fills the TypeId lists
        /// that RequestTypeListData uses to sort devices, so reversing the two leaves every
        /// category empty.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (DeviceSetting.GetInstance().NeedFreshMap || IsDataReUpdate)
            {
                //初始化地图
                main_mapView.MainMapLayout(true);

                // InitializeAsync starts LandsMap without awaiting it, so the land polygons may
                // still be loading when the device requests below begin.
                await InitializeAsync();
                if (m_items != null)
                {
                    // Plots m_items only when it is non-null.
                    main_mapView.Chart(m_items);
                }

                await GetDeviceType();
                await RequestTypeListData();
                // Each full reload runs this again, adding another subscription for the "Land"
                // message.
                AddNotify();
                // Both flags are cleared only after every step has run, so the next appearance
                // skips the reload until something sets one of them again.
                DeviceSetting.GetInstance().NeedFreshMap = false;
                IsDataReUpdate = false;
            }
            // Clearing m_disposed lets the pushed land updates in AddNotify act again while the
            // page is visible.
            m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Closes the category popup so it is not left open when the user comes back.
            ShowDeviceTypeView(false);

            // Setting m_disposed makes the "Land" message handler ignore updates while the page is
            // hidden.
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// Set from outside to force a full reload on the next OnAppearing, the same way
        /// NeedFreshMap does.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        #endregion ContentPage

        #region Event Methods

        /// <summary>
        /// Listens for MessagePushLand messages sent by LoginPage under the "Land" key. Each one
        /// updates the water status of the matching land and recolours its polygon.
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushLand >(this, "Land", (sender, model) =>
            {
                // The map and alerts are UI objects, so the handler moves onto the main thread
                // first.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if(m_disposed)
                            return;
                        try
                        {
                            // index counts the position in m_listLandData. Because that list is
                            // filled in the same order as the polygons passed to LandChart, the
                            // index is also the polygon index. For example, a match on the third
                            // land recolours polygon 2.
                            int index = 0;
                            foreach (var item in m_listLandData)
                            {
                                if(model.Id == item.Id)
                                {
                                    item.WaterStatus = model.WaterStatus;
                                    main_mapView.OnChangedPolygonColor(index, model.WaterStatus);
                                    // Only status 1 plays the alert sound. Statuses 0, 2 and 3,
                                    // and any other value, only recolour the polygon.
                                    switch (model.WaterStatus)
                                    {
                                        case 0:
                                        case 2:
                                        case 3:
                                            break;
                                        case 1:
                                            PlayVidio();
                                            break;
                                    }
                                    // Stops at the first land with a matching Id.
                                    break;
                                }

                                index++;
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }
        /// <summary>
        /// Shares the plugin's current player for every alert, so a new alert stops one that is
        /// still playing.
        /// </summary>
        ISimpleAudioPlayer m_autoPlayer = CrossSimpleAudioPlayer.Current;
        /// <summary>
        /// Plays the embedded alert sound and stops it after about three seconds. It restarts from
        /// the beginning if a previous alert is still playing.
        /// </summary>
        private void PlayVidio()
        {
            try
            {
                double second = 3;

                if (m_autoPlayer.IsPlaying)
                {
                    m_autoPlayer.Stop();
                }
                m_autoPlayer.Load(GetStreamFromFile("Audio.13978.wav"));
                m_autoPlayer.Play();
                // reTime is the start time. The timer checks how much of the 3-second window is
                // left before stopping.
                DateTime reTime = DateTime.Now;
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(second), () =>
                {
                    // At the first tick, about 3 seconds have passed, so the time left is near 0.
                    // That is at most 1, so the player stops and returning false ends the timer.
                    // If a tick came with more than 1 second still left, returning true would wait
                    // another 3 seconds.
                    if ((reTime.AddSeconds(second) - DateTime.Now).TotalSeconds <= 1)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_autoPlayer.Stop();
                        });
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Looks up an embedded resource in the assembly that holds App. The name is the filename
        /// prefixed with "IOTPlatform.". GetManifestResourceStream returns null when no resource
        /// has that name.
        /// </summary>
        public Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            return assembly.GetManifestResourceStream("IOTPlatform." + filename);
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            // Hands the search page the live land list, the selected group and this page, so the
            // search page can act back on the map.
            Navigation.PushAsync(new MapLandSearchPage(m_listLandData, m_current, this));
        }

        private void AddLands_Clicked(object sender, EventArgs e)
        {
            ShowDeviceTypeView(true);
            // Lists the categories sorted by Id, with the visibility and counts that
            // RequestTypeListData and the taps have left on the models.
            dev_pop_devtype.ItemsSource = m_DeviceImageInfoDict.Values.OrderBy(item => item.Id).ToList();
        }

        /// <summary>
        /// Toggles one category's markers on or off, then closes the popup. The tapped Grid's
        /// BindingContext carries the NameImageModel of that category.
        /// </summary>
        private void DevType_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var image = sender as Grid;
            if (image != null)
            {
                NameImageModel _DeviceNameImageInfo = image.BindingContext as NameImageModel;
                if (_DeviceNameImageInfo != null)
                {
                    _DeviceNameImageInfo.bShow = !_DeviceNameImageInfo.bShow;
                    // outdevices is null if the category has not been loaded into m_allDevices
                    // yet.
                    m_allDevices.TryGetValue(_DeviceNameImageInfo.Id, out List<MapItem> outdevices);

                    // Only shows the markers when the list exists; hiding passes outdevices even
                    // when it is null.
                    if (_DeviceNameImageInfo.bShow)
                    {
                        if(outdevices != null)
                        {
                            main_mapView.MapDeviceUpdate(outdevices);
                        }
                    }
                    else
                    {
                        main_mapView.MapRemoveDeviceUpdate(outdevices);
                    }
                }

                // The popup closes whenever the sender is a Grid, even if no model was bound to
                // it.
                ShowDeviceTypeView(false);
            }
        }

        /// <summary>
        /// 挂载土地
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddLand_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddLandPage(this));
        }

        /// <summary>
        /// Rebuilds m_allDevices for the selected group and updates the counts, then draws the
        /// visible categories. It then loads cameras from the video list.
        /// </summary>
        private async Task RequestTypeListData()
        {
            try
            {
                // Clearing first means every category entry below is new, so TryAdd stores each
                // list and never finds an old one.
                m_allDevices.Clear();
                var devicesKZL = new List<MapItem>();
                var devicesCJL = new List<MapItem>();
                var devicesQXZ = new List<MapItem>();
                var devicesSFJ = new List<MapItem>();
                var devicesSHB = new List<MapItem>();

                var result = await ApiClient.GetInstance().GetDeviceGroupDevicesAsync(m_current.Id);
                if (result.Status == 0 && result.Result != null)
                {
                    // Each device lands in the first category whose TypeId list contains its type,
                    // checked in this order: valve, sensor, weather station, fertigation, head. A
                    // type in none of the lists is skipped. The Count > 0 checks only skip empty
                    // lists; Contains on an empty list would also be false.
                    foreach (Iiot.Api.Models.Device item in result.Result)
                    {
                        if (m_kzlTypeList.Count > 0 && m_kzlTypeList.Contains(item.TypeId))
                        {
                            devicesKZL.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_cjlTypeList.Count > 0 && m_cjlTypeList.Contains(item.TypeId))
                        {
                            devicesCJL.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_qxzTypeList.Count > 0 && m_qxzTypeList.Contains(item.TypeId))
                        {
                            devicesQXZ.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_sfjTypeList.Count > 0 && m_sfjTypeList.Contains(item.TypeId))
                        {
                            devicesSFJ.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_sbTypeList.Count > 0 && m_sbTypeList.Contains(item.TypeId))
                        {
                            devicesSHB.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                    }

                    // The category models are looked up by the fixed keys set in the constructor.
                    // Each category stores its list, sets DevCount and draws only if bShow is on.
                    m_DeviceImageInfoDict.TryGetValue(0, out NameImageModel m_devicetypekzl);
                    if (m_devicetypekzl != null)
                    {
                        m_allDevices.TryAdd(m_devicetypekzl.Id, devicesKZL);
                        m_devicetypekzl.DevCount = devicesKZL.Count;
                        if (m_devicetypekzl.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesKZL);
                        }
                    }
                    m_DeviceImageInfoDict.TryGetValue(1, out NameImageModel m_devicetypecjl);
                    if (m_devicetypecjl != null)
                    {
                        m_allDevices.TryAdd(m_devicetypecjl.Id, devicesCJL);
                        m_devicetypecjl.DevCount = devicesCJL.Count;
                        if (m_devicetypecjl.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesCJL);
                        }
                    }

                    m_DeviceImageInfoDict.TryGetValue(2, out NameImageModel m_devicetypeqxz);
                    if (m_devicetypeqxz != null)
                    {
                        m_allDevices.TryAdd(m_devicetypeqxz.Id, devicesQXZ);
                        m_devicetypeqxz.DevCount = devicesQXZ.Count;
                        if (m_devicetypeqxz.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesQXZ);
                        }
                    }

                    m_DeviceImageInfoDict.TryGetValue(3, out NameImageModel m_devicetypesfj);
                    if (m_devicetypesfj != null)
                    {
                        m_allDevices.TryAdd(m_devicetypesfj.Id, devicesSFJ);
                        m_devicetypesfj.DevCount = devicesSFJ.Count;
                        if (m_devicetypesfj.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesSFJ);
                        }
                    }

                    // Key 4 is skipped here because cameras are not part of the device list.
                    m_DeviceImageInfoDict.TryGetValue(5, out NameImageModel m_devicetypeshb);
                    if (m_devicetypeshb != null)
                    {
                        m_allDevices.TryAdd(m_devicetypeshb.Id, devicesSHB);
                        m_devicetypeshb.DevCount = devicesSHB.Count;
                        if (m_devicetypeshb.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesSHB);
                        }
                    }
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // This step runs even if the device request failed. It needs m_current because the
            // camera query filters by the group's Path.
            m_DeviceImageInfoDict.TryGetValue(4, out NameImageModel m_devicetypeshpt);
            if (m_devicetypeshpt != null && m_current != null)
            {
                // Single quotes in the path are doubled before it goes inside the quoted filter,
                // so a quote cannot end the string early. For example, a path of a'b becomes
                // GroupPath = 'a''b'.
                await DealwithVideoData(m_devicetypeshpt, "GroupPath = '" + m_current.Path?.Replace("'", "''") + "'");
            }
        }

        /// <summary>
        /// Opens the detail page for the land bound to the tapped StackLayout.
        /// </summary>
        private void lblInfo_Tapped(object sender, EventArgs e)
        {
            var image = sender as StackLayout;
            if (image != null)
            {
                Api.Models.Land m_land = image.BindingContext as Api.Models.Land;
                if (m_land != null)
                {
                    Navigation.PushAsync(new LandsInfoPage(m_land, this));
                }
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        private async Task InitializeAsync()
        {
            // A non-zero status or an exception leaves m_root as an empty DevGroup. In that case
            // m_current is not changed and no lands are drawn.
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                if (result.Status == 0)
                {
                    m_root = new DevGroup(result.Result);
                    // Selects the root first, so the lands drawn next cover the whole tree.
                    SetCurrentGroup(m_root);

                    // Indexes the root's children and grandchildren by Id. UpdateSelectLandView
                    // uses this to find a land's group, so lands in deeper groups cannot change
                    // the selected group.
                    foreach (var m_Wym_Level1 in m_root.Children)
                    {
                        m_allLandDictInfo.TryAdd(m_Wym_Level1.Id, m_Wym_Level1);

                        foreach (var m_Wym_Level2 in m_Wym_Level1.Children)
                        {
                            m_allLandDictInfo.TryAdd(m_Wym_Level2.Id, m_Wym_Level2);
                        }
                    }
                    if (m_current != null)
                    {
                        LandsMap(m_current, false);
                    }
                }
                else
                {
                    m_root = new DevGroup();
                }
            }
            catch (Exception)
            {
                m_root = new DevGroup();
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Fetches the lands for a group and groups them by GroupId. On failure it still returns
        /// the dictionary, possibly empty or partly filled, so callers always get a non-null
        /// result.
        /// </summary>
        private async Task<ConcurrentDictionary<int, List<Api.Models.Land>>> InitLandsMapAsync(DevGroup group)
        {
            var m_AllLandDict = new ConcurrentDictionary<int, List<Api.Models.Land>>();
            try
            {
                var result = await ApiClient.GetInstance().GetlandInfoAsync(group.Id);
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (Api.Models.Land land in result.Result)
                    {
                        // Lands with GroupId 1 are dropped before grouping.
                        if (land.GroupId == 1) /////该处有时会获取到测试组的土地
                        {
                            continue;
                        }
                        // Adds the land to the existing list for its group, or starts a new list
                        // with this land as its first entry.
                        m_AllLandDict.TryGetValue(land.GroupId, out List<Api.Models.Land> m_LandList);
                        if (m_LandList != null)
                        {
                            m_LandList.Add(land);
                        }
                        else
                        {
                            m_AllLandDict.TryAdd(land.GroupId, new List<Api.Models.Land> { land });
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号或网络异常");
            }
            return m_AllLandDict;
        }

        /// <summary>
        /// 显示地图土地
        /// </summary>
        /// <param name="group"></param>
        private async void LandsMap(DevGroup group, bool bDetail)
        {
            try
            {
                if (m_current != null)
                {
                    lbl_GroupName.Text = m_current.Name;
                }
                // Replaces the land dictionary with a fresh fetch for this group.
                m_allLandDict = await InitLandsMapAsync(group);

                List<DevGroup> list = new List<DevGroup>
                {
                    group
                };
                foreach(var item in group.Children)
                {
                    list.Add(item);
                    if (bDetail)
                    {
                        foreach(var itemm in item.Children)
                        {
                            list.Add(itemm);
                        }
                    }
                }
                var positonlist = new List<List<MapItem>>();

                // m_listLandData is rebuilt in the same order as positonlist, which keeps land
                // index and polygon index equal.
                m_listLandData.Clear();
                string[] currentDeviceGroups; //登陆界面当前组ID
                // Depth is measured from the group itself when it is the root, otherwise from its
                // parent. So the selected group is level 0 at the root, and level 1 below it.
                if (group.Parent == null)
                {
                    currentDeviceGroups = group.Path.Split(',');
                }
                else
                {
                    currentDeviceGroups = group.Parent.Path.Split(',');
                }

                foreach (var item in list)
                {
                    m_allLandDict.TryGetValue(item.Id, out List<Api.Models.Land> outLandList);
                    // The level is the number of path segments beyond that base. For example, a
                    // base path "1,3" has 2 segments; a child with path "1,3,7" has 3, so its
                    // level is 3 - 2 = 1.
                    int land_level = item.Path.Split(',').Length - currentDeviceGroups.Length;
                    if (outLandList != null)
                    {
                        foreach (var m_land in outLandList)
                        {
                            m_listLandData.Add(m_land);
                            var searchList = new List<MapItem>();

                            // Each region point gives one polygon vertex. Element 0 is read as
                            // longitude and element 1 as latitude.
                            foreach (var arry in DependencyService.Get<IDescriablize>().DescriablizeRegion(m_land.Region))
                            {
                                searchList.Add(new MapItem
                                {
                                    lng = Convert.ToDouble(arry[0]),
                                    lat = Convert.ToDouble(arry[1]),
                                    name = m_land.Name,
                                    level = land_level,
                                    state = m_land.WaterStatus
                                });
                            }
                            positonlist.Add(searchList);
                        }
                    }
                }

                //地图绘制土地
                main_mapView.LandChart(positonlist);

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号或网络异常");
            }
            // The device reload runs after the lands, even if the land step failed.
            if (bDetail)
            {
                await RequestTypeListData();
            }

        }

        /// <summary>
        /// 获取设备类型组
        /// </summary>
        /// <returns></returns>
        private async Task GetDeviceType()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceTypeGroups();
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (Iiot.Api.Models.DeviceTypeGroup _deviceTypeGroup in result.Result)
                    {
                        // Type group 1 is skipped entirely.
                        if (_deviceTypeGroup.Id == 1)
                        {
                            continue;
                        }
                        if (_deviceTypeGroup.Id == 2) //阀控类
                        {
                            foreach (Iiot.Api.Models.DeviceTypeGroup _type in _deviceTypeGroup.Children)
                            {
                                // Within group 2, type 28 goes to the fertigation list, type 8 to
                                // the head list, and every other type to the valve list.
                                if (_type.DeviceTypeId == 28) //水肥机
                                {
                                    m_sfjTypeList.Add(_type.DeviceTypeId);
                                }
                                else if (_type.DeviceTypeId == 8) //首部
                                {
                                    m_sbTypeList.Add(_type.DeviceTypeId);
                                }
                                else //阀门
                                {
                                    m_kzlTypeList.Add(_type.DeviceTypeId);
                                }
                            }
                        }
                        else if (_deviceTypeGroup.Id == 3)//传感器类
                        {
                            foreach (Iiot.Api.Models.DeviceTypeGroup _type in _deviceTypeGroup.Children)
                            {
                                // Within group 3, children are split by their exact Name: a match
                                // goes to the weather-station list, and every other child to the
                                // sensor list.
                                if (_type.Name.Equals("气象站"))
                                {
                                    m_qxzTypeList.Add(_type.DeviceTypeId);
                                }
                                else
                                {
                                    m_cjlTypeList.Add(_type.DeviceTypeId);
                                }
                            }
                        }
                        else if (_deviceTypeGroup.Id == 4) //摄像头，单独处理，不是从设备获取，而是从视频表获取
                        {
                            foreach (Iiot.Api.Models.DeviceTypeGroup _type in _deviceTypeGroup.Children)
                            {
                                // From group 4, only type 19 is kept, and it goes to the same head
                                // list as type 8.
                                if (_type.DeviceTypeId == 19)//首部
                                {
                                    m_sbTypeList.Add(_type.DeviceTypeId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Reloads a single category using the given TypeIds, then updates its count and map
        /// markers. TryAdd keeps any list already stored under model.Id, while DevCount and the
        /// drawing use the new list.
        /// </summary>
        public async Task RequestDataList(NameImageModel model, List<int> typeIds)
        {
            try
            {
                var devices = new List<MapItem>();

                var result = await ApiClient.GetInstance().GetDeviceGroupDevicesAsync(m_current.Id);
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (Iiot.Api.Models.Device item in result.Result)
                    {
                        if (typeIds.Contains(item.TypeId))
                        {
                            devices.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = item.TypeId
                            });
                        }
                    }
                    m_allDevices.TryAdd(model.Id, devices);
                    model.DevCount = devices.Count;
                    if (model.bShow)
                    {
                        main_mapView.MapDeviceUpdate(devices);
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Builds camera markers from the video query using the given filter. devtype is set to -1,
        /// so a marker click passes -1 to DevicePage. On success it stores the list and sets
        /// DevCount but does not draw it; the markers appear when the category is toggled on. On a
        /// non-zero status it shows the server's message.
        /// </summary>
        private async Task DealwithVideoData(NameImageModel model, string where)
        {
            try
            {
                var devices = new List<MapItem>();
                var result = await ApiClient.GetInstance().GetVideosAsync(where);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (VideoBrif item in result.Result)
                        {
                            devices.Add(new MapItem
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                address = item.Address,
                                devtype = -1
                            });
                        }
                    }
                    m_allDevices.TryAdd(model.Id, devices);
                    model.DevCount = devices.Count;
                }
                else
                {
                    
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion Event Methods

        #region 地图内容

        /// <summary>
        /// 土地双击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapView_MapDoubleClicked(object sender, MapClickedEventArgs e)
        {
            if (m_listLandData == null)
            {
                return;
            }
            // If the land's group is one of the first two levels, this moves m_current to it, so
            // the redraw is centred on that group.
            UpdateSelectLandView(e.LandIndex);
            LandsMap(m_current, true);
        }

        /// <summary>
        /// 土地单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapView_MapSingleClicked(object sender, MapClickedEventArgs e)
        {
            if (m_listLandData == null)
            {
                return;
            }

            UpdateSelectLandView(e.LandIndex);
            ShowLandSimpleView(true);
        }

        /// <summary>
        /// Maps a polygon index back to its land, and moves m_current to the land's group when that
        /// group is indexed in m_allLandDictInfo. An index past the end changes nothing.
        /// </summary>
        private void UpdateSelectLandView(int Index)
        {
            if (Index >= m_listLandData.Count)
            {
                return;
            }
            m_currentLand = m_listLandData[Index];
            if (m_allLandDictInfo.TryGetValue(m_listLandData[Index].GroupId, out DevGroup landGroup))
            {
                m_current = landGroup;
            }
        }


        /// <summary>
        /// Device的图钉事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapView_MarkerClicked(object sender, MarkerClickedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            CommonCache.GetInstance().DeviceId = e.Item.id;
            CommonCache.GetInstance().DeviceName = e.Item.name;
            CommonCache.GetInstance().TypeId = e.Item.devtype;
            Navigation.PushAsync(new DevicePage(e.Item.devtype));
        }


        #endregion

        #region group_view

        /// <summary>
        /// Opens the group picker at the root and lists its direct children. This also resets
        /// m_current to the root.
        /// </summary>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            ShowDeviceGroupType(true);
            SetCurrentGroup(m_root);
            GroupListView.ItemsSource = m_current.Children;


        }

        /// <summary>
        /// Moves the picker one level down to the tapped group and lists its children. m_current is
        /// updated too, so later requests use that group.
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            var image = sender as StackLayout;
            if (image != null)
            {
                DevGroup m_group = image.BindingContext as DevGroup;
                if (m_group != null)
                {
                    SetCurrentGroup(m_group);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }


        }

        /// <summary>
        /// Makes a group the selected one and updates the picker's title. The back button is hidden
        /// at the root. A null group leaves the selection unchanged.
        /// </summary>
        private void SetCurrentGroup(DevGroup group)
        {
            if (group == null)
            {
                return;
            }
            m_current = group;
            lblParentGroup.Text = m_current.Name;
            ibtnGroupBack.IsVisible = !m_current.IsRoot;

        }
        #endregion



        #region member


        /// <summary>
        /// The selected group. InitializeAsync, the picker, map clicks and the search page all
        /// change it, and the device requests read it.
        /// </summary>
        private DevGroup m_current;
        /// <summary>
        /// Passed to the map chart in OnAppearing only when it is non-null.
        /// </summary>
        private readonly MapItem[] m_items;

        private DevGroup m_root;
        private Land m_currentLand;

        /// <summary>
        /// Category keys used in m_DeviceImageInfoDict and m_allDevices.
        /// </summary>
        public const int MapTypeKzlId = 0;
        public const int MapTypeCjlId = 1;
        public const int MapTypeQxzId = 2;
        public const int MapTypeSfjId = 3;
        public const int MapTypeSxjId = 4;
        public const int MapTypeSbId = 5;


        /// <summary>
        /// When true, pushed land updates are ignored. It is set while the page is hidden and
        /// cleared when it appears.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Category models shown in the popup, keyed 0 to 5. Each holds its name, icon, device
        /// count and visibility.
        /// </summary>
        private readonly ConcurrentDictionary<int, NameImageModel> m_DeviceImageInfoDict = new ConcurrentDictionary<int, NameImageModel>();

        /// <summary>
        /// Groups at the first two levels below the root, keyed by Id. Filled only by
        /// InitializeAsync.
        /// </summary>
        private readonly ConcurrentDictionary<int, DevGroup> m_allLandDictInfo = new ConcurrentDictionary<int, DevGroup>();
        /// <summary>
        /// The lands from the last LandsMap fetch, keyed by GroupId.
        /// </summary>
        private ConcurrentDictionary<int, List<Api.Models.Land>> m_allLandDict = new ConcurrentDictionary<int, List<Api.Models.Land>>();
        /// <summary>
        /// Flat land list whose indexes match the polygon indexes on the map.
        /// </summary>
        private readonly List<Api.Models.Land> m_listLandData = new List<Api.Models.Land>();

        /// <summary>
        /// Marker lists keyed by category Id. Rebuilt by RequestTypeListData, and read by the
        /// popup's show and hide taps.
        /// </summary>
        private readonly ConcurrentDictionary<int, List<MapItem>> m_allDevices = new ConcurrentDictionary<int, List<MapItem>>();

        /// <summary>
        /// Device TypeIds for each category, filled by GetDeviceType. A device is placed by the
        /// first of these lists that contains its type.
        /// </summary>
        private readonly List<int> m_kzlTypeList = new List<int>();
        private readonly List<int> m_cjlTypeList = new List<int>();
        private readonly List<int> m_qxzTypeList = new List<int>();
        private readonly List<int> m_sfjTypeList = new List<int>();
        private readonly List<int> m_sbTypeList = new List<int>();

        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();

        #endregion

    }
}
