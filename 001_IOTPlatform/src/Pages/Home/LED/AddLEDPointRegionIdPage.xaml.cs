/*
 * Lets the user attach one device data point, under a name they type, to the LED region passed in.
 * Focusing or tapping the device field loads the device list into a shared overlay, and choosing a
 * device sets m_currentDevice. The point field then loads that device's points into the same
 * overlay, and choosing one sets m_currentPoint. Both overlay methods toggle the shared background
 * views and hide the other list, so only one list shows at a time. Saving checks access level,
 * name, device and point in that order, posts the point, flags the parent page to reload and pops.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Iiot.Api.Models;
using Iiot.Api;
using System.Threading.Tasks;
using IOTPlatform.Services;
using IOTPlatform.Model;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Collections.Concurrent;
using Iiot.Timing.Models;
using IOTPlatform.DataLogic;
using System.Collections.ObjectModel;
using IOTPlatform.Home.LED;
using IOTPlatform.Views;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLEDPointRegionIdPage : ContentPage
    {
        /// <summary>
        /// Guards the back handler so that TimingPoints is cleared and the page popped once, even
        /// when the back button is tapped repeatedly.
        /// </summary>
        bool m_disposed = false;

        /// <summary>
        /// Sent as the first argument of PostLEDRegionPoints, ahead of the region id.
        /// </summary>
        private readonly int m_id;
        private DeviceListItemModel m_currentDevice = null;
        private PointDataModel m_currentPoint = null;
        private RegionsGroup m_currentRegion = null;
        /// <summary>
        /// Receives IsDataReUpdate = true only after a save that returns status 0.
        /// </summary>
        private IDataUpdatable m_parentReload = null;

        /// <summary>
        /// Reused on every fetch: it is cleared and refilled, not replaced.
        /// </summary>
        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();
        private ObservableCollection<RegionsGroup> m_regionGroup = new ObservableCollection<RegionsGroup>();

        public AddLEDPointRegionIdPage(int id, RegionsGroup group, ObservableCollection<RegionsGroup> regions, IDataUpdatable dataReload)
        {
            InitializeComponent();

            m_id = id;
            m_currentRegion = group;
            m_regionGroup = regions;
            m_parentReload = dataReload;

            // The constructor reads group.Name at once, so a null group throws here.
            lbl_region_name.Text = group.Name;
        }

        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <returns></returns>
        public async Task GetDeviceGroupData()
        {
            try
            {
                // Status 0 with a non-null result fills the list and status -2 handles login
                // timeout. Any other status does nothing, and the list keeps its previous
                // contents.
                var result = await ApiClient.GetInstance().GetDevicesCategoriesAsync(3);
                if (result.Status == 0 && result.Result != null)
                {
                    m_dataList.Clear();

                    foreach (var item in result.Result)
                    {
                        // A time string that fails to parse is shown as the fixed placeholder date
                        // rather than skipping the device.
                        bool isParsed = DateTime.TryParse(item.Time, out DateTime datetimes);

                        m_dataList.Add(new DeviceListItemModel()
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            DeviceType = item.DeviceType,
                            LastDate = isParsed ? datetimes.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            IsOnline = !item.OffAlm,
                            VideoId = item.VideoId,
                            IsVisible = true,
                            TypeId = item.TypeId,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image
                        });
                    }

                    // The same list instance is reassigned, so clearing ItemsSource first makes
                    // the ListView see a changed value and rebind.
                    lvw_devices.ItemsSource = null;
                    lvw_devices.ItemsSource = m_dataList;
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");

                    // Marks the session as logged out before returning to the root page.
                    CommonCache.GetInstance().Islogin = false;

                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                // Any exception in the block, including one from the alert or navigation, ends in
                // this one network message.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void SaveTimeDevice_Clicked(object sender, EventArgs e)
        {
            // Levels greater than 3 are refused before any input is checked.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

                return;
            }

            var led_name = entry_name.Text;
            if (string.IsNullOrEmpty(led_name))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");

                return;
            }

            if (m_currentDevice == null)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择设备");

                return;
            }

            if (m_currentPoint == null)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择设备数据点");

                return;
            }

            try
            {
                // Only the selected point's id goes into the request. The chosen device just leads
                // to the point list.
                var result = await ApiClient.GetInstance().PostLEDRegionPoints(m_id, m_currentRegion.Id, new PostLEDPoint() { Name = led_name, PointId = m_currentPoint.Id });
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;

                    await Navigation.PopAsync();
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    // The page is popped on failure too, and the server's message is shown after
                    // leaving.
                    await Navigation.PopAsync();

                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络信号差，请检查网络");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Locking plus the flag makes the clear-and-pop sequence run at most once.
            lock (this)
            {
                if (m_disposed == false)
                {
                    CommonCache.GetInstance().TimingPoints.Clear();

                    // PopAsync is not awaited, and the flag is set straight after the call.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 初始化数据点
        /// </summary>
        private async void PointInit(int deviceId)
        {
            try
            {
                // Keyed by point id, so TryAdd drops a repeated id and keeps the first one. For
                // ids 5, 7, 5 the entries get OrderNo 1 and 2, the second 5 is numbered 3 and
                // discarded, and two points are listed.
                var m_pointDictionary = new ConcurrentDictionary<int, PointDataModel>();

                var result = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                if (result.Status == 0)
                {
                    var pointDatas = result.Result;

                    if (pointDatas != null)
                    {
                        m_pointDictionary.Clear();

                        int index = 1;
                        foreach (var p in pointDatas)
                        {
                            PointDataModel item = new PointDataModel()
                            {
                                Id = p.Id,
                                Name = p.Name,
                                SignalType = p.SignalType,
                                DataType = p.DataType,
                                RwMode = p.RwMode,
                                Value = p.Value,
                                Unit = p.Unit,
                                UpdateTime = p.UpdateTime,
                                DeviceTypeId = 18
                            };

                            // OrderNo records the server's order because the dictionary does not
                            // keep insertion order when enumerated.
                            item.OrderNo = index++;
                            m_pointDictionary.TryAdd(item.Id, item);
                        }
                        
                        // Sorting by OrderNo restores the server order, e.g. entries 2 then 1 are
                        // listed as 1, 2.
                        lvw_points.ItemsSource = m_pointDictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #region 设备及数据点分页

        /// <summary>
        /// Tapping the dimmed background closes whichever list is open.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            this.ShowDevicePopView(false);
            this.ShowPointPopView(false);
        }

        /// <summary>
        /// async void: the device request finishes before the overlay appears. If it fails, the
        /// overlay still opens with the previous list.
        /// </summary>
        private async void ShowDevicePopView(bool bShow)
        {
            if (bShow)
            {
                await GetDeviceGroupData();       // 设备数据

                bgStack.IsVisible = true;

                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_devices.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;

                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_devices.IsVisible = false;
            }

            // The points list is hidden in both branches, so the device list never shares the
            // overlay with it.
            lvw_points.IsVisible = false;
        }

        /// <summary>
        /// PointInit is async and not awaited. The overlay opens at once and the points appear when
        /// the request returns.
        /// </summary>
        private void ShowPointPopView(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;

                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_points.IsVisible = true;

                // Without a device the overlay still opens, with whatever points were loaded last,
                // and a toast asks for a device.
                if (m_currentDevice != null)
                {
                    // 点数据
                    PointInit(m_currentDevice.Id);
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择设备");
                }
            }
            else
            {
                bgStack.IsVisible = false;

                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_points.IsVisible = false;
            }

            // Mirrors the device method: the device list is always hidden here.
            lvw_devices.IsVisible = false;
        }

        private void Device_Tapped(object sender, EventArgs e)
        {
            this.ShowDevicePopView(true);
        }

        private void Point_Tapped(object sender, EventArgs e)
        {
            this.ShowPointPopView(true);
        }

        /// <summary>
        /// A null selection still closes the overlay but leaves m_currentDevice and the field
        /// unchanged.
        /// </summary>
        private void lvw_devices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceListItemModel item = e.SelectedItem as DeviceListItemModel;

            if (item != null)
            {
                m_currentDevice = item;
                // The field shows the name and code, e.g. "Pump(12)".
                entry_device_name.Text = item.Name + "(" + item.ComCode + ")";
            }

            this.ShowDevicePopView(false);
        }

        private void lvw_points_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Same pattern as the device list: a non-null pick replaces m_currentPoint and always
            // closes the overlay.
            PointDataModel item = e.SelectedItem as PointDataModel;

            if (item != null)
            {
                m_currentPoint = item;
                entry_point_name.Text = item.Name;
            }

            this.ShowPointPopView(false);
        }

        /// <summary>
        /// The keyboard is hidden so the entry works as a picker trigger rather than a text field.
        /// </summary>
        private void CustomEntry_Focused_device(object sender, FocusEventArgs e)
        {
            // 取消键盘显示
            DependencyService.Get<Services.IKeyboardHelper>().HideKeyboard();

            // 显示下拉框
            if (sender is CustomEntry)
            {
                this.ShowDevicePopView(true);
            }
        }

        /// <summary>
        /// Same as the device entry, but opens the points list, which needs a device to be chosen
        /// first.
        /// </summary>
        private void CustomEntry_Focused_point(object sender, FocusEventArgs e)
        {
            // 取消键盘显示
            DependencyService.Get<Services.IKeyboardHelper>().HideKeyboard();

            // 显示下拉框
            if (sender is CustomEntry)
            {
                this.ShowPointPopView(true);
            }
        }
        #endregion

    }

}
