/*
 * Lists the devices of one device type and keeps their readings current from pushed messages. On
 * first appearance the page fetches the type's device points, copies each into a DeviceTypeList
 * keyed by its Id, and binds them in the order received. Only after that load succeeds does it
 * subscribe to "Analog" messages from LoginPage, and each message updates the matching entry on
 * the main thread. Leaving through the back icon or the back button unsubscribes once and marks
 * the page disposed. Choosing a device stores its identity in CommonCache before opening a detail
 * page.
 */
namespace IOTPlatform.Pages.Home
{
    using Device = Xamarin.Forms.Device;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Concurrent;
    using IOTPlatform.DataLogic;
    using IOTPlatform.Pages.Device;
    using IOTPlatform.Model;
    using Iiot.Api;
    using Iiot.Api.Models;
    using Xamarin.Forms;
    using zaldeVia.Services;

    public partial class CJTypeDevicePage : ContentPage
    {
        /// <summary>
        /// Set once the page has unsubscribed; it is read and written under lock(this), so a queued
        /// message update and the back handlers agree on it.
        /// </summary>
        private bool m_disposed = false;

        private readonly int m_typeId;
        /// <summary>
        /// 0 until the first successful load, then 1. A failed load leaves it at 0, so the next
        /// appearance retries the request.
        /// </summary>
        private int m_dataLoad = 0;

        /// <summary>
        /// Keyed by device Id, which pushed messages match through their DeviceId. The values are
        /// the same objects bound to the list, so updates change those bound items in place.
        /// </summary>
        private readonly ConcurrentDictionary<int, DeviceTypeList> m_dictionary = 
            new ConcurrentDictionary<int, DeviceTypeList>();

        /// <summary>
        /// Leaves m_typeId at 0 and the title unset, so the first appearance requests type 0.
        /// </summary>
        public CJTypeDevicePage()
        {
            InitializeComponent();
        }

        public CJTypeDevicePage(string name, int typeId)
        {
            InitializeComponent();

            this.m_typeId = typeId;
            this.lblTitle.Text = name;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(this.m_typeId);
                // Subscribing only after the flag turns 1 gives one subscription per page, because
                // later appearances skip this whole block.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The callback can run after the page was left, and checking m_disposed under
                    // the lock drops such messages.
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                if (this.m_dictionary.TryGetValue(model.DeviceId, out DeviceTypeList point))
                                {
                                    // A message applies only when the device's stored point
                                    // matches the message's point. Readings for other points of
                                    // the same device are ignored.
                                    if (point.PointId == model.PointId)
                                    {
                                        point.Value = model.Value;
                                        point.UpdateTime = model.Time;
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

        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden as soon as the call returns, whatever the status.
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;

                // Status 0 with a result rebuilds the list, and status -10 shows an alert. Any
                // other status leaves the list unchanged without an alert.
                if (result.Status == 0 && result.Result != null)
                {
                    DevicePoint[] points = result.Result;
                    m_dictionary.Clear();

                    // OrderNo records the received order (1, 2, 3 …) because the dictionary's
                    // enumeration order is not defined. The OrderBy below restores that order
                    // before binding.
                    int i = 1;
                    foreach (DevicePoint item in points)
                    {
                        DeviceTypeList entity = new DeviceTypeList()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Code = item.ComCode,
                            SignalType = item.SignalType,
                            DevImage = item.Image,
                            OffAlm = item.OffAlm,
                            DeviceTypeId = typeId,
                            Value = item.Value,
                            Unit = item.Unit,
                            PointId = item.PointId,
                            PointName = item.PointName,
                            UpdateTime = item.UpdateTime,
                            VideoId = item.VideoId,
                            Power = item.Power,
                            Signal = item.Signal
                        };

                        entity.OrderNo = i++;
                        // TryAdd keeps the first entry for an Id, so a later point with the same
                        // Id is dropped.
                        m_dictionary.TryAdd(entity.Id, entity);
                    }

                    this.lvwPoints.ItemsSource = m_dictionary.Values
                        .OrderBy(item => item.OrderNo)
                        .ToList();
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    // PopAsync is not awaited, so m_disposed is set right after the pop starts.
                    Navigation.PopAsync();

                    this.m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    this.m_disposed = true;
                }
                else
                {
                    // Once the page is disposed, a further back press returns true, marking it
                    // handled so the default back handling does not run again.
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        private void Swichground_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout panel)
            {
                if (panel.BindingContext is DeviceTypeList item)
                {
                    // The shared cache carries the chosen device's name, id, code and video id to
                    // the next page.
                    var instance = CommonCache.GetInstance();
                    instance.DeviceName = item.Name;
                    instance.DeviceId = item.Id;
                    instance.DeviceCode = item.Code;
                    instance.VideoId = item.VideoId;

                    // Type id 33 opens SixWarmHumidPointPage for this device. Every other type
                    // opens DevicePage for the type.
                    if (item.DeviceTypeId == 33)
                    {
                        Navigation.PushAsync(new SixWarmHumidPointPage(item.Id, item.Name));
                    }
                    else
                    {
                        Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
                    }
                }
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceTypeList item)
            {
                var instance = CommonCache.GetInstance();
                instance.DeviceName = item.Name;
                instance.DeviceId = item.Id;
                instance.DeviceCode = item.Code;
                instance.VideoId = item.VideoId;

                Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
            }

            // Clearing the selection lets the same row be chosen again. The null selection this
            // raises fails the type check above and does nothing.
            this.lvwPoints.SelectedItem = null;
        }
    }
}
