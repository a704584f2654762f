/*
 * Shows the points of one device type and lets the user switch them remotely. On first appearance
 * the page fetches the points from the API, stores them by Id and binds them to the list in API
 * order; once a load succeeds it subscribes to "Digital" push messages, which update a row's value
 * and end its pending switch. A toggle sends the inverted value, counts the command as pending and
 * starts a 10-second timeout; a matching push or the timeout ends it. lock(this) and m_disposed
 * keep back navigation, unsubscribing and queued push handlers consistent, and back is refused
 * while any switch is pending.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        /// <summary>
        /// Set when the page unsubscribes and leaves; checked under lock(this) so push handlers
        /// already queued on the main thread stop updating rows.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Rows keyed by point Id, filled by RequestDeviceTypeData and looked up by push messages.
        /// </summary>
        private readonly ConcurrentDictionary<int, DeviceTypeList> m_dictionary = new ConcurrentDictionary<int, DeviceTypeList>();
        /// <summary>
        /// One timeout per PointId; cancelling it, by a push or by the 10-second timer, runs the
        /// cleanup registered in Switch_Toggled.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a load succeeds, then 1; volatile access lets OnAppearing see the value
        /// set after the awaited request.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch commands still waiting for confirmation or timeout; limited to 4 and
        /// blocks leaving the page while above zero.
        /// </summary>
        private int m_switchCount;

        public DeviceTypePage(string name,int typeId)
		{
			InitializeComponent ();
            lblTitle.Text = name;
            m_typeId = typeId;
		}

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // A failed load leaves the flag at 0, so showing the page again retries, while after
            // success the subscription is added once.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Bound row properties are changed only on the main thread, so the handler is
                // marshalled there first.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // The row is found by the message's DeviceId in the Id-keyed
                                // dictionary, while the timeout below is found by PointId.
                                if (m_dictionary.TryGetValue(model.DeviceId, out DeviceTypeList item))
                                {
                                    item.Value = model.Value;
                                    item.UpdateTime = model.Time;
                                    item.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource token))
                                    {
                                        // Cancelling runs the registered callback, which removes
                                        // this entry and decrements m_switchCount, so the page can
                                        // be left again.
                                        token.Cancel();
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
        }

        async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The spinner is hidden whenever the call returns, even with an error status; a
                // thrown exception skips this and only shows the alert.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0 && result.Result != null)
                {
                    var points = result.Result;
                    if (points != null)
                    {
                        // Clearing first lets a later load replace earlier rows instead of mixing
                        // with them.
                        m_dictionary.Clear();
                        int orderNo = 1;
                        foreach (var point in points)
                        {
                            var typeData = new DeviceTypeList
                            {
                                Id = point.Id,
                                Name = point.Name,
                                Code = point.ComCode,
                                SignalType = point.SignalType,
                                RwMode = point.RwMode,
                                DevImage = point.Image,
                                OffAlm = point.OffAlm,
                                DeviceTypeId = typeId,
                                Value = point.Value,
                                Unit = point.Unit,
                                PointId = point.PointId,
                                PointName = point.PointName,
                                UpdateTime = point.UpdateTime,
                                VideoId = point.VideoId,
                                Power = point.Power,
                                Signal=point.Signal
                            };
                            // Numbers follow API order, e.g. 1, 2, 3, because dictionary
                            // enumeration order is not guaranteed; a point with a duplicate Id is
                            // not added by TryAdd, leaving a gap in the numbers.
                            typeData.OrderNo = orderNo++;
                            m_dictionary.TryAdd(typeData.Id, typeData);
                        }
                        // Sorting by OrderNo restores the API order for display.
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                }
            }
            catch(Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while any switch is still within its confirmation or
                // 10-second window.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    // Marking disposed inside the lock keeps push handlers queued after this point
                    // from touching rows.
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
                    // Returning true consumes the hardware back press so the page stays open.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }                
            }
            // Reached once the page is already disposed; the press is consumed so it is not
            // handled twice.
            return true;
        }

        void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused before anything is sent.
            if (ApiClient.GetInstance().Level>3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // At most four unconfirmed switch commands are accepted at a time.
            if (m_switchCount<4)
            {
                if (sender is AbsoluteLayout label && label.BindingContext is DeviceTypeList point)
                {
                    if (point.IsOnline)
                    {
                        // A point still waiting for confirmation can't be switched again.
                        if (point.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Sends the inverse of the current state, "0" when on and "1" when off;
                        // the shown value changes only when a push message arrives.
                        var result1 = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (result1.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            // Cancels itself after 10,000 ms, so a switch with no push
                            // confirmation is released after ten seconds.
                            var cts = new CancellationTokenSource(1000 * 10);
                            m_tokenSources.TryAdd(point.PointId, cts);
                            // Runs once, on timeout or on a push; it may run off the UI thread, so
                            // only the flag reset is sent to the main thread.
                            cts.Token.Register(() =>
                            {
                                m_tokenSources.TryRemove(point.PointId, out CancellationTokenSource token);
                                Interlocked.Decrement(ref m_switchCount);
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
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
 
        void Swichground_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout label && label.BindingContext is DeviceTypeList point)
            {
                // The selected device is handed to the next page through the singleton cache, set
                // before the push.
                CommonCache.GetInstance().DeviceName = point.Name;
                CommonCache.GetInstance().DeviceId = point.Id;
                CommonCache.GetInstance().DeviceCode =point.Code;
                CommonCache.GetInstance().VideoId = point.VideoId;
                CommonCache.GetInstance().Offline = !point.IsOnline;
                // Type 33 opens its own page with the device id and name; every other type opens
                // DevicePage with the type id.
                if (point.DeviceTypeId == 33)
                {
                    Navigation.PushAsync(new Device.SixWarmHumidPointPage(point.Id, point.Name));
                }
                else
                {
                    Navigation.PushAsync(new Device.DevicePage(point.DeviceTypeId));
                }
                
            }
        }
    }
}
