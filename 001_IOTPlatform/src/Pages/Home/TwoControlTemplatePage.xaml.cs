/*
 * Shows the devices of one type as list rows, each holding two consecutive device points with a
 * toggle apiece. On first appearance it loads the points from the API, pairs them into rows keyed
 * by device Id and binds the list, then subscribes to "Digital" push messages that refresh a
 * matching row and cancel that point's pending switch timeout. A toggle sends the inverted value
 * to the server, then marks the row busy and counts the operation (at most four at once) until a
 * push ends the 25-second wait early or it elapses. Leaving is refused while any switch is
 * pending; otherwise the page unsubscribes and sets m_disposed so later push callbacks do nothing.
 */
using Iiot.Api;
using Iiot.Api.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Set by either back path, under the same lock the push handler takes, so no row is
        /// updated after the page has started to leave.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by the device Id of the first point in each pair; TryAdd keeps only the first
        /// row for a repeated Id.
        /// </summary>
        private readonly ConcurrentDictionary<int, TwoKZDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, TwoKZDeviceTypeList>();
        /// <summary>
        /// Timeout sources keyed by point id, so a push for that point can end the toggle handler's
        /// wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// 0 until a load succeeds, then 1; read and written with volatile access because the load
        /// finishes after an await.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Switch commands accepted by the server and not yet confirmed or timed out; the toggle
        /// handlers cap it at 4 and both back paths refuse to leave while it is above 0.
        /// </summary>
        private int m_switchCount;

        /// <summary>
        /// The name becomes the title and each row's DeviceType; typeId selects which device points
        /// the API returns.
        /// </summary>
        public TwoControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            lblTitle.Text = name;
            m_typeId = typeId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading runs only while m_dataLoad is 0, so coming back from DevicePage neither
            // reloads nor subscribes again, while a failed load (flag still 0) is retried on the
            // next appearance.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribe only after a successful load, so pushes have rows to match.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // The handler is marshalled to the main thread because it changes properties of items
            // bound to the list.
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
                                TwoKZDeviceTypeList item;
                                // A push for a device not shown on this page is ignored.
                                if (m_dictionary.TryGetValue(model.DeviceId, out item))
                                {
                                    // Example: a row with PointId 10 and PointIdTwo 11 receiving a
                                    // push with PointId 11 gets Value2 and TwoUpdateTime set and
                                    // Switching2 cleared.
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value;
                                        item.UpdateTime = model.Time;
                                        item.Switching1 = false;
                                    }
                                    else if (item.PointIdTwo == model.PointId)
                                    {
                                        item.Value2 = model.Value;
                                        item.TwoUpdateTime = model.Time;
                                        item.Switching2 = false;
                                    }
                                    CancellationTokenSource value;
                                    // Cancelling makes the toggle handler's Task.Delay throw,
                                    // which it catches, so the busy state is released at once
                                    // instead of after 25 s; this runs whenever the device is
                                    // found, even if neither point id matched.
                                    if (m_tokenSources.TryGetValue(model.PointId, out value))
                                    {
                                        value.Cancel();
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
            });
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                ArrayResult<DevicePoint> result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden once the call returns, whatever its status; if the call
                // throws it stays visible.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // A non-zero status or a null result leaves the list unbound and m_dataLoad at 0.
                if (result.Status == 0 && result.Result != null)
                {
                    DevicePoint[] points = result.Result;
                    // Cleared so a retried load does not keep rows from an earlier attempt.
                    m_dictionary.Clear();
                    {
                        TwoKZDeviceTypeList model;
                        DevicePoint twoPoint;
                        // Points are taken two at a time: with 5 points, rows are built from
                        // indexes 0+1, 2+3 and 4 alone, and the last row keeps default values for
                        // its second point.
                        for (int i = 0; i < points.Length; i += 2)
                        {
                            DevicePoint onePpint = points[i];
                            // All device-level fields (Id, name, image, video, power, signal) come
                            // from the first point of the pair.
                            model = new TwoKZDeviceTypeList()
                            {
                                Id = onePpint.Id,
                                Name = onePpint.Name,
                                DeviceType = lblTitle.Text,
                                Code = onePpint.ComCode,
                                SignalType = onePpint.DataType,
                                DevImage = string.IsNullOrEmpty(onePpint.Image) ? string.Empty : onePpint.Image,
                                Value = onePpint.Value,
                                OffAlm = onePpint.OffAlm,
                                Unit = onePpint.Unit,
                                PointId = onePpint.PointId,
                                PointName = onePpint.PointName,
                                UpdateTime = onePpint.UpdateTime,
                                DeviceTypeId= typeId,
                                VideoId = onePpint.VideoId,
                                Power = onePpint.Power,
                                Signal = onePpint.Signal,
                                IsSwitch = true
                            };
                            // The second point supplies only its own point fields.
                            if (i + 1 < points.Length)
                            {
                                twoPoint = points[i + 1];
                                model.PointName2 = twoPoint.PointName;
                                model.PointIdTwo = twoPoint.PointId;
                                model.TwoUpdateTime = twoPoint.UpdateTime;
                                model.Unit2 = twoPoint.Unit;
                                model.Value2 = twoPoint.Value;
                            }
                            // The dictionary has no order, so OrderNo, the index i, restores the
                            // server's order when binding.
                            model.OrderNo = i;
                            m_dictionary.TryAdd(model.Id, model);
                        }
                    }
                    // The list is bound once; later updates change these same item objects in
                    // place.
                    lvwPoints.ItemsSource = (from item in m_dictionary.Values orderby item.OrderNo select item).ToList();
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// On-screen back button: shows an alert and stays while a switch is pending.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    // The pop is not awaited; m_disposed is set inside the lock either way.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Hardware back button: returning true consumes the press, both while a switch is pending
        /// and once the page is already disposed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        /// <summary>
        /// Copies the chosen device into the shared cache before opening DevicePage with the row's
        /// type id; clearing the selection lets the same row be tapped again.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as TwoKZDeviceTypeList;
            if (item != null)
            {
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                CommonCache.GetInstance().VideoId = item.VideoId;
                CommonCache.GetInstance().Offline = !item.IsOnline;
                Navigation.PushAsync(new Device.DevicePage(item.DeviceTypeId));
            }
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Toggle for a row's first point; checks permission level, the four-operation cap, the
        /// bound row, its free state, online state and Switching1, in that order, before any server
        /// call.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The cap counts only commands the server already accepted, so two taps racing on the
            // same server call can both pass this check.
            if (m_switchCount >= 4)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            AbsoluteLayout control = sender as AbsoluteLayout;
            if (control == null) return;
            object content = control.BindingContext;
            TwoKZDeviceTypeList point = content as TwoKZDeviceTypeList;
            if (point != null)
            {
                // IsSwitch is per row, so while one point is pending the row's other toggle is
                // refused too.
                if (point.IsSwitch)
                {
                    if (point.IsOnline)
                    {
                        if (point.Switching1)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends "0" when the point currently reads true and "1" otherwise.
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            // Counted only after the server accepts; a rejected command leaves the
                            // counter and row unchanged.
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching1 = true;
                            //操作有效期25s
                            CancellationTokenSource cancellationToken = new CancellationTokenSource();
                            m_tokenSources.TryAdd(point.PointId, cancellationToken);
                            try
                            {
                                // Waits up to 25 s or until a matching push cancels the token; the
                                // empty catch swallows the cancellation so the release below
                                // always runs.
                                await Task.Delay(25000, cancellationToken.Token);
                            }
                            catch { }
                            m_tokenSources.TryRemove(point.PointId, out cancellationToken);
                            // Released on the main thread, where the push handler also runs;
                            // Switching1 may already be false if a push confirmed the change.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching1 = false;
                                point.IsSwitch = true;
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
                    // Another toggle on this row is still pending.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                }
            }
        }

        /// <summary>
        /// Same flow as Switch_Toggled for the row's second point, using PointIdTwo,
        /// BooleanValueTwo and Switching2 while sharing the row's IsSwitch and the page-wide
        /// counter.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount >= 4)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            AbsoluteLayout control = sender as AbsoluteLayout;
            if (control == null) return;
            object content = control.BindingContext;
            TwoKZDeviceTypeList point = content as TwoKZDeviceTypeList;
            if (point != null)
            {
                if (point.IsSwitch)
                {
                    if (point.IsOnline)
                    {
                        if (point.Switching2)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Inverts the second point's current boolean value, as for the first
                        // point.
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching2 = true;
                            //操作有效期25s
                            CancellationTokenSource cancellationToken = new CancellationTokenSource();
                            // Registered under the second point's id, which the push handler
                            // matches against model.PointId.
                            m_tokenSources.TryAdd(point.PointIdTwo, cancellationToken);
                            try
                            {
                                // Same 25-second window as the first point, also ended early by a
                                // matching push.
                                await Task.Delay(25000, cancellationToken.Token);
                            }
                            catch { }
                            m_tokenSources.TryRemove(point.PointIdTwo, out cancellationToken);
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                // Frees the row and one slot of the four-operation cap.
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching2 = false;
                                point.IsSwitch = true;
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
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                }
            }
        }
    }
}
