/*
 * Edits one point entry of an LED region and saves the change. The constructor receives the LED
 * id, the existing point record, the region groups and a parent reload target. OnAppearing loads
 * the device list and finds the record's device by code. It then loads that device's points to
 * find the record's point by name, matches the region by id, and fills the entry fields. Device,
 * point and region pickers share one overlay, and each Show method leaves at most one of the three
 * lists visible. Save checks the selections, sends the update, flags the parent for reload and
 * pops the page.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using Iiot.Timing.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Home.LED;
using IOTPlatform.Model;
using IOTPlatform.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDPointRegionDetailPage : ContentPage
    {
        /// <summary>
        /// Devices from the last successful fetch, bound to lvw_devices; an empty list makes
        /// ShowDevicePopView fetch again.
        /// </summary>
        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();
        /// <summary>
        /// Set by IbtnBack_Click so the back action runs at most once per page instance.
        /// </summary>
        private bool m_disposed;
        private readonly int m_id;
        /// <summary>
        /// The current selections start as the matches found in OnAppearing and are replaced by
        /// picker taps; save refuses while any of them is null.
        /// </summary>
        private DeviceListItemModel m_currentDevice;
        private PointDataModel m_currentPoint;
        private RegionsGroup m_currentRegion;
        private ObservableCollection<RegionsGroup> m_regionGroup = new ObservableCollection<RegionsGroup>();
        /// <summary>
        /// Devices keyed by ComCode, used only to resolve the record's DeviceCode in OnAppearing.
        /// </summary>
        private Dictionary<string, DeviceListItemModel> m_deviceDict = new Dictionary<string, DeviceListItemModel>();
        /// <summary>
        /// Receives IsDataReUpdate = true only after a successful save.
        /// </summary>
        private IDataUpdatable m_parentReload;
        private Api.Models.LedRegionPoint m_point;

        /// <summary>
        /// Only stores its arguments; regionGroups keeps the caller's collection reference, and no
        /// data loads until the page appears.
        /// </summary>
        public LEDPointRegionDetailPage(int ledId, Api.Models.LedRegionPoint point, ObservableCollection<RegionsGroup> regionGroups, IDataUpdatable dataReload)
        {
            InitializeComponent();
            m_id = ledId;
            m_point = point;
            m_regionGroup = regionGroups;
            m_parentReload = dataReload;
        }

        /// <summary>
        /// Runs on every appearance, so returning to this page fetches again and resets the entry
        /// texts to the original record, discarding earlier picks.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited so m_deviceDict is filled before the lookup below; if the fetch fails the
            // dictionary is empty and no device or point is preselected.
            await GetDeviceGroupData();
            m_deviceDict.TryGetValue(m_point.DeviceCode, out DeviceListItemModel device);
            if (device != null)
            {
                m_currentDevice = device;
                // The record's point is found by exact, case-sensitive name equality, and the
                // first match wins; with no match m_currentPoint stays as it was.
                List<PointDataModel> pointsList = await PointInit(m_currentDevice.Id);
                this.lvw_points.ItemsSource = pointsList;
                foreach (PointDataModel pm in pointsList)
                {
                    if (pm.Name.Equals(m_point.PointName))
                    {
                        m_currentPoint = pm;
                        break;
                    }
                }
            }

            // Regions are matched by Id against the record's Region number, but the entry shows
            // that number in a fixed text pattern rather than the group's Name.
            foreach (RegionsGroup rg in m_regionGroup)
            {
                if (m_point.Region == rg.Id)
                {
                    m_currentRegion = rg;
                    break;
                }
            }
            this.entry_name.Text = m_point.Name;
            this.entry_device_name.Text = m_point.DeviceName;
            this.entry_point_name.Text = m_point.PointName;
            this.entry_region_name.Text = "第"+ m_point.Region.ToString()+"行";
        }

        public async Task GetDeviceGroupData()
        {
            try
            {
                // The dictionary is cleared before the request, while m_dataList is cleared only
                // on success, so after a failure the old list stays bound but the lookup table is
                // empty.
                m_deviceDict.Clear();
                // The argument is passed as it stands; its meaning belongs to the API.
                var arrResult = await ApiClient.GetInstance().GetDevicesCategoriesAsync(3);
                if (arrResult.Status == 0 && arrResult.Result != null)
                {
                    m_dataList.Clear();
                    foreach (DeviceBrif data in arrResult.Result)
                    {
                        DateTime dateTime;
                        // A parseable Time is reformatted as year-month-day with a 24-hour time; a
                        // null or unparseable one gets a fixed fallback string.
                        DeviceListItemModel device = new DeviceListItemModel {
                            Id = data.Id, ComCode = data.ComCode, Name = data.Name, DeviceType = data.DeviceType,
                            LastDate = DateTime.TryParse(data.Time, out dateTime)
                                ? dateTime.ToString("yyyy-MM-dd HH:mm:ss")
                                : "1975-01-01 00:00:00",
                            IsOnline = !data.OffAlm, VideoId = data.VideoId, IsVisible = true,
                            TypeId = data.TypeId, DevImage = string.IsNullOrEmpty(data.Image) ? string.Empty : data.Image,
                        };
                        m_dataList.Add(device);
                        // With duplicate ComCodes the first device is kept in the dictionary,
                        // although every device still goes into m_dataList.
                        m_deviceDict.TryAdd(data.ComCode, device);
                    }
                    // Setting ItemsSource to null first forces the list view to rebind, because
                    // the same list instance is assigned again.
                    lvw_devices.ItemsSource = null;
                    lvw_devices.ItemsSource = m_dataList;
                }
                else if (arrResult.Status == -2)
                {
                    // Status -2 marks the shared cache as logged out and returns to the root page.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await this.Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Returns an empty list on an exception, a nonzero status or a null result, so callers
        /// always get a list to bind.
        /// </summary>
        private async Task<List<PointDataModel>> PointInit(int deviceId)
        {
            List<PointDataModel> pointList = new List<PointDataModel>();
            try
            {
                // Points are keyed by Id, so a duplicate Id keeps the first point; the counter
                // still advances, so with ids 5, 5, 7 the kept points get OrderNo 1 and 3.
                ConcurrentDictionary<int, PointDataModel> pointDictionary = new ConcurrentDictionary<int, PointDataModel>();
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                if (result.Status == 0)
                {
                    var points = result.Result;
                    if (points != null)
                    {
                        pointDictionary.Clear();
                        PointDataModel point;
                        int i = 1;
                        foreach (IotPoint loggerData in points)
                        {
                            point = new PointDataModel {
                                Id = loggerData.Id,
                                Name = loggerData.Name,
                                SignalType = loggerData.SignalType,
                                DataType = loggerData.DataType,
                                RwMode = loggerData.RwMode,
                                Value = loggerData.Value,
                                Unit = loggerData.Unit,
                                UpdateTime = loggerData.UpdateTime,
                                DeviceTypeId = 18
                            };
                            point.OrderNo = i++;
                            pointDictionary.TryAdd(point.Id, point);
                        }
                        // Dictionary enumeration order is not defined, so sorting by OrderNo
                        // restores the order the API returned.
                        pointList = pointDictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            return pointList;
        }

        private async void SaveTimeDevice_Clicked(object sender, EventArgs e)
        {
            // Accounts with a Level above 3 are refused before any validation.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            string name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                await DisplayAlert(string.Empty , "请输入名称", "确定");
                return;
            }
            if (m_currentDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            if(m_currentPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备数据点");
                return;
            }
            if (m_currentRegion == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择分区");
                return;
            }
            try
            {
                PostLEDPoint postLEDPoint = new PostLEDPoint {
                    Name = name,
                    PointId = m_currentPoint.Id,
                };
                // The record's own Id selects the entry to update; the body carries the new name
                // and the chosen point's Id, and the region goes in the path.
                Iiot.Api.Result result = await ApiClient.GetInstance().PutLEDRegionPoints(m_id, m_currentRegion.Id, m_point.Id ,postLEDPoint);
                if (result.Status == 0)
                {
                    // Only the success branch flags the parent; the failure branch pops too and
                    // shows the server's message without requesting a reload.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("网络信号差，请检查网络");
            }
        }

        /// <summary>
        /// The lock with m_disposed turns repeated taps into no-ops; the shared TimingPoints cache
        /// is cleared before leaving, and PopAsync is not awaited.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    CommonCache.GetInstance().TimingPoints.Clear();
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Both hide calls also hide lvw_regions through their trailing lines, so any open picker
        /// closes.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowDevicePopView(false);
            ShowPointPopView(false);
        }

        /// <summary>
        /// Async void, so when the device list is empty the overlay opens only after the fetch
        /// finishes, and callers do not wait for it.
        /// </summary>
        private async void ShowDevicePopView(bool bShow)
        {
            if (bShow)
            {
                if (m_dataList.Count == 0)
                {
                    await GetDeviceGroupData();
                }
                this.bgStack.IsVisible = true;
                this.groupStack.IsVisible = true;
                this.groupView.IsVisible = true;
                this.lvw_devices.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.groupStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.lvw_devices.IsVisible = false;
            }
            // Runs for both show and hide, keeping the other two lists hidden while the overlay
            // parts are shared.
            this.lvw_points.IsVisible = false;
            this.lvw_regions.IsVisible = false;
        }

        private void ShowPointPopView(bool bShow)
        {
            if (bShow)
            {
                this.bgStack.IsVisible = true;
                this.groupStack.IsVisible = true;
                this.groupView.IsVisible = true;
                this.lvw_points.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.groupStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.lvw_points.IsVisible = false;
            }
            this.lvw_devices.IsVisible = false;
            this.lvw_regions.IsVisible = false;
        }

        private void ShowRegionPopView(bool bShow)
        {
            if (bShow)
            {
                // A null region collection leaves the previous ItemsSource in place.
                if (m_regionGroup != null)
                {
                    this.lvw_regions.ItemsSource = m_regionGroup;
                }
                this.bgStack.IsVisible = true;
                this.groupStack.IsVisible = true;
                this.groupView.IsVisible = true;
                this.lvw_regions.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.groupStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.lvw_regions.IsVisible = false;
            }
            this.lvw_points.IsVisible = false;
            this.lvw_devices.IsVisible = false;
        }

        private void Device_Tapped(object sender, EventArgs e)
        {
            ShowDevicePopView(true);
        }

        private void Point_Tapped(object sender, EventArgs e)
        {
            ShowPointPopView(true);
        }

        private void Region_Tapped(object sender, EventArgs e)
        {
            ShowRegionPopView(true);
        }

        private void lvw_devices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceListItemModel device)
            {
                m_currentDevice = device;
                entry_device_name.Text = device.Name +"("+device.ComCode+")";
                // Not awaited, so the overlay closes at once, and the point list and entry update
                // when the fetch completes.
                UpdatePoints(device);
            }
            ShowDevicePopView(false);

        }

        /// <summary>
        /// Loads points through m_currentDevice, which the device handler has just set to this same
        /// device. After a successful load the first point is selected automatically, so the old
        /// point never stays paired with a new device.
        /// </summary>
        private async void UpdatePoints(DeviceListItemModel device)
        {
            if(device != null)
            {
                List<PointDataModel> pointsList = await PointInit(m_currentDevice.Id);
                this.lvw_points.ItemsSource = pointsList;
                if (pointsList != null && pointsList.Count > 0)
                {
                    m_currentPoint = pointsList[0];
                    entry_point_name.Text = m_currentPoint.Name;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
            }
            
        }

        /// <summary>
        /// Tapping a point makes it the current point and closes the overlay; a null selection only
        /// closes it.
        /// </summary>
        private void lvw_points_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel point)
            {
                m_currentPoint = point;
                entry_point_name.Text = point.Name;
            }
            ShowPointPopView(false);
        }

        /// <summary>
        /// Selecting a region replaces the numeric text from OnAppearing with the group's Name.
        /// </summary>
        private void lvw_regins_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is RegionsGroup rg)
            {
                m_currentRegion = rg;
                entry_region_name.Text = rg.Name;
            }
            ShowRegionPopView(false);
        }

        /// <summary>
        /// Focusing these entries hides the keyboard and opens a picker instead of allowing typing;
        /// only CustomEntry senders open it.
        /// </summary>
        private void CustomEntry_Focused_region(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is IOTPlatform.Views.CustomEntry customEntry)
            {
                ShowRegionPopView(true);
            }
        }
        private void CustomEntry_Focused_device(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is IOTPlatform.Views.CustomEntry customEntry)
            {
                ShowDevicePopView(true);
            }
        }
        private void CustomEntry_Focused_point(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is IOTPlatform.Views.CustomEntry customEntry)
            {
                ShowPointPopView(true);
            }
        }
    }
}
