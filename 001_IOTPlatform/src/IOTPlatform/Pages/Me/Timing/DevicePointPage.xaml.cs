/*
 * Shows a list of devices fetched from the API and lets the user pick some to add as points under
 * the id given to the constructor. The constructor starts loading the devices, skipping any whose
 * ComCode already appears among the points it was passed. Each checkbox change adds or removes the
 * bound device in the TimingPoints list kept in CommonCache. The add button turns that selection
 * into PostPoints entries and sends them, after which the page closes and the selection is
 * cleared. The back button also closes the page and clears the static selection list.
 */
using Iiot.Api;
using Iiot.Api.Models;
using Iiot.Timing.Models;
using Point = Iiot.Timing.Models.Point;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using zaldeVia.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePointPage : ContentPage
    {
        private bool m_disposed;
        private readonly long m_id;
        /// <summary>
        /// Starts at 0 and is set to 1 only after the first load, so the constructor always starts
        /// one load.
        /// </summary>
        private readonly int m_dataLoad;
        public static string DeviceID = "ID";
        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();
        /// <summary>
        /// Device ComCodes already present here are hidden from the list; the constructor replaces
        /// this instance with the caller's dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<long, Point> m_listPoin = new ConcurrentDictionary<long, Point>();
        /// <summary>
        /// Static, so every instance of this page shares it; it holds the last selection list read
        /// from CommonCache.
        /// </summary>
        static List<DeviceListItemModel> m_timingPoints = new List<DeviceListItemModel>();
        public DevicePointPage(long id, ConcurrentDictionary<long, Point> listPoin)
        {
            InitializeComponent();
            m_id = id;
            m_listPoin.Clear();
            m_listPoin = listPoin;
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                // The returned task is not awaited, so the constructor returns before the devices
                // arrive; exceptions are caught inside the method.
                GetDeviceGroupData();
                Volatile.Write(ref m_dataLoad, value: 1);
            }
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        public async Task GetDeviceGroupData()
        {
            try
            {
                ArrayResult<DeviceBrif> re = await ApiClient.GetInstance().GetDevicesCategoriesAsync(2);
                if (re.Status == 0)
                {
                    if (re.Result != null)
                    {
                        m_dataList.Clear();
                        DeviceBrif[] devices = re.Result;
                        _ = devices.Length;
                        foreach (DeviceBrif dev in devices)
                        {
                            // With no existing points, every device is listed; otherwise
                            // IsExistence filters out devices whose ComCode already has a point.
                            if (m_listPoin.Count != 0)
                            {
                                if (!IsExistence(dev.ComCode))
                                {
                                    m_dataList.Add(new DeviceListItemModel
                                    {
                                        Id = dev.Id,
                                        ComCode = dev.ComCode,
                                        Name = dev.Name,
                                        DeviceType = dev.DeviceType,
                                        LastDate = DateTime.TryParse(dev.Time, out var d) ? d.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                        IsOnline = !dev.OffAlm,
                                        VideoId = dev.VideoId,
                                        IsVisible = true,
                                        TypeId = dev.TypeId,
                                        DevImage = string.IsNullOrEmpty(dev.Image) ? string.Empty : dev.Image
                                    });
                                }
                            }
                            else
                            {
                                m_dataList.Add(new DeviceListItemModel
                                {
                                    Id = dev.Id,
                                    ComCode = dev.ComCode,
                                    Name = dev.Name,
                                    DeviceType = dev.DeviceType,
                                    LastDate = DateTime.TryParse(dev.Time, out var d) ? d.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                    IsOnline = !dev.OffAlm,
                                    VideoId = dev.VideoId,
                                    IsVisible = true,
                                    TypeId = dev.TypeId,
                                    DevImage = string.IsNullOrEmpty(dev.Image) ? string.Empty : dev.Image
                                });
                            }
                        }
                        // Clearing ItemsSource first forces the ListView to rebind; it then gets a
                        // copy, so later changes to m_dataList do not affect the displayed rows.
                        lvwDevices.ItemsSource = null;
                        lvwDevices.ItemsSource = m_dataList.ToList();
                        // Gives each row 50 units, so four devices make the list 200 high.
                        lvwDevices.HeightRequest = m_dataList.Count * 50;
                    }
                }
                else if (re.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed request, is reported only as a short network
                // message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 判断数据是否存在
        /// </summary>
        /// <param name="PointList">数据</param>
        /// <returns></returns>
        private bool IsExistence(string PointList)
        {
            // Linear scan over all points with ordinal string equality; a null ComCode matches a
            // point whose ComCode is also null.
            foreach (Point poit in m_listPoin.Values)
            {
                if (PointList == poit.ComCode)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 返回事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Together with m_disposed, this guard lets only the first back click pop the page and
            // clear the selection, even if several clicks arrive.
            lock (this)
            {
                if (m_disposed != true)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                    m_timingPoints.Clear();
                }
            }
        }
        /// <summary>
        /// 添加点号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddPoint_Clicked(object sender, EventArgs e)
        {
            try
            {
                // An id of 0 makes the button do nothing.
                if (m_id != 0)
                {
                    m_timingPoints = CommonCache.GetInstance().TimingPoints;
                    if (m_timingPoints == null || m_timingPoints.Count == 0)
                    {
                        DisplayAlert(string.Empty, "请选择设备", "确定");
                        return;
                    }
                    List<PostPoints> aList = new List<PostPoints>();
                    // An item with its own CheckPoints contributes all of them; otherwise it
                    // becomes one entry built from its Id and PointId. Two items, one with three
                    // CheckPoints and one with none, give four entries.
                    for (int i = 0; i < m_timingPoints.Count; i++)
                    {
                        var ite = m_timingPoints[i];
                        if (ite.CheckPoints != null && ite.CheckPoints.Count > 0)
                        {
                            aList.AddRange(ite.CheckPoints);
                        }
                        else
                        {
                            aList.Add(new PostPoints { DeviceId = ite.Id, Address = ite.PointId });
                        }
                    }
                    // RequestAddPoints is async void and not awaited, so exceptions raised after
                    // its first await do not reach this catch block.
                    RequestAddPoints(aList);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async void RequestAddPoints(List<PostPoints> aList)
        {
            if (aList == null) return;
            // Whatever the result, the page is popped and a message is shown; afterwards the
            // shared selection in CommonCache is emptied.
            Result result = await ApiClient.GetInstance().AddPointsAsync(m_id, aList);
            if (result.Status == 0)
            {
                await Navigation.PopAsync();
                DependencyService.Get<IMessage>().ShortAlert("添加成功");
            }
            else
            {
                await Navigation.PopAsync();
                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            CommonCache.GetInstance().TimingPoints.Clear();
        }
        /// <summary>
        /// click事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            Console.WriteLine(e);
            // Relies on the CheckBox sitting two levels under its ViewCell in the XAML template;
            // with any other layout the cell is not found and the change is ignored.
            var btn = (sender as CheckBox).Parent.Parent as ViewCell;
            if (btn != null)
            {
                m_timingPoints = CommonCache.GetInstance().TimingPoints;
                DeviceListItemModel model = btn.BindingContext as DeviceListItemModel;
                // AddTimingInfo returns the same object it was given, so modelA and model are one
                // instance with PointId set to 0.
                DeviceListItemModel modelA = AddTimingInfo(model, 0);
                // The event fires both when checking and when unchecking, so membership is
                // toggled: an item not in the list is added and one already in it is removed.
                if (m_timingPoints.Count == 0)
                {
                    m_timingPoints.Add(modelA);
                }
                else
                {
                    if (!m_timingPoints.Contains(model))
                    {
                        m_timingPoints.Add(modelA);
                    }
                    else
                    {
                        m_timingPoints.Remove(modelA);
                    }
                }
                // Writes the updated list back so BtnAddPoint_Clicked sees the current selection.
                CommonCache.GetInstance().TimingPoints = m_timingPoints;
            }
        }
        /// <summary>
        /// 存储数据
        /// </summary>
        /// <param name="model"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static DeviceListItemModel AddTimingInfo(DeviceListItemModel model, int point)
        {
            // Mutates the passed model and returns that same instance rather than a copy.
            model.PointId = point;
            return model;
        }
    }
}
