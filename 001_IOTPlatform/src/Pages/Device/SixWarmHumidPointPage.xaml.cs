/*
 * Shows a device's points as a list where each row pairs two consecutive points, and keeps the
 * rows live from pushed "Analog" messages. On the first appearance it fetches the points, builds
 * one row model per pair, and then subscribes to pushes. Both dictionaries point to the same row
 * objects, so a push for either point of a pair updates that shared row. Leaving the page by
 * either back path unsubscribes and sets m_disposed, which the push handler checks under the same
 * lock.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SixWarmHumidPointPage : ContentPage
    {
        /// <summary>
        /// Keyed by the id of the first point of each pair, and the source of the list rows.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_pointTionary = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// Keyed by the id of the second point of each pair, and mapping to the same row object
        /// that m_pointTionary holds.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_point2Tionary = new ConcurrentDictionary<int, PointDataModel>();
        private bool m_disposed;
        private int m_dataLoad;

        private readonly int m_deviceId;
        private readonly string m_deviceName;
        public SixWarmHumidPointPage(int devId, string name)
        {
            InitializeComponent();

            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = devId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set only after loading and subscribing, so returning from a child page
            // neither reloads the list nor subscribes a second time.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await PointInit();
                AddNotify();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Locking on the page serializes this with the back handlers, so no update
                    // runs after the page has been marked disposed.
                    lock (this)
                    {
                        if (m_disposed)
                            return;

                        try
                        {
                            // The first dictionary is checked first, so a first point refreshes
                            // Value and UpdateTime, while a second point changes only Value2.
                            if (m_pointTionary.TryGetValue(model.PointId, out var item))
                            {
                                item.Value = model.Value;
                                item.UpdateTime = model.Time;
                            }
                            else if (m_point2Tionary.TryGetValue(model.PointId, out var item2))
                            {
                                item2.Value2 = model.Value;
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

        private async Task PointInit()
        {
            m_pointTionary.Clear();
            m_point2Tionary.Clear();

            // With no device id the dictionaries stay empty and ItemsSource is never set.
            if (m_deviceId == 0)
            {
                return;
            }

            try
            {
                var pointsResult = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                // A non-zero status or a null result leaves the list empty without any alert.
                if (pointsResult.Status == 0 && pointsResult.Result != null)
                {
                    var points = pointsResult.Result;
                    int idx = 1;
                    // Points are taken two at a time. For example, with 5 points, indices 0+1 and
                    // 2+3 become rows 1 and 2, and index 4 becomes row 3 with no second point.
                    for (int i = 0; i < points.Length; i += 2)
                    {
                        var point1 = points[i];
                        var model = new PointDataModel()
                        {
                            Id = point1.Id,
                            Name = point1.Name,
                            SignalType = point1.SignalType,
                            DataType = point1.DataType,
                            RwMode = point1.RwMode,
                            Value = point1.Value,
                            Unit = point1.Unit,
                            UpdateTime = point1.UpdateTime,
                            DeviceTypeId = 33
                        };

                        if (i + 1 < points.Length)
                        {
                            var point2 = points[i + 1];
                            model.PointName2 = point2.Name;
                            model.Unit2 = point2.Unit;
                            model.Value2 = point2.Value;
                            m_point2Tionary.TryAdd(point2.Id, model);
                        }

                        // OrderNo keeps the API's order, because dictionary enumeration order is
                        // not guaranteed; the sort below relies on it.
                        model.OrderNo = idx++;

                        m_pointTionary.TryAdd(model.Id, model);
                    }

                    // The list is bound to the row objects themselves, so later pushes that change
                    // their properties show in the rows.
                    lvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the m_disposed check make a repeated tap return early, so it does not
            // unsubscribe or pop twice.
            lock (this)
            {
                if (m_disposed)
                    return;

                MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");

                Navigation.PopAsync();

                m_disposed = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)//防止频繁tap返回键导致多次触发页面关闭
            {
                if (m_disposed)
                {
                    // Returning true consumes the press, so the page is not closed a second time.
                    return true;
                }
                else
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    m_disposed = true;

                    return base.OnBackButtonPressed();
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel context)
            {
                // Only the first point of a row is passed to the history page, together with its
                // DeviceTypeId.
                Navigation.PushAsync(new ManyHisDataPage(context.Id, context.Name, context.Unit, context.DeviceTypeId, true));
            }

            // Clearing the selection lets the same row be tapped again. The resulting null
            // selection event fails the type check and does nothing.
            lvwPoints.SelectedItem = null;
        }
    }
}
