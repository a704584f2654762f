/*
 * Shows the live points of one device and links out to its history, alarm, info and extra pages.
 * On first appearance it fetches the device's points, turns each into a PointDataModel and binds
 * them to the list in server order, then fetches the device's protocol. The dictionary of models
 * and the loaded, disposed and busy flags are shared by the handlers. The back button, hardware
 * back and tap handlers then push other pages with the device id, name, code or a tapped point's
 * id, name and unit.
 */
using IOTPlatform.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage1 : ContentPage
    {
        /// <summary>
        /// Set once the "Digital" subscription has been removed on leaving, so the unsubscribe and
        /// pop run at most once even if back is pressed repeatedly.
        /// </summary>
        private bool m_disposed;
        private int m_deviceId;
        private string m_devImei;
        private string m_devName;
        /// <summary>
        /// While false, both back paths show a "task running" alert and keep the page open; it
        /// starts true.
        /// </summary>
        private bool m_switchesNumber = true;
        private PointDataModel m_selectModel;
        /// <summary>
        /// Point models keyed by point id; with TryAdd, a later point that repeats an id is dropped
        /// and the first one kept.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        private readonly List<PointDataModel> m_pointArray = new List<PointDataModel>();
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// 0 until the first load finishes, then 1; read and written with volatile access so later
        /// appearances skip the network calls.
        /// </summary>
        private int m_dataLoad;
        public string Com_None = "功能未开启";
        private string m_protocal;
        /// <summary>
        /// The name becomes the page title, the code is kept for the extra-data page, and the id
        /// drives every API call.
        /// </summary>
        public PlantConditionPage1(string name, string comCode, int id)
        {
            InitializeComponent();
            m_deviceId = id;
            m_devImei = comCode;
            m_devName = name;
            lblTitle.Text = name;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after both awaits, so returning from a pushed page does not
            // refetch, but an appearance during the first load would still run it again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {            
                // Points load before the protocol, so the list can show while the protocol is
                // still null.
                await PointInitAsync();
                await RequestProtocal();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task RequestProtocal()
        {
            // Only a status of 0 counts as success; otherwise m_protocal stays null and is passed
            // on as such to the extra-data page.
            EntityResult<Iiot.Api.Models.Device> result = await ApiClient.GetInstance().GetDeviceAsync(m_deviceId);
            if (result != null && result.Status == 0)
            {
                m_protocal = result.Result.Protocol;
            }
        }


        /// <summary>
        /// 获取点数据
        /// </summary>
        private async Task PointInitAsync()
        {
            // Any exception here, from the call or from building models, ends in the same
            // weak-network alert with the list left as it was.
            try
            {
                // An id of 0 means no device, so no request is made and the list stays empty.
                if (m_deviceId != 0)
                {
                    ArrayResult<IotPoint> dpResult = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                    if (dpResult.Status == 0)
                    {
                        var points = dpResult.Result;
                        if (points != null)
                        {
                            // Cleared before refilling so models never mix with ones from an
                            // earlier load.
                            m_dictionary.Clear();
                            // 1-based position of the point in the server's list, used both to
                            // pick an icon and as the display order.
                            int count = 1;
                                foreach (var point in points)
                                {
                                    var model = new PointDataModel
                                    {
                                        Id = point.Id,
                                        Name = point.Name,
                                        SignalType = point.SignalType,
                                        DataType = point.DataType,
                                        RwMode = point.RwMode,
                                        Value = point.Value,
                                        Unit = point.Unit,
                                        UpdateTime = point.UpdateTime
                                    };
                                    // Icons depend only on position, not on the point's id or
                                    // name: the 3rd and 4th get the voltage icon, the 5th the home
                                    // icon, the 7th the rain icon, and all others none.
                                    switch (count)
                                    {
                                        case 3:
                                        case 4:
                                            model.Image = "bz_voltage.png";
                                            break;
                                        case 5:
                                            model.Image = "home_sp.png";
                                            break;
                                        case 7:
                                            model.Image = "killlamp_rain.png";
                                            // The 7th point's value is read as an integer: 0 gives
                                            // the no-rain text, any other number the rain text;
                                            // for example a value of "1" shows rain.
                                            model.BooleanLamp = Convert.ToInt32(point.Value.ToString()) == 0 ? "无雨" : "有雨";
                                            break;
                                    }
                                // Incremented even when TryAdd rejects a duplicate id, so
                                // positions stay tied to the server order.
                                model.OrderNo = count++;
                                    m_dictionary.TryAdd(model.Id, model);
                                }
                                // Enumeration order of a ConcurrentDictionary is not defined, so
                                // the values are sorted by OrderNo to restore server order before
                                // binding.
                                CvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                        }
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取对应的值
        /// </summary>
        /// <param name="model"></param>
        private void GetModelValue(PointDataModel model)
        {
            // The value is turned to a string and parsed as an integer; 0 to 29 map to device
            // action or state texts, e.g. 14 gives the lamp-on text, and any other number leaves
            // BooleanLamp as it was.
            switch (Convert.ToInt32(model.Value.ToString()))
            {
                case 0:
                    model.BooleanLamp = "无动作";
                    break;
                case 1:
                    model.BooleanLamp = "雨仓开";
                    break;
                case 2:
                    model.BooleanLamp = "雨仓关";
                    break;
                case 3:
                    model.BooleanLamp = "加热烘烤开";
                    break;
                case 4:
                    model.BooleanLamp = "加热烘烤关";
                    break;
                case 5:
                    model.BooleanLamp = "虫仓漏虫开";
                    break;
                case 6:
                    model.BooleanLamp = "虫仓漏虫关";
                    break;
                case 7:
                    model.BooleanLamp = "振动电机关";
                    break;
                case 8:
                    model.BooleanLamp = "振动电机开";
                    break;
                case 9:
                    model.BooleanLamp = "传送带接虫位置";
                    break;
                case 10:
                    model.BooleanLamp = "传送带拍照位置";
                    break;
                case 11:
                    model.BooleanLamp = "传送带完成清理";
                    break;
                case 12:
                    model.BooleanLamp = "拍照中";
                    break;
                case 13:
                    model.BooleanLamp = "拍照关闭";
                    break;
                case 14:
                    model.BooleanLamp = "灯管开";
                    break;
                case 15:
                    model.BooleanLamp = "灯管关";
                    break;
                case 16:
                    model.BooleanLamp = "复位整机";
                    break;
                case 17:
                    model.BooleanLamp = "设备紧急停止";
                    break;
                case 18:
                    model.BooleanLamp = "设备紧急停止恢复";
                    break;
                case 19:
                    model.BooleanLamp = "请求本机信息";
                    break;
                case 20:
                    model.BooleanLamp = "光控状态";
                    break;
                case 21:
                    model.BooleanLamp = "时控状态";
                    break;
                case 22:
                    model.BooleanLamp = "旋转仓计数";
                    break;
                case 23:
                    model.BooleanLamp = "选择仓复位";
                    break;
                case 24:
                    model.BooleanLamp = "清理后拍照完成";
                    break;
                case 25:
                    model.BooleanLamp = "上仓门开";
                    break;
                case 26:
                    model.BooleanLamp = "上仓门关";
                    break;
                case 27:
                    model.BooleanLamp = "拍照就绪";
                    break;
                case 28:
                    model.BooleanLamp = "振动关闭";
                    break;
                case 29:
                    model.BooleanLamp = "振动开启";
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Locked on the page so a back tap and a hardware back press cannot both unsubscribe
            // and pop.
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    // PopAsync is not awaited; m_disposed is set right after, so further taps only
                    // reach the busy check.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new IOTPlatform.Pages.Device.AlarmPage(m_deviceId, m_devName));
        }

        /// <summary>
        /// 跳转至历史数据页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_Click(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext is the point row's model; taps on anything else, or
            // with another context type, are ignored.
            if (sender is Grid grid)
            {
                var pointModel = grid.BindingContext as PointDataModel;

                if (pointModel != null)
                {
                    Navigation.PushAsync(new IOTPlatform.Pages.Device.HistoricalDataPage(pointModel.Id, pointModel.Name, pointModel.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new IOTPlatform.Pages.Device.BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// 跳转至历史数据页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                // Rows of this kind are bound to a KillLampPointViewModel, and the history page
                // opens for its ZeroModel point.
                var model = grid.BindingContext as KillLampPointViewModel;

                if (model != null)
                {
                    var data = model.ModelResult.Result.ZeroModel;
                    Navigation.PushAsync(new IOTPlatform.Pages.Device.HistoricalDataPage(data.Id, data.Name, data.Unit));
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press and keeps the page; returning the base
        /// result lets the platform pop it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    // Already left once, so a repeated press is swallowed rather than popping a
                    // second page.
                    return true;
                }
            }
            // Reached only on the first allowed press, after the subscription is removed.
            return base.OnBackButtonPressed();
        }

        private void First_Switch_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                var model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new IOTPlatform.Pages.Device.HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void More_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Passes the protocol fetched on first load, which is null if that call failed or has
            // not yet finished.
            Navigation.PushAsync(new PlantConditionMorePage(m_devImei, m_devName, m_protocal));
        }
    }
}
