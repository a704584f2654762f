/*
 * Shows a list of devices of one type, each row holding two controllable light points, and lets
 * the user switch either light remotely. On first appearance, RequestDeviceTypeData loads the
 * points, pairs consecutive ones into rows keyed by device id, and binds them to the list; only
 * after a successful load does AddNotify subscribe to pushed "Digital" values. Each toggle handler
 * sends the opposite value, marks that light as switching and waits up to 25 seconds. A matching
 * push cancels the wait early through the shared token dictionary. While any switch is pending,
 * both back paths refuse to leave the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using IOTPlatform.Model;
using System.Threading.Tasks;
using System.Collections.Generic;
using Iiot.Api;
using Iiot.Api.Models;
using System.Threading;
using System.Collections.Concurrent;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoControlLightPage : ContentPage
    {
        /// <summary>
		/// 是否释放
		/// </summary>
		private bool m_disposed;
        /// <summary>
        /// 设备类型ID
        /// </summary>
        private readonly int m_typeId;
        /// <summary>
        /// Load flag: 0 until a load succeeds, then 1; read and written with volatile operations.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch commands the server has accepted and that are still waiting for
        /// confirmation or timeout; the toggle handlers refuse new commands at 3, and leaving the
        /// page is blocked while it is above 0.
        /// </summary>
        private int m_switchCount;

        /// <summary>
        /// Rows keyed by device id; each row carries up to two points of that device.
        /// </summary>
        private readonly ConcurrentDictionary<int, TwoKZDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, TwoKZDeviceTypeList>(); 
        /// <summary>
        /// Pending wait per point id, so a pushed value for that point can end the 25-second wait
        /// early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>(); 

        public TwoControlLightPage(string name, int typeId)
        {
            InitializeComponent();
            lblTitle.Text = name;
            m_typeId = typeId; 
        }

        /// <summary>
        /// OnAppearing事件
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A failed or rejected load leaves the flag at 0, so the next appearance retries;
            // after success, later appearances neither reload nor subscribe again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // Pushed values are applied only to rows already in the dictionary; unknown device ids
            // are ignored.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Row properties feed bound UI, so updates are moved to the main thread, and the
                // lock shared with the back handlers keeps them from running after the page has
                // been marked disposed.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out var item))
                                {
                                    // The pushed point id picks which light of the row is updated,
                                    // and that light's switching flag is cleared.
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

                                    // Cancelling the wait lets the toggle handler for this point
                                    // finish now, which decrements the pending count and removes
                                    // the token.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                    {
                                        tokenSource.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception while applying the push only raises a short alert;
                                // the subscription stays active.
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
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                // The busy indicator is hidden once the call returns, whatever the status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // A non-zero status or a null result leaves the current list and the load flag
                // unchanged.
                if (result.Status == 0 && result.Result != null)
                {
                    DevicePoint[] devicePoints = result.Result;
                    m_dictionary.Clear();
                    // Points are taken two at a time: with 5 points, i runs 0, 2, 4, giving rows
                    // from points (0,1), (2,3) and (4) alone; the first point of each pair
                    // supplies the row's device fields.
                    for (int i = 0; i < devicePoints.Length; i += 2)
                    {
                        var code = devicePoints[i];
                        TwoKZDeviceTypeList item = new TwoKZDeviceTypeList()
                        {
                            Id = code.Id,
                            Name = code.Name,
                            DeviceType = lblTitle.Text,
                            Code = code.ComCode,
                            SignalType = code.DataType,
                            DevImage = string.IsNullOrEmpty(code.Image) ? string.Empty : code.Image,
                            Value = code.Value,
                            OffAlm = code.OffAlm,
                            Unit = code.Unit,
                            PointId = code.PointId,
                            PointName = code.PointName,
                            UpdateTime = code.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId = code.VideoId,
                            Power = code.Power,
                            Signal = code.Signal
                        };
                        // An odd last point gets no second light and no light images, since these
                        // are set only here.
                        if (i + 1 < devicePoints.Length)
                        {
                            var codeTwo = devicePoints[i + 1];
                            item.PointName2 = codeTwo.PointName;
                            item.PointIdTwo = codeTwo.PointId;
                            item.TwoUpdateTime = codeTwo.UpdateTime;
                            item.Unit2 = codeTwo.Unit;
                            item.Value2 = codeTwo.Value;
                            // The value "0" shows the off image; any other value shows the on
                            // image.
                            if (item.Value == "0") item.Light1Img = "icon_off.png";
                            else item.Light1Img = "icon_on.png";
                            if (item.Value2 == "0") item.Light2Img = "icon_off.png";
                            else item.Light2Img = "icon_on.png";
                        }
                        // Order numbers are the pair's starting index (0, 2, 4, ...), used only
                        // for sorting.
                        item.OrderNo = i;
                        // If two pairs carry the same device id, only the first is kept.
                        m_dictionary.TryAdd(item.Id, item);
                    }
                    // The dictionary has no defined order, so rows are sorted back into the
                    // server's order before binding.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    // Set only after the list is bound, so OnAppearing subscribes only when the
                    // rows exist.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The lock is shared with the push handler; with any switch pending, the page
                // stays and a short alert is shown.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                else
                {
                    if (!m_disposed)
                    {
                        //取消注册主线程事件
                        MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                        // PopAsync is not awaited; marking the page disposed right away makes
                        // later pushes and repeated back taps do nothing.
                        Navigation.PopAsync();
                        m_disposed = true;
                    }
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays.
                    return true;
                }
                else
                {
                    if (!m_disposed)
                    {
                        MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                        m_disposed = true;
                        return base.OnBackButtonPressed();
                    }
                    // Once disposed, further hardware back presses are consumed instead of
                    // navigating again.
                    return true;
                }
            }
        }

        /// <summary>
        /// 点击指标集合
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Details of the tapped row are copied into the shared cache, where the device page
            // can read them, before it is pushed.
            if (e.SelectedItem is TwoKZDeviceTypeList point)
            {
                DataLogic.CommonCache.GetInstance().DeviceName = point.Name;
                DataLogic.CommonCache.GetInstance().DeviceId = point.Id;
                DataLogic.CommonCache.GetInstance().DeviceCode = point.Code;
                DataLogic.CommonCache.GetInstance().VideoId = point.VideoId;
                DataLogic.CommonCache.GetInstance().Offline = !point.IsOnline;      
                Navigation.PushAsync(new Device.DevicePage(point.DeviceTypeId));
            }
            // Clearing the selection lets the same row be tapped again; the null selection this
            // raises fails the type test above and is ignored.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Switch切换时
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose level is above 3 may not switch lights.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 3) 
            {
                if (sender is AbsoluteLayout layout)
                {
                    if (layout.BindingContext is TwoKZDeviceTypeList point)
                    {
                        if (point.IsOnline)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            }
                            else
                            {
                                // Sends the opposite of the current state: "0" when the light is
                                // on, "1" when it is off.
                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    // The pending count and switching flag change only after the
                                    // server accepts the command.
                                    Interlocked.Increment(ref m_switchCount);
                                    point.Switching1 = true;
                                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.PointId, tokenSource);
                                    try
                                    {
                                        // Waits 25000 ms unless a matching push cancels the token;
                                        // the cancellation exception is swallowed, so timeout and
                                        // confirmation continue the same way.
                                        await Task.Delay(25000, tokenSource.Token);
                                    }
                                    catch { }
                                    m_tokenSources.TryRemove(point.PointId, out var _);
                                    // The count and flag are reset on the main thread, where the
                                    // push handler also changes them; clearing a flag the push
                                    // already cleared has no further effect.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Interlocked.Decrement(ref m_switchCount);
                                        point.Switching1 = false;
                                    });
                                }
                                else
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// Same flow as Switch_Toggled for the row's second light, using PointIdTwo,
        /// BooleanValueTwo and Switching2, and sharing the same pending count and token dictionary,
        /// so the limit of 3 covers both lights of all rows.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 3) 
            {
                if (sender is AbsoluteLayout layout)
                {
                    if (layout.BindingContext is TwoKZDeviceTypeList point)
                    {
                        if (point.IsOnline)
                        {
                            if (point.Switching2)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            }
                            else
                            {
                                // Sends the opposite of the second light's current state.
                                var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");
                                if (result.Status == 0)
                                {
                                    Interlocked.Increment(ref m_switchCount);
                                    point.Switching2 = true;
                                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.PointIdTwo, tokenSource);
                                    try
                                    {
                                        // Ends after 25 seconds or when a push for PointIdTwo
                                        // cancels it.
                                        await Task.Delay(25000, tokenSource.Token);
                                    }
                                    catch { }
                                    m_tokenSources.TryRemove(point.PointIdTwo, out var _);
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Interlocked.Decrement(ref m_switchCount);
                                        // The second light's switching flag is cleared here even
                                        // if no push confirmed the change.
                                        point.Switching2 = false;
                                    });
                                }
                                else
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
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
