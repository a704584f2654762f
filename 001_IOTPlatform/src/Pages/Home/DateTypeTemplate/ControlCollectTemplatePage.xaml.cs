/*
 * Shows the control devices of one device type as list rows, each built from up to two consecutive
 * points returned by GetDevicePoints. On first appearance it loads the data, then subscribes to
 * "Digital" push messages that update row values and end pending switch waits. Toggling a switch
 * sends a new point value, then waits up to 25 seconds for a matching push. m_switchCount caps
 * pending switch operations at four and blocks leaving the page while any are pending. m_disposed
 * is set once on leaving, after which push handling stops.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IOTPlatform.Model;
using Iiot.Api;
using Iiot.Api.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlCollectTemplatePage : ContentPage
    {
        /// <summary>
        /// Device type id, used for the request and stored in each row so DevicePage can be opened
        /// with it.
        /// </summary>
        private readonly int m_typeId;
        /// <summary>
        /// Keyed by the first point's Id; if two pairs share an Id, TryAdd keeps only the first.
        /// </summary>
        private readonly ConcurrentDictionary<int, ControlDeviceTypeList> m_devices = new ConcurrentDictionary<int, ControlDeviceTypeList>();

        /// <summary>
        /// Read and written under lock(this) by the push handler and both back paths.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Keyed by PointId, so a push for that point can cancel the matching 25-second wait.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1; it gates reloading and subscribing.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of switch operations still waiting for confirmation or timeout.
        /// </summary>
        private int m_switchCount;

        public ControlCollectTemplatePage(string name, int deviceTypeId) 
        {
            InitializeComponent();
            m_typeId = deviceTypeId;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Loads only until one load succeeds, so coming back from DevicePage neither reloads
            // nor subscribes again; after a failed load the next appearance retries.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Checked again because the request can fail; the subscription is added only once
                // rows exist.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Posted to the main thread because it changes properties of items bound to the
                // list.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // Pushes that arrive after the page is left are ignored.
                        if (m_disposed) { return; }

                        try
                        {
                            // The first point updates Value and the second updates Value2; a push
                            // for any other point of the device still refreshes UpdateTime.
                            if (m_devices.TryGetValue(model.DeviceId, out var item))
                            {
                                if (item.PointId == model.PointId)
                                {
                                    item.Value = model.Value;
                                }
                                else if (item.TwoPointId == model.PointId)
                                {
                                    item.Value2 = model.Value;
                                }
                                item.UpdateTime = model.Time;
                                // reset switch status
                                item.Switching1 = false;

                                // Switch_Toggled registers its token under the first point's id,
                                // so only a push for that point ends the wait early; the cancelled
                                // delay then resumes that method.
                                if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                {
                                    tokenSource.Cancel();
                                }
                            }
                        }
                        catch
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var deviceTypeResponse = await ApiClient.GetInstance().GetDevicePoints(typeId);

                // Hidden once a response arrives, whatever its status; if the call throws, the
                // indicator keeps running.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                if (deviceTypeResponse.Status == 0)
                {
                    if (deviceTypeResponse.Result != null)
                    {
                        var points = deviceTypeResponse.Result;

                        // Emptied before rebuilding, so a repeated load replaces the previous rows
                        // instead of adding to them.
                        m_devices.Clear();
                        // Steps by two, pairing points. For example, five points give rows from
                        // indexes (0,1), (2,3) and (4).
                        for (var i = 0; i < points.Length; i+=2)
                        {
                            var point = points[i];
                            var device = new ControlDeviceTypeList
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

                            // A trailing odd point has no partner, and its row keeps the default
                            // second-point fields.
                            if (i + 1 < points.Length) { 
                                 var point1 = points[i + 1];
                                device.TwoPointId = point1.PointId;
                                device.PointName2 = point1.PointName;
                                device.Unit2 = point1.Unit;
                                device.Value2 = point1.Value;
                            }

                            // The dictionary has no order, so OrderNo (0, 2, 4, …) restores
                            // response order when the list is bound.
                            device.OrderNo = i;
                            m_devices.TryAdd(device.Id, device);
                        }

                        ((ItemsView<Cell>)lvwPoints).ItemsSource =
                            m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Marked as loaded only after the list has been bound. A status other than
                        // 0 or -10 shows nothing.
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                               
            }
            else if (deviceTypeResponse.Status == -10)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
            }
        }
        catch (Exception)
        {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
        }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    // Leaving is blocked while any switch wait is pending.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                // The guard ensures unsubscribing and popping happen at most once.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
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
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the hardware back press.
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");

                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }

                // Already left, so further presses are consumed.
                return true;
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ControlDeviceTypeList item)
            {
                // Copies the selected row's details into the shared cache before opening
                // DevicePage.
                DataLogic.CommonCache.GetInstance().DeviceName = item.Name;
                DataLogic.CommonCache.GetInstance().DeviceId = item.Id;
                DataLogic.CommonCache.GetInstance().DeviceCode = item.Code;
                DataLogic.CommonCache.GetInstance().VideoId = item.VideoId;
                DataLogic.CommonCache.GetInstance().Offline = !item.IsOnline;

                Navigation.PushAsync(new Device.DevicePage(item.DeviceTypeId));
            }

            // Clearing the selection lets a second tap on the same row raise ItemSelected again.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose level is above 3 may not operate switches.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount >= 4)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }

            // The handler is attached to an AbsoluteLayout, and the row comes from its
            // BindingContext.
            if (sender is AbsoluteLayout obj)
            {
                var m = obj.BindingContext;
                if (m is ControlDeviceTypeList item)
                {
                    if (item.IsOnline)
                    {
                        // A row already awaiting confirmation cannot be toggled again.
                        if (item.Switching1)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Sends the inverse of the current state: true sends "0", false sends "1".
                        var response = await ApiClient.GetInstance().SetPointValueAsync(item.PointId, item.BooleanValue ? "0" : "1");
                        if (response.Status == 0)
                        {
                            // show wait icon and wait for complete for about 25 sec
                            Interlocked.Increment(ref m_switchCount);
                            item.Switching1 = true;
                            var tokenSource = new CancellationTokenSource();
                            // Registered so that AddNotify's handler can cancel this wait.
                            m_tokenSources.TryAdd(item.PointId, tokenSource);

                            try
                            {
                                // Ends after 25000 ms or earlier on cancellation; the catch
                                // absorbs the cancellation exception.
                                await Task.Delay(25000, tokenSource.Token);
                            }
                            catch
                            {
                                // skip exception
                            }
                            m_tokenSources.TryRemove(item.PointId, out _);

                            // The counter and flag are reset on the main thread, like the push
                            // handler's changes.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Interlocked.Decrement(ref m_switchCount);
                                item.Switching1 = false;
                            });
                        }
                    }
                    else
                        await this.DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                }
            }
        }
    }
}
