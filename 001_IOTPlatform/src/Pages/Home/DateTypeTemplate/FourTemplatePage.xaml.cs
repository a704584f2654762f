/*
 * Shows the measuring points of one device type as a list in which each row holds up to four
 * consecutive points. Appearing triggers the fetch, which runs until one load succeeds. The fetch
 * groups the returned array four at a time, keeps the groups by id in a concurrent dictionary and
 * binds them to the list in order. Tapping a row stores the device in the shared cache and opens
 * its device page; the back button pops the page once.
 */
using Iiot.Api;
using zaldeVia.Services;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataLogic;
using System.Threading.Tasks;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourTemplatePage : ContentPage
    {
        private bool m_disposed = false;

        private readonly int m_typeId;

        /// <summary>
        /// Becomes 1 only after a successful load; while it is 0, every appearance fetches again.
        /// </summary>
        private int m_dataLoad = 0;

        private readonly ConcurrentDictionary<int, FourDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, FourDeviceTypeList>();

        public FourTemplatePage(string name, int typeId)
        {
            InitializeComponent();

            m_typeId = typeId;

            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A failed or rejected fetch leaves the flag at 0, so returning to this page retries
            // it.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
            }
        }

        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);

                // The indicator is hidden once the call returns, whatever the status; an exception
                // thrown by the call skips these lines and leaves it running.
                indicator.IsRunning = false;

                indicator.IsVisible = false;

                if (result.Status == 0 && result.Result != null)
                {
                    // Cleared so a reload does not mix in rows from an earlier response.
                    m_dictionary.Clear();

                    var targets = result.Result;

                    // Each group of four points becomes one row. With 10 points, i takes 0, 4 and
                    // 8; the last row gets Value2 from index 9 and leaves Unit3, Value3, Unit4 and
                    // Value4 unset.
                    for (int i = 0; i < targets.Length; i += 4)
                    {
                        // The row's name, id, code, image and other details come from the first
                        // point of the group; the other three add only their unit and value.
                        var target = targets[i];

                        var item = new FourDeviceTypeList
                        {
                            Id = target.Id,
                            Name = target.Name,
                            DeviceType = lblTitle.Text,
                            Code = target.ComCode,
                            SignalType = target.DataType,
                            DevImage = string.IsNullOrEmpty(target.Image) ? string.Empty : target.Image,
                            Value = target.Value,
                            OffAlm = target.OffAlm,
                            Unit = target.Unit,
                            PointId = target.PointId,
                            PointName = target.PointName,
                            UpdateTime = target.UpdateTime,
                            DeviceTypeId = DeviceTypeId,
                            VideoId = target.VideoId,
                            Power = target.Power,
                            Signal = target.Signal
                        };

                        if ((i + 1) < targets.Length)
                        {
                            var target1 = targets[i + 1];
                            
                            item.Unit2 = target1.Unit;

                            item.Value2 = target1.Value;
                        }

                        if ((i + 2) < targets.Length)
                        {
                            var target1 = targets[i + 2];
                            
                            item.Unit3 = target1.Unit;

                            item.Value3 = target1.Value;
                        }

                        if ((i + 3) < targets.Length)
                        {
                            var target1 = targets[i + 3];
                            
                            item.Unit4 = target1.Unit;

                            item.Value4 = target1.Value;
                        }

                        // The first point's array index sorts the rows back into response order,
                        // because dictionary enumeration order is not guaranteed.
                        item.OrderNo = i;

                        // Keyed by the first point's Id, so a later group whose first point shares
                        // an Id with an earlier one is dropped.
                        m_dictionary.TryAdd(item.Id, item);
                    }

                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();

                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
                else
                {
                    // A nonzero status or a null result shows a short alert, and the page can
                    // retry on a later appearance.
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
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
                // Repeated taps pop the page at most once.
                if (!m_disposed)
                {
                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        private void LvwDevices_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            var message = e.SelectedItem as FourDeviceTypeList;

            // Clearing the selection below may raise this handler again with no item, which this
            // check skips.
            if (message != null)
            {
                CommonCache.GetInstance().DeviceName = message.Name;

                CommonCache.GetInstance().DeviceId = message.Id;

                CommonCache.GetInstance().DeviceCode = message.Code;

                CommonCache.GetInstance().VideoId = message.VideoId;
                
                Navigation.PushAsync(new DevicePage(message.DeviceTypeId));
            }

            // Clearing the selection lets the same row be tapped again.
            lvwPoints.SelectedItem = null;
        }
    }
}
