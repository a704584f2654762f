/*
 * Shows the devices of one water and fertilizer controller, grouped by device type, and keeps
 * their point values current from push messages. On its first appearance the page loads the type
 * list. It then loads the devices of the current type into a dictionary keyed by device id, and
 * the list view shows those same objects sorted by OrderNo. The Digital and Analog push handlers
 * look rows up in that dictionary and write new values into them on the main thread, guarded by a
 * lock and the m_disposed flag. A stored preference picks between the type list and a fixed
 * single-entry list. Tapping a row opens a detail page chosen by its model class and DeviceTypeId.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Set once the page has been popped. Push handlers still queued on the main thread check
        /// it under the same lock and then do nothing.
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Parent device id passed to both the type query and the device-points query.
        /// </summary>
        int m_devId;
        string m_devName;

        /// <summary>
        /// Set when the stored preference is true, so that the Toggled event raised by writing
        /// swLand.IsToggled in OnAppearing is swallowed instead of saved back to the preference.
        /// </summary>
        bool b_firstload;
        /// <summary>
        /// 数据是否加载成功.  加载过后改变状态
        /// </summary>
        int m_dataLoad;

        //切换HTTP请求次数.  切换状态锁死
        int m_switchCount;

        /// <summary>
        /// Type whose devices are listed now. It starts as the first type returned and changes when
        /// the user picks another. While it is null, OnAppearing does not build the view.
        /// </summary>
        IOTPlatform.Model.DeviceTypeModel m_deviceTypeModel;
        /// <summary>
        /// Rows of the current device list, keyed by device id. The list view is given these same
        /// instances, so a push handler that writes a value into an entry changes the row shown.
        /// </summary>
        readonly ConcurrentDictionary<int, IOTPlatform.Model.BaseDeviceList> m_dictionary = new ConcurrentDictionary<int, IOTPlatform.Model.BaseDeviceList>();
        /// <summary>
        /// Cancellation sources keyed by point id. A Digital push for a point cancels the source
        /// stored under that id.
        /// </summary>
        readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        /// <summary>
        /// 设备类型集合.
        /// </summary>
        ObservableCollection<IOTPlatform.Model.DeviceTypeModel> m_deviceTypeModels = new ObservableCollection<IOTPlatform.Model.DeviceTypeModel>();

        /// <summary>
        /// Last value read from the "shuifeiji_devSort" preference. It selects which content
        /// UpdateReginView puts in type_lands.
        /// </summary>
        bool m_bLand;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public DeviceControlPage(int id, string name)
        {
            // Only stores the ids here. No request is made until OnAppearing.
            InitializeComponent();

            m_devId = id;
            m_devName = name;
        }

        /// <summary>
        /// DataLoad.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Runs on every appearance, including a return from a detail page. Only the block
            // guarded by m_dataLoad is limited to the first one.
            base.OnAppearing();

            // Loads types and subscribes to pushes only once per page instance. Because the flag
            // is set even when the request failed and only showed an alert, later appearances do
            // not retry.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // The subscriptions are added after this await, so a push that arrives during the
                // type request is not handled.
                await RequestDeviceTypeData();

                AddNotify();

                // Flag written after the subscriptions, so a second appearance during the await
                // would still see 0.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            // Read again on each appearance, so a change to the preference takes effect when the
            // page comes back.
            m_bLand = DependencyService.Get<IUserPreferences>().GetBoolean("shuifeiji_devSort");
            if (m_bLand)
            {
                // Assigning true to the switch raises Toggled, because the switch starts off.
                // Assigning false does not, so the flag is needed only here.
                b_firstload = true;
            }
            // The preference is reflected in the switch before the view is rebuilt.
            swLand.IsToggled = m_bLand;
            // After a failed or empty type request m_deviceTypeModel is still null, and the lists
            // stay as they were.
            if (m_deviceTypeModel != null)
            {
                UpdateReginView(m_bLand, m_deviceTypeModel);
            }
        }

        /// <summary>
        /// 消息推送订阅.
        /// </summary>
        void AddNotify()
        {
            //订阅事件处理信息推送。 开关点位
            MessagingCenter.Subscribe<LoginPage, IOTPlatform.Model.MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Pushes can arrive off the UI thread. Row updates are posted to the main thread
                // because the rows are bound to the list view.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The lock serializes the handler with IbtnBack_Click, so the m_disposed check
                    // and the page pop cannot interleave.
                    lock (this)
                    {
                       // Skips pushes handled after the page was popped.
                       if (!m_disposed)
                        {
                            try
                            {
                                // Only devices in the current type's list are updated. Pushes for
                                // devices of other types, or of other controllers, are dropped
                                // here.
                                if (m_dictionary.TryGetValue(model.DeviceId, out IOTPlatform.Model.BaseDeviceList item))
                                {
                                    // Each branch matches the push's point id against the slots of
                                    // that model and writes the value, the time and a cleared
                                    // Switching flag into the matching slot. A point id that
                                    // matches no slot changes nothing.
                                    if (item is IOTPlatform.Model.DeviceTypeList lessonsList)
                                    {
                                        if (lessonsList.PointId == model.PointId)
                                        {
                                            lessonsList.Value = model.Value;
                                            lessonsList.UpdateTime = model.Time;
                                            lessonsList.Switching1 = false;
                                        }
                                        
                                        // The token source is looked up by the pushed point id and
                                        // cancelled even when the point matched no slot.
                                        if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (item is IOTPlatform.Model.TwoKZDeviceTypeList two)
                                    {
                                        if (two.PointId == model.PointId)
                                        {
                                            two.Value = model.Value;
                                            two.UpdateTime = model.Time;
                                            two.Switching1 = false;
                                        }
                                        else if (two.PointIdTwo == model.PointId)
                                        {
                                            two.Value2 = model.Value;
                                            two.TwoUpdateTime = model.Time;
                                            two.Switching2 = false;
                                        }
                                        if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (item is IOTPlatform.Model.ThreeDeviceTypeList three)
                                    {
                                        // Three-slot rows: a point id equal to PointId, TwoPointId
                                        // or ThreePointId updates slot 1, 2 or 3 with its own time
                                        // and Switching flag.
                                        if (three.PointId == model.PointId)
                                        {
                                            three.Value = model.Value;
                                            three.UpdateTime = model.Time;
                                            three.Switching1 = false;
                                        }
                                        else if (three.TwoPointId == model.PointId)
                                        {
                                            three.Value2 = model.Value;
                                            three.TwoUpdateTime = model.Time;
                                            three.Switching2 = false;
                                        }
                                        else if (three.ThreePointId == model.PointId)
                                        {
                                            three.Value3 = model.Value;
                                            three.ThreeUpdateTime = model.Time;
                                            three.Switching3 = false;
                                        }
                                        if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (item is IOTPlatform.Model.ControlDeviceTypeList control)
                                    {
                                        // Two-point control rows share one time and one Switching
                                        // flag. Lines after the match set them for either point,
                                        // and also for a point id that matches neither slot.
                                        if (control.PointId == model.PointId)
                                        {
                                            control.Value = model.Value;
                                        }
                                        else if (control.TwoPointId == model.PointId)
                                        {
                                            control.Value2 = model.Value;
                                        }
                                        // Written for any push that reached this device, matched
                                        // or not.
                                        control.UpdateTime = model.Time;
                                        control.Switching1 = false;

                                        if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while applying the push is shown as the network
                                // alert, and the push is dropped.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                            return;
                        }
                    }
                });
            }, null);
            
            //模拟点位推送
            MessagingCenter.Subscribe<LoginPage, IOTPlatform.Model.MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Analog pushes carry measured values. They update values and times only and leave
                // the Switching flags alone.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // As in the Digital handler, only devices in the current
                                // dictionary can be updated.
                                if (m_dictionary.TryGetValue(model.DeviceId, out IOTPlatform.Model.BaseDeviceList item))
                                {
                                    // On three-slot rows the value is stored as text through
                                    // Convert.ToString.
                                    if (item is IOTPlatform.Model.ThreeDeviceTypeList threeEquipment)
                                    {
                                        if (threeEquipment.PointId == model.PointId)
                                        {
                                            threeEquipment.Value = System.Convert.ToString(model.Value);
                                        }
                                        else if (threeEquipment.TwoPointId == model.PointId)
                                        {
                                            threeEquipment.Value2 = System.Convert.ToString(model.Value);
                                        }
                                        else if (threeEquipment.ThreePointId == model.PointId)
                                        {
                                            threeEquipment.Value3 = System.Convert.ToString(model.Value);
                                        }
                                        // The row's main UpdateTime is refreshed for any push on
                                        // this device, whichever slot matched.
                                        threeEquipment.UpdateTime = model.Time;
                                    }
                                    else if (item is IOTPlatform.Model.OneDeviceTypeList controlSingleEquipment)
                                    {
                                        if (controlSingleEquipment.PointId == model.PointId)
                                        {
                                            controlSingleEquipment.Value = model.Value;
                                        }
                                        else if (controlSingleEquipment.TwoPointId == model.PointId)
                                        {
                                            controlSingleEquipment.Value2 = model.Value;
                                        }
                                        controlSingleEquipment.UpdateTime = model.Time;
                                    }
                                    else if (item is IOTPlatform.Model.DeviceTypeList lessonsList)
                                    {
                                        // Single-point rows take the pushed value without
                                        // comparing point ids, so any analog push for this device
                                        // overwrites it.
                                        lessonsList.Value = model.Value;
                                        lessonsList.UpdateTime = model.Time;
                                    }
                                    else if (item is IOTPlatform.Model.FourDeviceTypeList four)
                                    {
                                        // Four-slot rows match against PointId, PointIdTwo,
                                        // PointIdThree and PointIdFour in that order, with one
                                        // shared UpdateTime.
                                        if (four.PointId == model.PointId)
                                        {
                                            four.Value = model.Value;
                                        }
                                        else if (four.PointIdTwo == model.PointId)
                                        {
                                            four.Value2 = model.Value;
                                        }
                                        else if (four.PointIdThree == model.PointId)
                                        {
                                            four.Value3 = model.Value;
                                        }
                                        else if (four.PointIdFour == model.PointId)
                                        {
                                            four.Value4 = model.Value;
                                        }
                                        four.UpdateTime = model.Time;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                            return;
                        }
                    }
                });
            }, null);
        }

        /// <summary>
        /// Rebuilds the type list for the chosen mode. With bLand set it shows one fixed entry and
        /// loads no devices. Otherwise it highlights deviceType among the loaded types and fetches
        /// that type's devices. It is async void, so callers do not wait for the device request.
        /// </summary>
        async void UpdateReginView(bool bLand, IOTPlatform.Model.DeviceTypeModel deviceType)
        {
            if (bLand)
            {
                // ItemsSource is cleared first so that assigning a new list always resets the
                // view.
                type_lands.ItemsSource = null;          
                type_lands.ItemsSource = new List<ConditionName>() {
                    new ConditionName(){Id= 1,Name="测试"},
                };
            }
            else
            {
                // With no types loaded the type list is emptied and the device list is left
                // unchanged.
                if (m_deviceTypeModels.Count == 0)
                {
                    type_lands.ItemsSource = null;
                    return;
                }
                foreach (var item in m_deviceTypeModels)
                {
                    // The casts to object make this a reference comparison. It matches because
                    // deviceType is always one of the m_deviceTypeModels entries, which hold the
                    // DeviceType instances returned by the type request.
                    if ((object)item.DeviceType == (object)deviceType.DeviceType)
                    {
                        // The selected type gets a light grey background. Every other type gets
                        // "#00000000", which is fully transparent as ARGB.
                        item.BgkColor = "#F0F0F0";
                    }
                    else
                    {
                        item.BgkColor = "#00000000";
                    }
                }
                // The same ObservableCollection is assigned each time, so the background changes
                // above reach the existing items.
                type_lands.ItemsSource = m_deviceTypeModels;

                // The device type's Id picks both the request and which row model RequestDevices
                // builds.
                await RequestDevices(deviceType.DeviceType.Id);
            }
        }

        /// <summary>
        /// Request DeviceType Data.
        /// 水肥机类型查询
        /// </summary>
        /// <returns>The device type data.</returns>
        async Task RequestDeviceTypeData()
        {
            // Fills m_deviceTypeModels from the server and makes the first type current. Any
            // failure is reduced to a network alert, leaving the collection empty and
            // m_deviceTypeModel as before.
            try
            {
                // Cleared before the request, so a failed request leaves no types.
                m_deviceTypeModels.Clear();
                ArrayResult<Iiot.Api.Models.DeviceType> result = await ApiClient.GetInstance().GetWaterFertilizerAsync(m_devId);
                // Status 0 with a non-null result is the only success case. Anything else leaves
                // the collection empty without an alert.
                if (result.Status == 0 && result.Result != null)
                {
                    IOTPlatform.Model.DeviceTypeModel deviceTypeModel;
                    foreach (var item in result.Result)
                    {
                        deviceTypeModel = new IOTPlatform.Model.DeviceTypeModel();
                        deviceTypeModel.DeviceType = item;
                        // Every type starts highlighted. UpdateReginView then clears all but the
                        // selected one.
                        deviceTypeModel.BgkColor = "#F0F0F0";
                        m_deviceTypeModels.Add(deviceTypeModel);
                    }

                    // With three types returned the first becomes current. With none,
                    // m_deviceTypeModel is left unchanged.
                    if (m_deviceTypeModels.Count > 0)
                    {
                        m_deviceTypeModel = m_deviceTypeModels[0];
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 查询设备
        /// </summary>
        /// <param name="deviceType">Device type.</param>
        async Task RequestDevices(int deviceType)
        {
            try
            {
                // Loads the devices of one type and rebuilds m_dictionary with a row model chosen
                // by deviceType. Each model copies the device fields and then takes its point
                // values from a point array of an exact expected length.
                ArrayResult<IOTPlatform.Api.Models.DeviceWithPoints> result = await ApiClient.GetInstance().GetWaterFertilizerDevicePointsAsync(m_devId,deviceType);
                if (result.Status == 0 && result.Result != null)
                {
                    var devices = result.Result;
                    // Cleared only after a successful response, so a failed request keeps the
                    // previous rows in both the dictionary and the list view.
                    m_dictionary.Clear();
                    // Gives rows their server order. For devices 7, 3 and 9 returned in that
                    // order, OrderNo becomes 1, 2 and 3 and the list shows 7, 3, 9.
                    int order = 1;

                    foreach (var item in devices)
                    {
                        // The switch is on the requested type, not on a field of each device, so
                        // all devices in one response get the same model class.
                        switch (deviceType)
                        {
                            // Single-point types: the first point fills the value slot, and an
                            // empty or null point array leaves the point fields at their defaults.
                            case 3:
                            case 6:
                            case 7:
                            case 8:
                            case 13:
                            case 16:
                            case 24:
                            case 26:
                            case 43:
                            case 44:
                                {
                                    IOTPlatform.Model.DeviceTypeList deviceTypeList = new IOTPlatform.Model.DeviceTypeList();
                                    deviceTypeList.Id = item.Id;
                                    deviceTypeList.Name = item.Name;
                                    deviceTypeList.Code = item.ComCode;
                                    deviceTypeList.DevImage = item.Image;
                                    deviceTypeList.OffAlm = item.OffAlm;
                                    deviceTypeList.DeviceTypeId = deviceType;
                                    deviceTypeList.VideoId = item.VideoId;
                                    deviceTypeList.Power = item.Power; 
                                    deviceTypeList.Signal = item.Signal;

                                    var points = item.Points;
                                    if (points != null && points.Length > 0)
                                    {
                                        var point1 = points[0];
                                        deviceTypeList.SignalType = point1.SignalType;
                                        deviceTypeList.Value = point1.Value;
                                        deviceTypeList.Unit = point1.Unit;
                                        deviceTypeList.PointId = point1.Id;
                                        deviceTypeList.PointName = point1.Name;
                                        deviceTypeList.UpdateTime = point1.UpdateTime;
                                    }
                                    // order advances even when TryAdd below rejects a duplicate
                                    // id, so orders then have a gap. For example, a repeated id
                                    // yields 1 and 3.
                                    deviceTypeList.OrderNo = order++;
                                    // With duplicate device ids the first entry wins and later
                                    // ones are discarded.
                                    m_dictionary.TryAdd(deviceTypeList.Id, deviceTypeList);
                                    break;
                                }

                            //最多存在三个值
                            case 4:
                            case 18:
                            case 31:
                                {
                                    // Three-point types: the device must report exactly three
                                    // points, in slot order. With any other count the slots keep
                                    // their defaults but the row is still listed.
                                    IOTPlatform.Model.ThreeDeviceTypeList threeDeviceTypeList = new IOTPlatform.Model.ThreeDeviceTypeList();
                                    threeDeviceTypeList.Id = item.Id;
                                    threeDeviceTypeList.Name = item.Name;
                                    threeDeviceTypeList.Code = item.ComCode;
                                    threeDeviceTypeList.DevImage = item.Image;
                                    threeDeviceTypeList.OffAlm = item.OffAlm;
                                    threeDeviceTypeList.DeviceTypeId = deviceType;
                                    threeDeviceTypeList.VideoId = item.VideoId;
                                    threeDeviceTypeList.Power = item.Power;
                                    threeDeviceTypeList.Signal = item.Signal;
                                    threeDeviceTypeList.IsSwitch = true;
                                    var points = item.Points;
                                    // With exactly three points, points[0], points[1] and
                                    // points[2] fill slots 1, 2 and 3 with id, name, time, value
                                    // and unit.
                                    if (points.Length == 3)
                                    {
                                        var point1 = points[0];
                                        threeDeviceTypeList.PointId = point1.Id;
                                        threeDeviceTypeList.PointName = point1.Name;
                                        threeDeviceTypeList.UpdateTime = point1.UpdateTime;
                                        threeDeviceTypeList.Value = point1.Value;
                                        threeDeviceTypeList.Unit = point1.Unit;
                                        var point2 = points[1];
                                        threeDeviceTypeList.TwoPointId = point2.Id;
                                        threeDeviceTypeList.PointName2 = point2.Name;
                                        threeDeviceTypeList.TwoUpdateTime = point2.UpdateTime;
                                        threeDeviceTypeList.Value2 = point2.Value;
                                        threeDeviceTypeList.Unit2 = point2.Unit;
                                        var point3 = points[2];
                                        threeDeviceTypeList.ThreePointId = point3.Id;
                                        threeDeviceTypeList.PointNames = point3.Name;
                                        threeDeviceTypeList.ThreeUpdateTime = point3.UpdateTime;
                                        threeDeviceTypeList.Value3 = point3.Value;
                                        threeDeviceTypeList.Unit3 = point3.Unit;
                                    }
                                    threeDeviceTypeList.OrderNo = order++;
                                    m_dictionary.TryAdd(threeDeviceTypeList.Id, threeDeviceTypeList);
                                    break;
                                }
                            case 21:
                                {
                                    // Type 21 uses the three-slot model but fills only two slots,
                                    // and only when exactly six points come back.
                                    IOTPlatform.Model.ThreeDeviceTypeList threeDeviceTypeList = new IOTPlatform.Model.ThreeDeviceTypeList();
                                    threeDeviceTypeList.Id = item.Id;
                                    threeDeviceTypeList.Name = item.Name;
                                    threeDeviceTypeList.Code = item.ComCode;
                                    threeDeviceTypeList.DevImage = item.Image;
                                    threeDeviceTypeList.OffAlm = item.OffAlm;
                                    threeDeviceTypeList.DeviceTypeId = deviceType;
                                    threeDeviceTypeList.VideoId = item.VideoId;
                                    threeDeviceTypeList.Power = item.Power;
                                    threeDeviceTypeList.Signal = item.Signal;
                                    threeDeviceTypeList.IsSwitch = true;
                                    var points = item.Points;
                                    if (points.Length == 6)
                                    {
                                        // The third and sixth points (indices 2 and 5) fill slots
                                        // 1 and 2 under fixed labels in place of the point names.
                                        // The other four points are not shown.
                                        var point5 = points[2];
                                        threeDeviceTypeList.PointName = "1路90度";

                                        threeDeviceTypeList.Unit = point5.Unit;
                                        threeDeviceTypeList.PointId = point5.Id;
                                        threeDeviceTypeList.Value = point5.Value;
                                        threeDeviceTypeList.UpdateTime = point5.UpdateTime;

                                        var point6 = points[5];
                                        threeDeviceTypeList.PointName2 = "2路90度";

                                        threeDeviceTypeList.Unit2 = point6.Unit;
                                        threeDeviceTypeList.TwoPointId = point6.Id;
                                        threeDeviceTypeList.Value2 = point6.Value;
                                        threeDeviceTypeList.TwoUpdateTime = point6.UpdateTime;

                                    }
                                    threeDeviceTypeList.OrderNo = order++;
                                    m_dictionary.TryAdd(threeDeviceTypeList.Id, threeDeviceTypeList);
                                    break;
                                }

                            //最多存在两个值 开关1开关2 
                            case 9:
                            case 17:
                            case 37:
                            case 38:
                                {
                                    // Two-switch types: with exactly two points, points[0] fills
                                    // the first slot and points[1] fills the slot keyed by
                                    // PointIdTwo. IsSwitch is set for these models.
                                    IOTPlatform.Model.TwoKZDeviceTypeList twoKZevice = new IOTPlatform.Model.TwoKZDeviceTypeList();
                                    twoKZevice.Id = item.Id;
                                    twoKZevice.Name = item.Name;
                                    twoKZevice.Code = item.ComCode;
                                    twoKZevice.DevImage = item.Image;
                                    twoKZevice.OffAlm = item.OffAlm;
                                    twoKZevice.DeviceTypeId = deviceType;
                                    twoKZevice.VideoId = item.VideoId;
                                    twoKZevice.Power = item.Power;
                                    twoKZevice.Signal = item.Signal;
                                    twoKZevice.IsSwitch = true;
                                    var points = item.Points;
                                    if (points.Length == 2)
                                    {
                                        var point1 = points[0];
                                        var point2 = points[1];

                                        twoKZevice.PointId = point1.Id;
                                        twoKZevice.PointName = point1.Name;
                                        twoKZevice.UpdateTime = point1.UpdateTime;
                                        twoKZevice.Value = point1.Value;
                                        twoKZevice.Unit = point1.Unit;

                                        twoKZevice.PointIdTwo = point2.Id;
                                        twoKZevice.PointName2 = point2.Name;
                                        twoKZevice.TwoUpdateTime = point2.UpdateTime;
                                        twoKZevice.Value2 = point2.Value;
                                        twoKZevice.Unit2 = point2.Unit;
                                    }
                                    twoKZevice.OrderNo = order++;
                                    m_dictionary.TryAdd(twoKZevice.Id, twoKZevice);
                                    break;
                                }
                                

                            //最多两点无开关 开启状态  关闭状态
                            case 22:
                            case 36:
                                {
                                    // Two-point control types without IsSwitch. Only the first
                                    // point supplies an update time, matching the single
                                    // UpdateTime the Digital handler writes.
                                    IOTPlatform.Model.ControlDeviceTypeList control = new IOTPlatform.Model.ControlDeviceTypeList();
                                    control.Id = item.Id;
                                    control.Name = item.Name;
                                    control.Code = item.ComCode;
                                    control.DevImage = item.Image;
                                    control.OffAlm = item.OffAlm;
                                    control.DeviceTypeId = deviceType;
                                    control.VideoId = item.VideoId;
                                    control.Power = item.Power;
                                    control.Signal = item.Signal;
                                    var points = item.Points;
                                    if (points.Length == 2)
                                    {
                                        var point1 = points[0];
                                        var point2 = points[1];
                                        control.PointId = point1.Id;
                                        control.PointName = point1.Name;
                                        control.Value = point1.Value;
                                        control.Unit = point1.Unit;
                                        control.UpdateTime = point1.UpdateTime;

                                        control.TwoPointId = point2.Id;
                                        control.PointName2 = point2.Name;
                                        control.Value2 = point2.Value;
                                        control.Unit2 = point2.Unit;
                                    }
                                    control.OrderNo = order++;
                                    m_dictionary.TryAdd(control.Id, control);
                                    break;
                                }

                            //最多存在两个值
                            case 1:
                            case 5:
                            case 14:
                            case 15:
                            case 23:
                                {
                                    // Two-value types: with exactly two points both values are
                                    // filled, but only the first point's time is kept.
                                    IOTPlatform.Model.OneDeviceTypeList oneDevice = new IOTPlatform.Model.OneDeviceTypeList();
                                    oneDevice.Id = item.Id;
                                    oneDevice.Name = item.Name;
                                    oneDevice.Code = item.ComCode;
                                    oneDevice.DevImage = item.Image;
                                    oneDevice.OffAlm = item.OffAlm;
                                    oneDevice.DeviceTypeId = deviceType;
                                    oneDevice.VideoId = item.VideoId;
                                    oneDevice.Power = item.Power;
                                    oneDevice.Signal = item.Signal;
                                    var points = item.Points;
                                    if (points.Length == 2)
                                    {
                                        var point1 = points[0];
                                        oneDevice.PointName = point1.Name;
                                        oneDevice.Unit = point1.Unit;
                                        oneDevice.PointId = point1.Id;
                                        oneDevice.Value = point1.Value;
                                        oneDevice.UpdateTime = point1.UpdateTime;

                                        var point2 = points[1];
                                        oneDevice.PointName2 = point2.Name;
                                        oneDevice.Unit2 = point2.Unit;
                                        oneDevice.TwoPointId = point2.Id;
                                        oneDevice.Value2 = point2.Value;
                                    }
                                    oneDevice.OrderNo = order++;
                                    m_dictionary.TryAdd(oneDevice.Id, oneDevice);
                                    break;
                                }

                            case 2:
                            case 11:
                            case 12:
                            case 20:
                            case 48:
                            case 51:
                                {
                                    // These types keep only device-level fields, with no point
                                    // data.
                                    IOTPlatform.Model.BaseDeviceList baseDeviceList = new IOTPlatform.Model.BaseDeviceList();
                                    baseDeviceList.Id = item.Id;
                                    baseDeviceList.Name = item.Name;
                                    baseDeviceList.Code = item.ComCode;
                                    baseDeviceList.DevImage = item.Image;
                                    baseDeviceList.OffAlm = item.OffAlm;
                                    baseDeviceList.DeviceTypeId = deviceType;
                                    baseDeviceList.VideoId = item.VideoId;
                                    baseDeviceList.Power = item.Power;
                                    baseDeviceList.Signal = item.Signal;

                                    baseDeviceList.OrderNo = order++;
                                    m_dictionary.TryAdd(baseDeviceList.Id, baseDeviceList);
                                    break;
                                }

                            //最多存在4个值，
                            case 10:
                            case 25:
                                {
                                    // Four-value types: with exactly four points each fills its
                                    // own slot, and only the first point's time is kept.
                                    IOTPlatform.Model.FourDeviceTypeList projectile = new IOTPlatform.Model.FourDeviceTypeList();
                                    projectile.Id = item.Id;
                                    projectile.Name = item.Name;
                                    projectile.Code = item.ComCode;
                                    projectile.DevImage = item.Image;
                                    projectile.OffAlm = item.OffAlm;
                                    projectile.DeviceTypeId = deviceType;
                                    projectile.VideoId = item.VideoId;
                                    projectile.Power = item.Power;
                                    projectile.Signal = item.Signal;

                                    var points = item.Points;
                                    if (points.Length == 4)
                                    {
                                        var point1 = points[0];
                                        projectile.PointName = point1.Name;
                                        projectile.Unit = point1.Unit;
                                        projectile.PointId = point1.Id;
                                        projectile.Value = point1.Value;
                                        projectile.UpdateTime = point1.UpdateTime;

                                        var point2 = points[1];
                                        projectile.PointName2 = point2.Name;
                                        projectile.Unit2 = point2.Unit;
                                        projectile.PointIdTwo = point2.Id;
                                        projectile.Value2 = point2.Value;

                                        var point3 = points[2];
                                        projectile.PointName3 = point3.Name;
                                        projectile.PointIdThree = point3.Id;
                                        projectile.Unit3 = point3.Unit;
                                        projectile.Value3 = point3.Value;

                                        var point4 = points[3];
                                        projectile.Unit4 = point4.Unit;
                                        projectile.Value4 = point4.Value;
                                        projectile.PointIdFour = point4.Id;
                                        projectile.PointName4 = point4.Name;
                                    }

                                    projectile.OrderNo = order++;
                                    m_dictionary.TryAdd(projectile.Id, projectile);
                                    break;
                                }

                            //最多存在12个值
                            case 33:
                                {
                                    // Type 33 expects exactly twelve points. Every point fills its
                                    // own id and value slot, but names come only from even
                                    // indices, one per pair. For example, points[2] supplies
                                    // PointName2 and points[4] supplies PointName3.
                                    IOTPlatform.Model.ManyDeviceDateList projectile = new IOTPlatform.Model.ManyDeviceDateList();
                                    projectile.Id = item.Id;
                                    projectile.Name = item.Name;
                                    projectile.Code = item.ComCode;
                                    projectile.DevImage = item.Image;
                                    projectile.OffAlm = item.OffAlm;
                                    projectile.DeviceTypeId = deviceType;
                                    projectile.VideoId = item.VideoId;
                                    projectile.Power = item.Power;
                                    projectile.Signal = item.Signal;
                                    var points = item.Points;
                                    if (points.Length == 12)
                                    {
                                        var point1 = points[0];
                                        projectile.PointName = point1.Name;
                                        projectile.Unit = point1.Unit;
                                        projectile.PointId = point1.Id;
                                        projectile.Value = point1.Value;
                                        projectile.UpdateTime = point1.UpdateTime;

                                        var point2 = points[1];
                                        projectile.Unit2 = point2.Unit;
                                        projectile.PointIdTwo = point2.Id;
                                        projectile.Value2 = point2.Value;

                                        var point3 = points[2];
                                        projectile.PointName2 = point3.Name;
                                        projectile.PointIdThree = point3.Id;
                                        projectile.Value3 = point3.Value;

                                        var point4 = points[3];
                                        projectile.PointId4 = point4.Id;
                                        projectile.Value4 = point4.Value;

                                        var point5 = points[4];
                                        projectile.PointName3 = point5.Name;
                                        projectile.PointId5 = point5.Id;
                                        projectile.Value5 = point5.Value;

                                        var point6 = points[5];
                                        projectile.PointId6 = point6.Id;
                                        projectile.Value6 = point6.Value;

                                        var point7 = points[6];
                                        projectile.PointName4 = point7.Name;
                                        projectile.PointId7 = point7.Id;
                                        projectile.Value7 = point7.Value;

                                        var point7_2 = points[7];
                                        projectile.PointId8 = point7_2.Id;
                                        projectile.Value8 = point7_2.Value;

                                        var point8 = points[8];
                                        projectile.PointName5 = point8.Name;
                                        projectile.PointId9 = point8.Id;
                                        projectile.Value9 = point8.Value;

                                        var point9 = points[9];
                                        projectile.PointId10 = point9.Id;
                                        projectile.Value10 = point9.Value;

                                        var point10 = points[10];
                                        projectile.PointName6 = point10.Name;
                                        projectile.PointId11 = point10.Id;
                                        projectile.Value11 = point10.Value;

                                        var point11 = points[11];
                                        projectile.PointId12 = point11.Id;
                                        projectile.Value12 = point11.Value;

                                    }
                                    projectile.OrderNo = order++;
                                    m_dictionary.TryAdd(projectile.Id, projectile);
                                    break;
                                }
                            // Unlisted types get the device-only model, like types 2, 11 and the
                            // others above.
                            default:
                                {
                                    IOTPlatform.Model.BaseDeviceList baseDeviceList = new IOTPlatform.Model.BaseDeviceList();
                                    baseDeviceList.Id = item.Id;
                                    baseDeviceList.Name = item.Name;
                                    baseDeviceList.Code = item.ComCode;
                                    baseDeviceList.DevImage = item.Image;
                                    baseDeviceList.OffAlm = item.OffAlm;
                                    baseDeviceList.DeviceTypeId = deviceType;
                                    baseDeviceList.VideoId = item.VideoId;
                                    baseDeviceList.Power = item.Power;
                                    baseDeviceList.Signal = item.Signal;

                                    baseDeviceList.OrderNo = order++;
                                    m_dictionary.TryAdd(baseDeviceList.Id, baseDeviceList);
                                    break;
                                }
                        }

                       
                    }

                    // The dictionary's enumeration order is not defined, so the rows are sorted by
                    // OrderNo to restore the server's order.
                    lvw_devices.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
                else
                {
                    // A failed status empties the device list, unlike an exception, which keeps
                    // it.
                    lvw_devices.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                // Also catches an exception thrown while building rows. The dictionary may then
                // hold only part of the new rows while the list view still shows the old ones.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// In bLand mode the items are ConditionName, so the cast gives null and the selection is
        /// ignored.
        /// </summary>
        void Device_type_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            var item = e.CurrentSelection.FirstOrDefault() as IOTPlatform.Model.DeviceTypeModel;
            if (item != null)
            {
                m_deviceTypeModel = item;
                UpdateReginView(m_bLand,item);
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped row. Model classes are tested in sequence and the
        /// first match navigates and returns.
        /// </summary>
        void LvwPoints_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as IOTPlatform.Model.DeviceTypeList;
            if (item != null)
            {
                Navigation.PushAsync(new DevicePage(item.DeviceTypeId, item.Id, item.Name));
                return;
            }
            var item2 = e.SelectedItem as IOTPlatform.Model.TwoKZDeviceTypeList;
            if (item2 != null)
            {
                Navigation.PushAsync(new DevicePage(item2.DeviceTypeId, item2.Id, item2.Name));
                return;
            }
            var item3 = e.SelectedItem as IOTPlatform.Model.ControlDeviceTypeList;
            if (item3 != null)
            {
                Navigation.PushAsync(new DevicePage(item3.DeviceTypeId, item3.Id, item3.Name));
                return;
            }
            var item5 = e.SelectedItem as IOTPlatform.Model.ThreeDeviceTypeList;

            if (item5 != null)
            {
                // Three-slot rows come from types 4, 18 and 31, which open DevicePage, and from
                // type 21, which opens ShuangKongDDInfoPage with the device's OffAlm value.
                if (item5.DeviceTypeId == 18 || item5.DeviceTypeId == 4 || item5.DeviceTypeId == 31)
                {
                    Navigation.PushAsync(new DevicePage(item5.DeviceTypeId, item5.Id, item5.Name));
                    return;
                }
                else if (item5.DeviceTypeId == 21)
                {
                    Navigation.PushAsync(new ShuangKongDDInfoPage(item5.Id, item5.Name, item5.OffAlm));
                    return;
                }
                return;
            }


            var item4 = e.SelectedItem as IOTPlatform.Model.OneDeviceTypeList;
            if (item4 != null)
            {
                Navigation.PushAsync(new DevicePage(item4.DeviceTypeId, item4.Id, item4.Name));
                return;
            }

            // Every stored row derives from BaseDeviceList, so any row not matched above is routed
            // here by DeviceTypeId. Type 33 opens SixWarmHumidPointPage and every other type opens
            // DevicePage.
            var item6 = e.SelectedItem as IOTPlatform.Model.BaseDeviceList;
            if (item6 != null)
            {
                if (item6.DeviceTypeId == 2 || item6.DeviceTypeId == 48 || item6.DeviceTypeId == 11 || item6.DeviceTypeId == 12 || item6.DeviceTypeId == 51 || item6.DeviceTypeId == 20)
                {
                    Navigation.PushAsync(new DevicePage(item6.DeviceTypeId, item6.Id, item6.Name));
                    return;
                }
                else if (item6.DeviceTypeId == 33)
                {
                    Navigation.PushAsync(new SixWarmHumidPointPage(item6.Id, item6.Name));
                    return;
                }
                else
                {
                    Navigation.PushAsync(new DevicePage(item6.DeviceTypeId, item6.Id, item6.Name));
                    return;
                }

            }
            var item7 = e.SelectedItem as IOTPlatform.Model.FourDeviceTypeList;
            if (item7 != null)
            {
                Navigation.PushAsync(new DevicePage(item7.DeviceTypeId, item7.Id, item7.Name));
                return;
            }

            var item8 = e.SelectedItem as IOTPlatform.Model.ManyDeviceDateList;
            if (item8 != null)
            {
                Navigation.PushAsync(new SixWarmHumidPointPage(item8.Id, item8.Name));
                return;
            }

            // Reached when the selected item is null, as when the selection is cleared.
            lvw_devices.SelectedItem = null;
        }

        /// <summary>
        /// Saves the switch state as the preference but does not rebuild the view. The new mode
        /// shows on the next appearance.
        /// </summary>
        void swLand_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            // Discards the one Toggled event caused by OnAppearing writing a true preference into
            // the switch.
            if (b_firstload)
            {
                b_firstload = false;
                return;
            }
            DependencyService.Get<IUserPreferences>().SetBoolean("shuifeiji_devSort", e.Value);
        }

        /// <summary>
        /// Handles the page's own back button under the same lock as the push handlers.
        /// </summary>
        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while m_switchCount is above zero.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, IOTPlatform.Model.MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, IOTPlatform.Model.MessagePushModel>(this, "Digital");

                    // PopAsync is not awaited, and m_disposed is set at once.
                    Navigation.PopAsync();

                    // Once set, later clicks do nothing, and push handlers already posted to the
                    // main thread leave the rows untouched.
                    m_disposed = true;
                }
            }
        }
    }
}
