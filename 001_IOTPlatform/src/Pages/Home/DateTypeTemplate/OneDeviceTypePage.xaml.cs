/*
 * Shows the devices of one type in a list and keeps their values current from pushed messages. On
 * the first appearance the page loads the device points from the API. If that load succeeds, it
 * subscribes to "Analog" messages from MessagingCenter. The subscription handler runs on the main
 * thread and writes values into the row objects held in a dictionary keyed by device id. A
 * disposed flag, read and set while locking on the page, stops updates once the user leaves.
 * Picking a row stores its identity in a shared cache and then opens the device page.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneDeviceTypePage : ContentPage
    {
        /// <summary>
        /// Set when the page unsubscribes on leaving. It is only read or written under lock(this),
        /// so a queued push update and the back handlers see the same value.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Keyed by device Id. The values are the same objects later put into the list's
        /// ItemsSource, so the push handler changes the rows being shown.
        /// </summary>
        private readonly ConcurrentDictionary<int, OneDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, OneDeviceTypeList>();
        private readonly int m_typeId;
        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1. It is accessed through Volatile so that
        /// the check after the await sees the write made in RequestDeviceTypeData.
        /// </summary>
        private int m_dataLoad;

        public OneDeviceTypePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Coming back from the device page does not reload or subscribe again. If a load
            // failed, the next appearance tries again.
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribes only after a successful load. An error, a failed status or a null
                // result leaves the flag at 0, so nothing subscribes.
                if (Volatile.Read(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // The update is queued and can run after back was pressed. This check
                        // drops it once the page has unsubscribed.
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out var item))
                                {
                                    // The message's PointId decides which of the row's two values
                                    // to set. A point that matches neither still refreshes
                                    // UpdateTime.
                                    if (item.PointId == model.PointId) 
                                    {
                                        item.Value = model.Value;
                                    } 
                                    else if (item.TwoPointId == model.PointId)
                                    {
                                        item.Value2 = model.Value;
                                    }

                                    item.UpdateTime = model.Time;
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
        
        private async System.Threading.Tasks.Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var rtn = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                // The spinner is hidden as soon as a response arrives, whatever its status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (rtn.Status == 0)
                {
                    if (rtn.Result != null)
                    {
                        var devices = rtn.Result;
                        m_dictionary.Clear();
                        // Consecutive points are paired into one row. For example, five points
                        // give rows from [0,1], [2,3] and [4] alone. The lone last row keeps the
                        // default second-point fields.
                        for (int i = 0; i < devices.Length; i+=2)
                        {
                            var device = devices[i];
                            var model = new OneDeviceTypeList()
                            {
                                Id = device.Id,
                                Name = device.Name,
                                DeviceType = lblTitle.Text,
                                Code = device.ComCode,
                                SignalType = device.DataType,
                                DevImage = string.IsNullOrEmpty(device.Image)? string.Empty : device.Image,
                                Value = device.Value,
                                OffAlm = device.OffAlm,
                                Unit = device.Unit,
                                PointId = device.PointId,
                                PointName = device.PointName,
                                UpdateTime = device.UpdateTime,
                                DeviceTypeId = typeId,
                                VideoId = device.VideoId,
                                Power = device.Power,
                                Signal = device.Signal
                            };
                            if (i + 1 < devices.Length)
                            {
                                var two = devices[i + 1];
                                model.PointName2 = two.PointName;
                                model.TwoPointId = two.PointId;
                                model.Unit2 = two.Unit;
                                model.Value2 = two.Value;
                            }
                            // OrderNo takes the values 0, 2, 4 and so on. Only their relative
                            // order matters.
                            model.OrderNo = i;
                            // TryAdd keeps the first row built for a device Id, and any later pair
                            // with the same Id is dropped.
                            m_dictionary.TryAdd(model.Id, model);
                        }
                        // Sorting by OrderNo rebuilds the server order, because the order in which
                        // a ConcurrentDictionary enumerates is not defined.
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        Volatile.Write(ref m_dataLoad, 1);
                    }
                } 
                else if (rtn.Status == -10)
                {
                    // Only status -10 raises an alert. Any other non-zero status leaves the list
                    // empty without a message.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        
        void IbtnBack_Click(object sender, EventArgs e)
        {            
            lock (this)
            {
                if (!m_disposed)
                {
                    // Unsubscribing before the flag is set means no new push reaches this page
                    // after it is popped.
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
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
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    // Already disposed, so returning true consumes the press and a second back
                    // press does not pop another page.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
        
        void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as OneDeviceTypeList;
            if (item != null)
            {
                // The selected device's details go into the shared cache, because the device page
                // is constructed with only the type id.
                DataLogic.CommonCache.GetInstance().DeviceName = item.Name;
                DataLogic.CommonCache.GetInstance().DeviceId = item.Id;
                DataLogic.CommonCache.GetInstance().DeviceCode = item.Code;
                DataLogic.CommonCache.GetInstance().VideoId = item.VideoId;

                Navigation.PushAsync(new Pages.Device.DevicePage(item.DeviceTypeId));
            }
            // Clearing the selection lets the same row be chosen again. This raises ItemSelected
            // once more with a null item, which the null check above skips.
            lvwPoints.SelectedItem = null;
        }
    }
}
