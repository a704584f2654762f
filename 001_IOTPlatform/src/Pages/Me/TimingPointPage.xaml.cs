/*
 * Shows a list of devices on a page so the user can pick points to add to a timed task. On first
 * appearance it loads the device list from the API into a ListView. Each checkbox toggle adds or
 * removes a device in a selection list held in CommonCache. The add button turns that selection
 * into PostPoints entries and posts them with the task id. Both the back path and the add path
 * clear the selection: the back button clears the static list field, and the post clears the
 * cache.
 */
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    using zaldeVia.Services;
    using IOTPlatform.DataLogic;
    using IOTPlatform.Model;
    using Iiot.Api;
    using Iiot.Api.Models;
    using Iiot.Timing.Models;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// 定时巡检新建定时任务测点添加页面（单例页面）
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingPointPage : ContentPage
    {
        /// <summary>
        /// 是否实例已被Dispose
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 设备/规则回路ID
        /// </summary>
        public static string DeviceID = "ID";

        /// <summary>
        /// 定时任务ID
        /// </summary>
        readonly long m_id;

        /// <summary>
        /// 测点列表
        /// </summary>
        static private List<DeviceListItemModel> m_timingPoints = new List<DeviceListItemModel>();

        /// <summary>
        /// 数据加载标记
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 设备测点列表
        /// </summary>
        public readonly ObservableCollection<DeviceListItemModel> m_dataList = new ObservableCollection<DeviceListItemModel>();

        /// <summary>
        /// 设备监测记录集合
        /// </summary>
        private readonly ConcurrentDictionary<int, string> m_listPoin = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// 这个TimingPointPage中的构造函数
        /// </summary>
        /// <param name="id">id值</param>
        /// <param name="listPoin">list点位集合</param>
        public TimingPointPage(long id, ConcurrentDictionary<int, string> listPoin)
        {
            //1.初始化组件
            InitializeComponent();

            //2.初始化赋值
            m_id = id;

            // Clears the empty dictionary created by the field initializer; the next line then
            // replaces the field with the caller's dictionary, so the caller's entries are left
            // untouched.
            m_listPoin.Clear();

            // The page keeps the caller's dictionary by reference rather than copying its entries.
            m_listPoin = listPoin;
        }

        /// <summary>
        /// 重写页面出现方法
        /// </summary>
        protected override async void OnAppearing()
        {
            //1.
            base.OnAppearing();

            //2.如果数据加载为0
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // The list loads only while the flag is 0, so later appearances, such as returning
                // from a pushed page, keep the existing rows instead of clearing and reloading
                // them.
                await GetDeviceGroupData();

                // The flag is set once the awaited load finishes, even if the load failed, because
                // GetDeviceGroupData catches its own exceptions.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }


        }


        /// <summary>
        /// 获取设备类别列表
        /// </summary>
        /// <returns></returns>
        public async Task GetDeviceGroupData()
        {
            // Any exception from the request or the list building ends up in the catch below,
            // which shows a generic network message.
            try
            {
                //1.清空所有数据
                m_dataList.Clear();

                //2.获取设备相关分类所有设备
                ArrayResult<DeviceBrif> result = await ApiClient.GetInstance().GetDevicesCategoriesAsync(2);

                //3.如果设备分类请求返回成功的话
                if (result.Status == 0)
                {
                    //4.如果返回的不为空的话
                    if (result.Result != null)
                    {
                        //5.添加到设备列表中
                        foreach (DeviceBrif n in result.Result)
                        {
                            // A parsable time is normalised to the "yyyy-MM-dd HH:mm:ss" layout,
                            // so every row shows the same format whatever the server sent.
                            if (DateTime.TryParse(n.Time, out DateTime getTime))
                            {
                                //6.添加到列表中
                                m_dataList.Add(new DeviceListItemModel
                                {
                                    Id = n.Id,
                                    ComCode = n.ComCode,
                                    Name = n.Name,
                                    DeviceType = n.DeviceType,
                                    LastDate = getTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                    IsOnline = !n.OffAlm,
                                    VideoId = n.VideoId,
                                    IsVisible = true,
                                    TypeId=n.TypeId,
                                    DevImage = string.IsNullOrEmpty(n.Image) ? string.Empty : n.Image
                                });
                            }
                            //7.不是时间格式
                            else
                            {
                                // Rows whose time cannot be parsed still appear, with a fixed
                                // placeholder date string in place of a real time.
                                m_dataList.Add(new DeviceListItemModel
                                {
                                    Id = n.Id,
                                    ComCode = n.ComCode,
                                    Name = n.Name,
                                    DeviceType = n.DeviceType,
                                    LastDate = "1975-01-01 00:00:00",
                                    IsOnline = !n.OffAlm,
                                    VideoId = n.VideoId,
                                    IsVisible = true,
                                    TypeId=n.TypeId,
                                    DevImage = string.IsNullOrEmpty(n.Image) ? string.Empty : n.Image
                                });
                            }
                        }

                        //8.隐式重绘ListView值
                        lvwDevices.ItemsSource = null;

                        // Setting null first and then assigning a fresh List copy makes the
                        // ListView rebind. Because it is a copy, later changes to m_dataList will
                        // not show until ItemsSource is assigned again.
                        lvwDevices.ItemsSource = m_dataList.ToList();

                        //9.动态设置listview的高度
                        lvwDevices.HeightRequest = m_dataList.Count * 50;
                    }
                }
                //10.请求失败
                else
                {
                    // A nonzero Status means the server rejected the request, and its own message
                    // is shown.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }

            }
            catch
            {
                // This runs only for exceptions, not for a nonzero Status.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 判断设备测点是否存在
        /// </summary>
        /// <returns>结果</returns>
        private bool IsExistence()
        {
            // Returns false for every call, so the duplicate check in BtnAddPoint_Clicked never
            // stops the request.
            return false;
        }

        //1.返回按钮
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the m_disposed flag make a repeated tap do nothing, so the page is
            // popped and the list is cleared only once per instance.
            lock (this)
            {
                //1.如果实例未被Dispose
                if (!m_disposed)
                {
                    //2.TimingPointPage出栈
                    Navigation.PopAsync();

                    //3.Dispose实例被标记
                    m_disposed = true;

                    //清空添加列表
                    m_timingPoints.Clear();
                }
            }
        }

        //2.添加测点
        void BtnAddPoint_Clicked(object sender, EventArgs e)
        {
            // Nothing happens when m_id is 0, because there is no task to add points to.
            try
            {
                //1.如果设备ID不为0
                if (m_id != 0)
                {
                    //2.实例化常量缓存
                    m_timingPoints = CommonCache.GetInstance().TimingPoints;

                    //3.为空
                    if (m_timingPoints == null || m_timingPoints.Count == 0)
                    {
                        // DisplayAlert is not awaited; the method returns at once and leaves the
                        // alert on screen.
                        DisplayAlert(string.Empty, "请选择设备", "确定");

                        return;
                    }

                    //4.判断测点是否已经存在
                    if (IsExistence())
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备测点已存在");

                        return;
                    }

                    //5.解析为后台可用的列表
                    List<PostPoints> list = new List<PostPoints>();

                    // Each selected device adds all of its CheckPoints when it has any. Otherwise
                    // it adds one entry built from its Id and PointId. For example, device A with
                    // 3 check points and device B with none give 4 entries.
                    for (int i = 0; i < m_timingPoints.Count; i++)
                    {
                        //6.遍历添加点位
                        DeviceListItemModel model = m_timingPoints[i];

                        //7.点位列表存在
                        if (model.CheckPoints != null && model.CheckPoints.Count > 0)
                        {
                            list.AddRange(model.CheckPoints);                            
                        }
                        //8.不存在的话
                        else
                        {
                            // PointId here is the value set by AddTimingInfo, which the checkbox
                            // handler sets to 0.
                            list.Add(
                                   new PostPoints
                                   {
                                       DeviceId = model.Id,
                                       Address = model.PointId
                                   }
                               );
                        }
                    }

                    //9.请求添加的接口
                    RequestAddPoints(list);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 请求添加的接口
        /// </summary>
        /// <param name="aList">测点ID集合</param>
        private async void RequestAddPoints(List<PostPoints> aList)
        {
            //1.如果为空的话
            if (aList == null)
            {
                // BtnAddPoint_Clicked always passes a list, so this return matters only for other
                // callers.
                return;
            }

            // Exceptions from the request or from navigation are caught below, and the cache clear
            // after them is then skipped.
            try
            {
                //2.添加测点
                Result result = await ApiClient.GetInstance().AddPointsAsync(m_id, aList);

                //3.返回成功的话
                if (result.Status == 0)
                {
                    // On success the page is popped first, and then the toast is shown.
                    await Navigation.PopAsync();

                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                //4.失败的话
                else
                {
                    // On failure the page is popped as well, and the server's message is shown
                    // after it.
                    await Navigation.PopAsync();

                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }

                //5.清空添加缓存
                CommonCache.GetInstance().TimingPoints.Clear();
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        //3.checkbox点击事件
        void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Writes the event arguments to the console.
            Console.WriteLine(e);


            //1.获取相应的list
            ViewCell m_cell=(sender as CheckBox).Parent.Parent as ViewCell;

            //2.如果是可转化的viewcell的话
            if (m_cell!=null)
            {
                //3.获取常量缓存中的值
                m_timingPoints = CommonCache.GetInstance().TimingPoints;

                //4.获取对应的数据
                DeviceListItemModel m_model = m_cell.BindingContext as DeviceListItemModel;

                //5.解析成DeviceListItemModel
                DeviceListItemModel m_timing = AddTimingInfo(m_model,0);

                //2.如果选中的话
                if (m_timingPoints.Count == 0)
                {
                    //3.不存在的话 添加。否则的话删除
                    m_timingPoints.Add(m_timing);
                }
                else
                {
                    //4.如果已经是存在的话
                    if (!m_timingPoints.Contains(m_model))
                    {
                        // The cell's model is added when it is not in the list. m_timing is the
                        // same object as m_model, because AddTimingInfo returns the instance it
                        // was given.
                        m_timingPoints.Add(m_timing);
                    }
                    else
                    {
                        // Removes the same instance again, so a second toggle on a row undoes its
                        // selection.
                        m_timingPoints.Remove(m_timing);
                    }
                }

                //5.重新添加值
                CommonCache.GetInstance().TimingPoints = m_timingPoints;
            }
        }

        /// <summary>
        /// 新建定时任务实体测点
        /// </summary>
        /// <param name="model"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static DeviceListItemModel AddTimingInfo(DeviceListItemModel model,int point)
        {       
            // Overwrites PointId on the passed model itself and returns that same instance rather
            // than a copy, so the bound list row changes too.
            model.PointId = point;
            return model;
        }
    }
}
