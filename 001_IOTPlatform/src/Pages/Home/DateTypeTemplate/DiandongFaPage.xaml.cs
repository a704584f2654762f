/*
 * Lists the devices of one device type and lets the user toggle up to three switch points per
 * device. On first appearance, the page fetches the points for the type and packs them three at a
 * time into row objects. The rows are kept in a dictionary keyed by device id and bound to the
 * list. Only after a successful load does the page subscribe to "Digital" push messages, which
 * write new values into the matching row. Each toggle sends the flipped value, then waits until a
 * push for that point cancels its token or 90 seconds pass, and only then re-enables the row.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiandongFaPage : ContentPage
    {
        /// <summary>
        /// Set when the user leaves through either back path. The push handler and the back
        /// handlers read it under lock(this), and each toggle checks it after its wait to decide
        /// whether to reset.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1. Volatile access lets OnAppearing fetch
        /// again on each appearance until one load works, and subscribe only once.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Counts toggles still waiting for confirmation across all rows; the handlers refuse new
        /// toggles once it reaches 4.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Rows keyed by device id; the push handler finds the row for a message's DeviceId here.
        /// </summary>
        private readonly ConcurrentDictionary<int, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, ThreeDeviceTypeList>();
        /// <summary>
        /// Holds one pending wait per point id; the push handler cancels the entry for a confirmed
        /// point so that toggle's wait ends early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        public DiandongFaPage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        /// <summary>
        /// In this async void override, the fetch runs after base.OnAppearing returns. A failed or
        /// non-zero-status load leaves m_dataLoad at 0, so the next appearance retries.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if(Thread.VolatileRead(ref m_dataLoad)==0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Re-reading the flag confirms the fetch actually bound rows before subscribing; a
                // failed load makes no subscription.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            // The handler accepts only messages sent from LoginPage. Its body is marshalled to the
            // main thread because it changes the bound row objects.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the lock with the back handlers, so an update either finishes before
                    // m_disposed is set or is skipped entirely.
                    lock (this)
                    {
                        if(!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out ThreeDeviceTypeList dev))
                                {
                                    // A message updates at most one of the row's three slots,
                                    // checked in order: first, second, then third. Clearing that
                                    // slot's Switching flag marks the point as confirmed.
                                    if (dev.PointId == model.PointId)
                                    {
                                        dev.Value = model.Value;
                                        dev.UpdateTime = model.Time;
                                        dev.Switching1 = false;
                                    }
                                    else if (dev.TwoPointId == model.PointId)
                                    {
                                        dev.Value2 = model.Value;
                                        dev.TwoUpdateTime = model.Time;
                                        dev.Switching2 = false;
                                    }
                                    else if (dev.ThreePointId == model.PointId)
                                    {
                                        dev.Value3 = model.Value;
                                        dev.ThreeUpdateTime = model.Time;
                                        dev.Switching3 = false;
                                    }
                                    // Cancelling ends the toggle handler's 90-second wait for this
                                    // point, so the row is re-enabled now instead of at timeout.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource value))
                                        value.Cancel();
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception during the update is shown to the user as a
                                // network problem, and the message is dropped.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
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
                // Cleared first so a retry after a failed attempt starts from an empty dictionary.
                m_dictionary.Clear();
                var apiResult = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden as soon as the call returns, whatever status the result
                // carries.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (apiResult.Status == 0 && apiResult.Result != null)
                {
                    ThreeDeviceTypeList deviceTypeList;
                    DevicePoint item;
                    int index = 0;
                    // Consecutive points are grouped in threes, and each row takes its device data
                    // from the first point of its group. Example: 7 points give i = 0, 3, 6, so
                    // the rows are {0,1,2}, {3,4,5} and {6}, and the last row fills only its first
                    // slot.
                    for (int i = 0; i < apiResult.Result.Length; i += 3)
                    {
                        item = apiResult.Result[i];
                        deviceTypeList = new ThreeDeviceTypeList
                        {
                            Id = item.Id,
                            Name = item.Name,
                            DeviceType = lblTitle.Text,
                            Code = item.ComCode,
                            SignalType = item.DataType,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                            Value = item.Value,
                            OffAlm = item.OffAlm,
                            Unit = item.Unit,
                            PointId = item.PointId,
                            PointName = item.PointName,
                            UpdateTime = item.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId = item.VideoId,
                            Power = item.Power,
                            Signal = item.Signal,
                            IsSwitch = true
                        };
                        // These bounds checks leave the second and third slots at their defaults
                        // when the point count is not a multiple of three.
                        if (i + 1 < apiResult.Result.Length)
                        {
                            var item2 = apiResult.Result[i + 1];
                            deviceTypeList.PointName2 = item2.PointName;
                            deviceTypeList.Unit2 = item2.Unit;
                            deviceTypeList.TwoPointId = item2.PointId;
                            deviceTypeList.Value2 = item2.Value;
                            deviceTypeList.TwoUpdateTime = item2.UpdateTime;
                        }
                        if (i + 2 < apiResult.Result.Length)
                        {
                            var item3 = apiResult.Result[i + 2];
                            deviceTypeList.PointNames = item3.PointName;
                            deviceTypeList.ThreePointId = item3.PointId;
                            deviceTypeList.Unit3 = item3.Unit;
                            deviceTypeList.Value3 = item3.Value;
                            deviceTypeList.ThreeUpdateTime = item3.UpdateTime;
                        }
                        // ConcurrentDictionary does not keep insertion order, so OrderNo records
                        // the group order for sorting at binding time.
                        deviceTypeList.OrderNo = index++;
                        // TryAdd keeps the first row for a device id and drops any later group
                        // with the same Id.
                        m_dictionary.TryAdd(deviceTypeList.Id, deviceTypeList);
                    }
                    // The list receives a sorted copy of the collection. The row objects in it are
                    // the same ones the push handler and the toggles later change.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(x => x.OrderNo).ToList();
                    // Set last, so the flag is 1 only after rows have been bound.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                // Catches failures from the call and from building rows, and leaves m_dataLoad at
                // 0 so a later appearance retries.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// The m_disposed check makes repeated taps pop the page only once.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock(this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// The first press marks the page as left and falls through to default back handling. Later
        /// presses return true, which consumes them without navigating again.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                    return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The handler checks permission, then the global cap, then the row's state before sending
        /// the request. On success it locks the row and waits, then unlocks the row on the main
        /// thread.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not toggle.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout btn && btn.BindingContext is ThreeDeviceTypeList point)
            {
                // IsSwitch is cleared for the whole row while any of its three points is pending,
                // so this check blocks every switch on the row, not only the first.
                if (!point.IsSwitch)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                if(!point.IsOnline)
                {
                    await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    return;
                }
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                    return;
                }
                // Sends the inverse of the current state: "0" when the value is true, otherwise
                // "1".
                var apiResult = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                if (apiResult.Status == 0)
                {
                    point.IsSwitch = false;
                    point.Switching1 = true;
                    // Counted only after the server accepts the command, so rejected requests
                    // never take one of the four slots.
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.PointId, tokenSource);
                    try
                    {
                        // The wait ends after 90 seconds or when a push for this point cancels the
                        // token. The cancellation exception and normal completion both reach the
                        // same reset through the empty catch.
                        await Task.Delay(90000, tokenSource.Token);
                    }
                    catch { }
                    // Once the page has been left, this whole reset is skipped, including the
                    // dictionary removal and the decrement.
                    if (!m_disposed)
                    {
                        m_tokenSources.TryRemove(point.PointId, out _);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            point.IsSwitch = true;
                            point.Switching1 = false;
                            // The decrement runs on the main thread together with the row reset,
                            // so a slot is freed only once the row is usable again.
                            Interlocked.Decrement(ref m_switchCount);
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
        }

        /// <summary>
        /// Follows the first switch's flow for the second slot, sending TwoPointId and tracking
        /// Switching2. The token is stored under TwoPointId, so a push for that point ends the
        /// wait.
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
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout btn && btn.BindingContext is ThreeDeviceTypeList point)
            {
                if (!point.IsSwitch)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                    return;
                }
                if (!point.IsOnline)
                {
                    await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    return;
                }
                if (point.Switching2)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                    return;
                }
                // Flips BooleanValueTwo, the state of the second slot.
                var apiResult = await ApiClient.GetInstance().SetPointValueAsync(point.TwoPointId, point.BooleanValueTwo ? "0" : "1");
                if (apiResult.Status == 0)
                {
                    point.IsSwitch = false;
                    point.Switching2 = true;
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.TwoPointId, tokenSource);
                    try
                    {
                        await Task.Delay(90000, tokenSource.Token);
                    }
                    catch { }
                    if (!m_disposed)
                    {
                        m_tokenSources.TryRemove(point.TwoPointId, out _);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            point.IsSwitch = true;
                            point.Switching2 = false;
                            Interlocked.Decrement(ref m_switchCount);
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
        }

        /// <summary>
        /// Follows the same flow for the third slot, using ThreePointId, BooleanValueThree and
        /// Switching3.
        /// </summary>
        private async void SwitchThree_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout btn && btn.BindingContext is ThreeDeviceTypeList point)
            {
                if (!point.IsSwitch)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                    return;
                }
                if (!point.IsOnline)
                {
                    await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    return;
                }
                if (point.Switching3)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                var apiResult = await ApiClient.GetInstance().SetPointValueAsync(point.ThreePointId, point.BooleanValueThree ? "0" : "1");
                if (apiResult.Status == 0)
                {
                    point.IsSwitch = false;
                    point.Switching3 = true;
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    // Keyed by the third point's id, so a push whose PointId matches ThreePointId
                    // cancels this wait.
                    m_tokenSources.TryAdd(point.ThreePointId, tokenSource);
                    try
                    {
                        await Task.Delay(90000, tokenSource.Token);
                    }
                    catch { }
                    if (!m_disposed)
                    {
                        m_tokenSources.TryRemove(point.ThreePointId, out _);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            point.IsSwitch = true;
                            point.Switching3 = false;
                            Interlocked.Decrement(ref m_switchCount);
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
        }

        /// <summary>
        /// Stores the row's device details in the shared CommonCache before pushing the detail
        /// page, which receives only the device id.
        /// </summary>
        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ThreeDeviceTypeList device)
            {
                CommonCache.GetInstance().DeviceName = device.Name;
                CommonCache.GetInstance().DeviceId = device.Id;
                CommonCache.GetInstance().DeviceCode = device.Code;
                CommonCache.GetInstance().VideoId = device.VideoId;
                // Offline is stored as the inverse of the row's IsOnline.
                CommonCache.GetInstance().Offline = !device.IsOnline;
                Navigation.PushAsync(new DianDongTyperPage(device.Id));
            }
            // Clearing the selection lets the same row be tapped again. The ItemSelected event
            // this raises carries null, which fails the type check above.
            lvwPoints.SelectedItem = null;
        }
    }
}
