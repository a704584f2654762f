/*
 * Lists a device's measuring points and keeps their values live. The first appearance loads the
 * points once into a dictionary keyed by point id and shows them sorted by id. It then subscribes
 * to "Analog" push messages and updates the matching entries in place on the main thread. Leaving
 * the page through either back path sets m_disposed and unsubscribes once. Tapping a point opens
 * its history page.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.MeasuringPoint
{
    /// <summary>
    ///     气象站测点
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherPointPage : ContentPage
    {
        /// <summary>
        /// Shared by the initial load and the push handler; the list shows these same instances, so
        /// pushes change rows in place instead of rebuilding the list.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_pointTionary = new ConcurrentDictionary<int, PointDataModel>();
        private readonly int m_deviceId;
        /// <summary>
        /// Set once when the page is left, so a second back action does nothing and push updates
        /// already queued to the main thread are dropped.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// OnAppearing runs again after returning from the history page; this flag keeps the load
        /// and the subscription to the first appearance only.
        /// </summary>
        private bool m_dataLoad;

        public WeatherPointPage(int devId, string name)
        {
            InitializeComponent();

            lblTitle.Text = name;
            m_deviceId = devId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!m_dataLoad)
            {
                m_dataLoad = true;
                // The subscription is made only after the load finishes, so pushes that arrive
                // while points are loading are not applied.
                await PointInit();
                MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
                {
                    // The change is marshalled to the main thread because it alters properties
                    // that rows in the list are bound to.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        // A push for an id that is not in the dictionary, such as after a failed
                        // load, is ignored.
                        if (!m_disposed && m_pointTionary.TryGetValue(model.PointId, out var item))
                        {
                            item.Value = model.Value;
                            item.UpdateTime = model.Time;
                        }
                    });
                });
            }

            // Hidden on every appearance, including after a failed load.
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        private async Task PointInit()
        {
            try
            {
                var pointsResult = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                // Success requires status 0 and a non-null result; any other status shows the
                // server's message and leaves the list empty.
                if (pointsResult.Status == 0 && pointsResult.Result != null)
                {
                    foreach (var point in pointsResult.Result)
                    {
                        // TryAdd keeps the first entry when the same id appears twice;
                        // DeviceTypeId is fixed at 2 and is later passed on to the history page.
                        m_pointTionary.TryAdd(point.Id, new PointDataModel()
                        {
                            Id = point.Id,
                            Name = point.Name,
                            SignalType = point.SignalType,
                            DataType = point.DataType,
                            RwMode = point.RwMode,
                            Value = point.Value,
                            Unit = point.Unit,
                            UpdateTime = point.UpdateTime,
                            DeviceTypeId = 2
                        });
                    }

                    // The list gets a sorted snapshot, so ids 7, 3, 5 appear as 3, 5, 7.
                    lvwPoints.ItemsSource = m_pointTionary.Values.OrderBy(item => item.Id).ToList();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(pointsResult.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception during the load, network or otherwise, ends in this generic
                // notice.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            if (m_disposed)
                return;

            m_disposed = true;
            MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows a repeated back press while the page is already closing.
            if (m_disposed)
                return true;

            m_disposed = true;
            MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
            return base.OnBackButtonPressed();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel context)
            {
                Navigation.PushAsync(new ManyHisDataPage(context.Id, context.Name, context.Unit, context.DeviceTypeId, true));
            }

            // Clearing the selection lets the same row be tapped again; the resulting null
            // selection fails the type test above and does nothing.
            lvwPoints.SelectedItem = null;
        }
    }
}
