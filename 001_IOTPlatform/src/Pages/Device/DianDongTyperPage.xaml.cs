/*
 * Shows one device's points in a list and lets the user toggle a point's value. On first
 * appearance the page loads the points into a dictionary keyed by point Id and subscribes to
 * "Digital" messages that update those same model objects. A toggle sends the new value, then
 * blocks further toggles until a matching push cancels a per-point wait or 90 seconds pass. Either
 * back path unsubscribes and sets m_disposed under a lock, after which pushes are ignored and the
 * delayed unlock is skipped.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using Rg.Plugins.Popup.Extensions;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DianDongTyperPage : ContentPage
    {
        #region Field

        /// <summary>
        /// Stays 0 until the first OnAppearing has loaded points and subscribed, then becomes 1, so
        /// coming back from a pushed page does neither again.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Set once by either back path while holding the page lock; the push handler checks it
        /// under the same lock.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Page-wide gate: while false, a tap on any point is refused, not just on the point being
        /// switched.
        /// </summary>
        private bool m_switchesNumber = true;
        private readonly int m_deviceId;
        private readonly string m_deviceName;

        /// <summary>
        /// The ListView's ItemsSource holds these same instances, so the push handler edits the
        /// rows shown on screen.
        /// </summary>
        private readonly ConcurrentDictionary<int, IOTPlatform.Model.PointDataModel> m_dictionary = new ConcurrentDictionary<int, Model.PointDataModel>();
        /// <summary>
        /// Holds the wait of a point whose command was accepted; the push handler cancels it to end
        /// that wait before 90 seconds.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        #endregion Field

        #region Constructor

        public DianDongTyperPage(int deviceId)
        {
            InitializeComponent();

            m_deviceId = deviceId;
            // Read from the shared cache when the page is built; it is also handed to AlarmPage.
            m_deviceName = DataLogic.CommonCache.GetInstance().DeviceName;
            this.lblTitle.Text = m_deviceName;
        }

        #endregion Constructor

        #region Event
        /// <summary>
        /// 详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// 页面呈现时
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Later appearances, such as returning from BasicInfoPage or HistoricalDataPage, skip
            // setup.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                //摄像机出现按钮
                if (DataLogic.CommonCache.GetInstance().VideoId > 0)
                {
                    slVideo.IsVisible = true;
                }
                else
                {
                    slVideo.IsVisible = false;
                }
                // PointInit is async void and is not awaited, so AddNotify subscribes before the
                // points have loaded; a push that arrives earlier finds no dictionary entry and is
                // dropped.
                PointInit();
                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 监听状态更新
        /// </summary>
        private void AddNotify()
        {
            // Only messages sent with sender type LoginPage and key "Digital" arrive here; the
            // subscription stays until a back path removes it.
            MessagingCenter.Subscribe<LoginPage, Model.MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for points outside this device's list are ignored. A
                                // match clears Switching1 and cancels the pending wait, which
                                // wakes Switch_Tapped so it can reopen the gate.
                                if (m_dictionary.TryGetValue(model.PointId, out Model.PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    point.Switching1 = false;

                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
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
        /// 点位初始化
        /// </summary>
        private async void PointInit()
        {
            try
            {
                if (m_deviceId != 0)
                {
                    var resultPoints = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                    // A non-zero Status or a null Result leaves the list as it was, with no
                    // message to the user.
                    if (resultPoints.Status == 0)
                    {
                        var points = resultPoints.Result;
                        if (points != null)
                        {
                            // TryAdd keeps the first of any duplicate Ids. OrderNo records the
                            // server order, for example 1, 2, 3 for three points, because the
                            // order in which a ConcurrentDictionary enumerates its values is not
                            // defined.
                            m_dictionary.Clear();
                            Model.PointDataModel model;
                            int orderNo = 1;
                            foreach (var item in points)
                            {
                                model = new Model.PointDataModel()
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    SignalType = item.SignalType,
                                    DataType = item.DataType,
                                    RwMode = item.RwMode,
                                    Value = item.Value,
                                    Unit = item.Unit,
                                    UpdateTime = item.UpdateTime,
                                    DeviceTypeId = 18
                                };
                                model.OrderNo = orderNo++;
                                m_dictionary.TryAdd(model.Id, model);
                            }
                            //绑定数据
                            this.lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Shares the lock with the push handler, so a push is either handled fully or seen
            // after m_disposed is set.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, Model.MessagePushModel>(this, "Digital");
                    // The subscription is removed before the pop, so this page gets no more
                    // pushes.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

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
                    // Returning true consumes a repeated back press, so it does not navigate a
                    // second time.
                    return true;
                }
            }
            // The base handler performs the normal back navigation once the subscription is
            // removed.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 告警
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        /// <summary>
        /// 视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Video_Tapped(object sender, EventArgs e)
        {
            if (DataLogic.CommonCache.GetInstance().VideoId > 0)
            {
                Navigation.PushAsync(new VideoPage());
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("此设备未关联摄像机");
            }
        }

        /// <summary>
        /// 设置点值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused before the gate or point checks.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchesNumber)
            {
                if (sender is AbsoluteLayout layout)
                {
                    object obj = layout.BindingContext;
                    if (obj is Model.PointDataModel point)
                    {
                        if (!DataLogic.CommonCache.GetInstance().Offline)
                        {
                            // Switching1 stays true from an accepted command until a push or the
                            // timeout clears it.
                            if (point.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            // Sends the opposite of the current state: a true BooleanValue sends
                            // "0", otherwise "1".
                            string value = point.BooleanValue ? "0" : "1";
                            var resultNetwork = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                            if (resultNetwork.Status == 0)
                            {
                                // The gate closes only after the server accepts the command; a
                                // failed call leaves toggling open.
                                m_switchesNumber = false;
                                point.Switching1 = true;

                                CancellationTokenSource tokenSource = new CancellationTokenSource();
                                // Registered before the wait so the push handler can find and
                                // cancel it.
                                m_tokenSources.TryAdd(point.Id, tokenSource);
                                try
                                {
                                    // Waits up to 90,000 ms. A cancel throws, and the empty catch
                                    // swallows it, so confirmation and timeout both continue on
                                    // the same path.
                                    await Task.Delay(1000 * 90, tokenSource.Token);
                                }
                                catch { }

                                // After the page is closed, the token entry and the gate are left
                                // as they are.
                                if (!m_disposed)
                                {
                                    m_tokenSources.TryRemove(point.Id, out _);
                                    // Posted to the main thread because Switching1 is on a bound
                                    // model.
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        m_switchesNumber = true;
                                        point.Switching1 = false;
                                    });
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("网络异常");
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
                // Refused while any command on this page still waits for confirmation or timeout.
                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Model.PointDataModel item)
            {
                Navigation.PushAsync(new HistoricalDataPage(item.Id, item.Name, item.Unit));
            }
            // Clearing the selection lets the same row be tapped again. The handler then runs
            // again with a null SelectedItem, and the type check skips it.
            lvwPoints.SelectedItem = null;
        }

        #endregion Event
    }
}
