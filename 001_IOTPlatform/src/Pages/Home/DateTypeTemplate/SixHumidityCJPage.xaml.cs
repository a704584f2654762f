/*
 * Shows one device type's points as a list. On first appearance it fetches the type's point
 * records, folds them into ManyDeviceDateList rows keyed by Id in m_dictionary, and binds them to
 * lvwPoints sorted by OrderNo. It subscribes to "Analog" messages from LoginPage only after a load
 * sets m_dataLoad to 1, and each message updates Value and UpdateTime on the matching row. Both
 * back paths unsubscribe and set m_disposed under lock(this), and the message handler checks that
 * flag under the same lock. Selecting a row stores the device in CommonCache and opens
 * SixWarmHumidPointPage.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using zaldeVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SixHumidityCJPage : ContentPage
    {
        /// <summary>
        /// Set by whichever back path runs first, under lock(this). After that, push messages no
        /// longer touch rows, and a second back path skips the unsubscribe.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// Stays 0 until a load builds rows, then becomes 1. It is an int so it can be read and
        /// written through Thread.VolatileRead/VolatileWrite.
        /// </summary>
        int m_dataLoad;
        readonly int m_typeId;
        /// <summary>
        /// Rows keyed by device Id. The list bound to lvwPoints holds these same objects, so
        /// editing a row here edits the item the list shows.
        /// </summary>
        readonly ConcurrentDictionary<int, ManyDeviceDateList> m_dictionary = new ConcurrentDictionary<int, ManyDeviceDateList>();

        public SixHumidityCJPage(string name,int typeId)
        {
            InitializeComponent();
            this.m_typeId = typeId;
            lblTitle.Text = name;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only while the flag is 0, so coming back from the point page does not refetch
            // or subscribe again. If a load throws or returns no result, the flag stays 0 and the
            // next appearance retries.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribes only when rows were actually built, so a failed load followed by a
                // retry cannot leave two subscriptions.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }
        void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // The row edit is posted to the main thread because the rows are bound to the list
                // view.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Messages for a device Id that has no row are ignored.
                                if (m_dictionary.TryGetValue((int)model.DeviceId, out ManyDeviceDateList list))
                                {
                                    list.Value = model.Value;
                                    list.UpdateTime = model.Time;
                                }
                            }
                            catch (System.Exception)
                            {
                                // Any failure while applying a message shows the same short alert
                                // as a failed load.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }
        async System.Threading.Tasks.Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var results = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);
                // Runs only if the call returns, whatever its Status. If GetDevicePoints throws,
                // the indicator keeps spinning.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (results.Status == 0)
                {
                    if (results.Result != null)
                    {
                        var devices = results.Result;
                        // The old rows are cleared only when a result array exists. A null result
                        // leaves the previous rows in place.
                        m_dictionary.Clear();
                        // The loop steps by 2 and looks ahead up to i+11. With 6 records, rows
                        // start at 0, 2 and 4. The row at 0 takes record 0's fields,
                        // PointName/Unit2/Value2 from record 1, Value3 from record 2,
                        // PointName2/Value4 from record 3, Value5 from record 4, and
                        // PointName3/Value6 from record 5. The row at 2 reads records 2 to 5, and
                        // the row at 4 reads records 4 and 5. Any field whose record index falls
                        // past the end keeps its default.
                        for (int i = 0; i < devices.Length; i += 2)
                        {
                            var device = devices[i];
                            ManyDeviceDateList deviceList = new ManyDeviceDateList
                            {
                                Id = device.Id,
                                Name = device.Name,
                                DeviceType = lblTitle.Text,
                                Code = device.ComCode,
                                SignalType = device.DataType,
                                DevImage = string.IsNullOrEmpty(device.Image) ? string.Empty : device.Image,
                                Value = device.Value,
                                OffAlm = device.OffAlm,
                                Unit = device.Unit,
                                PointId = device.PointId,
                                PointName = device.PointName,
                                UpdateTime = device.UpdateTime,
                                DeviceTypeId = DeviceTypeId,
                                VideoId = device.VideoId,
                                Power = device.Power,
                                Signal = device.Signal,
                            };
                            //奇数   
                            if (i + 1 < devices.Length)
                            {
                                var device1 = devices[i + 1];
                                // This overwrites the PointName taken from record i with record
                                // i+1's PointName.
                                deviceList.PointName = device1.PointName;
                                deviceList.Unit2 = device1.Unit;
                                deviceList.Value2 = device1.Value;
                            }
                            //偶数                          
                            if (i + 2 < devices.Length)
                            {
                                var device2 = devices[i + 2];
                                deviceList.Value3 = device2.Value;
                            }
                            //奇数   
                            if (i + 3 < devices.Length)
                            {
                                var device3 = devices[i + 3];
                                deviceList.PointName2 = device3.PointName;
                                deviceList.Value4 = device3.Value;
                            }
                            //偶数                          
                            if (i + 4 < devices.Length)
                            {
                                var device4 = devices[i + 4];
                                deviceList.Value5 = device4.Value;
                            }
                            //奇数   
                            if (i + 5 < devices.Length)
                            {
                                var device5 = devices[i + 5];
                                deviceList.PointName3 = device5.PointName;
                                deviceList.Value6 = device5.Value;
                            }
                            //偶数                          
                            if (i + 6 < devices.Length)
                            {
                                var device6 = devices[i + 6];
                                deviceList.Value7 = device6.Value;
                            }
                            //奇数   
                            if (i + 7 < devices.Length)
                            {
                                var device7 = devices[i + 7];
                                deviceList.PointName4 = device7.PointName;
                                deviceList.Value8 = device7.Value;
                            }
                            //偶数                          
                            if (i + 8 < devices.Length)
                            {
                                var device8 = devices[i + 8];
                                deviceList.Value9 = device8.Value;
                            }
                            //奇数   
                            if (i + 9 < devices.Length)
                            {
                                var device9 = devices[i + 9];
                                deviceList.PointName5 = device9.PointName;
                                deviceList.Value10 = device9.Value;
                            }
                            //偶数                          
                            if (i + 10 < devices.Length)
                            {
                                var device10 = devices[i + 10];
                                deviceList.Value11 = device10.Value;
                            }
                            //奇数   
                            if (i + 11 < devices.Length)
                            {
                                var device11 = devices[i + 11];
                                deviceList.PointName6 = device11.PointName;
                                deviceList.Value12 = device11.Value;
                            }
                            // The start index is stored so the final OrderBy can restore array
                            // order, because the dictionary's Values come back in no defined
                            // order.
                            deviceList.OrderNo = i;
                            // TryAdd keeps the first row built for a repeated Id and drops later
                            // ones.
                            m_dictionary.TryAdd(deviceList.Id, deviceList);
                        }
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                    // This also runs when Status is 0 but Result is null, binding whatever rows
                    // the dictionary still holds. ToList takes a sorted snapshot, so rows added
                    // later would not appear in the list.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                // Any exception from the fetch or the row building shows a short alert. If it
                // happens before the flag is written, the next appearance reloads.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    // Unsubscribes before popping, so no message is handled while the page leaves.
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// Handles the hardware back button. Once the page is disposed it returns true, which tells
        /// Xamarin.Forms the press is handled, so no second pop happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }
        void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as ManyDeviceDateList;
            if (item != null)
            {
                // The selected device is written to the shared cache before the point page is
                // pushed.
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                Navigation.PushAsync(new Device.SixWarmHumidPointPage(item.Id, item.Name));
            }
            // Clearing the selection lets a second tap on the same row raise ItemSelected again.
            // The null SelectedItem this produces is ignored by the check above.
            lvwPoints.SelectedItem = null;
        }
    }
}
