/*
 * Shows every device of one device type as a list row, keeps the rows current from pushed
 * messages, and lets the user toggle a device's main switch or submit a quantity/timer auto task.
 * OnAppearing calls RequestDeviceTypeData once. That method turns the flat point list into
 * DingLiangTypeList rows in m_devices, keyed by device Id, and sets m_dataLoad. AddNotify then
 * subscribes to the "Analog" and "Digital" messages, whose handlers look devices up in m_devices.
 * Switch_Toggled counts pending commands in m_switchCount and parks a CancellationTokenSource per
 * point in m_tokenSources, which the Digital handler cancels when a confirmation arrives. Both
 * back handlers refuse to leave while commands are pending, and they set m_disposed so the
 * handlers stop touching rows.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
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
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DingliangDingshiControlPage : ContentPage
    {
        /// <summary>
        /// Set once the page is left; both push handlers check it under lock(this) and drop any
        /// message that arrives afterwards.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// 0 until the device list has been built, 1 afterwards; accessed with volatile reads and
        /// writes.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch commands still waiting for confirmation or timeout; Switch_Toggled
        /// rejects new ones at 4, and both back handlers block navigation while it is above 0.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Keyed by the Id of the first point in each five-point group, which is also the DeviceId
        /// that push messages carry.
        /// </summary>
        private readonly ConcurrentDictionary<int, DingLiangTypeList> m_devices = new ConcurrentDictionary<int, DingLiangTypeList>();
        /// <summary>
        /// Keyed by the switch point id; each entry bounds the 25-second busy wait of one toggle
        /// command.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Device whose task popup is open; set by Modify_TapGestureRecognizer_Tapped and cleared
        /// after RequestAutoTask succeeds.
        /// </summary>
        private DingLiangTypeList m_selectDevice;
        public DingliangDingshiControlPage(string name, int deviceTypeId)
        {
            InitializeComponent();

            // Black at 70% alpha, so the popup overlay dims the list behind it.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            m_typeId = deviceTypeId;

            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // If the request fails or returns a non-zero status, the flag stays 0, and the next
            // appearance tries again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);

                // Subscribing only after a successful load means handlers never run against an
                // empty dictionary, and a repeat appearance never subscribes twice.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // Analog pushes update the second, fourth and fifth points of a device; the handler is
            // marshalled to the main thread because it changes bound row properties.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Serializes with IbtnBack_Click and OnBackButtonPressed, which set m_disposed
                    // under the same lock.
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList device))
                            {
                                // Checked in order, so a point id matching more than one field
                                // only updates the first match; Param2 takes Unit2, the same
                                // formatting the initial load uses.
                                if (device.Param2Point == model.PointId)
                                {
                                    device.Param2 = model.Value + device.Unit2;
                                }
                                else if (device.Param3Point == model.PointId)
                                {
                                    device.Param3 = model.Value + device.Unit3;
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
                });
            });

            // Digital pushes cover the main switch point and the mode point; any message for a
            // known device also refreshes UpdateTime and clears the busy flag.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            if (m_devices.TryGetValue(model.DeviceId, out DingLiangTypeList device))
                            {
                                if (device.PointId == model.PointId)
                                {
                                    device.Value = model.Value;
                                    // Not awaited; RequestPointValue catches its own exceptions,
                                    // so the handler continues straight on.
                                    _ = RequestPointValue(device);
                                }
                                else if (device.Param1Point == model.PointId)
                                {
                                    device.Param1 = GetModelByValue(model.Value);
                                }
                                device.UpdateTime = model.Time;
                                device.SwitchDianCi = false;
                                // Only switch points have entries, because Switch_Toggled adds
                                // them under the switch's PointId. Cancelling ends its Task.Delay
                                // early, so the count is released as soon as the device confirms.
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
                                {
                                    cts.Cancel();
                                }
                            }
                        }
                        catch
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Re-reads the device's second point after the switch changes; only Status 0 with a
        /// non-null result updates Value2, -10 shows a toast, and any other status is ignored
        /// silently.
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                var response = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        string value = response.Result;
                        dingliang.Value2 = value;
                    }
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The server returns points as one flat array, five consecutive entries per device: switch
        /// point with device info, second reading, mode, Param2, Param3. For example, 12 points
        /// give devices at offsets 0, 5 and 10, and the last gets only points 10 and 11, so its
        /// mode and params keep their defaults.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var response = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The spinner is hidden as soon as any response comes back, whatever its status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        DevicePoint[] devices = response.Result;
                        // Cleared before refilling so a reload cannot mix in rows from an earlier
                        // list.
                        m_devices.Clear();
                        for (int i = 0; i < devices.Length; i += 5)
                        {
                            DevicePoint point = devices[i];
                            DingLiangTypeList dingliang = new DingLiangTypeList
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
                                Signal = point.Signal
                            };
                            if (i + 1 < devices.Length)
                            {
                                DevicePoint two = devices[i + 1];
                                dingliang.TwoPointId = two.PointId;
                                dingliang.PointName2 = two.PointName;
                                dingliang.Unit2 = two.Unit;
                                dingliang.Value2 = two.Value;
                            }
                            if (i + 2 < devices.Length)
                            {
                                DevicePoint three = devices[i + 2];
                                dingliang.Param1Point = three.PointId;
                                // A mode value that is not an integer makes GetModelByValue throw,
                                // and the catch below then abandons the whole list.
                                dingliang.Param1 = GetModelByValue(three.Value);
                            }
                            if (i + 3 < devices.Length)
                            {
                                DevicePoint four = devices[i + 3];
                                dingliang.Param2Point = four.PointId;
                                dingliang.Param2 = four.Value + dingliang.Unit2;
                            }
                            if (i + 4 < devices.Length)
                            {
                                DevicePoint five = devices[i + 4];
                                dingliang.Param3Point = five.PointId;
                                dingliang.Unit3 = five.Unit;
                                dingliang.Param3 = five.Value + five.Unit;
                            }
                            // Stores the array offset (0, 5, 10…) so the rows can be sorted back
                            // into server order, since dictionary enumeration order is not
                            // defined.
                            dingliang.OrderNo = i;
                            // When two groups share an Id, the first one is kept and the later one
                            // is dropped.
                            m_devices.TryAdd(dingliang.Id, dingliang);
                        }

                        lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Sizes the list at a fixed 120 units per row, e.g. 3 devices give 360.
                        lvwPoints.HeightRequest = m_devices.Values.Count * 120;
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Maps the mode point value to a label: null or empty gives the standard-mode label, "1"
        /// gives the quantity-mode label, and any other integer falls back to standard.
        /// </summary>
        private string GetModelByValue(string param1)
        {
            var model = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return model;
            }
            int param = Convert.ToInt32(param1);
            if (param == 1)
            {
                model = "定量模式";
            }
            return model;
        }

        /// <summary>
        /// Header back button: while a switch command is pending it only shows a toast. Otherwise
        /// it unsubscribes, pops the page and marks it disposed, so later taps do nothing.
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
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The first permitted press marks the
        /// page disposed and lets the base class navigate, and any press after that is swallowed.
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
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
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
        /// Copies the row's identity into the CommonCache singleton before pushing DevicePage,
        /// which receives only the type id.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList dingLiangType)
            {
                CommonCache.GetInstance().DeviceName = dingLiangType.Name;
                CommonCache.GetInstance().DeviceId = dingLiangType.Id;
                CommonCache.GetInstance().DeviceCode = dingLiangType.Code;
                CommonCache.GetInstance().VideoId = dingLiangType.VideoId;
                CommonCache.GetInstance().Offline = !dingLiangType.IsOnline;
                _ = Navigation.PushAsync(new DevicePage(dingLiangType.DeviceTypeId));
            }
            // Clearing the selection lets the same row raise ItemSelected again on the next tap.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// The sender is the row's AbsoluteLayout, whose BindingContext is the device. The command
        /// writes the opposite of the current BooleanValue ("0" when on, "1" when off). A non-zero
        /// response status produces no message.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused before anything else is checked.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout stack)
                {
                    var model = stack.BindingContext;
                    if (model is DingLiangTypeList swtich)
                    {
                        if (swtich.IsOnline)
                        {
                            // SwitchDianCi marks a command already in flight for this device; it
                            // is cleared by a Digital push or by the end of the wait below.
                            if (swtich.SwitchDianCi)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            var response = await ApiClient.GetInstance().SetPointValueAsync(swtich.PointId, swtich.BooleanValue ? "0" : "1");
                            if (response.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                swtich.SwitchDianCi = true;
                                CancellationTokenSource cts = new CancellationTokenSource();
                                m_tokenSources.TryAdd(swtich.PointId, cts);
                                try
                                {
                                    // Waits up to 25 seconds for the device to confirm. The empty
                                    // catch absorbs the cancellation that a Digital push triggers,
                                    // so both paths reach the cleanup.
                                    await Task.Delay(25000, cts.Token);
                                }
                                catch
                                {
                                }
                                m_tokenSources.TryRemove(swtich.PointId, out _);
                                // The count and flag are reset on the main thread, where the push
                                // handlers also change SwitchDianCi.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);
                                    swtich.SwitchDianCi = false;
                                });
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
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        /// <summary>
        /// The Grid's BindingContext is the row's device; it is remembered for
        /// ConfirmButton_Clicked and the popup is opened with reset inputs.
        /// </summary>
        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid stack)
            {
                var model = stack.BindingContext;
                if (model is DingLiangTypeList device)
                {
                    m_selectDevice = device;
                    ShowPopViews(true);
                }
            }
        }

        /// <summary>
        /// Sends the enable status, quantity and minutes for the device, with 0 as the final
        /// argument; m_selectDevice is cleared only on Status 0.
        /// </summary>
        private async Task RequestAutoTask(DingLiangTypeList model, int status, float param1, float param2)
        {
            try
            {
                Result response = await ApiClient.GetInstance().PutDeviceAutoTask(model.Id, status, param1, param2, 0f);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (response.Status == 0)
                {
                    m_selectDevice = null;
                }
                else if (response.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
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
        /// Both fields may be left empty or set to 0, but not both at once. For example, quantity
        /// "0.05" is rejected as below 0.1, quantity "5" with an empty time is accepted as (5, 0),
        /// and empty with "0" is rejected.
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            string text = entry_dl.Text;
            float param1;
            bool isParam1Zero = false;
            if (string.IsNullOrEmpty(text))
            {
                param1 = 0;
                isParam1Zero = true;
            }
            else
            {
                if (BitUtils.IsNumeric(text))
                {
                    param1 = Convert.ToSingle(text);
                    // A non-zero quantity must lie in 0.1–1000.
                    if (param1 != 0 && (param1 < 0.1 || param1 > 1000))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                        return;
                    }
                    if (param1 == 0)
                    {
                        isParam1Zero = true;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                    return;
                }
            }

            float param2;
            bool isParam2Zero = false;
            string text2 = entry_ds.Text;
            if (string.IsNullOrEmpty(text2))
            {
                param2 = 0;
                isParam2Zero = true;
            }
            else
            {
                // The time is whole minutes, 1–1440, i.e. at most 24 hours.
                if (BitUtils.IsVoildInt(text2))
                {
                    param2 = Convert.ToSingle(text2);
                    if (param2 != 0 && (param2 < 1 || param2 > 1440))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("定时时间输入有误，不能超过24小时");
                        return;
                    }
                    if (param2 == 0)
                    {
                        isParam2Zero = true;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("定时时间输入有误,不能超过24小时");
                    return;
                }
            }
            if (isParam2Zero && isParam1Zero)
            {
                DependencyService.Get<IMessage>().ShortAlert("定时时间、定量值不能同时为0");
                return;
            }
            // The popup closes before the request is sent, so a failed request leaves the user to
            // reopen it.
            ShowPopViews(false);
            // The toggle starts on whenever the popup opens, so status defaults to 1.
            int status = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice, status, param1, param2);
        }

        /// <summary>
        /// Opening clears both inputs and turns the toggle on; closing hides the keyboard. The time
        /// picker is hidden either way.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            timeView.IsVisible = false;
            if (bshow)
            {
                sw_tog.IsToggled = true;
                entry_dl.Text = "";
                entry_ds.Text = "";
            }
            else
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            timeView.IsVisible = bshow;
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Copies the picked duration into the minutes field: 1:30 becomes "90", and a zero
        /// duration becomes "1440", a full day.
        /// </summary>
        private void Confirm_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan time = new_timepicker.ReciveTime;
            if (time.Ticks == 0)
            {
                entry_ds.Text = Convert.ToString(1440);
                return;
            }
            entry_ds.Text = time.TotalMinutes.ToString();

        }

        /// <summary>
        /// Focusing the minutes field opens the time picker, and ShowTimePicker hides the keyboard
        /// that focusing would bring up.
        /// </summary>
        private void entry_ds_Focused(object sender, FocusEventArgs e)
        {
            ShowTimePicker(true);
        }

        /// <summary>
        /// Closes the picker without touching the minutes already entered.
        /// </summary>
        private void Delete_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);

        }
    }
}
