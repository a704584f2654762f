/*
 * Lets the user pick devices from a server-loaded list and submit them as timing points for one
 * schedule group. The constructor chosen sets the mode: the parameterless one loads every device
 * category and saving only closes the page, while the group constructor loads one device's type
 * categories and posts the picks under the given id. Checkbox toggles collect picked rows in the
 * shared `CommonCache` `TimingPoints` list, which save reads. Both constructors and the back
 * button clear that list, so picks never carry over between pages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Pages.Me.Timing.cell;
using System.Linq;
using IOTPlatform.Pages.Messages;

namespace IOTPlatform.Pages.Me.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimingDevicePage : ContentPage
    {
        /// <summary>
        /// Guards the back button so repeated taps pop the page only once.
        /// </summary>
        bool m_disposed = false;
        public static string DeviceID = "ID";
        private readonly bool m_GroupPoint;
        private readonly long m_Id;
        private readonly int m_macId;
        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();//设备列表集合
        /// <summary>
        /// Replaced by the caller's dictionary in the group constructor and read by IsExistence.
        /// Otherwise it stays empty.
        /// </summary>
        private readonly ConcurrentDictionary<int, RoundPointsList> m_lists = new ConcurrentDictionary<int, RoundPointsList>();
        /// <summary>
        /// Static, so every instance of the page shares it. Each constructor clears it, and the
        /// checkbox handler points it at the cache list, so both names then refer to one list.
        /// </summary>
        private static List<DeviceListItemModel> m_timingPoints = new List<DeviceListItemModel>();//设备点次

        public AddTimingDevicePage()//添加点位入口
        {
            // The load method is started without being awaited. It runs until its first await, and
            // the list view fills in later.
            InitializeComponent();
            GetDeviceGroupData();
            m_timingPoints.Clear();
            m_GroupPoint = false;
            CommonCache.GetInstance().TimingPoints.Clear();
        }
        /// <summary>
        /// Group mode. Here id is the group that save posts to, and devId picks which device's
        /// categories are listed.
        /// </summary>
        public AddTimingDevicePage(long id, bool bgroup, ConcurrentDictionary<int, RoundPointsList> list, int devId)//添加点位入口
        {
            InitializeComponent();
            m_lists = list;
            m_GroupPoint = bgroup;
            m_timingPoints.Clear();
            m_Id = id;
            m_macId = devId;
            CommonCache.GetInstance().TimingPoints.Clear();
            GetRoundDeviceGroupData();
        }

        void IbtnBack_Click(object sender, EventArgs e)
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
        /// 赋值
        /// </summary>
        public static List<DeviceListItemModel> TimingDevice
        {
            // Swaps the static list for the caller's list. Nothing is copied or cleared here.
            set => m_timingPoints = value;
        }
        /// <summary>
        /// Loads the type categories for m_macId (the `2` argument is passed as given) and maps
        /// each entry into a list row. Status 0 with data fills the list, status -2 means the login
        /// has expired, and any other status changes nothing.
        /// </summary>
        public async System.Threading.Tasks.Task GetRoundDeviceGroupData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicesTypeCategoriesAsync(m_macId, 2);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        m_dataList.Clear();
                        foreach (var item in result.Result)
                        {
                           // An unparsable time shows the fixed 1975 fallback text. The row counts
                           // as online whenever the alarm flag is off, and a null image becomes an
                           // empty string.
                           m_dataList.Add(new DeviceListItemModel()
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                DeviceType = item.DeviceType,
                                LastDate = DateTime.TryParse(item.Time, out DateTime result1) ? result1.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !item.OffAlm,
                                VideoId = item.VideoId,
                                TypeId = item.TypeId,
                                IsVisible = true,
                                DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image
                            });
                        }
                        // Setting ItemsSource to null first forces the view to rebind, because the
                        // same list object is assigned again.
                        lvwDevices.ItemsSource = null;
                        lvwDevices.ItemsSource = m_dataList;
                        // Gives each row 50 units, so for example 6 devices make the list 300
                        // tall.
                        lvwDevices.HeightRequest = m_dataList.Count * 50;
                    }
                }
                else if (result.Status == -2)
                {
                    await ResultTokenInvalid();
                }
            }
            catch (Exception)
            {
                // Any exception, whether from the network call or from the mapping, ends up as
                // this one toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Linear search over a snapshot of the dictionary values. It returns the first entry whose
        /// Deviceid matches, or (false, null) when nothing matches.
        /// </summary>
        private (bool, RoundPointsList) IsExistence(int devId)
        {

            List<RoundPointsList> lists = m_lists.Values.ToList();
            for (int i = 0; i < lists.Count; i++)
            {
                if (devId == lists[i].Deviceid)
                {
                    return (true, lists[i]);
                }
            }
            return (false, null);
        }
        /// <summary>
        /// 添加点位界面
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task GetDeviceGroupData()
        {
            try
            {
                // Same mapping as the group loader, but with no height set, so the list keeps its
                // layout height.
                var result = await ApiClient.GetInstance().GetDevicesCategoriesAsync(2);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        m_dataList.Clear();
                        foreach (var item in result.Result)
                        {
                            m_dataList.Add(new DeviceListItemModel()
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                DeviceType = item.DeviceType,
                                LastDate = DateTime.TryParse(item.Time, out DateTime result1) ? result1.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                IsOnline = !item.OffAlm,
                                VideoId = item.VideoId,
                                TypeId = item.TypeId,
                                IsVisible = true,
                                DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image
                            });
                        }
                        lvwDevices.ItemsSource = null;
                        lvwDevices.ItemsSource = m_dataList;
                    }
                }
                else if (result.Status == -2)
                {
                    await ResultTokenInvalid();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Shows the alert, marks the user as logged out, then pops to the root page, in that
        /// order.
        /// </summary>
        async System.Threading.Tasks.Task ResultTokenInvalid()//登陆超时-
        {
            await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }
        async void SaveTimeDevice_Clicked(object sender, EventArgs e)//保存点
        {
            // Any user level above 3 is refused before any work is done.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (m_timingPoints != null)
                {
                    if (m_GroupPoint)
                    {
                        // Reads the shared list the checkboxes filled, not m_timingPoints,
                        // although both may refer to the same list after a toggle.
                        List<DeviceListItemModel> list = CommonCache.GetInstance().TimingPoints;
                        if (list == null || list.Count == 0)
                        {
                            await this.DisplayAlert(string.Empty, "请选择设备", "确定");
                            return;
                        }
                        List<Iiot.Timing.Models.PostPoints> vs = new List<Iiot.Timing.Models.PostPoints>();
                        for (int i = 0; i < list.Count; i++)
                        {
                            DeviceListItemModel item = list[i];
                            // An item carrying its own CheckPoints adds all of them as they are.
                            // Otherwise it adds one entry built from its Id and PointId, and
                            // PointId is 0 for rows picked by checkbox.
                            if (item.CheckPoints != null && item.CheckPoints.Count > 0)
                            {
                                vs.AddRange(item.CheckPoints);
                                continue;
                            }
                            // 追加
                            vs.Add(new Iiot.Timing.Models.PostPoints()
                            {
                                DeviceId = item.Id,
                                Address = item.PointId
                            });
                        }
                        if (vs.Count < 0)
                        {
                            return;
                        }

                        // The page is popped on failure as well as on success. The server message
                        // is toasted only on failure.
                        var res = await ApiClient.GetInstance().PostPintsGroups(m_Id, vs);
                        if (res.Status == 0)
                        {
                            await Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("添加成功");
                        }
                        else
                        {
                            await Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                        }
                    }
                    else
                    {
                        // Outside group mode nothing is sent; the page just closes.
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("网络信号差，请检查网络");
            }
        }
        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            Console.WriteLine(e);
            // Assumes the checkbox sits two levels under the row's ViewCell. With any other
            // layout, view is null and the toggle is ignored.
            ViewCell view = (sender as CheckBox).Parent.Parent as ViewCell;
            if (view != null)
            {
                // Rebinds the static field to the cache list, so the adds and removes below change
                // the cache that save reads.
                m_timingPoints = CommonCache.GetInstance().TimingPoints;
                DeviceListItemModel ss = view.BindingContext as DeviceListItemModel;
                // AddTimingInfo returns the same object, so model and ss are one reference. The
                // Contains test and Remove therefore match the exact row.
                DeviceListItemModel model = AddTimingInfo(ss, 0);
                if (m_timingPoints.Count == 0)
                {
                    m_timingPoints.Add(model);
                }
                else if (!m_timingPoints.Contains(ss))
                {
                    m_timingPoints.Add(model);
                }
                else
                {
                    // A row already in the list is taken out, so each check or uncheck flips its
                    // membership.
                    m_timingPoints.Remove(model);
                }
            }
        }

        /// <summary>
        /// Writes the point number into the given model in place and returns that same instance,
        /// not a copy.
        /// </summary>
        public static DeviceListItemModel AddTimingInfo(DeviceListItemModel model, int point)//添加点
        {
            model.PointId = point;
            return model;
        }
    }
}
