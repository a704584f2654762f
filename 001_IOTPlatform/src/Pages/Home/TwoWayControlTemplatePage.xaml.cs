/*
 * Shows the points of one device type as rows with two switches each, and sends switch commands
 * whose results arrive later as pushed messages. On first appearance the page subscribes to
 * "Digital" pushes and then loads the points from the API into m_dictionary, which feeds the list.
 * A toggle sends the inverted value, locks the row, and waits up to 90 seconds on a
 * CancellationTokenSource kept in m_tokenSources. A matching push updates the row and cancels that
 * wait early. Leaving the page unsubscribes and sets m_disposed, which stops the push handler and
 * the post-wait restore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoWayControlTemplatePage : ContentPage
	{
        /// <summary>
        /// Rows keyed by the device Id of each row's first point. The push handler looks rows up
        /// here by the incoming DeviceId.
        /// </summary>
        readonly Dictionary<int, Model.ThreeDeviceTypeList> m_dictionary = new Dictionary<int, Model.ThreeDeviceTypeList>();
        /// <summary>
        /// Pending-command waits keyed by point id, so a push for that point can cancel the
        /// matching 90-second delay.
        /// </summary>
        readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Set once the page is left by either back path. It is always read and written under
        /// lock(this), except after the toggle delay.
        /// </summary>
        bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// 0 until a load has started, 1 afterwards. A failed load sets it back to 0 so the next
        /// OnAppearing retries.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Number of commands still waiting for their result. Toggles are refused once it reaches
        /// 4.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// typeId is kept for the load in OnAppearing. name becomes the title and is later copied
        /// into each row's DeviceType.
        /// </summary>
        public TwoWayControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing and loading happen only on the first appearance, so returning from the
            // detail page does not reload or subscribe twice.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                Thread.VolatileWrite(ref m_dataLoad, 1);
                // The subscription is made before the request, so pushes that arrive during the
                // load are handled once rows exist.
                AddNotify();
                await RequestDeviceTypeData(m_typeId);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, Model.MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // Pushes may arrive off the UI thread. Row updates are therefore marshalled to the
                // main thread, and made under the same lock as the back handlers so nothing is
                // changed after leaving.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (!m_disposed)
                            {
                                try
                                {
                                    if (m_dictionary.TryGetValue(model.DeviceId, out var dev))
                                    {
                                        // A push updates only the half of the row whose point id
                                        // matches, and clears that half's Switching flag.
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
                                        // Cancelling ends the waiting toggle handler's delay
                                        // early, and that handler then re-enables the row.
                                        if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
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
            });
        }
        /// <summary>
        /// Fetches all points of the type and builds one row per group of six points. On any
        /// exception the page returns to its not-loaded state: unsubscribed, with m_dataLoad reset.
        /// </summary>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                // The busy indicator is hidden as soon as the call returns, whether or not the
                // result can be used.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0 && result.Result != null)
                {
                    var points = result.Result;
                    m_dictionary.Clear();
                    // Each group of six points uses index i+2 for the first switch and i+5 for the
                    // second. With 12 points, the rows come from indices 2/5 and 8/11. With 9
                    // points, the second row gets index 8 only and has no second switch.
                    for (var i = 0; i + 2 < points.Length; i += 6)
                    {
                        var point = points[i + 2];
                        var item = new Model.ThreeDeviceTypeList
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
                            PointName = "1路90度",
                            UpdateTime = point.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId = point.VideoId,
                            Power = point.Power,
                            Signal = point.Signal,
                            IsSwitch = true,
                        };
                        // The second point is filled in only when the whole group of six is
                        // present. Otherwise TwoPointId and Value2 keep their defaults.
                        if (i + 5 < points.Length)
                        {
                            var p = points[i + 5];
                            item.PointName2 = "2路90度";
                            item.Unit2 = p.Unit;
                            item.TwoPointId = p.PointId;
                            item.Value2 = p.Value;
                            item.TwoUpdateTime = p.UpdateTime;
                        }
                        // The order number is the group's start index (0, 6, 12…), so sorting by
                        // it restores the server order after dictionary storage.
                        item.OrderNo = i;
                        // Add throws if two groups share a device Id. The catch below then treats
                        // that like a failed request.
                        m_dictionary.Add(item.Id, item);
                    }
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                MessagingCenter.Unsubscribe<LoginPage, Model.MessagePushModel>(this, "Digital");
                Thread.VolatileWrite(ref m_dataLoad, 0);
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make the unsubscribe and pop happen at most once, even if the
            // button is tapped twice quickly.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, Model.MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// The first hardware back press unsubscribes and lets the base class navigate. Later
        /// presses return true, so the event is consumed without navigating.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, Model.MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Stores the selected device in the shared cache before opening the detail page for
            // it.
            if (e.SelectedItem is Model.ThreeDeviceTypeList model)
            {
                DataLogic.CommonCache.GetInstance().DeviceName = model.Name;
                DataLogic.CommonCache.GetInstance().DeviceId = model.Id;
                DataLogic.CommonCache.GetInstance().DeviceCode = model.Code;
                DataLogic.CommonCache.GetInstance().VideoId = model.VideoId;
                Navigation.PushAsync(new Device.ShuangKongDDInfoPage(model.Id, model.Name, model.OffAlm));
            }
            // Clearing the selection lets the same row raise ItemSelected again when tapped next
            // time.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// Sends the inverse of the first point's current value. It checks, in order: fewer than 4
        /// pending commands, a bound row, the row not already locked, the device online, and the
        /// first point not already switching.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (m_switchCount < 4)
            {
                if ((sender as AbsoluteLayout)?.BindingContext is Model.ThreeDeviceTypeList point)
                {
                    if (point.IsSwitch)
                    {
                        if (point.IsOnline)
                        {
                            if (point.Switching1)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert($"设备({point.Name})正在操作");
                            }
                            else
                            {
                                // "0" is sent when BooleanValue is true and "1" otherwise, so a
                                // row reading true is asked to turn off.
                                var resulet = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                                if (resulet.Status == 0)
                                {
                                    // IsSwitch is cleared for the whole row, so the second switch
                                    // is blocked as well while this command is pending.
                                    point.IsSwitch = false;
                                    point.Switching1 = true;
                                    Interlocked.Increment(ref m_switchCount);
                                    var tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.PointId, tokenSource);
                                    try
                                    {
                                        // The delay lasts 90,000 ms (90 seconds) unless a matching
                                        // push cancels it. The cancellation exception is
                                        // swallowed, so both endings lead to the same restore.
                                        await Task.Delay(1000 * 90, tokenSource.Token);
                                    }
                                    catch { }
                                    // After the page is left, the token entry is not removed and
                                    // the row flags and counter are not restored.
                                    if (!m_disposed)
                                    {
                                        m_tokenSources.TryRemove(point.PointId, out _);
                                        // The restore runs on the main thread because it changes
                                        // bound properties. The counter is decremented there so
                                        // the pending count drops only when the row is usable
                                        // again.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                        {
                                            point.IsSwitch = true;
                                            point.Switching1 = false;
                                            Interlocked.Decrement(ref m_switchCount);
                                        });
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                    }
                }
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
        /// <summary>
        /// Mirrors Switch_Toggled for the second point, using TwoPointId, BooleanValueTwo and
        /// Switching2. A row locked by either switch blocks both.
        /// </summary>
        private async void SwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (m_switchCount < 4)
            {
                if ((sender as AbsoluteLayout)?.BindingContext is Model.ThreeDeviceTypeList point)
                {
                    if (point.IsSwitch)
                    {
                        if (point.IsOnline)
                        {
                            if (point.Switching2)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert($"设备({point.Name})正在操作");
                            }
                            else
                            {
                                // As with the first switch, "0" is sent when BooleanValueTwo is
                                // true and "1" otherwise.
                                var resulet = await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(point.TwoPointId, point.BooleanValueTwo ? "0" : "1");
                                if (resulet.Status == 0)
                                {
                                    point.IsSwitch = false;
                                    point.Switching2 = true;
                                    Interlocked.Increment(ref m_switchCount);
                                    var tokenSource = new CancellationTokenSource();
                                    m_tokenSources.TryAdd(point.TwoPointId, tokenSource);
                                    try
                                    {
                                        // Waits for the push on TwoPointId, which the push handler
                                        // cancels through m_tokenSources, or for 90 seconds at
                                        // most.
                                        await Task.Delay(1000 * 90, tokenSource.Token);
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
                                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        // Reached when the row is locked by a pending command on either of its two
                        // points.
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert($"设备({point.Name})正在操作");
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
