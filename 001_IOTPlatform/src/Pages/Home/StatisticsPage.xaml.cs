/*
 * Shows a statistics page where the user picks a device type, then a device, from one shared popup
 * list filled from the service API. On first appearance the device types are loaded once into
 * m_typeList. Picking a type reloads the device group root, queries device status filtered by that
 * root's path, keeps devices of the chosen type in m_dataList and loads points for the first of
 * them. Picking a device from the popup loads its points, and m_pointId holds the first point's
 * id. Any call reporting an invalid token shows an alert, clears the login flag and returns to the
 * navigation root, while exceptions become a short toast.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using zaldeVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage
    {
        /// <summary>
        /// Id of the first point returned for the last loaded device; left unchanged when the
        /// device has no points or the request does not succeed.
        /// </summary>
        private int m_pointId;
        /// <summary>
        /// Set once the back button has popped the page, so later taps do not pop again.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Device group root, fetched again on each type selection; its Path builds the status
        /// query filter.
        /// </summary>
        private DevGroup m_root;
        /// <summary>
        /// 0 until device types have been loaded, 1 afterwards; an int so Thread.VolatileRead and
        /// VolatileWrite can be used on it.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Device types shown in the popup, filled only by GetDeviceGroupData.
        /// </summary>
        private readonly List<DeviceTypeList> m_typeList = new List<DeviceTypeList>();
        /// <summary>
        /// Devices of the selected type; cleared and refilled by each DealwithData call whose
        /// result is successful and non-null.
        /// </summary>
        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();
        public StatisticsPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // GetDeviceGroupData catches its own exceptions and returns normally, so the flag
            // becomes 1 after the first attempt even if nothing was loaded, and later appearances
            // do not reload.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await GetDeviceGroupData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            DataVisible.IsVisible = false;
            // Resets the start date on every appearance to the current time minus one day, e.g.
            // opening on the 10th at 09:00 gives the 9th.
            dpStartDate.Date = DateTime.Now.AddDays(-1.0);
        }

        #region Event Process
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Checked and set inside the lock so two quick taps cannot both reach PopAsync.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void TapGestureRecognizer_BGStackTapped(object sender, EventArgs e)
        {
            // Tapping the dimmed background closes the popup without choosing anything.
            UpdateDataTypeView(false);
        }

        //单击设备类型栏，弹出设备类型列表
        private void TapGestureRecognizer_Tapped_DataType(object sender, EventArgs e)
        {
            UpdateDataTypeView(true);
            // Clearing ItemsSource first and then assigning a fresh copy makes the list view take
            // a new collection each time; height is 50 per row, e.g. 4 types give 200.
            dataType_listView.ItemsSource = null;
            dataType_listView.ItemsSource = m_typeList.ToList();
            dataType_listView.HeightRequest = m_typeList.Count * 50;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            UpdateDataTypeView(true);
            dataType_listView.ItemsSource = null;
            // The same popup list now shows devices; LvwDevices_ItemSelected tells the two kinds
            // apart by the item's type.
            dataType_listView.ItemsSource = m_dataList.ToList();
            dataType_listView.HeightRequest = m_dataList.Count * 50;
        }
        private async void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateDataTypeView(false);
            if (e.SelectedItem is DeviceTypeList device)
            {
                lbl_DevtyepName.Text = device.Name;
                var result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                if (result.Status == ResultStatus.Successful)
                {
                    // Any status other than success or invalid token falls through to an empty
                    // DevGroup, so the status query still runs using that group's Path.
                    m_root = new DevGroup(result.Result);
                }
                else if (result.Status == ResultStatus.TokenInvalid)
                {
                    await ResultTokenInvalid();
                    return;
                }
                else
                {
                    m_root = new DevGroup();
                }
                
                // %25 is the URL-encoded percent sign, so the filter is a LIKE prefix match on the
                // root group's path; the type name then narrows the results.
                await DealwithData("grouppath like'" + m_root.Path + "%25'", device.Name);
            }

            if (e.SelectedItem is DeviceListItemModel dataModel)
            {
                lbl_DevName.Text = dataModel.Name;
                await Point(dataModel.Id);
            }
            // Clearing the selection lets the same row be picked again; it raises ItemSelected
            // with a null item, which matches neither branch above.
            dataType_listView.SelectedItem = null;
        }
        #endregion

        private async Task Point(int devId)
        {
            try
            {
                // Points are mapped into PointDataModel objects, but only the first one's Id is
                // kept in m_pointId.
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(devId);
                if (result.Status == ResultStatus.Successful)
                {
                    List<PointDataModel> pointList = new List<PointDataModel>();
                    if (result.Result != null)
                    {
                        foreach (IotPoint item in result.Result)
                        {
                            pointList.Add(new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime
                            });
                        }

                        if (pointList.Count > 0)
                            m_pointId = pointList[0].Id;
                    }
                }
                else if (result.Status == ResultStatus.TokenInvalid)
                {
                    // On an invalid token the page is left through ResultTokenInvalid and nothing
                    // else here runs.
                    await ResultTokenInvalid(); return;
                }
            }
            catch (Exception)
            {
                // Any exception, network or otherwise, shows the same fixed toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //统一处理返回数据
        public async Task DealwithData(string where, string DevType)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicesStatusAsync(where);
                if (result.Status == ResultStatus.Successful)
                {
                    if (result.Result != null)
                    {
                        // The old list is kept when the call fails or returns null; it is replaced
                        // only here.
                        m_dataList.Clear();
                        int onlineCount = 0;
                        foreach (DeviceBrif p in result.Result)
                        {
                            // With a type name only devices whose DeviceType matches are kept;
                            // with null every device except TypeId 0 is kept and online ones are
                            // counted.
                            if (DevType != null)
                            {
                                //返回指定设备类型列表
                                if (p.DeviceType == DevType)
                                {
                                    // Time is re-formatted as yyyy-MM-dd HH:mm:ss when it parses,
                                    // otherwise a fixed fallback date is shown.
                                    m_dataList.Add(new DeviceListItemModel
                                    {
                                        Id = p.Id,
                                        ComCode = p.ComCode,
                                        Name = p.Name,
                                        DeviceType = p.DeviceType,
                                        LastDate = DateTime.TryParse(p.Time, out var date) ? date.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                        IsOnline = !p.OffAlm,
                                        VideoId = p.VideoId,
                                        DevImage = string.IsNullOrEmpty(p.Image) ? string.Empty : p.Image
                                    });
                                }
                            }
                            else
                            {
                                //仅以设备类型分类汇总
                                if (p.TypeId == 0) continue;
                                m_dataList.Add(new DeviceListItemModel
                                {
                                    Id = p.Id,
                                    ComCode = p.ComCode,
                                    Name = p.Name,
                                    DeviceType = p.DeviceType,
                                    LastDate = DateTime.TryParse(p.Time, out var date) ? date.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                    IsOnline = !p.OffAlm,
                                    VideoId = p.VideoId,
                                    DevImage = string.IsNullOrEmpty(p.Image) ? string.Empty : p.Image
                                });

                                // OffAlm true means offline, so IsOnline is its negation and only
                                // non-alarmed devices increase the count.
                                if (!p.OffAlm) onlineCount++;
                            }
                        }
                        // After filling, the first device becomes the current one and its points
                        // are loaded; an empty list clears the device label.
                        if (m_dataList.Count > 0)
                        {
                            if (m_dataList[0].Name != null)
                            {
                                lbl_DevName.Text = m_dataList[0].Name;
                                await Point(m_dataList[0].Id);
                            }
                        }
                        else
                        {
                            lbl_DevName.Text = string.Empty;
                        }
                    }
                }
                else
                {
                    if (result.Status == ResultStatus.TokenInvalid)
                    {
                        await ResultTokenInvalid(); return;
                    }
                    // Other failures show the server's message text.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// token无效
        /// </summary>
        /// <returns></returns>
        private async Task ResultTokenInvalid()
        {
            // The alert is awaited first, so the login flag is cleared and the stack popped only
            // after the user dismisses it.
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync(); return;
        }

        //设备类型数据
        public async Task GetDeviceGroupData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceTypeAsync();
                if (result.Status == ResultStatus.Successful)
                {
                    if (result.Result != null)
                    {
                        foreach (var item in result.Result)
                        {
                            // Types with this exact name never appear in the type popup.
                            if (item.Name == "链路设备")
                                continue;
                            // The type's Description is stored as DeviceType; a null or empty
                            // image becomes string.Empty.
                            m_typeList.Add(new DeviceTypeList
                            {
                                Id = item.Id,
                                Name = item.Name,
                                DeviceType = item.Description,
                                DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                            });
                        }
                    }
                }
                else
                {
                    if (result.Status == ResultStatus.TokenInvalid)
                    {
                        await ResultTokenInvalid(); return;
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #region 数据视图切换显示控制
        //更新视图显示设置
        private void UpdateDataTypeView(bool show)
        {
            // Background and list panel are always shown or hidden together, so the list never
            // appears without its dismissing backdrop.
            if (show)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
            }
        }
        #endregion

    }
}
