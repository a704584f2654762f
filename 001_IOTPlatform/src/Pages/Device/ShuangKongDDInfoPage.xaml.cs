/*
 * Lists a device's data points and lets the user toggle switch points, keeping shown values
 * current from pushed messages. On first appearance it loads the points from the API into a
 * dictionary keyed by point id, binds them to the list in load order, and subscribes to "Digital"
 * messages that update matching points on the main thread. Each switch tap handler writes the
 * inverted 0/1 value, then holds a page-wide gate closed for up to 90 seconds on a per-point
 * cancellation token that an incoming value for that point cancels. Back navigation unsubscribes
 * and sets the disposed flag that the message callback and the delayed unlock check.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuangKongDDInfoPage : ContentPage
    {
        /// <summary>
        /// Set once by either back path under lock(this); it stops the message callback from
        /// touching points and stops the tap handlers from resetting state after the page is gone.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private readonly string m_deviceName;
        /// <summary>
        /// When true, both switch handlers show an offline alert instead of sending a write.
        /// </summary>
        private readonly bool m_bOffAlm;
        /// <summary>
        /// Keyed by point id and filled by PointInit; the same instances are handed to the list as
        /// its ItemsSource, so the message callback's updates change the bound items.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// Holds the pending-confirmation token per point id; the message callback cancels it to
        /// end a tap handler's 90-second wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// 0 until the first OnAppearing has loaded and subscribed, so returning from pushed pages
        /// neither reloads points nor subscribes twice.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Page-wide gates for the two switch handlers: false while a write awaits confirmation, so
        /// each handler allows only one pending write across all points.
        /// </summary>
        private bool m_isSwitches = true;
        private bool m_isSwitches2 = true;

        public ShuangKongDDInfoPage(int devId, string name, bool bOffAlm)
        {
            this.InitializeComponent();
            m_deviceId = devId;
            m_deviceName = name;
            m_bOffAlm = bOffAlm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // PointInit is async void and returns at its first await, so the flag is set and the
            // subscription made before points arrive; messages received earlier find no dictionary
            // entry and are ignored.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                lblTitle.Text = m_deviceName;
                // Uses the same cached VideoId test as Video_Tapped.
                if (CommonCache.GetInstance().VideoId > 0)
                {
                    slVideo.IsVisible = true;
                }
                else
                {
                    slVideo.IsVisible = false;
                }
                PointInit();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            // Runs on every appearance, not only the first.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        #region 消息订阅 
        private void AddNotify()
        {
            // The subscription is keyed on this page, so Unsubscribe with the same sender type and
            // message name removes it.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", new Action<LoginPage, MessagePushModel>((sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Locking on the page serialises this callback with the back handlers that set
                    // m_disposed.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    // The lookup was by key, so point.Id always equals
                                    // model.PointId here and only the gate matters; while a write
                                    // is pending the gate is false, the flag is left set, and the
                                    // delayed reset in the tap handler clears it instead.
                                    if (m_isSwitches == true && model.PointId == point.Id)
                                    {
                                        point.Switching1 = false;
                                    }
                                    if (m_isSwitches2 == true && model.PointId == point.Id)
                                    {
                                        point.Switching2 = false;
                                    }
                                    // Cancelling ends the tap handler's Task.Delay early, which
                                    // then reopens the gate and clears the switching flag.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }));
        }
        #endregion

        #region 网络请求 
        /// <summary>
        /// Treats Status 0 as success; any other status or a null result list leaves the current
        /// list unchanged.
        /// </summary>
        private async void PointInit()
        {
            try
            {
                if (m_deviceId != 0)
                {
                    var result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                    if (result.Status == 0)
                    {
                        var points = result.Result;
                        if (points != null)
                        {
                            m_dictionary.Clear();
                            // Gives a 1-based order in API return order; for example three points
                            // get OrderNo 1, 2 and 3.
                            int index = 1;
                            foreach (var item in points)
                            {
                                var point = new PointDataModel
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    SignalType = item.SignalType,
                                    DataType = item.DataType,
                                    RwMode = item.RwMode,
                                    Value = item.Value,
                                    Unit = item.Unit,
                                    UpdateTime = item.UpdateTime,
                                    DeviceTypeId = m_deviceId,
                                };

                                point.OrderNo = index++;

                                // TryAdd skips a repeated id, keeping the first point; for ids 5,
                                // 7, 5 the list shows two rows ordered 1 and 2.
                                m_dictionary.TryAdd(point.Id, point);
                            }
                            // Dictionary enumeration order is unspecified, so rows are sorted by
                            // OrderNo into a fixed snapshot list.
                            lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region TitleView 
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The disposed check stops repeated taps from popping the page more than once.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// The first press unsubscribes and lets the base class navigate back; any later press
        /// returns true, which consumes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Device.BasicInfoPage(m_deviceId));
        }
        #endregion

        #region 页面点击事件 
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Device.AlarmPage(m_deviceId, m_deviceName));
        }

        private void Video_Tapped(object sender, EventArgs e)
        {
            if (CommonCache.GetInstance().VideoId > 0)
            {
                Navigation.PushAsync(new Device.VideoPage());
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("此设备未关联摄像机");
            }

        }

        /// <summary>
        /// Users with Level above 3 are refused before any other check.
        /// </summary>
        private async void Switch_Tapped1(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }
            if (m_isSwitches == true)
            {
                // The tapped view's BindingContext is the list row's point.
                var view = sender as AbsoluteLayout;
                if (view != null)
                {
                    var context = view.BindingContext;
                    var point = context as PointDataModel;
                    if (point != null)
                    {
                        if (m_bOffAlm == false)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            }
                            else
                            {
                                // Writes the inverse of the current state: "0" when BooleanValue
                                // is true, otherwise "1".
                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue == true ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    // The gate closes only after the server accepts the write.
                                    m_isSwitches = false;
                                    point.Switching1 = true;
                                    var tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.Id, tokenSource);
                                    try
                                    {
                                        // Waits up to 90 seconds; a matching pushed value cancels
                                        // the token, the resulting exception is swallowed, and
                                        // both timeout and confirmation continue to the reset
                                        // below.
                                        await Task.Delay(90000, tokenSource.Token);
                                    }
                                    catch
                                    {

                                    }

                                    // When the page has been closed, the reset is skipped and the
                                    // token stays in the dictionary.
                                    if (!m_disposed)
                                    {
                                        m_tokenSources.TryRemove(point.Id, out CancellationTokenSource _);
                                        // The gate and flag are bound UI state, so they are reset
                                        // on the main thread.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            m_isSwitches = true;
                                            point.Switching1 = false;
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert("", "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
            else
            {
                // While the gate is closed, a tap on any point gives this alert.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
            }
        }

        /// <summary>
        /// Same flow as Switch_Tapped1 but with the second gate and Switching2; both handlers share
        /// m_tokenSources by point id, so a pushed value cancels whichever token is registered for
        /// that point.
        /// </summary>
        private async void Switch_Tapped2(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }
            if (m_isSwitches2 == true)
            {
                var view = sender as AbsoluteLayout;
                if (view != null)
                {
                    var context = view.BindingContext;
                    var point = context as PointDataModel;
                    if (point != null)
                    {
                        if (m_bOffAlm == false)
                        {
                            if (point.Switching2)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            }
                            else
                            {
                                // Inverts BooleanValue the same way as the first handler.
                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue == true ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    m_isSwitches2 = false;
                                    point.Switching2 = true;
                                    var tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.Id, tokenSource);
                                    try
                                    {
                                        // Timeout and cancellation both fall through to the reset,
                                        // as in the first handler.
                                        await Task.Delay(90000, tokenSource.Token);
                                    }
                                    catch
                                    {

                                    }

                                    if (!m_disposed)
                                    {
                                        m_tokenSources.TryRemove(point.Id, out CancellationTokenSource _);
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            m_isSwitches2 = true;
                                            point.Switching2 = false;
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert("", "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
            }
        }

        /// <summary>
        /// Opens the history page for the selected point with its id, name and unit.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as PointDataModel;
            if (item != null)
            {
                Navigation.PushAsync(new Device.HistoricalDataPage(item.Id, item.Name, item.Unit));
            }
            // Clearing the selection lets the same row be selected again; the event this raises
            // carries a null item, which the check above ignores.
            lvwPoints.SelectedItem = null;
        }
        #endregion
    }
}
