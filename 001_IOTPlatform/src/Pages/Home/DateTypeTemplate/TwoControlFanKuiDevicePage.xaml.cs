/*
 * Shows one device type's devices as list rows, and lets the user switch the first and third point
 * of each row. Each row is built from a group of up to four consecutive points returned by the
 * device-point API. On the first appearance the page loads the rows into a dictionary keyed by
 * device id and binds the list; only after that does it subscribe to "Digital" messages from
 * LoginPage. Each such message updates the matching row and cancels any pending switch timeout for
 * that point. A switch command raises a shared counter and arms a 25-second
 * CancellationTokenSource, whose callback re-enables the row and lowers the counter. Leaving the
 * page is refused while that counter is above zero; leaving also unsubscribes the page and marks
 * it disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using zaldeVia.Services;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Home
{
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoControlFanKuiDevicePage : ContentPage
    {
        /// <summary>
        /// Set once the page unsubscribes and leaves. The push handler and both back handlers check
        /// it under lock(this), so updates stop and the unsubscribe runs once.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until the first OnAppearing has finished loading and subscribing. Later
        /// appearances, such as returning from DevicePage, skip both steps.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Counts switch commands the server accepted that are still waiting for a push or a
        /// timeout. It is changed with Interlocked because timeout callbacks run on a timer thread
        /// rather than the UI thread.
        /// </summary>
        private int m_switchCount;

        /// <summary>
        /// Rows keyed by the Id of the first point in each group of four. Push messages look rows
        /// up by model.DeviceId.
        /// </summary>
        private readonly ConcurrentDictionary<long, ShuangLuFanKuiTypeList> m_dictionary = new ConcurrentDictionary<long, ShuangLuFanKuiTypeList>();
        /// <summary>
        /// Pending timeout per point id, holding only first or third points. The push handler
        /// cancels the entry when a value for that point arrives.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        public TwoControlFanKuiDevicePage(string name, int typeId)
        {
            this.InitializeComponent();

            this.lblTitle.Text = name;
            // The type id selects the points to request and also names the row image, for example
            // type 7 gives "dt7.png".
            this.m_typeId = typeId;
        }

        #region 生命周期
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is written only after the awaited request, so the subscription is added
            // only once the rows exist.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await this.RequestDeviceTypeData(this.m_typeId);
                this.AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        #endregion

        #region 自由方法
        private void AddNotify()
        {
            // The callback is marshalled to the main thread because it changes bound row
            // properties. The lock keeps it from racing the back handlers that set m_disposed.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (this.m_disposed) return;

                        try
                        {
                            // Messages for device ids not shown on this page are ignored.
                            if (m_dictionary.TryGetValue(model.DeviceId, out var point))
                            {
                                // Only the first and third slots are switches, so only they clear
                                // a Switching flag. The second and fourth slots are readings
                                // updated in place.
                                if (point.PointId == model.PointId)
                                {
                                    point.Value = model.Value.ToString();
                                    point.UpdateTime = model.Time;
                                    point.Switching = false;
                                }
                                else if (point.PointId2 == model.PointId)
                                {
                                    point.Value2 = model.Value.ToString();
                                    point.UpdateTime2 = model.Time;
                                }
                                else if (point.PointId3 == model.PointId)
                                {
                                    point.Value3 = model.Value.ToString();
                                    point.UpdateTime3 = model.Time;
                                    point.Switching3 = false;
                                }
                                else if (point.PointId4 == model.PointId)
                                {
                                    point.Value4 = model.Value.ToString();
                                    point.UpdateTime4 = model.Time;
                                }

                                // Cancelling runs the callback registered by the toggle handler
                                // synchronously. That callback removes this entry, decrements
                                // m_switchCount and sets IsSwitch back to true, so a confirmed
                                // switch frees the row before the 25-second timeout.
                                if (this.m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                {
                                    tokenSource.Cancel();
                                }
                            }
                        }
                        catch
                        {
                            // Any exception during the update becomes the weak-network alert
                            // instead of escaping the main-thread callback.
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // Only a zero status with a result rebuilds the rows; any other reply leaves the
                // current dictionary and list untouched.
                if (result.Status == 0 && result.Result != null)
                {
                    var points = result.Result;

                    // The dictionary is cleared before rebuilding so that rows from an earlier
                    // load cannot remain.
                    this.m_dictionary.Clear();
                    ShuangLuFanKuiTypeList typeList;
                    DevicePoint point;
                    int orderNo = 0;
                    // Points are grouped four at a time in array order. Point i gives the row
                    // identity and first switch, and points i+1 to i+3 fill slots two to four when
                    // they exist. For example, ten points give rows at i = 0, 4 and 8, and the
                    // last row holds only points 8 and 9, with slots three and four left at their
                    // defaults.
                    for (int i = 0; i < points.Length; i += 4)
                    {
                        point = points[i];

                        typeList = new ShuangLuFanKuiTypeList
                        {
                            Id = point.Id,
                            Name = point.Name,
                            Code = point.ComCode,
                            SignalType = point.SignalType,
                            DeviceTypeId = this.m_typeId,
                            DevImage = "dt" + this.m_typeId + ".png",
                            Power = point.Power,
                            Signal = point.Signal,
                            Value = point.Value,
                            Unit = point.Unit,
                            PointId = point.PointId,
                            PointName = point.PointName,
                            UpdateTime = point.UpdateTime,
                            OffAlm = point.OffAlm,
                            VideoId = point.VideoId,
                            IsSwitch = true
                        };

                        if (i + 1 < points.Length)
                        {
                            var second = points[i + 1];
                            typeList.PointId2 = second.PointId;
                            typeList.PointName2 = second.PointName;
                            typeList.UpdateTime2 = second.UpdateTime;
                            typeList.Value2 = second.Value;
                        }

                        if (i + 2 < points.Length)
                        {
                            var third = points[i + 2];
                            typeList.PointId3 = third.PointId;
                            typeList.PointName3 = third.PointName;
                            typeList.UpdateTime3 = third.UpdateTime;
                            typeList.Value3 = third.Value;
                        }

                        if (i + 3 < points.Length)
                        {
                            var four = points[i + 3];
                            typeList.PointId4 = four.PointId;
                            typeList.PointName4 = four.PointName;
                            typeList.UpdateTime4 = four.UpdateTime;
                            typeList.Value4 = four.Value;
                        }

                        // OrderNo keeps the API order, because enumerating a ConcurrentDictionary
                        // does not preserve insertion order.
                        typeList.OrderNo = orderNo++;

                        // If two groups share the same Id, TryAdd keeps the first group and drops
                        // the later one.
                        this.m_dictionary.TryAdd(typeList.Id, typeList);
                    }

                    // The bound list is a snapshot. Push messages change the row objects inside it
                    // rather than rebuilding the list.
                    this.lvwPoints.ItemsSource = this.m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 控件事件
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is blocked while any switch is pending, because its timeout callback
                // still refers to this page's state.
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (this.m_disposed) return;
                // The page unsubscribes before popping, so no further push can reach a page that
                // is leaving.
                MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");

                this.Navigation.PopAsync();

                this.m_disposed = true;
            }
        }

        /// <summary>
        /// Hardware back button: returning true cancels the navigation, while calling the base
        /// method lets the default pop happen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    this.m_disposed = true;

                    return base.OnBackButtonPressed();
                }
                // Once the page is disposed, further presses are swallowed instead of popping
                // again.
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ShuangLuFanKuiTypeList item)
            {
                // Hands the selected device to DevicePage through the CommonCache singleton before
                // navigating.
                var commonCache = CommonCache.GetInstance();
                commonCache.DeviceName = item.Name;
                commonCache.DeviceId = item.Id;
                commonCache.DeviceCode = item.Code;
                commonCache.VideoId = item.VideoId;
                commonCache.Offline = !item.IsOnline; // 将设备状态带入导航设备界面

                this.Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
                // Clearing the selection lets the same row be tapped again, since ItemSelected
                // fires only when the selection changes.
                this.lvwPoints.SelectedItem = null;
            }
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose level is above 3 may view the rows but not switch points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The limit of four pending commands covers all rows together, not each row
            // separately.
            if (this.m_switchCount < 4)
            {
                // The sender is the StackLayout whose BindingContext is the row being toggled.
                if (sender is StackLayout { BindingContext: ShuangLuFanKuiTypeList point })
                {
                    // IsSwitch is false while either switch of this row has a pending command, so
                    // each row runs one command at a time.
                    if (!point.IsSwitch)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                        return;
                    }
                    if (point.IsOnline)
                    {
                        if (point.Switching)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the inverse of the current state: a row showing on sends "0" and
                        // one showing off sends "1".
                        var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (result.Status == 0)
                        {
                            // The count and the row flags change only after the server accepts the
                            // command; a failed call leaves the row switchable.
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching = true;

                            // After 25000 ms the source cancels itself, so the row is restored
                            // even if no confirming push ever arrives.
                            var tokenSource = new CancellationTokenSource(25000);
                            this.m_tokenSources.TryAdd(point.PointId, tokenSource);

                            // Runs once, on either the confirming push or the timeout, and undoes
                            // every change made above.
                            tokenSource.Token.Register(() =>
                            {
                                this.m_tokenSources.TryRemove(point.PointId, out _);

                                Interlocked.Decrement(ref m_switchCount);
                                point.IsSwitch = true;
                                point.Switching = false;
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
        /// <summary>
        /// Same flow as Switch_Toggled, but applied to the third point of the row, using PointId3,
        /// BooleanValue3 and Switching3.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (this.m_switchCount < 4)
            {
                if (sender is StackLayout { BindingContext: ShuangLuFanKuiTypeList point })
                {
                    if (!point.IsSwitch)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");
                        return;
                    }
                    if (point.IsOnline)
                    {
                        if (point.Switching3)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the inverse of the third point's current state, mirroring the
                        // first switch.
                        var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId3, point.BooleanValue3? "0" : "1");
                        if (result.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.IsSwitch = false;
                            point.Switching3 = true;

                            var tokenSource = new CancellationTokenSource(25000);
                            this.m_tokenSources.TryAdd(point.PointId3, tokenSource);

                            tokenSource.Token.Register(() =>
                            {
                                this.m_tokenSources.TryRemove(point.PointId3, out _);

                                Interlocked.Decrement(ref m_switchCount);
                                point.IsSwitch = true;
                                point.Switching3 = false;
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
        #endregion
    }
}
