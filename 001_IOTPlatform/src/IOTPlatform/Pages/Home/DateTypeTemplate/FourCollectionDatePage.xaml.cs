/*
 * Shows the devices of one type as list rows, where each row packs four consecutive points from
 * the API response. On first appearance the page fetches the type's points, groups every run of
 * four into one row keyed by the first point's device Id, and binds the rows in response order. A
 * load flag then enables the "Analog" push subscription, whose handler writes new values into the
 * matching row on the main thread. m_disposed, guarded by locking the page, is set by either back
 * path so that later pushes are ignored and unsubscribe runs once. Tapping a row stores the device
 * details in CommonCache and opens the device page.
 */
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    /// <summary>
    /// 四集电量
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourCollectionDatePage : ContentPage
    {
        /// <summary>
        /// Rows keyed by the device Id of the first point in each group of four. The load fills it
        /// and the push handler looks rows up in it.
        /// </summary>
        private readonly ConcurrentDictionary<int, FourDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, FourDeviceTypeList>();

        /// <summary>
        /// Set once when the page is left. The push handler and both back paths check it while
        /// holding lock(this).
        /// </summary>
        private bool m_disposed;

        private readonly int m_typeId;

        /// <summary>
        /// Stays 0 until a load succeeds, then becomes 1. It is accessed with volatile read and
        /// write because it gates both reloading and subscribing.
        /// </summary>
        private int m_dataLoad;

        public FourCollectionDatePage()
        {
            InitializeComponent();
        }

        public FourCollectionDatePage(string name, int typeId)
        {
            InitializeComponent();

            m_typeId = typeId;
            lblTitle.Text = name;
        }

        #region 重写方法
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on every appearance, so this check stops a second fetch and a
            // second subscription, for example after returning from DevicePage.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);

                // The page subscribes only once rows exist. A failed request or a non-zero status
                // leaves the flag at 0, so the next appearance retries.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }
        #endregion

        #region 消息通知
        /// <summary>
        /// 设备通知
        /// </summary>
        private void AddNotify()
        {
            //模拟量测点通知
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Row properties are bound to the list view, so the update is moved to the main
                // thread before they are touched.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                //更新值
                                if (m_dictionary.TryGetValue(model.DeviceId, out FourDeviceTypeList item))
                                {
                                    // The point Id is matched against the four slots in order and
                                    // the first match wins. For example, a match on PointIdThree
                                    // sets Value3. If no slot matches, only UpdateTime changes.
                                    if (item.PointId == model.PointId)
                                        item.Value = model.Value;
                                    else if (item.PointIdTwo == model.PointId)
                                        item.Value2 = model.Value;
                                    else if (item.PointIdThree == model.PointId)
                                        item.Value3 = model.Value;
                                    else if (item.PointIdFour == model.PointId)
                                        item.Value4 = model.Value;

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
        #endregion

        #region 请求网络数据
        /// <summary>
        /// 请求设备类型数据
        /// </summary>
        /// <param name="typeId">设备类型ID</param>
        private async System.Threading.Tasks.Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                // The indicator is hidden as soon as the call returns, whatever the status.
                var deviceTypes = await Iiot.Api.ApiClient.GetInstance().GetDevicePoints(typeId);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (deviceTypes.Status == 0 && deviceTypes.Result != null)
                {
                    Iiot.Api.Models.DevicePoint[] models = deviceTypes.Result;
                    // The dictionary is cleared first so rows from an earlier load don't linger.
                    m_dictionary.Clear();
                    // The loop steps by four. With 10 points, i runs 0, 4, 8, and the row at 8
                    // gets only points 8 and 9, leaving slots 3 and 4 at their defaults.
                    for (int i = 0; i < models.Length; i += 4)
                    {
                        Iiot.Api.Models.DevicePoint model = models[i];
                        FourDeviceTypeList item = new FourDeviceTypeList
                        {
                            Id = model.Id,
                            Name = model.Name,
                            DeviceType = lblTitle.Text,
                            Code = model.ComCode,
                            SignalType = model.DataType,
                            DevImage = string.IsNullOrEmpty(model.Image) ? string.Empty : model.Image,
                            Value = model.Value,
                            OffAlm = model.OffAlm,
                            Unit = model.Unit,
                            PointId = model.PointId,
                            PointName = model.PointName,
                            UpdateTime = model.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId = model.VideoId,
                            Power = model.Power,
                            Signal = model.Signal
                        };
                        // Each extra slot is filled only when that index exists, which handles a
                        // last group shorter than four.
                        if (i + 1 < models.Length)
                        {
                            Iiot.Api.Models.DevicePoint modelTwo = models[i + 1];
                            item.Unit2 = modelTwo.Unit;
                            item.Value2 = modelTwo.Value;
                            item.PointName2 = modelTwo.PointName;
                            item.PointIdTwo = modelTwo.PointId;
                        }

                        if (i + 2 < models.Length)
                        {
                            Iiot.Api.Models.DevicePoint modelThree = models[i + 2];
                            item.Unit3 = modelThree.Unit;
                            item.Value3 = modelThree.Value;
                            item.PointName3 = modelThree.PointName;
                            item.PointIdThree = modelThree.PointId;
                        }

                        if (i + 3 < models.Length)
                        {
                            Iiot.Api.Models.DevicePoint modelFour = models[i + 3];
                            item.Unit4 = modelFour.Unit;
                            item.Value4 = modelFour.Value;
                            item.PointName4 = modelFour.PointName;
                            item.PointIdFour = modelFour.PointId;
                        }

                        // OrderNo is the first point's index (0, 4, 8…), so sorting on it restores
                        // response order, because the dictionary's enumeration order is not
                        // defined.
                        item.OrderNo = i;
                        // TryAdd skips a group whose first point's Id is already a key.
                        m_dictionary.TryAdd(item.Id, item);
                    }

                    // The list is a new snapshot, but it holds the same row objects as the
                    // dictionary, so push updates reach the displayed rows.
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 页面跳转
        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Under the lock, repeated taps pop the page and unsubscribe only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");

                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 重写虚拟按键返回
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");

                    m_disposed = true;

                    return base.OnBackButtonPressed();
                }

                // Once the page is disposed, returning true consumes the press so the page isn't
                // popped a second time.
                return true;
            }
        }

        /// <summary>
        /// 点击单元格
        /// </summary>
        private void LvwDevices_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            // The type check skips the null selection that results from the reset below.
            if (e.SelectedItem is FourDeviceTypeList item)
            {
                // Device identity is handed over through CommonCache, while the type id goes to
                // the DevicePage constructor.
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                CommonCache.GetInstance().VideoId = item.VideoId;
                Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
            }

            // Clearing the selection lets the same row be tapped again.
            lvwPoints.SelectedItem = null;
        }
        #endregion
    }
}
