/*
 * Shows a device type's points as rows of up to three, updates them from live pushes, and lets
 * users toggle a point on or off. When the page first appears, RequestDeviceTypeData fetches the
 * points and packs each run of three consecutive entries into one ThreeDeviceTypeList, keyed by
 * the first entry's Id. AddNotify then listens for "Digital" pushes and writes incoming values
 * into the matching row. Switch_Toggled sends a write, marks the row busy and waits up to 25
 * seconds for a push to cancel the wait. m_switchCount and m_tokenSources connect the toggle path
 * to the push path, and both back paths refuse to leave while any toggle is still pending.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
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
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SocketDevicePage : ContentPage
    {
        /// <summary>
        /// Set once the page is leaving, and read under lock(this) so a push that arrives late does
        /// not touch rows after that.
        /// </summary>
        bool m_disposed;
        readonly int m_typeId;
        /// <summary>
        /// 0 until the first load has finished; it is an int so Volatile can read and write it.
        /// </summary>
        int m_dataLoad;
        /// <summary>
        /// Number of toggles still waiting for confirmation. Switch_Toggled caps it at 4, and both
        /// back handlers block navigation while it is above 0.
        /// </summary>
        int m_switchCount;
        /// <summary>
        /// Rows keyed by the Id of the first point in each group of three. Pushes are matched by
        /// model.DeviceId against this key.
        /// </summary>
        readonly ConcurrentDictionary<int, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, ThreeDeviceTypeList>();
        /// <summary>
        /// Keyed by the row's first PointId. The push handler cancels the entry here to end a
        /// toggle's 25-second wait early.
        /// </summary>
        readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        public SocketDevicePage(string name, int typeId)
        {
            InitializeComponent();

            lblTitle.Text = name;
            m_typeId = typeId;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set even when loading fails, because RequestDeviceTypeData catches its
            // own errors. Returning from DevicePage therefore does not reload, and rows are
            // refreshed only by pushes.
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                AddNotify();
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Only messages sent by a LoginPage with the "Digital" key arrive here.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Runs on the main thread under the same lock as the back handlers, so a row
                    // is not updated once m_disposed is set.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // A push whose DeviceId is not a row key is ignored. Within the
                                // row, its PointId picks which of the three value slots to update.
                                if (m_dictionary.TryGetValue(model.DeviceId, out ThreeDeviceTypeList item))
                                {
                                    if (item.PointId == model.PointId)
                                    {
                                        item.Value = model.Value;
                                    }
                                    else if (item.TwoPointId == model.PointId)
                                    {
                                        item.Value2 = model.Value;
                                    }
                                    else if (item.ThreePointId == model.PointId)
                                    {
                                        item.Value3 = model.Value;
                                    }
                                    // These two lines run even when the PointId matches none of
                                    // the row's three points. Any push for the device refreshes
                                    // the time and clears the busy flag.
                                    item.UpdateTime = model.Time;
                                    item.Switching1 = false;

                                    // The token is keyed by the row's first PointId, so only a
                                    // push for that point ends a pending toggle's wait early.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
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
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while any toggle is awaiting confirmation.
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
                    // Returning true consumes the back press, so the page stays open.
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }
            // Reached when m_disposed is already set, so a second back press is swallowed.
            return true;
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ThreeDeviceTypeList point)
            {
                CommonCache.GetInstance().DeviceName = point.Name;
                CommonCache.GetInstance().DeviceId = point.Id;
                CommonCache.GetInstance().DeviceCode = point.Code;
                CommonCache.GetInstance().VideoId = point.VideoId;

                // The cached device fields above are set before pushing DevicePage, which receives
                // only the type id.
                Navigation.PushAsync(new Device.DevicePage(point.DeviceTypeId));
            }
            // Clearing the selection lets the same row fire ItemSelected again next time it is
            // tapped.
            lvwPoints.SelectedItem = null;
        }

        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var content = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);

                // The busy indicator is hidden as soon as the call returns, whatever Status it
                // carries.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                if (content.Status == 0)
                {
                    if (content.Result != null)
                    {
                        var modelList = content.Result;

                        m_dictionary.Clear();
                        // Steps by three so that entries i, i+1 and i+2 form one row. For example,
                        // 7 entries give rows at i = 0, 3 and 6, and the last row has only its
                        // first point filled.
                        for (int i = 0; i < modelList.Length; i += 3)
                        {
                            var modelStatus = modelList[i];
                            var modelStates = new ThreeDeviceTypeList
                            {
                                Id = modelStatus.Id,
                                Name = modelStatus.Name,
                                DeviceType = lblTitle.Text,
                                Code = modelStatus.ComCode,
                                SignalType = modelStatus.DataType,
                                DevImage = string.IsNullOrEmpty(modelStatus.Image) ? string.Empty : modelStatus.Image,
                                Value = modelStatus.Value,
                                OffAlm = modelStatus.OffAlm,
                                Unit = modelStatus.Unit,
                                PointId = modelStatus.PointId,
                                PointName = modelStatus.PointName,
                                UpdateTime = modelStatus.UpdateTime,
                                DeviceTypeId = DeviceTypeId,
                                VideoId = modelStatus.VideoId,
                                Power = modelStatus.Power,
                                Signal = modelStatus.Signal
                            };

                            // The bounds checks leave the second and third slots at their defaults
                            // when the list ends partway through a group.
                            if (i + 1 < modelList.Length)
                            {
                                var modelConfig = modelList[i + 1];

                                modelStates.PointName2 = modelConfig.PointName;
                                modelStates.Unit2 = modelConfig.Unit;
                                modelStates.TwoPointId = modelConfig.PointId;
                                modelStates.Value2 = modelConfig.Value;
                                modelStates.TwoUpdateTime = modelConfig.UpdateTime;
                            }
                            if (i + 2 < modelList.Length)
                            {
                                var modelHistory = modelList[i + 2];

                                modelStates.PointNames = modelHistory.PointName;

                                modelStates.ThreePointId = modelHistory.PointId;
                                modelStates.Unit3 = modelHistory.Unit;
                                modelStates.Value3 = modelHistory.Value;
                                modelStates.ThreeUpdateTime = modelHistory.UpdateTime;
                            }

                            // OrderNo is the server index of the row's first point (0, 3, 6, and
                            // so on). It restores server order because the dictionary itself is
                            // unordered.
                            modelStates.OrderNo = i;
                            // If two groups share a first-entry Id, TryAdd keeps the earlier one
                            // and drops the later one.
                            m_dictionary.TryAdd(modelStates.Id, modelStates);
                        }

                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
                else if (content.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not write values.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most four toggles can await confirmation at once. This test reads m_switchCount
            // before the await, so concurrent taps can pass it together.
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout aly)
                {
                    var point = aly.BindingContext as ThreeDeviceTypeList;
                    if (point != null)
                    {
                        if (point.IsOnline)
                        {
                            // Switching1 stays true from a successful write until a push arrives
                            // or the wait ends, so the row cannot be toggled twice.
                            if (point.Switching1)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }

                            // Writes the opposite of the current state: "0" if BooleanValue is
                            // true, otherwise "1". Only the row's first point is written.
                            var content = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                            if (content.Status == 0)
                            {
                                // The counter and busy flag are set only after the server accepts
                                // the write. A failed write leaves both unchanged.
                                Interlocked.Increment(ref m_switchCount);
                                point.Switching1 = true;

                                var tokenSource = new CancellationTokenSource();
                                // If this PointId already has an entry, TryAdd keeps the older
                                // source, so a push cancels only that one.
                                m_tokenSources.TryAdd(point.PointId, tokenSource);

                                try
                                {
                                    // Ends after 25 seconds, or sooner when a matching push
                                    // cancels the token. The cancellation exception is swallowed
                                    // so both cases go on to the cleanup below.
                                    await Task.Delay(25 * 1000, tokenSource.Token);
                                }
                                catch { }

                                // Removing the entry stops a later push from cancelling a source
                                // that is no longer in use.
                                m_tokenSources.TryRemove(point.PointId, out _);
                                // The counter and flag are released on the main thread, where the
                                // push handler also changes Switching1.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);
                                    point.Switching1 = false;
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
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }
    }
}
