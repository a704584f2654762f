/*
 * Shows one device's points. On first appearance it loads the device's point list from ApiClient,
 * sorts each point by its position into either a display list or a named control slot of a
 * ChuShuiGuanModel, and sets that model as the BindingContext. Pushed "Analog" and "Digital"
 * messages then update those same PointDataModel objects in place, found through m_dictionary by
 * point id. Toggling a control grid first checks the first three status points, then writes 0 or 1
 * to the chosen point and holds that point as switching until a Digital push for it arrives or 25
 * seconds pass. While any switch is pending, leaving the page is refused; tapping an entry opens a
 * popup that writes a numeric value to the selected point.
 */
using Iiot.Api;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChuShuiGuanPage : ContentPage
    {
        /// <summary>
        /// Positions in the point list returned for the device, used by PointInitAsync to decide
        /// where each point goes.
        /// </summary>
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;
        /// <summary>
        /// Device id passed to the API calls and to the alarm and info pages.
        /// </summary>
        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Set once, when the page is left; push handlers queued after that see it and do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of switch requests still waiting for confirmation. It is incremented after a
        /// successful write and decremented on the main thread when the wait ends; while it is
        /// above zero, both back paths refuse to leave.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// 0 until the first PointInitAsync has finished, then 1. It is read and written with
        /// VolatileRead/VolatileWrite, and Switch_Toggled ignores toggles while it is still 0.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// One CancellationTokenSource per point id while its switch waits; a Digital push for that
        /// id cancels it to end the wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Point id mapped to the exact model object bound in the UI. Push handlers change these
        /// objects in place, so bound views update without rebinding.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// Point whose entry was focused last; Button_Clicked writes the typed value to it. It
        /// stays null until an entry has been focused.
        /// </summary>
        private PointDataModel m_selectModel;

        /// <summary>
        /// name becomes the title and is passed on to AlarmPage, id is used for all API calls, and
        /// url is loaded into the web view.
        /// </summary>
        public ChuShuiGuanPage(string name, int id, string url)
        {
            InitializeComponent();
            // Black at 0.7 alpha, used as the dimmed backdrop behind the input popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;

            cus_wkview.WebURL = url;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs again when returning from the alarm, history or info pages pushed
            // from here; the flag keeps points from being reloaded and subscriptions from being
            // added twice. It is set only after loading finishes, so toggles stay ignored until
            // the model is bound.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            // Analog pushes only copy value and time into the matching point; ids not in
            // m_dictionary are ignored.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // The point objects are bound to the UI, so they are changed on the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Shares the lock with both back handlers, so a push cannot be applied once
                    // m_disposed has been set.
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }

                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out var point))
                            {
                                point.Value = model.Value;
                                point.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }

                    }
                });
            });

            // Digital pushes also end a pending switch for the point: they clear Switching1,
            // refresh the lamp for RwMode 0 points, reload the web view and cancel the wait in
            // RequestOpenClose.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (m_disposed)
                        {
                            return;
                        }

                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out var point))
                            {
                                point.Value = model.Value;
                                point.UpdateTime = model.Time;
                                point.Switching1 = false;

                                // Only RwMode 0 points get their image, colour and lamp text
                                // recomputed; the control points get just the new value.
                                if (point.RwMode == 0)
                                {
                                    UpdateDigitalData(point);
                                }

                                cus_wkview.Reload();

                                // Cancelling makes Task.Delay in RequestOpenClose throw, which is
                                // caught there, so the switch completes as soon as the device
                                // reports back instead of after 25 s.
                                if (m_tokenSources.TryGetValue(model.PointId, out var source))
                                {
                                    source.Cancel();
                                }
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
        /// Refuses to leave while a switch is pending. The m_disposed check makes a second tap do
        /// nothing, so the page is popped and unsubscribed at most once.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    return;
                }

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
        /// Returns true only when NormalModel has at least one entry and none of the three checks
        /// fails. Each check applies only if the point at that position has the expected name,
        /// otherwise it is skipped. For example, if entry 0 is named with "远程" and its BooleanValue
        /// is false, the result is false; with an empty NormalModel the result is also false.
        /// </summary>
        private bool CheckCurrentState()
        {
            bool bRet = false;

            if (this.BindingContext is ChuShuiGuanModel model)
            {
                var infoTab = model.NormalModel;
                if (infoTab.Count > 0)
                {
                    var remoteMode = infoTab[0];
                    if (remoteMode != null)
                    {
                        if (remoteMode.Name.Contains("远程"))
                        {
                            if (!remoteMode.BooleanValue)
                            {
                                return bRet;
                            }
                        }
                    }
                    


                    if (infoTab.Count > 1)
                    {
                        var fault = infoTab[1];
                        if (fault != null)
                        {
                            if (fault.Name.Contains("故障"))
                            {
                                // A fault value above zero blocks control; "0" counts as no fault.
                                if (Convert.ToInt32(fault.Value) > 0)
                                {
                                    return bRet;
                                }
                            }
                        }
                    }

                    // Entry 2 blocks control when its name contains "急停" and its BooleanValue is
                    // false, the same sense that UpdateDigitalData shows in red.
                    if (infoTab.Count > 2)
                    {
                        var interlock = infoTab[2];
                        if (interlock != null)
                        {
                            if (interlock.Name.Contains("急停"))
                            {
                                if (!interlock.BooleanValue)
                                {
                                    return bRet;
                                }
                            }
                        }
                    }

                    bRet = true;
                }

            }

            return bRet;
        }

        /// <summary>
        /// Sets Image, ValueColor and BooleanLamp from the name and value. The name checks run in
        /// order, so a name that contains two keywords takes the first matching branch, and a name
        /// with none of them is left unchanged. The senses differ: for "远程" and "急停" a true
        /// BooleanValue is green, while for "故障" any value above zero is red.
        /// </summary>
        private void UpdateDigitalData(PointDataModel point)
        {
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
        /// Returning true consumes the press. It is refused while a switch is pending, and a second
        /// press after the page has been disposed is swallowed; otherwise the base handler
        /// navigates back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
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

        private void Alarms_Tapped(object sender, EventArgs e)
        {
            // Opens the alarm list for this device.
            Navigation.PushAsync(new Device.AlarmPage(m_deviceId, m_deviceName));
        }

        /// <summary>
        /// Each tappable Grid is bound to a single point; tapping it opens that point's history
        /// with its name and unit.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid con)
            {
                if (con.BindingContext is PointDataModel point)
                {
                    Navigation.PushAsync(new Device.HistoricalDataPage(point.Id, point.Name, point.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Device.BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// The control grids inherit the page's ChuShuiGuanModel as BindingContext, so the grid
        /// instance itself decides which control point is meant. Toggles that arrive before loading
        /// has finished are ignored.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }

            if (sender is Grid con)
            {
                if (con.BindingContext is ChuShuiGuanModel model)
                {
                    PointDataModel point = null;
                    if (!CheckCurrentState())
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                        return;
                    }

                    // The sw_zengyabeng and sw_panglufa grids work only in manual mode: when
                    // AutoHandleControl's BooleanValue is true they are refused.
                    if (con == sw_zengyabeng || con == sw_panglufa)
                    {
                        if (model.AutoHandleControl.BooleanValue)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请先操作至手动，再控制");
                            return;
                        }

                        if(con == sw_zengyabeng)
                        {
                            point = model.ZengyaBengControlModel;
                        }
                        else if (con == sw_panglufa)
                        {
                            point = model.PangluFaControlModel;
                        }
                    }
                    else if (con == sw_fangshuifa)
                    {
                        point = model.FangShuiFaControlModel;
                    }
                    else if (con == sw_paiwufa)
                    {
                        point = model.PaiWuFaControlModel;
                    }
                    else if (con == sw_bushuifa)
                    {
                        point = model.BuShuiFaControlModel;
                    }
                    else if (con == grid_auto)
                    {
                        point = model.AutoHandleControl;
                    }

                    // Writes the opposite of the current state: a point that is on is sent "0",
                    // one that is off is sent "1". A grid not matched above leaves point null, and
                    // nothing is sent.
                    if (point != null)
                    {
                        if (point.BooleanValue)
                        {
                            // This await lasts until the whole switch wait ends, but because the
                            // handler is async void, other toggles can still be handled meanwhile.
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

        /// <summary>
        /// Mapping by position in the API list: points 0–2 become status lamps in NormalModel, 3–8
        /// become measurements with icons appended after them, and 9–14 fill the six control slots.
        /// For a list of 15 points, NormalModel gets 9 entries; points past 14 are placed nowhere,
        /// but every point still goes into m_dictionary.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            var retModel = new ChuShuiGuanModel();
            try
            {
                // Cleared first, so pushes for ids from an earlier load no longer match.
                m_dictionary.Clear();
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // On a non-zero status the empty model is still bound.
                if (result.Status == 0)
                {
                    var pointArray = result.Result;
                    if (pointArray != null)
                    {
                        var normalList = new List<PointDataModel>();

                        int index = 0;
                        foreach (var point in pointArray)
                        {
                            // UpdateTime is parsed and reformatted; a value that cannot be
                            // converted throws and lands in the catch below, so BindingContext is
                            // not replaced.
                            var item = new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                Store = point.Store,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = Convert.ToDateTime(point.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                            };

                            // Inserting at 0, 1 and 2 in arrival order is the same as appending,
                            // so NormalModel keeps the API order for its first nine entries.
                            if(index <= Con_two)
                            {
                                switch (index)
                                {
                                    case 0:
                                        UpdateDigitalData(item);
                                        normalList.Insert(0, item);
                                        break;
                                    case Con_one:
                                        UpdateDigitalData(item);
                                        normalList.Insert(Con_one , item);
                                        break;
                                    case Con_two:
                                        UpdateDigitalData(item);
                                        normalList.Insert(Con_two, item);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                switch (index)
                                {
                                    case Con_three:
                                        item.Image = "ronglinag.png";
                                        normalList.Add(item);
                                        break;
                                    case 4:
                                        item.Image = "wendu.png";
                                        normalList.Add(item);
                                        break;
                                    case 5:
                                        item.Image = "plc_main_volt.png";
                                        normalList.Add(item);
                                        break;
                                    case 6:
                                        item.Image = "plc_shunshi.png";
                                        normalList.Add(item);
                                        break;
                                    case 7:
                                        item.Image = "wendu.png";
                                        normalList.Add(item);
                                        break;
                                    case 8:
                                        item.Image = "killlamp_temp.png";
                                        normalList.Add(item);
                                        break;
                                    case 9:
                                        retModel.BuShuiFaControlModel = item;
                                        break;
                                    case 10:
                                        retModel.PaiWuFaControlModel = item;
                                        break;
                                    case 11:
                                        retModel.FangShuiFaControlModel = item;
                                        break;
                                    case 12:
                                        retModel.ZengyaBengControlModel = item;
                                        break;
                                    case 13:
                                        retModel.PangluFaControlModel = item;
                                        break;
                                    case 14:
                                        retModel.AutoHandleControl = item;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            
                            // TryAdd keeps the first point if two share an id.
                            m_dictionary.TryAdd(item.Id, item);
                            index++;
                        }
                        retModel.NormalModel = normalList;
                    }
                }
                BindingContext = retModel;
            }
            catch (Exception)
            {
                // Any failure shows the network alert. OnAppearing still sets m_dataLoad to 1
                // afterwards, so loading is not retried.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Users with Level above 3 are refused. Switching1 stops a second request for the same
        /// point while one is pending, and bValue true is sent as "1".
        /// </summary>
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            if(ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                if (point.Switching1)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                    return;
                }

                string result = "0";
                if (bValue)
                {
                    result = "1";
                }
                // The point is marked switching only when the write returns Status 0; any other
                // status shows response.Msg instead.
                var response = await ApiClient.GetInstance().SetPointValueAsync(point.Id, result);
                if (response.Status == 0)
                {
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    var source = new CancellationTokenSource();
                    // The Digital push handler looks this source up by point id to cancel it.
                    m_tokenSources.TryAdd(point.Id, source);
                    try
                    {
                        // Waits up to 25000 ms. Cancellation throws TaskCanceledException, which
                        // the empty catch swallows, so a timeout and an early confirmation both
                        // continue the same way.
                        await Task.Delay(25000, source.Token);
                    }
                    catch
                    {
                    }
                    // The source is removed before the flags are reset, so a later push for this
                    // id finds nothing to cancel.
                    m_tokenSources.TryRemove(point.Id, out var ret);
                    // Reset on the main thread, like the push handler that also clears Switching1.
                    // When every pending switch has decremented m_switchCount to zero, leaving the
                    // page is allowed again.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改失败");
            }
        }

        /// <summary>
        /// Hiding the keyboard makes the entry act only as a tap target; the value is typed into
        /// the popup instead, with the point's current value shown as placeholder.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<Services.IKeyboardHelper>().HideKeyboard();
            if (sender is Views.CustomEntry con)
            {
                if (con.BindingContext is PointDataModel point)
                {
                    ShowPopViews(true, point.Value);
                    m_selectModel = point;
                }
            }
        }

        /// <summary>
        /// defvalue is used only when showing; hiding ignores it.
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

        /// <summary>
        /// The permission check runs before the sender is examined. Only Entry_Confirm writes a
        /// value; any other button just closes the popup.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if(ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (sender is Button btn)
            {
                if (btn == Entry_Confirm)
                {
                    try
                    {
                        string value = Entry_Number.Text;
                        if (string.IsNullOrEmpty(value))
                        {
                            // Empty input closes the popup and shows a prompt without sending
                            // anything.
                            ShowPopViews(false, "");
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入值");
                            return;
                        }

                        // The value is sent only when BitUtils.IsNumeric accepts it.
                        if (BitUtils.IsNumeric(value))
                        {
                            var response = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, value);
                            if (response.Status == 0)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改成功");
                                // The local value changes only after the server returns Status 0;
                                // a later Analog push may overwrite it.
                                m_selectModel.Value = value;
                            }
                            else
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改失败");
                            }
                        }
                        else
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入有效数字");
                        }


                    }
                    catch (Exception)
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改失败");
                    }

                }
                // Reached after the confirm branch finishes and for every other button, so the
                // popup closes and the keyboard is hidden.
                ShowPopViews(false, "");
                Xamarin.Forms.DependencyService.Get<Services.IKeyboardHelper>().HideKeyboard();
            }
        }

        /// <summary>
        /// Tapping the dimmed backdrop closes the popup without writing anything.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false, "");
        }
    }
}
