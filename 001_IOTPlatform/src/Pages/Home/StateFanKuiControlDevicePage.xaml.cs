/*
 * Shows the devices of one type as list rows, each built from two consecutive points returned by
 * the API, and lets the user toggle two switch points per row. On first appearance the page loads
 * the points, fills a concurrent dictionary keyed by device Id, binds the list, and then
 * subscribes to "Digital" push messages that update matching row values on the main thread. The
 * two toggle handlers send a set-value request, mark the row busy, count in-flight operations in
 * m_switchCount, and register a 25-second CancellationTokenSource whose callback restores the row;
 * a push message for that point cancels it early. Leaving the page is refused while any operation
 * is in flight, and otherwise sets m_disposed under a lock on the page so later push messages are
 * ignored.
 */
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 状态反馈控制类型模板
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StateFanKuiControlDevicePage : ContentPage
    {
        /// <summary>
        /// 析构标志
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// 字典查询信息
        /// </summary>
        private readonly ConcurrentDictionary<long, ShuangLuFanKuiTypeList> m_dictionary = new ConcurrentDictionary<long, ShuangLuFanKuiTypeList>();

        /// <summary>
        /// 控制令牌
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// 设备类型ID
        /// </summary>
        private readonly int m_typeId = 0;

        /// <summary>
        /// 数据加载
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// 开关执行
        /// </summary>
        private int m_switchCount = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="typeId"></param>
        public StateFanKuiControlDevicePage(string name, int typeId)
        {
            // The type id is kept for loading points and for each row's image name, so typeId 5
            // gives "dt5.png".
            this.InitializeComponent();
            this.lblTitle.Text = name;
            this.m_typeId = typeId;
        }

        /// <summary>
        /// 页面显示
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only the first appearance loads and subscribes, so coming back from DevicePage keeps
            // the list and adds no second subscription. The flag is set even when the load failed,
            // because RequestDeviceTypeData catches its own exceptions, so a failed load is not
            // retried on later appearances.
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                await this.RequestDeviceTypeData(this.m_typeId);
                // Subscribing after the load means pushed values find rows already in
                // m_dictionary.
                this.AddNotify();
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 添加消息通知
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // The handler sets properties of bound list rows, so the work is moved to the main
                // thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // This shares the page lock with the back handlers, so a message cannot touch
                    // rows while the page is being marked disposed.
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                // Messages are looked up by device Id, and those for devices not
                                // on this page are dropped.
                                if (this.m_dictionary.TryGetValue((long)model.DeviceId, out var obj))
                                {
                                    // PointId and PointId3 are the two toggled points, so their
                                    // updates also clear the Switching flags; PointId2 and
                                    // PointId4 only refresh value and time.
                                    if (obj.PointId == model.PointId)
                                    {
                                        obj.Value = model.Value.ToString();
                                        obj.UpdateTime = model.Time;
                                        obj.Switching = false;
                                    }
                                    else if (obj.PointId2 == model.PointId)
                                    {
                                        obj.Value2 = model.Value.ToString();
                                        obj.UpdateTime2 = model.Time;
                                    }
                                    else if (obj.PointId3 == model.PointId)
                                    {
                                        obj.Value3 = model.Value.ToString();
                                        obj.UpdateTime3 = model.Time;
                                        obj.Switching3 = false;
                                    }
                                    else if (obj.PointId4 == model.PointId)
                                    {
                                        obj.Value4 = model.Value.ToString();
                                        obj.UpdateTime4 = model.Time;
                                    }

                                    // Cancelling the pending token runs its registered callback,
                                    // which frees the row and lowers m_switchCount before the
                                    // 25-second timeout.
                                    if (this.m_tokenSources.TryGetValue(model.PointId, out var result))
                                    {
                                        result.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception while applying a message is reported as a network
                                // alert and the message is dropped.
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 请求设备类型数据
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                // Only Status 0 with a non-null result replaces the rows; otherwise the list keeps
                // its previous source.
                if (result.Status == 0 && result.Result != null)
                {
                    var results = result.Result;
                    this.m_dictionary.Clear();
                    ShuangLuFanKuiTypeList deviceList;
                    var orderNo = 0;
                    // Points are taken two at a time, so 5 points give rows from (0,1), (2,3) and
                    // (4), which is ceil(n/2) rows.
                    for (var i = 0; i < results.Length; i += 2)
                    {
                        var item = results[i];

                        // The row takes its device fields from the first point of the pair, and
                        // IsSwitch true makes both toggles usable.
                        deviceList = new ShuangLuFanKuiTypeList()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Code = item.ComCode,
                            SignalType = item.SignalType,
                            DeviceTypeId = this.m_typeId,
                            DevImage = "dt" + this.m_typeId.ToString() + ".png",
                            Power = item.Power,
                            Signal = item.Signal,
                            Value = item.Value,
                            Unit = item.Unit,
                            PointId = item.PointId,
                            PointName = item.PointName,
                            UpdateTime = item.UpdateTime,
                            OffAlm = item.OffAlm,
                            VideoId = item.VideoId,
                            IsSwitch = true,
                        };

                        // With an odd count the last row has no second point and leaves its
                        // PointId2 fields at their defaults.
                        if (i + 1 < results.Length)
                        {
                            var value = results[i + 1];
                            deviceList.PointId2 = value.PointId;
                            deviceList.PointName2 = value.PointName;
                            deviceList.UpdateTime2 = value.UpdateTime;
                            deviceList.Value2 = value.Value;
                        }

                        // OrderNo keeps the API order, because the dictionary's enumeration order
                        // is not defined.
                        deviceList.OrderNo = orderNo++;

                        // If two rows share an Id, TryAdd keeps the first and drops the later one.
                        this.m_dictionary.TryAdd(deviceList.Id, deviceList);
                    }

                    // The list is bound to a sorted copy, so row objects are shared with
                    // m_dictionary but later dictionary changes do not reach the list.
                    this.lvwPoints.ItemsSource = this.m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Leaving is blocked while any switch is pending, because its callback still updates
            // rows of this page.
            lock (this)
            {
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                // The disposed check makes repeated taps pop the page only once.
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    this.Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 重新返回操作
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press; only the first allowed press falls
            // through to the base behaviour.
            lock (this)
            {
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return true;
                }

                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    this.m_disposed = true;

                    return base.OnBackButtonPressed();
                }

                // After the page is marked disposed, further back presses are swallowed.
                return true;
            }
        }

        /// <summary>
        /// 查看设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected row's device details go into the shared CommonCache before DevicePage
            // opens, and clearing the selection lets the same row be tapped again.
            var item = e.SelectedItem as ShuangLuFanKuiTypeList;
            if (item != null)
            {
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                CommonCache.GetInstance().VideoId = item.VideoId;
                CommonCache.GetInstance().Offline = !item.IsOnline;
                this.Navigation.PushAsync(new Device.DevicePage(item.DeviceTypeId));
                this.lvwPoints.SelectedItem = null;
            }
        }

        /// <summary>
        /// 切换切换按钮
        /// 对应设备的左右路开关控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not switch devices.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most 4 switch operations may be pending at once, counted across both toggles of
            // all rows.
            if (this.m_switchCount < 4)
            {
                // The tapped StackLayout carries the row as its BindingContext.
                if (sender is StackLayout layout)
                {
                    var context = layout.BindingContext;
                    if (context is ShuangLuFanKuiTypeList point)
                    {
                        // IsSwitch is per row, so a pending operation on either switch blocks both
                        // switches of that row.
                        if (point.IsSwitch)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching)
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                                    return;
                                }

                                // The request sends the inverse of the current state, "0" when
                                // BooleanValue is true and "1" when it is false.
                                var result = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    // The row is marked busy and counted only after the server
                                    // accepted the request; on failure nothing changes.
                                    Interlocked.Increment(ref this.m_switchCount);
                                    point.IsSwitch = false;
                                    point.Switching = true;

                                    // The source cancels itself after 25000 ms, so the row is
                                    // released even if no push message arrives.
                                    var cancelToken = new CancellationTokenSource(25000);
                                    // Keyed by point id so that AddNotify can find and cancel this
                                    // token when the new value is pushed.
                                    this.m_tokenSources.TryAdd(point.PointId, cancelToken);
                                    // The callback runs once, either on the timeout or on the
                                    // push-driven cancel, and undoes the busy state and the count.
                                    cancelToken.Token.Register(() =>
                                    {
                                        this.m_tokenSources.TryRemove(point.PointId, out _);
                                        Interlocked.Decrement(ref this.m_switchCount);
                                        point.IsSwitch = true;
                                        point.Switching = false;
                                    });
                                }
                                else
                                {
                                    // A non-zero status leaves the row untouched and only shows an
                                    // alert.
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
                                }
                            }
                            else
                            {
                                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                            }
                        }
                        else
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        };
                    }
                }
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// 切换切换按钮
        /// 对应设备的左右路开关控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            // Same flow as Switch_Toggled, applied to the row's second switch point through
            // PointId3, BooleanValue3 and Switching3.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (this.m_switchCount < 4)
            {
                if (sender is StackLayout layout)
                {
                    var context = layout.BindingContext;
                    if (context is ShuangLuFanKuiTypeList point)
                    {
                        if (point.IsSwitch)
                        {
                            if (point.IsOnline)
                            {
                                if (point.Switching3)
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                                    return;
                                }

                                // The second switch writes PointId3, the inverse of BooleanValue3.
                                var result = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(point.PointId3, point.BooleanValue3 ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    Interlocked.Increment(ref this.m_switchCount);
                                    point.IsSwitch = false;
                                    point.Switching3 = true;

                                    // The token is keyed by PointId3, so only a push for that
                                    // point ends this operation early.
                                    var cancelToken = new CancellationTokenSource(25000);
                                    this.m_tokenSources.TryAdd(point.PointId3, cancelToken);
                                    cancelToken.Token.Register(() =>
                                    {
                                        this.m_tokenSources.TryRemove(point.PointId3, out _);
                                        Interlocked.Decrement(ref this.m_switchCount);
                                        point.IsSwitch = true;
                                        point.Switching3 = false;
                                    });
                                }
                                else
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
                                }
                            }
                            else
                            {
                                await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                            }
                        }
                        else
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        };
                    }
                }
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
    }
}
