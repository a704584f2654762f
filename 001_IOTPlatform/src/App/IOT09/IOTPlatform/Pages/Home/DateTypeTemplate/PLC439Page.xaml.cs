/*
 * Drives a page for one PLC device. On first appearance it loads the device's points from the API,
 * sorts them by position and name into status rows and a WenshiDapeng1Model of control points, and
 * binds that model to the view. Live "Analog" and "Digital" MessagingCenter messages are matched
 * to loaded points by id through m_dictionary and update them on the main thread. Tapping a
 * control grid first checks the "远程" (remote), "故障" (fault), "急停" (emergency stop) and auto
 * conditions held in the first NormalModel rows. RequestOpenClose then writes the opposite of the
 * point's current value and keeps the point busy until a Digital push confirms it or 25 seconds
 * pass. While any command is pending, m_switchCount stops the user leaving; leaving calls
 * Unsubscribe and sets m_disposed so later messages are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Home.DataTypeTemplate;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using Iiot.Api;
using Iiot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Common;
using IOTPlatform.Services;
using zaldeVia.Services;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    /// <summary>
    /// APP界面，设备页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLC439Page : ContentPage
    {
        /// <summary>
        /// Group numbers for the four Zz/Fz point pairs: Con_one is the One pair, Con_two the Two
        /// pair, Con_three the OneWaifan pair and Con_four the TwoWaifan pair. PointInitAsync
        /// stores them in m_fengjiStateImg against each control point id, and UpdateFengjiImage
        /// switches on them to choose which group image to change.
        /// </summary>
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;
        /// <summary>
        /// Device id given by the caller; used to load the points and to open the alarm and
        /// basic-info pages.
        /// </summary>
        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Becomes true once the page is left through IbtnBack_Click or the hardware back button.
        /// The push handlers check it under lock(this) and drop messages after that, and
        /// OnBackButtonPressed uses it to detect a repeated back press.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Number of writes that succeeded and are still waiting for confirmation. RequestOpenClose
        /// raises it and lowers it again on the main thread; while it is above zero, both back
        /// paths refuse to leave the page.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// Stays 0 until the first load in OnAppearing finishes, then stays 1 for the page's
        /// lifetime. It is accessed through VolatileRead/VolatileWrite so Switch_Toggled sees the
        /// flag set after the awaited load.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// The point whose entry was focused most recently, stored by CustomEntry_Focused when the
        /// value pop-up opens.
        /// </summary>
        private PointDataModel m_selectModel;
        /// <summary>
        /// One CancellationTokenSource per point id with a write in flight; the Digital handler
        /// cancels it to end RequestOpenClose's 25-second wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Every loaded point keyed by point id, so a push carrying a PointId finds the same model
        /// instance the view is bound to and changes it in place. If two points share an id, TryAdd
        /// keeps the first.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        /// <summary>
        /// Maps a control point id to its group number (Con_one..Con_four). Ids missing from the
        /// map read as 0 in UpdateFengjiImage and are skipped.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();

        public PLC439Page(string name, int id, string url)
        {
            // Must run first, because bgStack, lblTitle and cus_wkview are the named XAML elements
            // it creates.
            InitializeComponent();
            // Black at 0.7 alpha, so the layer that ShowPopViews shows behind the pop-up dims the
            // page beneath it.
            bgStack.BackgroundColor = new Color(0d, 0d, 0d, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            // Loads the caller's url into the custom web view; the Digital handler reloads it
            // after each switch update.
            cus_wkview.WebURL = url;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The load runs only on the first appearance. Returning from AlarmPage,
            // HistoricalDataPage or BasicInfoPage raises OnAppearing again but keeps the existing
            // subscriptions and bound model. PointInitAsync catches its own exceptions, so the
            // flag becomes 1 even after a failed load, and later appearances do not try again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // 添加消息推送的处理
                AddNotify();
                await PointInitAsync(m_deviceId);
                // Switch_Toggled acts on taps only after this write.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // 模拟量
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Pushes for points this device did not load are ignored.
                                if (m_dictionary.TryGetValue(model.PointId, out var value))
                                {
                                    value.Value = model.Value;
                                    value.UpdateTime = model.Time;
                                    // UpdateAnologData restyles only the narrow kind of point it
                                    // tests for; every other analog point just takes the new value
                                    // and time.
                                    UpdateAnologData(value);
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception during the update is shown to the user as a weak
                                // or broken network message.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

            // 开关量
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
                                if (m_dictionary.TryGetValue(model.PointId, out var value))
                                {
                                    value.Value = model.Value;
                                    value.UpdateTime = model.Time;
                                    // Clears the busy flag at once, so a new command can be sent
                                    // before RequestOpenClose finishes its own cleanup on the main
                                    // thread.
                                    value.Switching1 = false;
                                    // RwMode 0 points are status rows styled by name. Every other
                                    // point is treated as a control point, whose state changes a
                                    // group image on the bound WenshiDapeng1Model instead.
                                    if (value.RwMode == 0)
                                    {
                                        UpdateDigitalData(value);
                                    }
                                    else
                                    {
                                        // 风机状态图片
                                        UpdateFengjiImage(value);
                                    }
                                    cus_wkview.Reload();
                                    // 操作成功，取消任务
                                    if (m_tokenSources.TryGetValue(model.PointId, out var token))
                                    {
                                        token.Cancel();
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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Shares lock(this) with the push handlers and OnBackButtonPressed, so leaving the
            // page and a late update cannot interleave.
            lock (this)
            {
                // A write is still waiting for confirmation, so the user is told a task is running
                // and the page stays open.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                // Because of this guard, a second tap does nothing and PopAsync is not called
                // twice for the same page.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Decides whether the phone may send commands, using the first three NormalModel rows. It
        /// returns false when BindingContext is not a WenshiDapeng1Model or NormalModel is empty.
        /// It also returns false when row 0 is a "远程" point reading false, row 1 is a "故障" point
        /// above 0, row 2 is a "急停" point reading false, or bcheckHandleAuto is set and
        /// AutoHandleControl reads true. A row whose name lacks its keyword is not checked.
        /// Example: remote true, fault "0", emergency stop true, auto false gives true.
        /// </summary>
        private bool CheckCurrentState(bool bcheckHandleAuto)
        {
            bool bret = false;
            if (BindingContext is WenshiDapeng1Model model)
            {
                var temp = model.NormalModel;
                // PointInitAsync fills NormalModel in API order, so rows 0 to 2 are the first
                // three points the API returned.
                if (temp.Count > 0)
                {
                    var command = temp[0];
                    // Row 0 reading false means local operation, which locks the phone out.
                    if (command != null && command.Name.Contains("远程"))
                    {
                        if (!command.BooleanValue)
                        {
                            // 当前是本地操作
                            return bret;
                        }
                    }
                    if (temp.Count > 1)
                    {
                        var command2 = temp[1];
                        // Row 1 is checked only if its name holds "故障". Convert.ToInt32 turns its
                        // text value into a number, so "0" passes and "1" or "2" blocks.
                        if (command2 != null && command2.Name.Contains("故障"))
                        {
                            // 进行故障检测，看是否有故障
                            if (Convert.ToInt32(command2.Value) > 0)
                            {
                                return bret;
                            }
                        }
                    }
                    if (temp.Count > 2)
                    {
                        var command3 = temp[2];
                        if (command3 != null && command3.Name.Contains("急停"))
                        {
                            // 进行急停检测
                            if (!command3.BooleanValue)
                            {
                                return bret;
                            }
                        }
                    }
                    // 全自动状态不能操作，是可选的
                    if (bcheckHandleAuto)
                    {
                        // Switch_Toggled passes false for the manual/auto grid itself, so auto
                        // mode can still be changed from the phone while it blocks every Zz and Fz
                        // command.
                        if (model.AutoHandleControl != null)
                        {
                            if (model.AutoHandleControl.BooleanValue)
                            {
                                return bret;
                            }
                        }
                    }
                    bret = true;
                }
            }
            return bret;
        }

        /// <summary>
        /// 根据采集器采集的总线状态，更新点位状态
        /// </summary>
        /// <param name="point"></param>
        private void UpdateDigitalData(PointDataModel point)
        {
            // Styles a status point by a keyword in its name. The first branch whose keyword
            // matches wins; a point matching no keyword keeps its colour, lamp text and image. A
            // null point is ignored.
            if (point != null)
            {
                // 远程本地开关量
                if (point.Name.Contains("远程"))
                {
                    // BooleanValue true shows green "远程" (remote); false shows grey "本地" (local).
                    if (point.BooleanValue)
                    {
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "远程";
                    }
                    else
                    {
                        point.ValueColor = ComConstants.Text_color_huise;
                        point.BooleanLamp = "本地";
                    }
                }
                else if (point.Name.Contains("故障"))
                {
                    // 故障状态
                    if (Convert.ToInt32(point.Value) > 0)
                    {
                        // A value above 0 marks a fault and, unlike the other branches, also sets
                        // an image; 0 or below restores the normal image.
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
                    // For this point, true is shown as green "正常" (normal) and false as red "急停".
                    // This matches CheckCurrentState, which blocks commands when this point reads
                    // false.
                    if (point.BooleanValue)
                    {
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                    else
                    {
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "急停";
                    }
                }
                else if (point.Name.Contains("手自动"))
                {
                    // BooleanValue true is shown as red "自动" (auto), false as green "手动" (manual).
                    if (point.BooleanValue)
                    {
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "自动";
                    }
                    else
                    {
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "手动";
                    }
                }
            }
        }

        /// <summary>
        /// 更新模拟量的信息
        /// </summary>
        /// <param name="point"></param>
        public void UpdateAnologData(PointDataModel point)
        {
            if (point != null)
            {
                // Only points with an empty Unit, RwMode 0, Store 1 and DataType 1 are styled
                // here; every other point is left untouched.
                if (string.IsNullOrEmpty(point.Unit) && point.RwMode == 0 && point.Store == 1 && point.DataType == 1 && string.IsNullOrEmpty(point.Unit))
                {
                    // 开关量只读
                    if (BitUtils.IsVoildInt(point.Value))
                    {
                        // Runs only for values that BitUtils.IsVoildInt accepts. 0 shows grey "停",
                        // 1 green "开到位" and 2 red "关到位"; any other integer keeps the previous
                        // look. Example: a push of "2" on such a point turns it red with
                        // bz_stop_handle.png.
                        int iValue = Convert.ToInt32(point.Value);
                        switch (iValue)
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

        /// <summary>
        /// 更新风机图片地址
        /// </summary>
        /// <param name="model"></param>
        private void UpdateFengjiImage(PointDataModel model)
        {
            // TryGetValue leaves index at 0 when the id has no group, so such points fall through
            // with no change.
            m_fengjiStateImg.TryGetValue(model.Id, out int index);
            if (index > 0)
            {
                // The group images are properties of the bound WenshiDapeng1Model that
                // PointInitAsync assigns.
                var source = BindingContext as WenshiDapeng1Model;
                switch (index)
                {
                    case 1:
                        {
                            // Each case updates one group's image. A point reading true shows
                            // fengji_zz.png if it is the group's Zz point and fengji_fz.png
                            // otherwise; a point reading false shows fengji_s.png. Nothing changes
                            // when the group has no Zz point. Example: group 2's Fz point pushes
                            // true, so TwoFengjiImg becomes fengji_fz.png; a later false push sets
                            // fengji_s.png.
                            var zzmodel = source.OneFengjiZzControlModel;
                            var fzmodel = source.OneFengjiFzControlModel;
                            if (zzmodel != null)
                            { 
                                if (model.BooleanValue)
                                {
                                    if(zzmodel.Id == model.Id)
                                        source.OneFengjiImg = "fengji_zz.png";
                                    else
                                        source.OneFengjiImg = "fengji_fz.png";
                                }
                                else
                                {
                                    source.OneFengjiImg = "fengji_s.png";
                                }
                            }
                        }
                        break;
                    case 2:
                        {
                            var zzmodel = source.TwoFengjiZzControlModel;
                            var fzmodel = source.TwoFengjiFzControlModel;
                            if (zzmodel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (zzmodel.Id == model.Id)
                                        source.TwoFengjiImg = "fengji_zz.png";
                                    else
                                        source.TwoFengjiImg = "fengji_fz.png";
                                }
                                else
                                {
                                    source.TwoFengjiImg = "fengji_s.png";
                                }
                            }
                        }
                        break;
                    case 3:
                        {
                            // Group 3 applies the same rule to ThreeFengjiImg for the
                            // OneFengjiWaifan points.
                            var zzmodel = source.OneFengjiWaifanZzControlModel;
                            var fzmodel = source.OneFengjiWaifanZzControlModel;
                            if (zzmodel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (zzmodel.Id == model.Id)
                                        source.ThreeFengjiImg = "fengji_zz.png";
                                    else
                                        source.ThreeFengjiImg = "fengji_fz.png";
                                }
                                else
                                {
                                    source.ThreeFengjiImg = "fengji_s.png";
                                }
                            }
                        }
                        break;
                    case 4:
                        {
                            // Group 4 applies the same rule to FourFengjiImg for the
                            // TwoFengjiWaifan points.
                            var zzmodel = source.TwoFengjiWaifanZzControlModel;
                            var fzmodel = source.TwoFengjiWaifanFzControlModel;
                            if (zzmodel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (zzmodel.Id == model.Id)
                                        source.FourFengjiImg = "fengji_zz.png";
                                    else
                                        source.FourFengjiImg = "fengji_fz.png";
                                }
                                else
                                {
                                    source.FourFengjiImg = "fengji_s.png";
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press and keeps the page open. That happens
        /// while a write awaits confirmation and on every press after the first, so only the first
        /// allowed press reaches base.OnBackButtonPressed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                // The first allowed press calls Unsubscribe and sets m_disposed before navigating.
                // Push handlers already queued for the main thread then find the page closed and
                // do nothing.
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

        private void Alarms_Tapped(object sender, EventArgs e)
        {
            // Opens this device's alarm list on top of this page. Coming back raises OnAppearing,
            // which does not reload because m_dataLoad is already 1.
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }
        private void text_Click(object sender, EventArgs e)
        {
            // The tapped row's Grid has the PointDataModel as its binding context, which supplies
            // the id, name and unit for the history page.
            if (sender is Grid g1)
            {
                if (g1.BindingContext is PointDataModel model)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Handles taps on the control grids. It picks the target point from which named grid was
        /// tapped and checks that the system state allows phone control. It refuses one direction
        /// while the opposite point of the same pair reads on. Otherwise it sends the opposite of
        /// the point's current value.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Taps before the first load finishes are ignored, because the control models are not
            // bound yet.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            if (sender is Grid g1)
            {
                if (g1.BindingContext is WenshiDapeng1Model model)
                {
                    PointDataModel point = null;
                    // The manual/auto grid skips the auto-mode test, so it can itself be switched
                    // while auto is on.
                    if (g1 == grid_auto)
                    {
                        if (CheckCurrentState(false))
                        {
                            point = model.AutoHandleControl;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                    }
                    else
                    {
                        // 检测本地远程开关、设备故障开关、急停开关、全自动状态
                        if (CheckCurrentState(true))
                        {
                            // 根据控件判断选择对应开关操作
                            if (g1 == sw_zz_1 || g1 == sw_fz_1)
                            {
                                var model1 = model.OneFengjiZzControlModel;
                                var model2 = model.OneFengjiFzControlModel;
                                if (g1 == sw_zz_1)
                                {
                                    // Zz and Fz of one pair are interlocked: a Zz command is
                                    // refused while the pair's Fz point reads true, and the user
                                    // is asked to stop first. The same rule applies in the other
                                    // direction and to all four pairs.
                                    if (model2?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model1;
                                }
                                else
                                {
                                    if (model1?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model2;
                                }
                            }
                            else if (g1 == sw_zz_2 || g1 == sw_fz_2)
                            {
                                var model1 = model.TwoFengjiZzControlModel;
                                var model2 = model.TwoFengjiFzControlModel;
                                if (g1 == sw_zz_2)
                                {
                                    if (model2?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model1;
                                }
                                else
                                {
                                    if (model1?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model2;
                                }
                            }
                            else if (g1 == sw_zz_3 || g1 == sw_fz_3)
                            {
                                var model1 = model.OneFengjiWaifanZzControlModel;
                                var model2 = model.OneFengjiWaifanFzControlModel;
                                if (g1 == sw_zz_3)
                                {
                                    if (model2?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model1;
                                }
                                else
                                {
                                    if (model1?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model2;
                                }
                            }
                            else if (g1 == sw_zz_4 || g1 == sw_fz_4)
                            {
                                var model1 = model.TwoFengjiWaifanZzControlModel;
                                var model2 = model.TwoFengjiWaifanFzControlModel;
                                if (g1 == sw_zz_4)
                                {
                                    if (model2?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model1;
                                }
                                else
                                {
                                    if (model1?.BooleanValue == true)
                                    {
                                        DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                        return;
                                    }
                                    point = model2;
                                }
                            }
                            
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                    }
                    // point stays null when the tapped grid matches none of the named grids or the
                    // pair member was not found at load; nothing is sent then. Example: a point
                    // reading true is sent false ("0"), and one reading false is sent true ("1").
                    if (point != null)
                    {
                        if(point.BooleanValue)
                            await RequestOpenClose(point, false);
                        else
                            await RequestOpenClose(point, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts points by their position in the API result. Positions 0 to 2 and 19 to 20 become
        /// styled status rows, and 3 to 6 become rows with fixed images. Points at any other
        /// position become control points when RwMode is 1 and Store is 2. Every point goes into
        /// m_dictionary, and the model is bound as BindingContext.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            WenshiDapeng1Model retModel = new WenshiDapeng1Model();
            try
            {
                // Clears earlier entries, although OnAppearing calls this only once per page
                // instance.
                m_dictionary.Clear();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // A status other than 0 skips all parsing, but the empty model is still bound
                // below.
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {
                        // allDatas becomes NormalModel. Its order matters, because
                        // CheckCurrentState reads its first three entries, which are the points at
                        // positions 0, 1 and 2.
                        List<PointDataModel> allDatas = new List<PointDataModel>();
                        int index = 0;
                        foreach (var point in points)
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
                            // If UpdateTime cannot be converted, the exception ends the load in
                            // the catch block, and no model is bound.
                            pointModel.UpdateTime = Convert.ToDateTime(point.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");
                            // Classification depends only on the order in which the API returns
                            // points, not on their ids; a different order changes which points
                            // become status rows.
                            switch (index)
                            {
                                case 0:
                                    UpdateDigitalData(pointModel);
                                    allDatas.Add(pointModel);
                                    break;
                                case 1:
                                    UpdateDigitalData(pointModel);
                                    allDatas.Add(pointModel);
                                    break;
                                case 2:
                                    UpdateDigitalData(pointModel);
                                    allDatas.Add(pointModel);
                                    break;
                                case 3:
                                    // 电压
                                    pointModel.Image = "plc_main_volt.png";
                                    allDatas.Add(pointModel);
                                    break;
                                case 4:
                                    // 频率
                                    pointModel.Image = "plc_pinlv.png";
                                    allDatas.Add(pointModel);
                                    break;
                                case 5:
                                    // 功率
                                    pointModel.Image = "plc_gonglv.png";
                                    allDatas.Add(pointModel);
                                    break;
                                case 6:
                                    // 电量
                                    pointModel.Image = "plt_elect.png";
                                    allDatas.Add(pointModel);
                                    break;
                                case 19:
                                    UpdateDigitalData(pointModel);
                                    allDatas.Add(pointModel);
                                    break;
                                case 20:
                                    UpdateDigitalData(pointModel);
                                    allDatas.Add(pointModel);
                                    break;
                                default:
                                    // 风机控制(1号/2号、外翻，开为正转、关为反转)与手自动
                                    if (point.RwMode == 1 && point.Store == 2)
                                    {
                                        // The name tests run in order: "1" before "2", then "外",
                                        // then "开". So a name holding both digits joins group one,
                                        // and a name without "开" becomes the Fz point. A point
                                        // passing the RwMode/Store test with neither digit becomes
                                        // AutoHandleControl, and a later match for a filled slot
                                        // replaces it. Example: a name holding "2", "外" and "开"
                                        // sets TwoFengjiWaifanZzControlModel.
                                        if (point.Name.Contains("1"))
                                        {
                                            if (point.Name.Contains("外"))
                                            {
                                                if (point.Name.Contains("开"))
                                                    retModel.OneFengjiWaifanZzControlModel = pointModel;
                                                else
                                                    retModel.OneFengjiWaifanFzControlModel = pointModel;
                                            }
                                            else if (point.Name.Contains("开"))
                                                retModel.OneFengjiZzControlModel = pointModel;
                                            else
                                                retModel.OneFengjiFzControlModel = pointModel;
                                        }
                                        else if (point.Name.Contains("2"))
                                        {
                                            if (point.Name.Contains("外"))
                                            {
                                                if (point.Name.Contains("开"))
                                                    retModel.TwoFengjiWaifanZzControlModel = pointModel;
                                                else
                                                    retModel.TwoFengjiWaifanFzControlModel = pointModel;
                                            }
                                            else if (point.Name.Contains("开"))
                                                retModel.TwoFengjiZzControlModel = pointModel;
                                            else
                                                retModel.TwoFengjiFzControlModel = pointModel;
                                        }
                                        else
                                        {
                                            retModel.AutoHandleControl = pointModel;
                                        }
                                    }
                                    break;
                            }
                            ++index;
                            // Every point is added here, including those that are neither rows nor
                            // controls, so pushes can still find it.
                            m_dictionary.TryAdd(pointModel.Id, pointModel);
                        }

                        // Each group image starts as the stop image unless the new model already
                        // holds one. UpdateFengjiImage changes it only when a push arrives, so the
                        // first image does not reflect the loaded values.
                        var imgState = "fengji_s.png";
                        if (string.IsNullOrEmpty(retModel.OneFengjiImg))
                        {
                            retModel.OneFengjiImg = imgState;
                        }
                        if (string.IsNullOrEmpty(retModel.TwoFengjiImg))
                        {
                            retModel.TwoFengjiImg = imgState;
                        }
                        if (string.IsNullOrEmpty(retModel.ThreeFengjiImg))
                        {
                            retModel.ThreeFengjiImg = imgState;
                        }
                        if (string.IsNullOrEmpty(retModel.FourFengjiImg))
                        {
                            retModel.FourFengjiImg = imgState;
                        }
                        
                        // Registers each control point found under its group number;
                        // UpdateFengjiImage needs this map to know which image a pushed point
                        // affects.
                        if(retModel.OneFengjiZzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiZzControlModel.Id, Con_one);
                        if(retModel.OneFengjiFzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiFzControlModel.Id, Con_one);
                        if(retModel.TwoFengjiZzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiZzControlModel.Id, Con_two);
                        if(retModel.TwoFengjiFzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiFzControlModel.Id, Con_two);
                        if(retModel.OneFengjiWaifanZzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanZzControlModel.Id, Con_three);
                        if(retModel.OneFengjiWaifanFzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanFzControlModel.Id, Con_three);
                        if(retModel.TwoFengjiWaifanZzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanZzControlModel.Id, Con_four);
                        if(retModel.TwoFengjiWaifanFzControlModel != null)
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanFzControlModel.Id, Con_four);
                        
                        retModel.NormalModel = allDatas;
                    }
                }
                // Assigned only after all properties are filled, so bindings see the complete
                // model. An exception anywhere above skips this line and leaves the earlier
                // context in place.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 打开或关闭设备
        /// </summary>
        /// <param name="point"></param>
        /// <param name="bValue"></param>
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // Users whose Level is above 3 get a refusal dialog, and no command is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Switching1 marks a command awaiting confirmation. A second command for the same
                // point is refused until a Digital push or the timeout clears it.
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                string val = "0";
                if (bValue)
                {
                    val = "1";
                }
                // The new value is written as text: "1" for true, "0" for false.
                var result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, val);
                if (result.Status == 0) // 成功
                {
                    // Only a successful write starts the waiting phase. The point is marked busy,
                    // m_switchCount rises to keep the page open, and the token source is
                    // registered so the Digital handler can cancel the wait.
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource treeTokenSource = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.Id, treeTokenSource);
                    try
                    {
                        // Waits 25000 ms unless a Digital push cancels the token first. The
                        // cancellation exception is swallowed, because cancelling is the normal
                        // early exit.
                        await Task.Delay(25000, treeTokenSource.Token);
                    }
                    catch { }

                    // Cleanup runs whether the wait timed out or was cancelled. Switching1 and the
                    // counter are reset on the main thread, where the push handlers and back
                    // handlers also run.
                    m_tokenSources.TryRemove(point.Id, out CancellationTokenSource value);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    // A nonzero status shows the server's message and leaves the point and the
                    // counter unchanged.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception is shown as a failed change.
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
                return;
            }
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // Hides the soft keyboard so the value is entered in the pop-up rather than in the
            // focused entry.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            CustomEntry entry = sender as CustomEntry;
            if (entry != null)
            {
                var grid = entry.BindingContext as PointDataModel;
                if (grid != null)
                {
                    // The pop-up's placeholder shows the point's current value, and the point is
                    // kept in m_selectModel.
                    ShowPopViews(true, grid.Value);
                    m_selectModel = grid;
                }
            }
        }

        /// <summary>
        /// Shows or hides the dim background, group view and pop-up together; hiding leaves
        /// Entry_Number's placeholder as it was.
        /// </summary>
        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }
    }
}
