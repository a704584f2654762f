/*
 * Shows every device of one device type as a list row and keeps those rows current from pushed
 * point values. When the page first appears, it fetches the type's points and folds each run of
 * twelve consecutive points into one ManyDeviceDateList row. Each row is keyed by device Id in a
 * shared dictionary. Only after a load succeeds does the page subscribe to "Analog" messages,
 * whose handler writes incoming values into the matching row slot on the main thread. Both back
 * paths and the handler share one lock and the m_disposed flag, so updates stop once the page is
 * being left.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 特殊数据展示类型设备
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SixWarmTemplatePage : ContentPage
    {
        /// <summary>
        /// Set under lock(this) by either back path. The push handler checks it so that a message
        /// arriving after teardown starts does nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Rows keyed by ManyDeviceDateList.Id, which is the first point's Id in each group of
        /// twelve. Push messages look rows up by DeviceId against this key.
        /// </summary>
        private readonly ConcurrentDictionary<int, ManyDeviceDateList> m_dictionary = new ConcurrentDictionary<int, ManyDeviceDateList>();
        private readonly int m_typeId;
        /// <summary>
        /// Set to 0 until a load with Status 0 has filled the list, then 1. It is an int rather
        /// than a bool so that Thread.VolatileRead and VolatileWrite can be used on it.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 数据展示类型页面实例化
        /// </summary>
        /// <param name="name">设备名称</param>
        /// <param name="typeId">设备类型</param>
        public SixWarmTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only while no earlier load has succeeded. A failed or non-zero-status load
            // leaves the flag at 0, so the next appearance retries. Once it is 1, returning to the
            // page keeps the existing rows and subscription.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribes only after a successful load. The handler needs populated rows, and
                // gating on the flag keeps later appearances from subscribing a second time.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }

        /// <summary>
        /// 推送订阅
        /// </summary>
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // The message may arrive off the UI thread. Row properties feed the bound list, so
                // the update is marshalled to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // This is the same lock the back handlers take. A queued update therefore
                    // either finishes before teardown or sees m_disposed and returns.
                    lock (this)
                    {
                        if (m_disposed)
                            return;
                        try
                        {
                            // A message whose DeviceId has no row is ignored.
                            if (m_dictionary.TryGetValue(model.DeviceId,out var item))
                            {
                                // The slots are tested in order from the first to the twelfth, and
                                // the first slot whose PointId equals the message's takes the
                                // value. For example, a message for the point loaded from index
                                // i+4 of its group lands in Value5.
                                if (item.PointId == model.PointId)
                                {
                                    item.Value = model.Value;
                                }
                                else if (item.PointIdTwo == model.PointId)
                                {
                                    item.Value2 = model.Value;
                                }
                                else if (item.PointIdThree == model.PointId)
                                {
                                    item.Value3 = model.Value;
                                }
                                else if (item.PointId4 == model.PointId)
                                {
                                    item.Value4 = model.Value;
                                }
                                else if (item.PointId5 == model.PointId)
                                {
                                    item.Value5 = model.Value;
                                }
                                else if (item.PointId6 == model.PointId)
                                {
                                    item.Value6 = model.Value;
                                }
                                else if (item.PointId7 == model.PointId)
                                {
                                    item.Value7 = model.Value;
                                }
                                else if (item.PointId8 == model.PointId)
                                {
                                    item.Value8 = model.Value;
                                }
                                else if(item.PointId9==model.PointId)
                                {
                                    item.Value9 = model.Value;
                                }
                                else if(item.PointId10==model.PointId)
                                {
                                    item.Value10 = model.Value;
                                }
                                else if(item.PointId11==model.PointId)
                                {
                                    item.Value11 = model.Value;
                                }
                                else if(item.PointId12==model.PointId)
                                {
                                    item.Value12 = model.Value;
                                }
                                // This runs whenever the device row exists, even if no slot
                                // matched the PointId, so the timestamp can advance without any
                                // value changing.
                                item.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {
                            
                             DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 获取数据展示类型数据
        /// </summary>
        /// <param name="typeId">设备类型</param>
        /// <returns></returns>
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden as soon as the call returns, whatever the status. If the
                // call throws, execution jumps to the catch and the indicator keeps spinning.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    if (result.Result!=null)
                    {
                        var devicepoints = result.Result;
                        // Clearing first makes a reload rebuild the rows rather than mixing them
                        // with an earlier result.
                        m_dictionary.Clear();
                        // Points are read in consecutive blocks of twelve, one block per row. With
                        // 30 points, rows start at i = 0, 12 and 24. The last row fills only slots
                        // one to six, because i+6 through i+11 fall past the end.
                        for (int i = 0; i < devicepoints.Length; i+=12)
                        {
                            // The row's identity and metadata come from the first point of the
                            // block: Id, name, code, image, power and signal.
                            var item = devicepoints[i];
                            var model = new ManyDeviceDateList()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                DeviceType =lblTitle.Text,
                                Code=item.ComCode,
                                SignalType=item.DataType,
                                DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image,
                                Value = item.Value,
                                OffAlm = item.OffAlm,
                                Unit = item.Unit,
                                PointId = item.PointId,
                                PointName=item.PointName,
                                UpdateTime =item.UpdateTime,
                                DeviceTypeId = typeId,
                                VideoId = item.VideoId,
                                Power=item.Power,
                                Signal=item.Signal,
                                 
                            };
                            // Each extra slot is filled only if its index exists, so a short final
                            // block leaves the later slots at their defaults.
                            if (i + 1 < devicepoints.Length)
                            {
                                var item2 = devicepoints[i+1];
                                model.PointIdTwo = item2.PointId;
                                // PointName is overwritten here with the second point's name. The
                                // first point's name is kept only when the block has a single
                                // point.
                                model.PointName = item2.PointName;
                                model.Unit2 = item2.Unit;
                                model.Value2 = item2.Value;
                            }
                            if (i + 2 < devicepoints.Length)
                            {
                                var item3 = devicepoints[i+2];
                                model.PointIdThree = item3.PointId;
                                model.Value3 = item3.Value;
                            }
                            if (i + 3 < devicepoints.Length)
                            {
                                var item4 = devicepoints[i+3];
                                model.PointId4 = item4.PointId;
                                model.PointName2 = item4.PointName;
                                model.Value4 = item4.Value;
                            }
                            if (i + 4 < devicepoints.Length)
                            {
                                var item5 = devicepoints[i+4];
                                model.PointId5 = item5.PointId;
                                model.Value5 = item5.Value;
                            }
                            if (i + 5 < devicepoints.Length)
                            {
                                var item6 = devicepoints[i+5];
                                model.PointId6 = item6.PointId;
                                model.PointName3 = item6.PointName;
                                model.Value6 = item6.Value;
                            }
                            if (i + 6 < devicepoints.Length)
                            {
                                var item7 = devicepoints[i+6];
                                model.PointId7 = item7.PointId;
                                model.Value7 = item7.Value;
                            }
                            if (i + 7 < devicepoints.Length)
                            {
                                var item8 = devicepoints[i+7];
                                model.PointId8 = item8.PointId;
                                model.PointName4 = item8.PointName;
                                model.Value8 = item8.Value;
                            }
                            if (i + 8 < devicepoints.Length)
                            {
                                var item9 = devicepoints[i+8];
                                model.PointId9 = item9.PointId;
                                model.Value9 = item9.Value;
                            }
                            if (i + 9 < devicepoints.Length)
                            {
                                var item10 = devicepoints[i+9];
                                model.PointId10 = item10.PointId;
                                model.PointName5 = item10.PointName;
                                model.Value10 = item10.Value;
                            }
                            if (i + 10 < devicepoints.Length)
                            {
                                var item11 = devicepoints[i+10];
                                model.PointId11 = item11.PointId;
                                model.Value11 = item11.Value;
                            }
                            if (i + 11 < devicepoints.Length)
                            {
                                var item12 = devicepoints[i+11];
                                model.PointId12 = item12.PointId;
                                model.PointName6 = item12.PointName;
                                model.Value12 = item12.Value;
                            }
                            // The dictionary's Values have no guaranteed order. Storing the
                            // block's start index lets the list below restore the order of the
                            // server's points.
                            model.OrderNo = i;
                            // If two blocks yield the same Id, TryAdd keeps the first row and
                            // drops the later one.
                            m_dictionary.TryAdd(model.Id,model);
                        }
                    }
                    // This runs for any Status 0 reply, including a null Result. In that case it
                    // binds whatever the dictionary holds, which is empty after a fresh page.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy((ManyDeviceDateList item) => item.OrderNo).ToList();
                    // Written only after ItemsSource is set, so OnAppearing subscribes only once
                    // the rows exist.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }



        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                 // A second tap after teardown began returns here without popping the page again.
                 if (m_disposed)
                {
                    return;
                }
                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
	            // PopAsync is not awaited. The flag below is set while still holding the lock,
	            // immediately after the pop is started.
	            Navigation.PopAsync();
                m_disposed = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                // Returning true consumes the press when teardown has already happened, so the
                // base navigation does not run twice.
                if (m_disposed)
                    return true;
                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                m_disposed = true;
            }
            // The base call runs outside the lock, after the flag is set, and lets the platform's
            // default back handling proceed.
            return base.OnBackButtonPressed();
        }

        private void LwvDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The type pattern also filters out the null SelectedItem raised when the selection is
            // cleared below.
            if (e.SelectedItem is ManyDeviceDateList deviceinfo)
            {
                // The shared cache is filled before the push, so the detail page and anything it
                // calls can read the chosen device's name, Id and code.
                CommonCache.GetInstance().DeviceName = deviceinfo.Name;
                CommonCache.GetInstance().DeviceId = deviceinfo.Id;
                CommonCache.GetInstance().DeviceCode = deviceinfo.Code;
                Navigation.PushAsync(new SixWarmHumidPointPage(deviceinfo.Id, deviceinfo.Name));
            }
            // Clearing the selection lets the same row be tapped again to reopen its detail page.
            lvwPoints.SelectedItem = null;
        }
    }
}
