/*
 * Shows one device's points on a Xamarin.Forms page alongside a web view and four fan icons with
 * forward and reverse controls. On first appearance, the page subscribes to pushed "Analog" and
 * "Digital" messages. PointInitAsync then loads the device's points, sorts them into a
 * WenshiDapeng1Model that becomes the BindingContext, and fills m_dictionary and m_fengjiStateImg.
 * Pushed values update the matching PointDataModel on the main thread under lock(this).
 * Switch_Toggled checks CheckCurrentState and calls RequestOpenClose, which writes a point value
 * and raises m_switchCount; a matching Digital push or a 25-second timeout ends that wait. Back
 * navigation is refused while m_switchCount is above zero and sets m_disposed, after which the
 * handlers touch nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        /// <summary>
        /// Maps a point id to the CancellationTokenSource of its pending 25-second wait in
        /// RequestOpenClose. The Digital handler cancels it so the wait ends as soon as a new value
        /// for that point is pushed, and RequestOpenClose removes the entry once the wait is over.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Holds every point loaded by PointInitAsync, keyed by point id. Both push handlers look
        /// points up here, so a message whose PointId is not present is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// Values are 1 to 4 and choose which of OneFengjiImg, TwoFengjiImg, ThreeFengjiImg or
        /// FourFengjiImg UpdateFengjiImage changes. Both control points of one fan share the same
        /// value. A missing id reads as 0, which UpdateFengjiImage treats as "no fan".
        /// </summary>
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>(); //绑定风机点id及画图位置对应关系

        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;
        private int m_deviceId;              //设备唯一标识id
        private string m_deviceName;            //设备名称
        private bool m_disposed;                //是否已被释放
        /// <summary>
        /// Raised by RequestOpenClose after a successful write and lowered on the main thread once
        /// its wait ends. While it is above zero, both back paths refuse to leave the page.
        /// </summary>
        private int m_switchCount;              //设备正在开关机的数量
        /// <summary>
        /// Stays 0 until the first PointInitAsync has finished, then becomes 1, and it is read and
        /// written with Thread.VolatileRead/VolatileWrite. It keeps OnAppearing from subscribing
        /// and loading twice, and it makes Switch_Toggled ignore toggles until loading has
        /// finished.
        /// </summary>
        private int m_dataLoad;                 //数据加载标志

        private PointDataModel m_selectModel;   //选中的数据模型
        /// <summary>
        /// name becomes the title and is later passed to AlarmPage, id selects the points to load
        /// and is passed to the alarm and detail pages, and url is handed to the web view.
        /// </summary>
        public SXWenShiDaPeng1Page(string name, int id, string url)
        {
            InitializeComponent();
            // Black at 70% alpha, so content behind bgStack shows through darkened.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            cus_wkview.WebURL = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing also runs each time a pushed page (alarms, history, details) is popped,
            // so the flag limits subscription and loading to the first appearance.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync(m_deviceId);
                // Set even when loading failed, because PointInitAsync catches every exception
                // itself; after this point toggles are acted on.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 注册消息处理
        /// </summary>
        private void AddNotify()
        {
            //模拟量数据处理
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Runs on the main thread because the fields it changes are bound to the UI. The
                // sender type is LoginPage, so this handler only receives messages sent with that
                // sender type.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the page lock with the back-button paths, so a message is either
                    // handled before m_disposed is set or skipped afterwards.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                PointDataModel modelBind;
                                if (m_dictionary.TryGetValue(model.PointId, out modelBind))
                                {
                                    // Value and UpdateTime are copied first because
                                    // UpdateAnologData derives Image, ValueColor and BooleanLamp
                                    // from the new Value.
                                    modelBind.Value = model.Value;
                                    modelBind.UpdateTime = model.Time;
                                    UpdateAnologData(modelBind);
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while applying the message, for example a Value that
                                // Convert.ToInt32 cannot parse, is reported as a network alert and
                                // the message is dropped.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);

            //数字量数据处理
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                PointDataModel modelBind;
                                if (m_dictionary.TryGetValue(model.PointId, out modelBind))
                                {
                                    modelBind.Value = model.Value;
                                    modelBind.UpdateTime = model.Time;
                                    // A pushed value is taken as the device's answer to a command,
                                    // so the point's busy flag is cleared and RequestOpenClose
                                    // will accept a new command for it.
                                    modelBind.Switching1 = false;
                                    // Read-only points (RwMode 0) are status lamps. Writable ones
                                    // go to UpdateFengjiImage, which does nothing for ids not in
                                    // m_fengjiStateImg, such as AutoHandleControl.
                                    if (modelBind.RwMode == 0)
                                    {
                                        //只读
                                        UpdateDigitalData(modelBind);
                                    }
                                    else
                                    {
                                        UpdateFengjiImage(modelBind);
                                    }
                                    // The web view is reloaded on every digital change of a known
                                    // point, whichever branch ran above.
                                    cus_wkview.Reload();
                                    CancellationTokenSource item;
                                    if (m_tokenSources.TryGetValue(model.PointId, out item))
                                    {
                                        // Cancelling wakes the Task.Delay in RequestOpenClose
                                        // early. That method then removes this entry and lowers
                                        // m_switchCount, so the page can be left before the 25
                                        // seconds are up.
                                        item.Cancel();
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
            }, null);
        }

        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving while a command is in flight is refused, so the page stays until each
                // write's wait has finished.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    // PopAsync is not awaited; m_disposed is set under the same lock so that
                    // handler callbacks already queued on the main thread skip their work.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 检查当前状态是否允许操作手操
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentState(bool bcheckHandleAuto)
        {
            // Relies on the order PointInitAsync gives NormalModel: "远程" lamps first, then "故障",
            // then "急停". Only positions 0, 1 and 2 are checked, and each only if its name contains
            // the expected word. It returns false if the BindingContext is not a
            // WenshiDapeng1Model or NormalModel is empty. Example: [远程 true, 故障 "0", 急停 true] with
            // AutoHandleControl false gives true. The same points with AutoHandleControl true give
            // false when bcheckHandleAuto is true and true when it is false.
            bool bret = false;
            var model = BindingContext as WenshiDapeng1Model;
            if (model != null)
            {
                List<PointDataModel> models = model.NormalModel;
                if (models.Count > 0)
                {
                    PointDataModel pointDataModel = models[0];
                    if (pointDataModel != null && pointDataModel.Name.Contains("远程"))
                    {
                        if (!pointDataModel.BooleanValue)
                        {
                            return bret;
                        }
                    }
                    if (models.Count > 1)
                    {
                        PointDataModel pointDataModel2 = models[1];
                        if (pointDataModel2 != null && pointDataModel2.Name.Contains("故障"))
                        {
                            // Any fault value above zero blocks operation; Convert.ToInt32 throws
                            // if Value is not numeric.
                            if (Convert.ToInt32(pointDataModel2.Value) > 0)
                            {
                                return bret;
                            }
                        }
                    }
                    if (models.Count > 2)
                    {
                        PointDataModel pointDataModel3 = models[2];
                        if (pointDataModel3 != null && pointDataModel3.Name.Contains("急停"))
                        {
                            // The 急停 lamp reads true in its normal state, so false here means the
                            // stop is active and operation is blocked.
                            if (!pointDataModel3.BooleanValue)
                            {
                                return bret;
                            }
                        }
                    }
                    // Only the fan toggles pass true here, so an active AutoHandleControl blocks
                    // fan commands but still lets the user switch AutoHandleControl itself.
                    if (bcheckHandleAuto && model.AutoHandleControl != null && model.AutoHandleControl.BooleanValue)
                    {
                        return bret;
                    }
                    bret = true;
                }
            }
            return bret;
        }

        /// <summary>
        /// 更新数字量数据
        /// </summary>
        /// <param name="point"></param>
        private void UpdateDigitalData(PointDataModel point)
        {
            // Sets the lamp image, colour and text from the name and value. The first matching
            // word wins in the order "远程", "故障", "急停", and points matching none are left
            // unchanged. For "急停" the mapping is inverted, so BooleanValue true shows green "正常".
            if (point != null)
            {
                if (point.Name.Contains("远程"))
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "远程";
                    }
                    else
                    {
                        point.Image = "bz_auto_gray.png";
                        point.ValueColor = ComConstants.Text_color_huise;
                        point.BooleanLamp = "本地";
                    }
                }
                else if (point.Name.Contains("故障"))
                {
                    // Example: Value "3" parses to 3 > 0, giving the red stop image and the "故障"
                    // lamp; "0" gives green "正常". A non-numeric Value throws to the caller's
                    // catch.
                    if (Convert.ToInt32(point.Value) > 0)
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "故障";
                    }
                    else
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                }
                else if (point.Name.Contains("急停"))
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                    else
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "急停";
                    }
                }
            }
        }

        /// <summary>
        /// 更新模拟了数据
        /// </summary>
        /// <param name="point"></param>
        public void UpdateAnologData(PointDataModel point)
        {
            // Only read-only (RwMode 0), Store 1, DataType 1 points with an empty Unit are treated
            // as valve status, and only when BitUtils.IsVoildInt accepts the Value. Every other
            // point keeps its current Image, ValueColor and BooleanLamp.
            if (point != null)
            {
                if (point.RwMode == 0)
                {
                    if (point.Store == 1)
                    {
                        if (point.DataType == 1)
                        {
                            if (string.IsNullOrEmpty(point.Unit))
                            {
                                //空代表阀门状态
                                if (BitUtils.IsVoildInt(point.Value))
                                {
                                    // Example: Value "1" gives the green open image and "开到位", and
                                    // "2" gives the red image and "关到位". Integers other than 0, 1
                                    // and 2 fall through the switch and leave the display
                                    // unchanged.
                                    switch (Convert.ToInt32(point.Value))
                                    {
                                        case 0:
                                            point.Image = "bz_auto_gray.png";
                                            point.ValueColor = ComConstants.Text_color_huise;
                                            point.BooleanLamp = "停";
                                            break;
                                        case 1:
                                            point.Image = "bz_auto_open.png";
                                            point.ValueColor = ComConstants.Text_color_lvse;
                                            point.BooleanLamp = "开到位";
                                            break;
                                        case 2:
                                            point.Image = "bz_stop_handle.png";
                                            point.ValueColor = ComConstants.Text_color_hongse;
                                            point.BooleanLamp = "关到位";
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新风机的图标
        /// </summary>
        /// <param name="model"></param>
        void UpdateFengjiImage(PointDataModel model)
        {
            // Finds the fan slot for this point id. A miss leaves imgIndex at 0, so points that
            // are not fan controls, such as AutoHandleControl, change nothing.
            int imgIndex;
            m_fengjiStateImg.TryGetValue(model.Id, out imgIndex);
            if (imgIndex > 0)
            {
                var contModel = BindingContext as WenshiDapeng1Model;
                PointDataModel zzModel, fzModel;
                switch (imgIndex)
                {
                    case 1:
                        zzModel = contModel.OneFengjiZzControlModel;
                        fzModel = contModel.OneFengjiFzControlModel;
                        break;
                    case 2:
                        zzModel = contModel.TwoFengjiZzControlModel;
                        fzModel = contModel.TwoFengjiFzControlModel;
                        break;
                    case 3:
                        zzModel = contModel.OneFengjiWaifanZzControlModel;
                        fzModel = contModel.OneFengjiWaifanZzControlModel;
                        break;
                    case 4:
                        zzModel = contModel.TwoFengjiWaifanZzControlModel;
                        fzModel = contModel.TwoFengjiWaifanFzControlModel;
                        break;
                    default:
                        return;
                }
                // A slot whose forward control point was not found during loading gets no icon
                // update, even if this point belongs to it.
                if (zzModel != null)
                {
                    // Example: a point mapped to slot 2 that is TwoFengjiFzControlModel receives
                    // true. It is not the forward point, so TwoFengjiImg becomes "fengji_fz.png".
                    // A false value from either point of the slot sets "fengji_s.png".
                    if (model.BooleanValue)
                    {
                        if (zzModel.Id == model.Id)
                        {
                            switch (imgIndex)
                            {
                                case 1:
                                    contModel.OneFengjiImg = "fengji_zz.png";
                                    break;
                                case 2:
                                    contModel.TwoFengjiImg = "fengji_zz.png";
                                    break;
                                case 3:
                                    contModel.ThreeFengjiImg = "fengji_zz.png";
                                    break;
                                // Only slot 4 reaches default, because the first switch returned
                                // for any index other than 1 to 4.
                                default:
                                    contModel.FourFengjiImg = "fengji_zz.png";
                                    break;
                            }
                        }
                        else
                        {
                            switch (imgIndex)
                            {
                                case 1:
                                    contModel.OneFengjiImg = "fengji_fz.png";
                                    break;
                                case 2:
                                    contModel.TwoFengjiImg = "fengji_fz.png";
                                    break;
                                case 3:
                                    contModel.ThreeFengjiImg = "fengji_fz.png";
                                    break;
                                default:
                                    contModel.FourFengjiImg = "fengji_fz.png";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        switch (imgIndex)
                        {
                            case 1:
                                contModel.OneFengjiImg = "fengji_s.png";
                                break;
                            case 2:
                                contModel.TwoFengjiImg = "fengji_s.png";
                                break;
                            case 3:
                                contModel.ThreeFengjiImg = "fengji_s.png";
                                break;
                            default:
                                contModel.FourFengjiImg = "fengji_s.png";
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 物理返回按钮处理
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press. It is consumed while commands are
            // pending and also after the page was already marked disposed, for example by
            // IbtnBack_Click; otherwise the page is marked disposed and base handling pops it.
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 报警点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            // Opens the alarm list for this device, using the id and name given to the
            // constructor.
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        /// <summary>
        /// 历史数据点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_Click(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext must be a single point. Its id, name and unit are
            // passed to the history page, and any other sender or context does nothing.
            var grid = sender as Grid;
            if (grid != null)
            {
                var model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        /// <summary>
        /// 详细按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Opens the device's basic information page for the id given to the constructor.
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// 切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Toggles raised before loading has finished, including those raised while the
            // BindingContext is first bound, are ignored.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            var grid = sender as Grid;
            if (grid != null)
            {
                var model = grid.BindingContext as WenshiDapeng1Model;
                if (model != null)
                {
                    PointDataModel item = null;
                    // The auto/manual grid writes AutoHandleControl and is checked without the
                    // auto flag; every fan grid is checked with it.
                    if (grid == grid_auto)
                    {
                        if (!CheckCurrentState(false))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        item = model.AutoHandleControl;
                    }
                    else
                    {
                        if (!CheckCurrentState(true))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        // Each sw_zz_N/sw_fz_N pair drives one fan's two direction points, which
                        // are mutually exclusive. Example: tapping sw_zz_1 while
                        // OneFengjiFzControlModel reads true shows the "stop first" alert and
                        // sends nothing, so the user must stop the reverse direction before
                        // starting forward.
                        if (grid == sw_zz_1 || grid == sw_fz_1) //属性面板，切换
                        {
                            var model1 = model.OneFengjiZzControlModel;
                            var model2 = model.OneFengjiFzControlModel;
                            if (grid == sw_zz_1)
                            {
                                if (model2.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model1;
                            }
                            else
                            {
                                if (model1.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model2;
                            }
                        }
                        else if (grid == sw_zz_2 || grid == sw_fz_2) //属性面板，切换
                        {
                            // Same interlock as the first pair, for TwoFengjiZzControlModel and
                            // TwoFengjiFzControlModel.
                            var model1 = model.TwoFengjiZzControlModel;
                            var model2 = model.TwoFengjiFzControlModel;
                            if (grid == sw_zz_2)
                            {
                                if (model2.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model1;
                            }
                            else
                            {
                                if (model1.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model2;
                            }
                        }
                        else if (grid == sw_zz_3 || grid == sw_fz_3) //属性面板，切换
                        {
                            // Same interlock, for OneFengjiWaifanZzControlModel and
                            // OneFengjiWaifanFzControlModel, which PointInitAsync maps to fan slot
                            // 3.
                            var model1 = model.OneFengjiWaifanZzControlModel;
                            var model2 = model.OneFengjiWaifanFzControlModel;
                            if (grid == sw_zz_3)
                            {
                                if (model2.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model1;
                            }
                            else
                            {
                                if (model1.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model2;
                            }
                        }
                        else if (grid == sw_zz_4 || grid == sw_fz_4) //属性面板，切换
                        {
                            // Same interlock, for the TwoFengjiWaifan pair, which PointInitAsync
                            // maps to fan slot 4.
                            var model1 = model.TwoFengjiWaifanZzControlModel;
                            var model2 = model.TwoFengjiWaifanFzControlModel;
                            if (grid == sw_zz_4)
                            {
                                if (model2.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model1;
                            }
                            else
                            {
                                if (model1.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                item = model2;
                            }
                        }
                    }
                    // item stays null when the grid matched none of the known controls. Otherwise
                    // the write inverts the point's current state: true sends "0", false sends
                    // "1".
                    if (item != null)
                    {
                        if (item.BooleanValue)
                        {
                            await RequestOpenClose(item, false);
                        }
                        else
                        {
                            await RequestOpenClose(item, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 初始化设备关联的点信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        async Task PointInitAsync(int id)
        {
            // Builds a new model from the device's points, which are sorted by name substring,
            // Unit, Store, DataType and RwMode. Points with an empty Unit are grouped by a name
            // containing "1" (tested before "2") or "2". Within a group, "外" picks the outer fan
            // pair. Store 2 points become controls: a name with "开" is the forward one and
            // anything else is reverse. Other points in a group become valve-status rows. Names
            // without "1" or "2" supply AutoHandleControl and the status lamps. Every point lands
            // in m_dictionary.
            var retModel = new WenshiDapeng1Model();
            try
            {
                // Only m_dictionary is cleared here; m_fengjiStateImg keeps entries, and TryAdd
                // below does not replace an existing id.
                m_dictionary.Clear();
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // Status 0 marks success. On any other status, the empty retModel is still bound
                // below, with no points, no fan images and a null NormalModel.
                if (result.Status == 0)
                {
                    var datas = result.Result;
                    if (datas != null)
                    {
                        var devicemodels = new List<PointDataModel>();
                        int remoteCount = 0, faultCount = 0;
                        foreach (var point in datas)
                        {
                            var pointModel = new PointDataModel();
                            pointModel.Id = point.Id;
                            pointModel.Name = point.Name;
                            pointModel.SignalType = point.SignalType;
                            pointModel.DataType = point.DataType;
                            pointModel.RwMode = point.RwMode;
                            pointModel.Store = point.Store;
                            pointModel.Value = point.Value;
                            pointModel.Unit = point.Unit;
                            // UpdateTime is parsed by Convert.ToDateTime and reformatted as
                            // year-month-day hour:minute:second; an unparsable value throws to the
                            // outer catch, which leaves the BindingContext unchanged.
                            pointModel.UpdateTime = Convert.ToDateTime(point.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");
                            if (string.IsNullOrEmpty(pointModel.Unit))
                            {
                                // A name containing both "1" and "2" is handled here, because "1"
                                // is tested first.
                                if (point.Name.Contains("1"))
                                {
                                    if (point.Name.Contains("外"))
                                    {
                                        if (point.Store == 2)
                                        {
                                            // A control point that reads true at load sets the
                                            // slot's starting icon. When both points of a slot
                                            // read true, the one that comes later in the data
                                            // decides.
                                            if (point.Name.Contains("开"))
                                            {
                                                retModel.OneFengjiWaifanZzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.ThreeFengjiImg = "fengji_zz.png";
                                                }
                                            }
                                            else
                                            {
                                                retModel.OneFengjiWaifanFzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.ThreeFengjiImg = "fengji_fz.png";
                                                }
                                            }
                                        }
                                        else if (point.DataType == 1)
                                        {
                                            UpdateAnologData(pointModel);
                                            devicemodels.Add(pointModel);
                                        }
                                    }
                                    else
                                    {
                                        if (point.Store == 2)
                                        {
                                            if (point.Name.Contains("开"))
                                            {
                                                retModel.OneFengjiZzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.OneFengjiImg = "fengji_zz.png";
                                                }
                                            }
                                            else
                                            {
                                                retModel.OneFengjiFzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.OneFengjiImg = "fengji_fz.png";
                                                }
                                            }
                                        }
                                        else if (point.DataType == 1 || point.DataType == 2)
                                        {
                                            UpdateAnologData(pointModel);
                                            devicemodels.Add(pointModel);
                                        }
                                    }
                                }
                                else if (point.Name.Contains("2"))
                                {
                                    if (point.Name.Contains("外"))
                                    {
                                        if (point.Store == 2)
                                        {
                                            if (point.Name.Contains("开"))
                                            {
                                                retModel.TwoFengjiWaifanZzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.FourFengjiImg = "fengji_zz.png";
                                                }
                                            }
                                            else
                                            {
                                                retModel.TwoFengjiWaifanFzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.FourFengjiImg = "fengji_fz.png";
                                                }
                                            }
                                        }
                                        else if (point.DataType == 1)
                                        {
                                            UpdateAnologData(pointModel);
                                            devicemodels.Add(pointModel);
                                        }
                                    }
                                    else
                                    {
                                        if (point.Store == 2)
                                        {
                                            if (point.Name.Contains("开"))
                                            {
                                                retModel.TwoFengjiZzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.TwoFengjiImg = "fengji_zz.png";
                                                }
                                            }
                                            else
                                            {
                                                retModel.TwoFengjiFzControlModel = pointModel;
                                                if (pointModel.BooleanValue)
                                                {
                                                    retModel.TwoFengjiImg = "fengji_fz.png";
                                                }
                                            }
                                        }
                                        else if (point.DataType == 1)
                                        {
                                            UpdateAnologData(pointModel);
                                            devicemodels.Add(pointModel);
                                        }
                                    }
                                }
                                else
                                {
                                    // A writable Store 2 point without "1" or "2" in its name
                                    // becomes the auto/manual control used by grid_auto and
                                    // CheckCurrentState. If several match, the last one wins.
                                    if (pointModel.RwMode == 1 && pointModel.Store == 2)
                                    {
                                        retModel.AutoHandleControl = pointModel;
                                    }
                                    else if (pointModel.RwMode == 0 && pointModel.Store == 1)
                                    {
                                        if (point.Name.Contains("远程"))
                                        {
                                            UpdateDigitalData(pointModel);
                                            // Inserts keep lamps at the front in the order remote,
                                            // fault, stop, whatever order they arrive in. Example:
                                            // stop, then fault, then remote arriving gives [S],
                                            // then [F, S] (fault at index 0), then [R, F, S]
                                            // (remote at index 0). CheckCurrentState depends on
                                            // this order.
                                            devicemodels.Insert(0, pointModel);
                                            remoteCount++;
                                        }
                                        else if (point.Name.Contains("故障"))
                                        {
                                            UpdateDigitalData(pointModel);
                                            devicemodels.Insert(remoteCount, pointModel);
                                            faultCount++;
                                        }
                                        else if (point.Name.Contains("急停"))
                                        {
                                            UpdateDigitalData(pointModel);
                                            devicemodels.Insert(remoteCount + faultCount, pointModel);
                                        }
                                    }
                                }
                            }
                            else if (pointModel.RwMode == 0)
                            {
                                // Points with a Unit are listed only if read-only; writable points
                                // with a Unit are kept in m_dictionary but not shown in the list.
                                devicemodels.Add(pointModel);
                            }
                            // On a duplicate id, TryAdd keeps the first point, so pushes update
                            // only that one.
                            m_dictionary.TryAdd(pointModel.Id, pointModel);
                        }
                        // Slots with no control point reading true at load start with the stopped
                        // icon.
                        string defaultImgPath = "fengji_s.png";
                        if (string.IsNullOrEmpty(retModel.OneFengjiImg))
                        {
                            retModel.OneFengjiImg = defaultImgPath;
                        }
                        if (string.IsNullOrEmpty(retModel.TwoFengjiImg))
                        {
                            retModel.TwoFengjiImg = defaultImgPath;
                        }
                        if (string.IsNullOrEmpty(retModel.ThreeFengjiImg))
                        {
                            retModel.ThreeFengjiImg = defaultImgPath;
                        }
                        if (string.IsNullOrEmpty(retModel.FourFengjiImg))
                        {
                            retModel.FourFengjiImg = defaultImgPath;
                        }
                        // Registers both direction points of each fan under the same slot number
                        // so UpdateFengjiImage can map a pushed id to its icon. Slots 1 to 4
                        // correspond to OneFengji, TwoFengji, OneFengjiWaifan and TwoFengjiWaifan.
                        if (retModel.OneFengjiZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiZzControlModel.Id, 1);
                        }
                        if (retModel.OneFengjiFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiFzControlModel.Id, 1);
                        }
                        if (retModel.TwoFengjiZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiZzControlModel.Id, 2);
                        }
                        if (retModel.TwoFengjiFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiFzControlModel.Id, 2);
                        }
                        if (retModel.OneFengjiWaifanZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanZzControlModel.Id, 3);
                        }
                        if (retModel.OneFengjiWaifanFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanFzControlModel.Id, 3);
                        }
                        if (retModel.TwoFengjiWaifanZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanZzControlModel.Id, 4);
                        }
                        if (retModel.TwoFengjiWaifanFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanFzControlModel.Id, 4);
                        }

                        retModel.NormalModel = devicemodels;
                    }
                }
                // Assigned whenever no exception occurred, which replaces any earlier model and
                // rebinds every control.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                // Any failure, including a failed request or a parse error, shows the network
                // alert and leaves the BindingContext as it was.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 操作外送开或外送关
        /// </summary>
        /// <param name="point"></param>
        /// <param name="bValue"></param>
        /// <returns></returns>
        async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // A user Level above 3 may not write values; the request is refused with a dialog
            // before anything is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // A point already waiting for confirmation accepts no second command until a
                // Digital push or the 25-second timeout clears Switching1.
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                string value = "0";
                if (bValue)
                {
                    value = "1";
                }
                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (result.Status == 0)
                {
                    // The busy state starts only after the server accepted the write, so a failed
                    // write leaves the point free and the count unchanged.
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    var token = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.Id, token);
                    try
                    {
                        // Ends after 25000 ms or earlier when the Digital handler cancels the
                        // token. The empty catch swallows the cancellation exception, so both
                        // endings run the same cleanup.
                        await Task.Delay(25000, token.Token);
                    }
                    catch
                    {
                    }
                    CancellationTokenSource item;
                    m_tokenSources.TryRemove(point.Id, out item);
                    // The flag is cleared on the main thread because Switching1 is bound; the
                    // count is lowered there too, which re-enables back navigation once it reaches
                    // zero.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    // On a non-zero status, the server's message is shown and no busy state is
                    // entered.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // An exception from the request or the wait setup reports a failed change; if it
                // came after the count was raised, no decrement for this call runs.
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }

        /// <summary>
        /// 文本输入框获取焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // The system keyboard is hidden at once, so the entry only opens ShowPopViews with the
            // point's current value. The point is then remembered in m_selectModel.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            var entry = sender as CustomEntry;
            if (entry != null)
            {
                var model = entry.BindingContext as PointDataModel;
                if (model != null)
                {
                    ShowPopViews(true, model.Value);
                    m_selectModel = model;
                }
            }
        }
    }
}
