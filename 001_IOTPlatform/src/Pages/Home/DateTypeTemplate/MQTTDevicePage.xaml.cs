/*
 * Shows the data points of one device: it loads them once from the API client, then keeps their
 * values current from "Digital" messages that LoginPage publishes through MessagingCenter. Each
 * point is stored in m_pointTionary under its Id, and the list bound to CvwPoints holds those same
 * objects, so the push handler updates the shown items by writing into them. Tapping a switch
 * point writes the opposite value, then blocks further switching and leaving the page until a push
 * for that point cancels its m_tokenSources entry or 25 seconds pass. Leaving through either back
 * path unsubscribes and sets m_disposed, after which pushes are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device;
using IOTPlatform.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MQTTDevicePage : ContentPage
    {
        /// <summary>
        /// Set once the page unsubscribes on back navigation. It is read under lock(this), so a
        /// push already queued to the main thread changes nothing and a repeated back press is
        /// swallowed.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Device whose points are loaded; 0 skips loading. It is also passed to the alarm and
        /// basic info pages.
        /// </summary>
        private int m_deviceId;
        private string m_deviceName;

        /// <summary>
        /// 记录开关量点名称
        /// </summary>
        private Model.PointDataModel m_selectModel;
        /// <summary>
        /// 确保开关点位同意时间内仅可触发一次
        /// </summary>
        private bool m_switchesNumber = true;
        /// <summary>
        /// 记录点位信息
        /// </summary>
        private readonly ConcurrentDictionary<int, Model.PointDataModel> m_pointTionary
            = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// 点位超时处理
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources =
            new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Stays 0 until the first PointInitAsync finishes and is then set to 1, so later
        /// OnAppearing calls, such as returning from a history page, neither subscribe again nor
        /// reload.
        /// </summary>
        private int m_dataLoad;

        public MQTTDevicePage(string name, int id)
        {
            InitializeComponent();
            m_deviceId = id;
            m_deviceName = name;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // CompareExchange with equal values only reads m_dataLoad atomically.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                AddNotify();
                await PointInitAsync();
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            /// 防止订阅两次
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this,
                "Digital", (sender, model) =>
                {
                    // The update is posted to the main thread because the point objects are bound
                    // to the view.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (!m_disposed)
                            {
                                try
                                {
                                    // Pushes for points not loaded for this device are ignored.
                                    if (m_pointTionary.TryGetValue(model.PointId,
                                        out PointDataModel temp))
                                    {
                                        temp.Value = model.Value;
                                        temp.UpdateTime = model.Time;
                                        // Clearing Switching1 and cancelling the token ends the 25
                                        // s wait in Switch_Tapped early, which then re-enables
                                        // switching.
                                        temp.Switching1 = false;
                                        if (m_tokenSources.TryGetValue(model.PointId, out var source))
                                        {
                                            source.Cancel();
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

        /// <summary>
        /// 初始化数据点
        /// </summary>
        private async Task PointInitAsync()
        {
            // An id of 0 leaves the list empty.
            if (m_deviceId != 0)
            {
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                // A non-zero Status or a null Result leaves the existing list as it is.
                if (result.Status == 0)
                {
                    var array = result.Result;
                    if (array != null)
                    {
                        m_pointTionary.Clear();
                        Model.PointDataModel pointData;
                        // i numbers the points from 1 in API order; it picks the icon and becomes
                        // OrderNo.
                        var i = 1;
                        foreach (var item in array)
                        {
                            pointData = new Model.PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime,
                            };
                            // Icons go by position, not by point type: the 1st point gets
                            // mqtt_ec.png, the 2nd and 3rd get mqtt_PH.png, and so on up to the
                            // 11th. From the 12th point on, Image stays unset.
                            switch (i)
                            {
                                case 0:
                                    pointData.Image = "mqtt_ec.png";
                                    break;
                                case 1:
                                    pointData.Image = "mqtt_ec.png";
                                    break;
                                case 2:
                                    pointData.Image = "mqtt_PH.png";
                                    break;
                                case 3:
                                    pointData.Image = "mqtt_PH.png";
                                    break;
                                case 4:
                                    pointData.Image = "plc_main_volt.png";
                                    break;
                                case 5:
                                    pointData.Image = "bz_auto_open.png";
                                    break;
                                case 6:
                                    pointData.Image = "bz_auto_open.png";
                                    break;
                                case 7:
                                    pointData.Image = "plc_shunshi.png";
                                    break;
                                case 8:
                                    pointData.Image = "mqtt_suan.png";
                                    break;
                                case 9:
                                    pointData.Image = "mqtt_A.png";
                                    break;
                                case 10:
                                    pointData.Image = "mqtt_B.png";
                                    break;
                                case 11:
                                    pointData.Image = "mqtt_C.png";
                                    break;
                                default:
                                    break;
                            }
                            pointData.OrderNo = i++;
                            // A repeated Id keeps the first point, but i has still advanced, so
                            // the OrderNo values that follow skip one.
                            m_pointTionary.TryAdd(pointData.Id, pointData);
                        }
                        // Enumeration order of the dictionary is not defined, so the list is
                        // sorted back into API order by OrderNo.
                        CvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
        }

        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            lock (this)
            {
                // While a switch command waits for confirmation, the page cannot be left.
                if (m_switchesNumber == false)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    // PopAsync is not awaited; m_disposed is set as soon as the pop has been
                    // started.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }

        void Alarms_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Device.AlarmPage(m_deviceId, m_deviceName));
        }

        void text_Click(System.Object sender, System.EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is PointDataModel model)
                {
                    // Opens history for the tapped point; any other binding context is ignored.
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        void IbtnMore_Click(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        void OpenTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is KillLampPointViewModel model)
                {
                    // This handler expects a KillLampPointViewModel binding context and opens
                    // history for its ZeroModel point.
                    var point = model.ModelResult.Result.ZeroModel;
                    Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchesNumber == false)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays open.
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    // Already unsubscribed, so repeat presses are swallowed instead of leaving
                    // again.
                    return true;
                }
            }
            // The base handling performs the normal back navigation after the unsubscribe.
            return base.OnBackButtonPressed();
        }

        async void Switch_Tapped(System.Object sender, System.EventArgs e)
        {
            // Only one switch command may be pending on the page at a time.
            if (m_switchesNumber == false) { return; }
            if (sender is StackLayout sw)
            {
                if (sw.BindingContext is PointDataModel point)
                {
                    // The offline state comes from the shared CommonCache.
                    if (CommonCache.GetInstance().Offline == false)
                    {
                        // A point already waiting for confirmation cannot be toggled again.
                        if (point.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Writes the inverse of the current state: BooleanValue false sends "1"
                        // and true sends "0".
                        var result = await ApiClient.GetInstance()
                            .SetPointValueAsync(point.Id, point.BooleanValue == false ? "1" : "0");
                        if (result.Status == 0)
                        {
                            // Once the server accepts the command, both this point and the whole
                            // page are locked until confirmation or timeout.
                            point.Switching1 = true;
                            m_switchesNumber = false;
                            var source = new CancellationTokenSource();
                            // The source is registered under the point Id so the push handler can
                            // find and cancel it.
                            m_tokenSources.TryAdd(point.Id, source);
                            try
                            {
                                // Waits up to 25000 ms. When the push handler cancels the source,
                                // Delay throws, and the empty catch turns that into a normal early
                                // exit.
                                await Task.Delay(25000, source.Token);
                            }
                            catch { }
                            // Removing the entry stops a later push from cancelling a source that
                            // has already finished.
                            m_tokenSources.TryRemove(point.Id, out var value);

                            // Both locks are released on the main thread, after either a
                            // confirming push or the timeout.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                point.Switching1 = false;
                                m_switchesNumber = true;
                            });
                        }
                        else
                        {
                            // A rejected command locks nothing, so the user can tap again.
                            DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        }
                    }
                    else
                    {
                        // Offline devices get a modal alert and no command is sent.
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
        }
    }
}
