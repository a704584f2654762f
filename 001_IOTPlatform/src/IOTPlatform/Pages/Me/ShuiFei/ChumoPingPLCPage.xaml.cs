/*
 * Loads one device's points once, sorts them by their position in the server's list into groups
 * and control points on a ChumoPLCBingModel, and binds the page to that model. "Analog" and
 * "Digital" messages sent through MessagingCenter then keep the points' values current. Toggling
 * one of three control grids writes the opposite 0/1 value and marks the point as switching until
 * a matching Digital message arrives or 25 seconds pass. While such a write is pending, back
 * navigation is refused. A popup entry writes a typed number to the point whose entry was last
 * focused, and m_disposed, checked under lock(this), stops message handling once the page is left.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    /// <summary>
    /// 出墨PLC
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChumoPingPLCPage : ContentPage
    {
        /// <summary>
        /// Device id used for the points query and handed to the alarm and basic-info pages.
        /// </summary>
        int m_deviceId;
        private string m_deviceName;

        /// <summary>
        /// Set when the user leaves the page; the message handlers and back handlers read it inside
        /// lock(this).
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Count of successful writes still in their confirmation wait. RequestOpenClose raises it
        /// and lowers it again on the main thread; while it is above zero, both back paths refuse
        /// to leave.
        /// </summary>
        int m_switchCount;
        /// <summary>
        /// Stays 0 until the first PointInitAsync has finished, then becomes 1. OnAppearing uses it
        /// to avoid reloading, and Switch_Toggled uses it to ignore toggles made before loading is
        /// done.
        /// </summary>
        int m_dataLoad=0;
        /// <summary>
        /// Point whose numeric entry was focused last; Button_Clicked writes the typed value to it.
        /// </summary>
        PointDataModel m_selectModel;

        /// <summary>
        /// One cancellation source per point id whose write is waiting for confirmation; the
        /// Digital handler cancels it to end the wait early.
        /// </summary>
        readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        /// <summary>
        /// Every loaded point keyed by Id, so pushed values can be matched to points. TryAdd keeps
        /// the first point if two share an id.
        /// </summary>
        readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();

        public ChumoPingPLCPage(int id, string name)
        {
            // Named elements such as lblTitle are assigned inside InitializeComponent, so they are
            // set only after this call.
            InitializeComponent();
     
            m_deviceName = name;
            lblTitle.Text = m_deviceName;
           
            m_deviceId = id;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading and subscribing happen on the first appearance only, so returning from a
            // pushed page keeps the existing points and subscriptions.
            if(Thread.VolatileRead(ref m_dataLoad)==0)
            {
                // Subscriptions start before the request; a message arriving before its point is
                // added to m_dictionary finds no match and is dropped.
                AddNotify();
                await PointInitAsync(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            
        }
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Posted to the main thread because the handler changes bound models and may
                // change stack_control.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // Once the page has been left, incoming messages are ignored.
                        if (!m_disposed)
                        {
                            try
                            {
                                //模拟量
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    // Beyond storing the value, an analog update only affects the
                                    // page through the mode check in UpdateHandleOrAuto.
                                    UpdateHandleOrAuto(point);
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
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    // Clears the switching mark and cancels the pending wait for
                                    // this point. The switch count is lowered by RequestOpenClose
                                    // after its delay ends, not here.
                                    point.Switching1 = false;
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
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
            lock (this)
            {
                // A write awaiting confirmation blocks leaving, so the wait and its counter finish
                // on a live page.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    // Unsubscribes before popping; m_disposed then stops any message that is
                    // already queued.
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        void UpdateHandleOrAuto(PointDataModel model)
        {
            // The point is found by name rather than by position. When its BooleanValue is true,
            // stack_control is disabled; when it is false, the controls are enabled again.
            if (model.Name.Equals("运行模式"))
            {
                if (model.BooleanValue)
                {
                    stack_control.IsEnabled = false;
                }
                else
                {
                    stack_control.IsEnabled = true;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                // Returning true consumes the hardware back press, so the page stays.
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
                    // A press after the page is already disposed is swallowed, so the base
                    // handling runs only once.
                    return true;
                }
            }
            // Base handling performs the normal back navigation.
            return base.OnBackButtonPressed();
        }
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        private void text_Click(object sender, EventArgs e)
        {
            // The tapped Grid carries the point as its binding context; its id, name and unit open
            // the history page.
            if (sender is Grid sender_1)
            {
                if (sender_1.BindingContext is PointDataModel model)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }

            }
        }
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Toggles arriving before the first load has finished are ignored.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            // If the page's model has a JiTingModel whose Value is exactly "1", remote control is
            // refused and an alert is shown.
            if (this.BindingContext is ChumoPLCBingModel bingModel)
            {
                var jitingModel = bingModel.JiTingModel;
                if (jitingModel != null)
                {
                    if (jitingModel.Value.Equals("1"))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("系统急停状态，不能远程控制");
                        return;
                    }
                }
            }
            if (sender is Grid sender_1)
            {
                if (sender_1.BindingContext is ChumoPLCBingModel bindingModel)
                {

                    PointDataModel point = null;
                    // The tapped grid decides which busy indicator starts and which control point
                    // is written.
                    if (sender_1 == sw_jiaoban)
                    {
                        //搅拌泵
                        indicator_1.IsRunning = true;
                        point = bindingModel.JiaobanBengControlModel;
                    }
                    else if (sender_1 == sw_xifei)
                    {
                        indicator_2.IsRunning = true;
                        point = bindingModel.XifeiBengControlModel;
                    }
                    else if (sender_1 == sw_lixin)
                    {
                        indicator_3.IsRunning = true;
                        point = bindingModel.LixinBengControlModel;
                    }
                    //开关                   

                    if (point != null)
                    {
                        // The target is the opposite of the current state: a point whose
                        // BooleanValue is true is written "0", and one that is false is written
                        // "1".
                        if (point.BooleanValue)
                        {
                            await RequestOpenClose(point, false);
                        }
                        else
                        {
                            await RequestOpenClose(point, true);
                        }
                    }
                }
            }
        }

        async Task PointInitAsync(int id)
        {
            // The model is assigned to BindingContext even when Status is non-zero or the result
            // is null, so the page then binds an empty model. When an exception is thrown, it is
            // not assigned.
            ChumoPLCBingModel retModel = new ChumoPLCBingModel();
            try
            {
                // Emptied first so ids from an earlier load cannot match incoming messages.
                m_dictionary.Clear();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (result.Status == 0)
                {
                    IotPoint[] points = result.Result;
                    if (points != null)
                    {
                        PointDataModel jizhongzhujishu = null;
                        PointDataModel lixinBengModel = null;
                        PointDataModel jiaobanBengModel = null;
                        PointDataModel xifeiBengModel = null;
                        List<PointDataModel> normalmodels = new List<PointDataModel>();
                        List<PointDataModel> shuifeimodels = new List<PointDataModel>();
                        List<PointDataModel> zhuguanmodels = new List<PointDataModel>();
                        // i is the point's position in the returned array. Every label, image and
                        // group below is chosen by this position, so the server's ordering decides
                        // where each point appears.
                        int i = 0;
                        foreach (var point_item in points)
                        {
                            PointDataModel itemmodel = new PointDataModel
                            {
                                Id = point_item.Id,
                                Name = (point_item.Name),
                                SignalType = point_item.SignalType,
                                DataType = point_item.DataType,
                                RwMode = point_item.RwMode,
                                Value = (point_item.Value),
                                Unit = point_item.Unit,
                                UpdateTime = Convert.ToDateTime(point_item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                            };
                            // Lamp text is set only for points with SignalType 0 and RwMode 0;
                            // every other point keeps BooleanLamp unset.
                            if (point_item.SignalType == 0 && point_item.RwMode == 0)
                            {
                                // The value is parsed as an int and then read as a bool, so any
                                // non-zero value picks the first label. For example, "1" at
                                // position 21 gives "开启" and "0" gives "关闭". A value that is not
                                // an integer throws.
                                switch (i)
                                {
                                    case 14:
                                        //手自动
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "软启动";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "手自动";
                                        }
                                        break;
                                    case 19:
                                    case 20:
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "远程";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "本地";
                                        }
                                        break;
                                    case 21:
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "开启";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "关闭";
                                        }
                                        break;
                                    case 16:
                                    case 25:
                                    case 28:
                                        //故障信号
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "故障";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "启动/运行";
                                        }
                                        break;
                                    case 15:
                                    case 17:
                                    case 18:
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "开启";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "关闭";
                                        }
                                        break;
                                    default:
                                        if (Convert.ToBoolean(Convert.ToInt32(point_item.Value)))
                                        {
                                            itemmodel.BooleanLamp = "开启";
                                        }
                                        else
                                        {
                                            itemmodel.BooleanLamp = "关闭";
                                        }
                                        break;
                                }
                            }

                            // Most positions get a fixed image; positions 13, 16, 25 and 28 get
                            // one chosen by their value.
                            itemmodel.Image = GetPointImage(i, itemmodel.Value);
                            // This switch is independent of the lamp switch. Position 17, for
                            // example, takes its lamp text above and is then added to
                            // shuifeimodels. Positions 13 and 22–24 become single models and join
                            // no list.
                            switch (i)
                            {
                                case 13://急停
                                    jizhongzhujishu = itemmodel;
                                    break;
                                case 22://搅拌泵控制
                                    jiaobanBengModel = itemmodel;
                                    break;
                                case 23:
                                    xifeiBengModel = itemmodel;
                                    break;
                                case 24:
                                    lixinBengModel = itemmodel;
                                    break;
                                case 1:
                                case 8:
                                case 9:
                                    zhuguanmodels.Add(itemmodel);
                                    break;
                                case 2:
                                case 3:
                                case 6:
                                case 10:
                                case 17:
                                case 18:
                                case 19:
                                case 21:
                                case 25:
                                    shuifeimodels.Add(itemmodel);
                                    break;
                                default:
                                    normalmodels.Add(itemmodel);
                                    break;
                            }
                            // Control and stop points are added too, so Digital messages can reach
                            // them.
                            m_dictionary.TryAdd(itemmodel.Id, itemmodel);
                            i++;
                        }
                        retModel.NormalModels = normalmodels;
                        retModel.ShuifeiModels = shuifeimodels;
                        retModel.ZhuguanModels = zhuguanmodels;
                        // Each control model is set only when its position existed. With fewer
                        // than 25 points, some stay null, and Switch_Toggled then does nothing for
                        // that grid.
                        if (lixinBengModel != null)
                        {
                            retModel.LixinBengControlModel = lixinBengModel;
                        }
                        if (jiaobanBengModel != null)
                        {
                            retModel.JiaobanBengControlModel = jiaobanBengModel;
                        }
                        if (xifeiBengModel != null)
                        {
                            retModel.XifeiBengControlModel = xifeiBengModel;
                        }
                        if (jizhongzhujishu != null)
                        {
                            retModel.JiTingModel = jizhongzhujishu;
                            // The stop label is set here from the value read at load time.
                            if (Convert.ToInt32(jizhongzhujishu.Value) == 1)
                            {
                                lbl_jiting.Text = "急停";
                                lbl_jiting.TextColor = Color.Red;
                            }
                            else
                            {
                                lbl_jiting.Text = "正常";
                                lbl_jiting.TextColor = Color.Green;
                            }
                        }
                    }
                }
                this.BindingContext = retModel;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private string GetPointImage(int i, string value)
        {
            // Positions with no case, such as 22–24 or anything above 28, get an empty string.
            string img = "";
            switch (i)
            {
                case 0:
                    img = "bz_now_level.png";
                    break;
                case 1:
                    img = "plc_main_volt.png";
                    break;
                case 2:
                case 3:
                case 6:
                    img = "plc_ec.png";
                    break;
                case 4:
                    img = "bz_close_level.png";
                    break;
                case 5:
                    img = "bz_open_level.png";
                    break;
                case 7:
                case 12:
                    img = "plt_elect.png";
                    break;
                case 8:
                    img = "plc_shunshi.png";
                    break;
                case 9:
                case 10:
                    img = "plc_liuliang.png";
                    break;
                case 11:
                    img = "plc_volt.png";
                    break;
                case 13:
                case 16:
                case 25:
                case 28:
                    // A non-zero value selects the stop image; zero selects the running image.
                    if (Convert.ToBoolean(Convert.ToInt32(value)))
                    {
                        img = "bz_stop_handle.png";
                    }
                    else
                    {
                        img = "bz_auto_open.png";
                    }
                    break;
                case 21:
                    img = "plc_gaopin.png";
                    break;
                case 15:
                case 17:
                case 18:
                case 26:
                    img = "plc_yewei_state.png";
                    break;
                case 14:
                case 19:
                case 20:
                    img = "plc_xitong_model.png";
                    break;
                case 27:
                    img = "plc_lixinbeng_state.png";
                    break;
            }
            return img;
        }

        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // Users whose Level is above 3 get an alert and no write; for example, Level 4 is
            // refused and Level 3 is allowed.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                string value = "0";
                if (bValue)
                {
                    value = "1";
                }
                Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (result.Status == 0)
                {
                    // All three indicators are cleared together, whichever one was started.
                    indicator_1.IsRunning = false;
                    indicator_2.IsRunning = false;
                    indicator_3.IsRunning = false;
                    // Marking the point as switching and raising the count together blocks leaving
                    // the page until the wait below ends.
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    var cts = new CancellationTokenSource();
                    // Registered so the Digital handler can find this wait by point id and cancel
                    // it.
                    m_tokenSources.TryAdd(point.Id, cts);
                    try
                    {
                        // Ends after 25000 ms, or early when cancelled. Cancellation throws
                        // TaskCanceledException, which is swallowed so cleanup always runs.
                        await Task.Delay(25000, cts.Token);
                    }
                    catch
                    {
                        // ignored
                    }
                    // The entry is removed before the flag is cleared, so a later message finds
                    // nothing to cancel.
                    m_tokenSources.TryRemove(point.Id, out _);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        point.Switching1 = false;
                        // The decrement runs on the main thread, where the back handlers read the
                        // count.
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    indicator_1.IsRunning = false;
                    indicator_2.IsRunning = false;
                    indicator_3.IsRunning = false;
                    // The server's own message is shown when the write is rejected.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                indicator_1.IsRunning = false;
                indicator_2.IsRunning = false;
                indicator_3.IsRunning = false;
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Buttons other than Entry_Confirm skip the write and only close the popup.
            var btn = (Button)sender;
            if (btn == Entry_Confirm)
            {
                try
                {
                    string input = Entry_Number.Text;
                    // Empty input closes the popup and asks for a value without sending anything.
                    if (string.IsNullOrEmpty(input))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    // Only input accepted by BitUtils.IsVoildInt is sent, as the raw text.
                    if (BitUtils.IsVoildInt(input))
                    {
                        //发送控制数据
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, input);
                        if (result.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            // The local value is updated only when the server reports Status 0.
                            m_selectModel.Value = input;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改失败");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            // Reached on every path except the permission and empty-input returns, which exit
            // earlier.
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // The keyboard is hidden so that typing happens in the popup instead of the focused
            // entry. The point's current value is then shown there as the placeholder.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is Views.CustomEntry sender_1)
            {
                if (sender_1.BindingContext is PointDataModel model)
                {
                    ShowPopViews(true, model.Value);
                    // Remembers the point so the confirm button knows which point id to write.
                    m_selectModel = model;
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }

        /// <summary>
        /// The background, group and popup views are always shown or hidden together. The
        /// placeholder is updated only when showing, so hiding keeps the last value.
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
