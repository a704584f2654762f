/*
 * Shows the devices of one device type as a list and keeps it current from pushed point values. On
 * its first appearance the page loads the type's points from the API and groups every three
 * consecutive points into one row. It then subscribes to "Digital" and "Analog" messages from
 * LoginPage, which update the matching row. Toggling a switch sends the opposite value and keeps
 * the row busy until a matching digital push arrives or 25 seconds pass. Leaving the page is
 * refused while any switch command is pending, and leaving unsubscribes the messages and marks the
 * page disposed under a lock on the page.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZBFTmplatePage : ContentPage
    {
        #region 私有字段

        /// <summary>
        /// Rows keyed by the Id of each group's first point, so a push's DeviceId is looked up
        /// against that Id; TryAdd keeps the first row when two groups share an Id.
        /// </summary>
        readonly ConcurrentDictionary<int, ZDFDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, ZDFDeviceTypeList>();
        /// <summary>
        /// One cancellation source per point with a switch command in flight; a digital push for
        /// that point cancels the source to end the 25 second wait early.
        /// </summary>
        readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1, so later appearances neither reload nor
        /// subscribe a second time; a failed load leaves 0 and the next appearance retries.
        /// </summary>
        private int m_dataLoad = 0;
        private bool m_disposed = false;
        /// <summary>
        /// Number of switch commands still pending; new toggles are refused from 4 upward and back
        /// navigation is refused above 0.
        /// </summary>
        private int m_switchCount = 0;

        #endregion 私有字段

        #region 构造函数

        public ZBFTmplatePage(string name, int typeId)
        {
            InitializeComponent();
            lblTitle.Text = name;
            m_typeId = typeId;
        }

        #endregion 构造函数

        #region 重载函数

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing only after a successful load means pushes never arrive before the
            // dictionary has been filled.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        #endregion 重载函数

        #region 私有函数

        /// <summary>
        /// Must run on the main thread's data only after RequestDeviceTypeData has filled
        /// m_dictionary; both handlers marshal to the main thread and take the same page lock as
        /// the back handlers, so no update lands after m_disposed is set.
        /// </summary>
        void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out ZDFDeviceTypeList item))
                                {
                                    // Only the first point of a row is a digital switch value
                                    // here; a match also clears Switching1 so the switch can be
                                    // used again.
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value;
                                        item.UpdateTime = model.Time;
                                        item.Switching1 = false;
                                    }
                                    // The cancel is looked up by the pushed point id independently
                                    // of the row match above, which releases the waiting
                                    // Switch_Toggled call.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                    {
                                        source.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out ZDFDeviceTypeList item))
                                {
                                    // The second and third points of a row are written as strings;
                                    // the third point also writes TwoUpdateTime.
                                    if (item.PointIdTwo == model.PointId)
                                    {
                                        item.Value2 = Convert.ToString(model.Value);
                                        item.TwoUpdateTime = model.Time;
                                    }
                                    else if (item.PointIdThree == model.PointId)
                                    {
                                        item.Value3 = Convert.ToString(model.Value);
                                        item.TwoUpdateTime = model.Time;
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 加载设备类型下的点们
        /// </summary>
        /// <param name="DeviceTypeId">设备类型id</param>
        async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0 && result.Result != null)
                {
                    var models = result.Result;
                    // Replaces any earlier rows so a repeated load does not leave stale entries.
                    m_dictionary.Clear();
                    // Points are taken in groups of three, the first supplying the device fields.
                    // With 7 points, rows start at i = 0, 3 and 6, and the row at 6 gets no second
                    // or third point.
                    for (int i = 0; i < models.Length; i += 3)
                    {
                        var model = models[i];
                        ZDFDeviceTypeList item = new ZDFDeviceTypeList()
                        {
                            Id = model.Id,
                            Name = model.Name,
                            DeviceType = lblTitle.Text,
                            Code = model.ComCode,
                            SignalType = model.DataType,
                            DevImage = string.IsNullOrEmpty(model.Image) ? string.Empty : model.Image,
                            Value = model.Value,
                            OffAlm = model.OffAlm,
                            Unit = model.Unit,
                            PointId = model.PointId,
                            PointName = model.PointName,
                            UpdateTime = model.UpdateTime,
                            DeviceTypeId = DeviceTypeId,
                            VideoId = model.VideoId,
                            Power = model.Power,
                            Signal = model.Signal
                        };
                        // Bounds checks let the last group be short, leaving PointIdTwo and
                        // PointIdThree at their defaults for missing points.
                        if (i + 1 < models.Length)
                        {
                            var model2 = models[i + 1];
                            item.PointName2 = model2.PointName;
                            item.PointIdTwo = model2.PointId;
                            item.TwoUpdateTime = model2.UpdateTime;
                            item.Unit2 = model2.Unit;
                            item.Value2 = model2.Value;
                        }
                        if (i + 2 < models.Length)
                        {
                            var model3 = models[i + 2];
                            item.PointName3 = model3.PointName;
                            item.PointIdThree = model3.PointId;
                            item.Unit3 = model3.Unit;
                            item.Value3 = model3.Value;
                        }
                        // The start index is stored as the order because
                        // ConcurrentDictionary.Values has no defined order; sorting by it restores
                        // the API order.
                        item.OrderNo = i;
                        m_dictionary.TryAdd(item.Id, item);
                    }
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    // Set only after the list is bound, so OnAppearing subscribes to pushes only
                    // on success.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #endregion 私有函数

        #region 事件响应函数

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock serializes this check with the push handlers, so a handler either runs
            // before unsubscribe or sees m_disposed and does nothing.
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    //View创建时空间可能还没释放干净，所以在这个时候就需要把事件反注册掉
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    // m_disposed is set after PopAsync is started; a second tap while disposed
                    // does nothing.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press and keeps the page open; only the first
        /// press with no pending switch reaches the base behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    //View创建时空间可能还没释放干净，所以在这个时候就需要把事件反注册掉
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    // Once already disposed, further presses are swallowed instead of navigating
                    // back again.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ZDFDeviceTypeList item)
            {
                // The selected device is handed to DevicePage through the shared CommonCache
                // instance rather than constructor arguments.
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                CommonCache.GetInstance().VideoId = item.VideoId;
                Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
            }
            // Clearing the selection lets the same row be tapped again, and the resulting null
            // selection is skipped by the type check above.
            lvwPoints.SelectedItem = null;
        }

        async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users with a Level above 3 may not switch devices.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The count is checked before any await, but is only incremented after the online and
            // Switching1 checks below.
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout view && view.BindingContext is ThreeDeviceTypeList item)
            {
                if (item.IsOnline)
                {
                    if (item.Switching1)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                        return;
                    }

                    Interlocked.Increment(ref m_switchCount);
                    item.Switching1 = true;
                    // Sends the opposite of the current state: "0" when BooleanValue is true,
                    // otherwise "1".
                    var result = await ApiClient.GetInstance().SetPointValueAsync(item.PointId, item.BooleanValue ? "0" : "1");
                    if (result.Status == 0)
                    {
                        // 更改UI状态
                        item.Switching1 = true;
                        CancellationTokenSource source = new CancellationTokenSource();
                        // If another command for the same point already has a source, TryAdd keeps
                        // the older one, and only that one is cancelled by a push.
                        m_tokenSources.TryAdd(item.PointId, source);
                        try
                        {
                            // Waits 25000 ms for confirmation; cancellation by a digital push
                            // throws, and the empty catch turns either outcome into the same
                            // cleanup path.
                            await Task.Delay(25000, source.Token);
                        }
                        catch
                        {
                        }
                        m_tokenSources.TryRemove(item.PointId, out CancellationTokenSource value);
                        // The decrement and flag reset run on the main thread, matching where the
                        // push handlers and back handlers read this state.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Interlocked.Decrement(ref m_switchCount);
                            item.Switching1 = false;
                        });
                    }
                    else
                    {
                        // A failed command frees its slot at once instead of waiting.
                        Interlocked.Decrement(ref m_switchCount);
                        item.Switching1 = false;
                        DependencyService.Get<IMessage>().ShortAlert("网络错误");
                    }
                }
                else
                {
                    await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                }
            }
        }


        #endregion 事件响应函数
    }
}
