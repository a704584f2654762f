/*
 * Shows one device type's points as list rows and keeps them current from push messages. It also
 * lets the user switch a row's main point and send low and high limits for an automatic task. A
 * successful load turns every run of five consecutive points into one row and subscribes to the
 * "Analog" and "Digital" messages from LoginPage, which change those rows on the main thread.
 * Switching a point writes the opposite value, marks the row busy and waits up to 25 seconds. A
 * "Digital" message for that point ends the wait early, through a token source stored under the
 * point id. While any wait is pending, leaving the page is refused. Once the page has
 * unsubscribed, m_disposed, read under lock(this), makes handler calls that are still queued do
 * nothing.
 */
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class H2SControlPage : ContentPage
    {
        /// <summary>
        /// One row per group of five points, keyed by the group's first point Id; filled by
        /// RequestDeviceTypeData and looked up by DeviceId in both message handlers.
        /// </summary>
        private readonly ConcurrentDictionary<int, DingLiangTypeList> m_devices = new ConcurrentDictionary<int, DingLiangTypeList>();
        /// <summary>
        /// Pending switch waits keyed by point id: added in Switch_Toggled, cancelled by the
        /// "Digital" handler and removed when the wait ends either way.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Set once the page has unsubscribed while leaving; read and written only inside
        /// lock(this).
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a load fills the list, then becomes 1; volatile access because it is read
        /// again after an await.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch commands still waiting for confirmation; Switch_Toggled caps it at 4,
        /// and any nonzero value blocks both back paths.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Row whose settings popup was last opened; ConfirmButton_Clicked sends its Id.
        /// </summary>
        private DingLiangTypeList m_selectDevice;

        public H2SControlPage(string name, int deviceTypeId)
        {
            InitializeComponent();

            // Semi-transparent black overlay (alpha 0.7) shown behind the popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            m_typeId = deviceTypeId;

            // The title text is copied into every row's DeviceType during the load.
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A failed load leaves the flag at 0, so the next appearance tries again;
            // subscriptions are added only after the flag is set, which keeps a failed load from
            // subscribing.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);

                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // Analog values go to the row's second value or its two text parameters, and the first
            // matching point id wins in the order Param3, Param2, second value. Text is the value
            // joined to a unit, e.g. "12.5" and "%" give "12.5%".
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Row properties are changed inside a main-thread callback rather than directly in
                // the subscription callback.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => 
                {
                    // The lock and flag make messages already queued when the page unsubscribes
                    // leave the rows untouched.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList device))
                                {
                                    if (device.Param3Point == model.PointId)
                                    {
                                        device.Param3 = (model.Value + device.Unit3);
                                    }
                                    else if (device.Param2Point == model.PointId)
                                    {
                                        device.Param2 = (model.Value + device.Unit2);
                                    }
                                    else if (device.TwoPointId == model.PointId)
                                    {
                                        device.Value2 = model.Value;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }); 
            
            // Digital values set the main switch value or the mode text; any message for a known
            // device also stamps UpdateTime and clears the busy flag.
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
                                if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList device))
                                {
                                    if (device.PointId == model.PointId)
                                    {
                                        device.Value = model.Value;
                                    }
                                    else if (device.Param1Point == model.PointId)
                                    {
                                        device.Param1 = GetModelByValue(model.Value);
                                    }

                                    // Stamped even when the point id matches neither the main nor
                                    // the mode point.
                                    device.UpdateTime = model.Time;

                                    //收到了，结束等待
                                    device.SwitchDianCi = false;
                                    // Cancelling ends the 25-second Task.Delay in Switch_Toggled
                                    // early; that method then removes the token and decrements
                                    // m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cancellation))
                                    {
                                        cancellation.Cancel();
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
        /// Reads the current value of a row's second point into Value2. Status -10 shows an alert,
        /// and other nonzero statuses are ignored without a message.
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var point = result.Result;
                        dingliang.Value2 = point;
                    }
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                    return;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Builds the rows for typeId from the point list the server returns. A result with status
        /// 0 and a non-null point list replaces m_devices and sets the load flag.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden once any response arrives, before its status is checked.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var points = result.Result;

                        // Clearing first keeps rows from an earlier load out of the new list.
                        m_devices.Clear();

                        // In each group of five, index i is the main point and also gives the
                        // row's identity, i+1 the second value, i+2 the mode, i+3 Param2 and i+4
                        // Param3. Example: 12 points make rows at i=0, 5 and 10; the last row has
                        // only points 10 and 11, so its Param fields keep their defaults.
                        for (int i = 0; i < points.Length; i += 5)
                        {
                            var point = points[i];
                            var data = new DingLiangTypeList
                            {
                                Id = point.Id,
                                Name = point.Name,
                                DeviceType = lblTitle.Text,
                                Code = point.ComCode,
                                SignalType = point.DataType,
                                DevImage = string.IsNullOrEmpty(point.Image) ? string.Empty : point.Image,
                                Value = point.Value,
                                OffAlm = point.OffAlm,
                                Unit = point.Unit,
                                PointId = point.PointId,
                                PointName = point.PointName,
                                UpdateTime = point.UpdateTime,
                                DeviceTypeId = typeId,
                                VideoId = point.VideoId,
                                Power = point.Power,
                                Signal = point.Signal,
                            };

                            // Each optional slot is filled only when its index exists, so a short
                            // last group leaves the remaining fields unset.
                            if (i + 1 < points.Length)
                            {
                                var p2 = points[i + 1];
                                data.TwoPointId = p2.PointId;
                                data.PointName2 = p2.PointName;
                                data.Unit2 = p2.Unit;
                                data.Value2 = p2.Value;
                            }

                            if (i + 2 < points.Length)
                            {
                                var p3 = points[i + 2];
                                data.Param1Point = p3.PointId;
                                data.Param1 = GetModelByValue(p3.Value);
                            }

                            if (i + 3 < points.Length)
                            {
                                var p4 = points[i + 3];
                                data.Param2Point = p4.PointId;
                                // Uses Unit2, the second point's unit, not p4's own unit; the
                                // Analog handler does the same.
                                data.Param2 = p4.Value + data.Unit2;
                            }

                            if (i + 4 < points.Length)
                            {
                                var p5 = points[i + 4];
                                data.Param3Point = p5.PointId;
                                data.Unit3 = p5.Unit;
                                data.Param3 = p5.Value + p5.Unit;
                            }
                            // The group's start index (0, 5, 10…) becomes the sort key, because
                            // the dictionary's enumeration order is not guaranteed.
                            data.OrderNo = i;

                            // If two groups share the same Id, TryAdd keeps the first one and
                            // drops the later group.
                            m_devices.TryAdd(data.Id, data);
                        }

                        lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Each row is given 120 units of height; e.g. 3 rows request 360.
                        lvwPoints.HeightRequest = (m_devices.Values.Count * 120);
                        // Set only after the list is filled, so OnAppearing subscribes only when
                        // rows exist.
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                    return;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Maps the mode point's value to display text: null or empty gives the standard-mode text,
        /// 1 gives the quantitative-mode text, and any other integer falls back to standard. Text
        /// that is not an integer makes Convert.ToInt32 throw, which the callers' catch blocks turn
        /// into an alert.
        /// </summary>
        private string GetModelByValue(string param1)
        {
            var model = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return model;
            }

            switch (Convert.ToInt32(param1))
            {
                case 1:
                    model = "定量模式";
                    break;
                default:
                    break;
            }

            return model;
        }

        /// <summary>
        /// Toolbar back button: refused while a switch wait is pending; otherwise it unsubscribes,
        /// pops the page and marks it disposed, and further taps then do nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    //解除记录版本的消息订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");

                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press. A press is consumed when a switch wait
        /// is pending or the page was already disposed; otherwise the base navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return true;
                }

                if (!m_disposed)
                {
                    //解除记录版本的消息订阅
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");

                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Stores the tapped row's identity and online state in CommonCache before opening
        /// DevicePage for the row's type.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList point)
            {
                CommonCache.GetInstance().DeviceName = point.Name;
                CommonCache.GetInstance().DeviceId = point.Id;
                CommonCache.GetInstance().DeviceCode = point.Code;
                CommonCache.GetInstance().VideoId = point.VideoId;
                CommonCache.GetInstance().Offline = !point.IsOnline;

                Navigation.PushAsync(new DevicePage(point.DeviceTypeId));
            }

            // Clearing the selection lets the same row be chosen again; the event this raises
            // carries null and fails the type check.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Sends the opposite of the row's current switch state to its main point: "0" when
        /// BooleanValue is true, "1" otherwise. The sender must be the AbsoluteLayout bound to a
        /// row, and users with Level above 3 are refused.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Checked before the awaited call, so the cap applies to waits that have already
            // started.
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout layout)
                {
                    var context = layout.BindingContext;
                    if (context is DingLiangTypeList point)
                    {
                        if (point.IsOnline)
                        {
                            // The busy flag blocks a second command on the same row until a
                            // confirmation arrives or 25 seconds pass.
                            if (point.SwitchDianCi)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            var response = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                            // Only a successful write starts a wait; a failed status leaves count
                            // and flag unchanged.
                            if (response.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                point.SwitchDianCi = true;

                                //调用成功后，启动25秒定时，等待服务器消息，超时取消等待，以防止重复操作
                                var cancellation = new CancellationTokenSource();
                                m_tokenSources.TryAdd(point.PointId, cancellation);
                                try
                                {
                                    // Cancellation throws TaskCanceledException, which the empty
                                    // catch swallows, so the timeout path and the confirmation
                                    // path both continue to the cleanup below.
                                    await Task.Delay(25000, cancellation.Token);
                                }
                                catch
                                {

                                }
                                m_tokenSources.TryRemove(point.PointId, out _);

                                // The count and flag are reset on the main thread, where the
                                // message handlers also change the busy flag.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);
                                    point.SwitchDianCi = false;
                                });
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                            return;
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// Remembers the tapped row for ConfirmButton_Clicked and opens the popup with reset
        /// inputs.
        /// </summary>
        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is DingLiangTypeList device)
                {
                    m_selectDevice = device;

                    ShowPopViews(true);
                }
            }
        }

        /// <summary>
        /// Sends the automatic task with the device id, on/off status, low and high limits, and 0
        /// as the last argument. Status -10 shows an alert, and other failures are ignored without
        /// a message.
        /// </summary>
        private async Task RequestAutoTask(int devId, int status, float param1, float param2)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance()
                    .PutDeviceAutoTask(devId, status, param1, param2, 0f);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status != 0)
                {
                    if (result.Status == -10)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        return;
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>
        /// Both limits must be numeric within 0–100, they must not both be 0, and high must be at
        /// least low. Example: low "20" with high "10" is rejected, "0" and "0" are rejected, and
        /// "0" with "50" is sent.
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            var bZero = false; //为0时特殊处理
            var sLow = entry_low.Text;
            if (!string.IsNullOrEmpty(sLow) && BitUtils.IsNumeric(sLow))
            {
                var low = Convert.ToSingle(sLow);
                if (low < 0f || low > 100f)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度下限值输入有误，范围>=0且<=100");
                    return;
                }
                // Remembers a zero low limit so the high check can reject the case where both are
                // 0.
                if (low == 0f)
                {
                    bZero = true;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值下限输入有误，范围>=0且<=100");
                return;
            }

            var sHigh = entry_high.Text;
            if (!string.IsNullOrEmpty(sHigh) && BitUtils.IsNumeric(sHigh))
            {
                var high = Convert.ToSingle(sHigh);
                if (high < 0f || high > 100f)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限值输入有误，范围>=0且<=100");
                    return;
                }
                if (high == 0f && bZero)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限、下限值不能同时为0");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值上限输入有误，范围>=0且<=100");
                return;
            }

            // Parsed again here; both strings already passed the checks above.
            var high2 = Convert.ToSingle(sHigh);
            var low2 = Convert.ToSingle(sLow);
            if (high2 < low2)
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限值不大于下限值，请确认");
                return;
            }

            // The popup closes before the request is sent, so the user gets no further message on
            // success.
            ShowPopViews(false);

            // The popup's toggle gives status 1 when on and 0 when off.
            var nStatus = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice.Id, nStatus, Convert.ToSingle(sLow), Convert.ToSingle(sHigh));
        }

        /// <summary>
        /// Showing the popup resets both limit inputs to empty and turns the toggle on; hiding it
        /// also dismisses the keyboard.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            if (bshow)
            {
                sw_tog.IsToggled = true;
                entry_high.Text = "";
                entry_low.Text = "";
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
