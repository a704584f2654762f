/*
 * Shows every device of one device type as a list of rows and keeps those rows updated from pushed
 * point values. The first time the page appears it fetches the type's points, groups them into one
 * DingLiangTypeList per device and fills the list. Only after that load succeeds does it subscribe
 * to analog and digital push messages, which look up the row by device id and write the matching
 * field. Switch taps send a set-point command, then hold that row busy until a digital push for
 * the point arrives or a timeout ends. A popup form sends humidity lower and upper limits as an
 * automatic task for the selected device.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DampControlTemplatePage : ContentPage
    {
        private readonly int m_typeId;
        /// <summary>
        /// Rows keyed by device Id; push handlers look devices up here, so a device id missing from
        /// the loaded points is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<int, DingLiangTypeList> m_devices = new ConcurrentDictionary<int, DingLiangTypeList>();
        /// <summary>
        /// One pending switch wait per point id; a digital push for that point cancels its token
        /// and ends the wait in Switch_Toggled early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        /// <summary>
        /// Set once the page is being left; queued push callbacks check it under the same lock and
        /// do nothing afterwards.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 0 until RequestDeviceTypeData fills the list and writes 1; it is read with VolatileRead
        /// so the load and the subscriptions happen only once.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch commands still waiting for confirmation; leaving the page is refused
        /// while it is above zero.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Device whose row was tapped to open the limits popup; ConfirmButton_Clicked sends the
        /// task for this device.
        /// </summary>
        private DingLiangTypeList m_selectDevice;

        public DampControlTemplatePage(string name, int deviceTypeId)
        {
            InitializeComponent();

            // Alpha 0.7 gives the popup backdrop a 70 percent black overlay.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_typeId = deviceTypeId;

            lblTitle.Text = name;
        }

        /// <summary>
        /// A failed load leaves m_dataLoad at 0, so the next appearance retries. After a success it
        /// stays 1, so returning to the page neither reloads nor subscribes a second time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        /// <summary>
        /// The handlers run on the sender's thread and hop to the main thread, because they change
        /// bound row properties. The lock makes them wait for a back handler that is setting
        /// m_disposed.
        /// </summary>
        private void AddNotify()
        {
            // 模拟量值变化
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }

                        try
                        {
                            // Branches are tried in order and the first matching point wins;
                            // analog values for Param2 and Param3 get the Unit2 suffix, while
                            // Value2 is stored without any unit.
                            if (m_devices.TryGetValue(model.DeviceId, out var item))
                            {
                                if (item.Param2Point == model.PointId)
                                {
                                    item.Param2 = model.Value + item.Unit2;
                                }
                                else if (item.Param3Point == model.PointId)
                                {
                                    item.Param3 = model.Value + item.Unit2;
                                }
                                else if (item.TwoPointId == model.PointId)
                                {
                                    item.Value2 = model.Value;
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

            // 开关量值变化
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }

                        try
                        {
                            if (m_devices.TryGetValue(model.DeviceId, out var item))
                            {
                                // These branches match the main switch point, the mode point and,
                                // for the six-point layout, the third point.
                                if (item.PointId == model.PointId)
                                {
                                    item.Value = model.Value;
                                }
                                else if (item.Param1Point == model.PointId)
                                {
                                    // A non-numeric mode value makes Convert.ToInt32 throw inside
                                    // GetModelByValue; the catch below turns that into the network
                                    // alert.
                                    item.Param1 = GetModelByValue(model.Value);
                                }
                                else if (item.PointId3 == model.PointId)
                                {
                                    item.Value3 = model.Value;
                                }

                                // Any digital push for a known device refreshes the time and
                                // clears the busy flag, even when its point matched none of the
                                // branches.
                                item.UpdateTime = model.Time;
                                item.SwitchDianCi = false;
                                if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                {
                                    tokenSource.Cancel();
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
        /// Reads the current value of the row's second point and stores it with the Unit suffix; a
        /// null result or a status other than Ok or NetworkException changes nothing and shows
        /// nothing.
        /// </summary>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                var entity = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (entity.Status == StatusCode.Ok)
                {
                    if (entity.Result != null)
                    {
                        string value = entity.Result;

                        dingliang.Value2 = value + dingliang.Unit;

                    }
                }
                else if (entity.Status == StatusCode.NetworkException)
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
        /// The response is a flat array in which each device spans a fixed run of consecutive
        /// points. The first point of each run describes the device and the rest fill its extra
        /// fields.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                Iiot.Api.ArrayResult<DevicePoint> entity = await ApiClient.GetInstance().GetDevicePoints(typeId);

                // The busy indicator is hidden before the status check, so it also stops when the
                // request fails.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (entity.Status == StatusCode.Ok)
                {
                    if (entity.Result != null)
                    {
                        DevicePoint[] pointInfos = entity.Result;
                        m_devices.Clear();

                        // Example with step 5 and 12 points: devices start at indexes 0, 5 and 10.
                        // The device at index 10 only has index 11 after it, so it gets the second
                        // point but keeps its mode and Param2/Param3 unset.
                        int step = 5;
                        if (m_typeId == 56)//空开模板有当前、剩余电流
                        {
                            step = 6;
                        }
                        // The run layout is: i is the device, i+1 the second value, i+2 the
                        // linkage mode, i+3 Param2, i+4 Param3, and for type 56 also i+5.
                        for (int i = 0; i < pointInfos.Length; i += step)
                        {
                            DevicePoint info = pointInfos[i];
                            DingLiangTypeList item = new DingLiangTypeList
                            {
                                Id = info.Id,
                                Name = info.Name,
                                DeviceType = lblTitle.Text,
                                Code = info.ComCode,
                                SignalType = info.DataType,
                                DevImage = string.IsNullOrEmpty(info.Image) ? string.Empty : info.Image,
                                Value = info.Value,
                                OffAlm = info.OffAlm,
                                Unit = info.Unit,
                                PointId = info.PointId,
                                PointName = info.PointName,
                                UpdateTime = info.UpdateTime,
                                DeviceTypeId = typeId,
                                VideoId = info.VideoId,
                                Power = info.Power,
                                Signal = info.Signal
                            };
                            //查询开关值
                            if (i + 1 < pointInfos.Length)
                            {
                                var space = pointInfos[i + 1];
                                item.TwoPointId = space.PointId;
                                item.PointName2 = space.PointName;
                                item.Unit2 = space.Unit;
                                item.Value2 = space.Value;
                            }

                            //联动模式状态
                            if (i + 2 < pointInfos.Length)
                            {
                                var modes = pointInfos[i + 2];
                                item.Param1Point = modes.PointId;
                                item.Param1 = GetModelByValue(modes.Value);
                            }
                            if (i + 3 < pointInfos.Length)
                            {
                                var valve = pointInfos[i + 3];
                                item.Param2Point = valve.PointId;
                                // Param2 and Param3 carry the second point's unit, not their own,
                                // the same as the analog push handler writes them.
                                item.Param2 = valve.Value + item.Unit2;
                            }
                            if (i + 4 < pointInfos.Length)
                            {
                                var ultra = pointInfos[i + 4];
                                item.Param3Point = ultra.PointId;
                                item.Param3 = ultra.Value + item.Unit2;
                            }
                            if (m_typeId == 56 && i+5 < pointInfos.Length) //空开模板有当前、剩余电流
                            {
                                var ultra = pointInfos[i + 5];
                                item.PointId3 = ultra.PointId;
                                item.Unit3 = ultra.Unit;
                                item.Value3 = ultra.Value;
                            }

                            // The array index is kept as the sort key, so the list shows devices
                            // in the order the server returned them, whatever order the dictionary
                            // holds them in.
                            item.OrderNo = i;
                            // TryAdd keeps the first run when two runs share a device Id, and the
                            // later run is dropped.
                            m_devices.TryAdd(item.Id, item);
                        }

                        // The list is sized to show every row without scrolling inside it; for
                        // example 3 devices with RowHeight 60 request a height of 180.
                        lvwPoints.HeightRequest = m_devices.Count * lvwPoints.RowHeight;
                        lvwPoints.ItemsSource = m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Written only after ItemsSource is set, so OnAppearing subscribes only
                        // when rows exist for the handlers to update.
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                }
                else if (entity.Status == StatusCode.NetworkException)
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
        /// Maps the mode point's value to a label: null or empty and any integer other than 1 give
        /// the standard mode label, "1" gives the linkage mode label, and non-numeric text throws
        /// FormatException.
        /// </summary>
        private string GetModelByValue(string param1)
        {
            string mode = "标准模式";
            if (string.IsNullOrEmpty(param1))
            {
                return mode;
            }

            if (Convert.ToInt32(param1) == 1)
            {
                mode = "联动模式";
            }
            return mode;
        }

        /// <summary>
        /// Shares its checks with OnBackButtonPressed. Leaving is blocked while any switch command
        /// is pending, and m_disposed makes a second tap do nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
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

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true tells the platform the back press was handled, so the page
                    // stays.
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                // Already disposed: the press is swallowed so the page is not popped twice.
                return true;
            }       
        }

        /// <summary>
        /// Copies the tapped device into the shared CommonCache before pushing DevicePage, which
        /// only receives the type id. Clearing SelectedItem lets the same row be tapped again; the
        /// null selection this raises fails the type check and does nothing.
        /// </summary>
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DingLiangTypeList info)
            {
                CommonCache.GetInstance().DeviceName = info.Name;
                CommonCache.GetInstance().DeviceId = info.Id;
                CommonCache.GetInstance().DeviceCode = info.Code;
                CommonCache.GetInstance().VideoId = info.VideoId;
                CommonCache.GetInstance().Offline = !info.IsOnline;

                Navigation.PushAsync(new DevicePage(info.DeviceTypeId));
            }
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Users whose Level is above 3 are refused. At most four switch commands may wait at once;
        /// a row already marked SwitchDianCi is refused until its push arrives or its wait ends.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absolute)
                {
                    var selectItem = absolute.BindingContext;
                    if (selectItem is DingLiangTypeList info)
                    {
                        if (info.IsOnline)
                        {
                            if (info.SwitchDianCi)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            // Sends the opposite of the current state, "0" when the switch is on
                            // and "1" when it is off.
                            var result = await ApiClient.GetInstance().SetPointValueAsync(info.PointId, info.BooleanValue ? "0" : "1");
                            if (result.Status == StatusCode.Ok)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                info.SwitchDianCi = true;

                                // Waits up to 25 seconds for the digital push to confirm the
                                // change; a cancel from the push handler throws, and the empty
                                // catch treats that as normal completion.
                                var tokenSource = new CancellationTokenSource();
                                m_tokenSources.TryAdd(info.PointId, tokenSource);
                                try
                                {
                                    await Task.Delay(25000, tokenSource.Token);
                                }
                                catch
                                {

                                }
                                m_tokenSources.TryRemove(info.PointId, out _);

                                // Decrement and flag reset run on the main thread, alongside the
                                // push handlers, because SwitchDianCi is a bound row property.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);

                                    info.SwitchDianCi = false;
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

        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is DingLiangTypeList info)
                {
                    m_selectDevice = info;
                    // Opening the popup resets its fields, so values typed for an earlier device
                    // are not reused.
                    ShowPopViews(true);
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>
        /// Validates both limits before sending: each must be numeric and in [0, 100), they may not
        /// both be 0, and the upper must not be below the lower. For example 40 and 80 pass, 40 and
        /// 40 pass, 0 and 0 fail, and 60 and 50 fail.
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowPopViews(false);

            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            bool isZero = false;
            float lower;
            string param1 = entry_low.Text;
            if (!string.IsNullOrEmpty(param1) && BitUtils.IsNumeric(param1))
            {
                lower = Convert.ToSingle(param1);
                if (lower < 0 || lower >= 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度下限值输入有误，范围>=0且<100");
                    return;
                }
                if (lower == 0)
                {
                    isZero = true;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值下限输入有误，范围>=0且<100");
                return;
            }


            float high;
            string param2 = entry_high.Text;
            if (!string.IsNullOrEmpty(param2) && BitUtils.IsNumeric(param2))
            {
                high = Convert.ToSingle(param2);
                if (high < 0 || high >= 100)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限值输入有误，范围>=0且<100");
                    return;
                }
                if (high == 0 && isZero)
                {
                    DependencyService.Get<IMessage>().ShortAlert("湿度上限、下限值不能同时为0");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度值上限输入有误，范围>=0且<100");
                return;
            }


            if(high < lower)
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限值不大于下限值，请确认");
                return;
            }

            int status = sw_tog.IsToggled ? 1 : 0;
            // The texts are parsed again here; they already passed the checks above, so the
            // results equal lower and high.
            await RequestAutoTask(m_selectDevice.Id, status, Convert.ToSingle(param1), Convert.ToSingle(param2));
        }

        /// <summary>
        /// The fifth argument is always 0f from this page. Failures other than a network exception
        /// are not reported to the user.
        /// </summary>
        private async Task RequestAutoTask(int devId, int status, float param1, float param2)
        {
            try
            {
                var result = await ApiClient.GetInstance().PutDeviceAutoTask(devId, status, param1, param2, 0f);

                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status != StatusCode.Ok)
                {
                    if (result.Status == StatusCode.NetworkException)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("网络异常");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Shows or hides the backdrop and popup together. Showing resets the toggle to on and
        /// clears both limits; hiding also dismisses the soft keyboard.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            if (bshow)
            {
                //初始化信息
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
