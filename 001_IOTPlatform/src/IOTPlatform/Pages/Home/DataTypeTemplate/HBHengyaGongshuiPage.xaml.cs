/*
 * Shows one device's points and lets the user control it. PointInitAsync loads the points by
 * device id, sorts them into a HengyaGongshuiModel by their position in the reply, and sets that
 * model as BindingContext. It also indexes every point by id in m_dictionary, so the "Analog" and
 * "Digital" MessagingCenter handlers can update the bound models in place. Toggling grid_auto
 * writes 1 or 0 to the control point once CheckCurrentState allows it. The page then keeps that
 * write pending, and blocks leaving, until a Digital push for the point arrives or 25 seconds
 * pass. A popup entry writes a typed number to the last focused point, and m_dataLoad keeps
 * toggles ignored until the first load has finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public partial class HBHengyaGongshuiPage : ContentPage
    {
        /// <summary>
        /// The name becomes the title and is passed to the alarm page, the id selects which points
        /// to load, and the url goes to the web view that is reloaded on each matching Digital
        /// push.
        /// </summary>
        public HBHengyaGongshuiPage(string name, int id,string url)
        {
            InitializeComponent();
            // Semi-transparent black (alpha 0.7) overlay that dims the page behind the value
            // popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            cus_wkview.WebURL = url; 
        }

        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;

        /// <summary>
        /// Keyed by point id, holds the cancellation source of a write's pending wait in
        /// RequestOpenClose, so a Digital push for that point can end the wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        /// <summary>
        /// Point id to bound model; filled by PointInitAsync and read by both push handlers to find
        /// the model to update.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();

        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Set when the page is left; push handlers check it under lock(this) and drop updates
        /// after that, and a second back press is swallowed because of it.
        /// </summary>
        private Boolean m_disposed;
        /// <summary>
        /// Count of writes still awaiting confirmation or timeout; while above zero, both back
        /// paths refuse to leave.
        /// </summary>
        private int m_switchCount = 0;
        /// <summary>
        /// 0 until the first PointInitAsync has completed, then 1; read and written with volatile
        /// access.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// The point whose entry was focused last; Button_Clicked writes to this point.
        /// </summary>
        PointDataModel m_selectModel = null;
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only on the first appearance, so coming back from the alarm, history or info
            // pages does not reload the points.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Handlers are registered before loading; pushes that arrive before m_dictionary
                // is filled find no point and are ignored.
                AddNotify();
                await PointInitAsync(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Point properties are bound to the UI, so the update is moved to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Ids that this page did not load are ignored.
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception ex)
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
                                    // Clears the pending flag set by RequestOpenClose, so the
                                    // point can be toggled again at once.
                                    point.Switching1 = false;
                                    // Only points with RwMode 0 get their icon, colour and lamp
                                    // text recomputed; other points keep what they had.
                                    if (point.RwMode == 0)
                                    {
                                        UpdateDigitalData(point);
                                    }
                                    cus_wkview.Reload();
                                    // Cancelling wakes the Task.Delay in RequestOpenClose, which
                                    // then removes this source and decrements m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource token_source))
                                    {
                                        token_source.Cancel();
                                    }
                                }
                            }
                            catch (Exception ex)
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
                // A write is still pending, so the page stays open.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    // From here on the push handlers skip any message for this page.
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// Returns true only if NormalModel has at least one entry and none of its first three
        /// entries blocks control. Entry 0, if named with 远程, must be true. Entry 1, if named with
        /// 故障, must have an integer value of 0 or less. Entry 2, if named with 急停, must be true. An
        /// entry whose name lacks the expected word is not checked. Example: [远程 true, 故障 "2"]
        /// returns false at the second check.
        /// </summary>
        private bool CheckCurrentState()
        {
            bool bFlag = false;
            HengyaGongshuiModel model = BindingContext as HengyaGongshuiModel;
            if (model != null)
            {
                List<PointDataModel> pointDataList = model.NormalModel;
                if (pointDataList.Count > 0)
                {
                    PointDataModel point = pointDataList[0];
                    if (point != null)
                    {
                        if (point.Name.Contains("远程"))
                        {
                            if (point.BooleanValue == false)
                            {
                                // bFlag is still false here, so this returns false.
                                return bFlag;
                            }
                        }
                    }
                    if (pointDataList.Count > 1)
                    {
                        PointDataModel point1 = pointDataList[1];
                        if (point1 != null)
                        {
                            if (point1.Name.Contains("故障"))
                            {
                                if (Convert.ToInt32(point1.Value) > 0)
                                {
                                    return bFlag;
                                }
                            }
                        }
                    }
                    if (pointDataList.Count > 2)
                    {
                        PointDataModel point2 = pointDataList[2];
                        if (point2 != null)
                        {
                            if (point2.Name.Contains("急停"))
                            {
                                if (point2.BooleanValue == false)
                                {
                                    return bFlag;
                                }
                            }
                        }
                    }
                    bFlag = true;
                }
            }
            return bFlag;
        }
        /// <summary>
        /// Sets the icon, colour and lamp text from the point's name and value. The name checks run
        /// in order, so a name holding both 远程 and 故障 is styled as the remote flag. The fault point
        /// is judged by its integer value above 0, and the others by BooleanValue. The emergency
        /// stop is inverted: true means normal. Any other name gets the generic on/off styling.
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
                else if(point.Name.Contains("故障"))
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
                    if (point.BooleanValue == true)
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
                else
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "开";
                    }
                    else
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "关";
                    }
                }
            }
        }
        /// <summary>
        /// Returning true keeps the page. The first allowed press sets m_disposed and lets the base
        /// class pop the page, and any later press is swallowed.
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
            // Opens the alarm list for the same device id and name this page was built with.
            Navigation.PushAsync(new Device.AlarmPage(m_deviceId, m_deviceName));
        }
        /// <summary>
        /// Each row Grid is bound to one PointDataModel; tapping it opens that point's history with
        /// its id, name and unit.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                if (grid.BindingContext is PointDataModel point)
                {
                    Navigation.PushAsync(new Device.HistoricalDataPage(point.Id, point.Name, point.Unit)); 
                }
            }
        }
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            // Opens the device's basic info page by the same device id.
            Navigation.PushAsync(new Device.BasicInfoPage(m_deviceId));
        }
        /// <summary>
        /// Ignores toggles until the first load is done. Only grid_auto is handled: it is gated by
        /// CheckCurrentState and targets WaterHandleControl. The value written is the opposite of
        /// the point's current BooleanValue.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            if (sender is Grid grid)
            {
                // The grid's BindingContext is the page's HengyaGongshuiModel, taken from the
                // page.
                HengyaGongshuiModel model = grid.BindingContext as HengyaGongshuiModel;
                if (model != null)
                {
                    PointDataModel point = null;
                    if (grid == grid_auto)
                    {
                        if (!CheckCurrentState())
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        point = model.WaterHandleControl;
                    }
                    if (point != null)
                    {
                        // The current state is on, so this requests off ("0"); otherwise it
                        // requests on ("1").
                        if (point.BooleanValue)
                        {
                            await RequestOpenClose(point,false);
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
        /// Maps points by their position in the reply. Positions 0–2 and 9 are status points styled
        /// by UpdateDigitalData. Positions 3–7 are readings with fixed icons. Position 8 becomes
        /// WaterHandleControl and is kept out of NormalModel. Later positions are only indexed.
        /// Every point, whatever its position, goes into m_dictionary so pushes can reach it.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            HengyaGongshuiModel retModel = new HengyaGongshuiModel();
            try
            {
                // Clears the index before reloading so it holds no points from an earlier load.
                m_dictionary.Clear();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // With a non-zero status, no lists are filled, but the empty model below is still
                // bound.
                if (result.Status == 0)
                {
                    IotPoint[] iotPoints = result.Result;
                    if (iotPoints != null)
                    {
                        List<PointDataModel> normalList = new List<PointDataModel>();
                        PointDataModel tempNormalModel = new PointDataModel();
                        int nIndex = 0;
                        foreach (IotPoint pd in iotPoints)
                        {
                            PointDataModel pointModel = new PointDataModel();
                            pointModel.Id = pd.Id;
                            pointModel.Name = pd.Name;
                            pointModel.SignalType = pd.SignalType;
                            pointModel.DataType = pd.DataType;
                            pointModel.RwMode = pd.RwMode;
                            pointModel.Store = pd.Store;
                            pointModel.Value = pd.Value;
                            pointModel.Unit = pd.Unit;
                            // Normalises the server time to a fixed display format, the same field
                            // the push handlers overwrite with model.Time.
                            pointModel.UpdateTime = Convert.ToDateTime(pd.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");
                            switch (nIndex)
                            {
                                case 0:
                                    UpdateDigitalData(pointModel);
                                    normalList.Add(pointModel);
                                    break;
                                case 1:
                                    UpdateDigitalData(pointModel);
                                    normalList.Add(pointModel);
                                    break;
                                case 2:
                                    UpdateDigitalData(pointModel);
                                    normalList.Add(pointModel);
                                    break;
                                case 3:
                                    pointModel.Image = "plc_main_volt.png";
                                    normalList.Add(pointModel);
                                    break;
                                case 4:
                                    pointModel.Image = "plc_pinlv.png";
                                    normalList.Add(pointModel);
                                    break;
                                case 5:
                                    pointModel.Image = "plc_gonglv.png";
                                    normalList.Add(pointModel);
                                    break;
                                case 6:
                                    pointModel.Image = "plt_elect.png";
                                    normalList.Add(pointModel);
                                    break;
                                case 7:
                                    pointModel.Image = "plc_volt.png";
                                    normalList.Add(pointModel);
                                    break;
                                case 8:
                                    retModel.WaterHandleControl = pointModel;
                                    break;
                                case 9:
                                    UpdateDigitalData(pointModel);
                                    normalList.Add(pointModel);
                                    break;
                                default:
                                    break;
                            }
                            nIndex = nIndex + 1;
                            // TryAdd keeps the first model when two points share an id, so pushes
                            // update only that one.
                            m_dictionary.TryAdd(pointModel.Id, pointModel);
                        }
                        retModel.NormalModel = normalList;
                    }
                }
                // Replacing BindingContext rebinds the whole page; after an exception this line is
                // skipped and the old context stays.
                BindingContext = retModel;
            }
            catch (Exception ex)
            {
                // Any failure in the request or mapping ends in this toast, with no retry.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Rejects users whose Level is above 3, and rejects a point that already has a write
        /// pending. After the server accepts, it marks the point, counts the write and waits 25000
        /// ms unless a Digital push cancels the wait first. It then clears both marks on the main
        /// thread. A non-zero status shows the server's Msg instead.
        /// </summary>
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                // The point takes "1" for on and "0" for off as strings.
                string strcontrol = "0";
                if (bValue)
                {
                    strcontrol = "1";
                }
                Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, strcontrol);
                if (result.Status == 0)
                {
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource token_source = new CancellationTokenSource();
                    // TryAdd does not replace an existing source for the id; the Switching1 check
                    // above stops a second write on the same point from getting here.
                    m_tokenSources.TryAdd(point.Id, token_source);
                    try
                    {
                        await Task.Delay(25 * 1000, token_source.Token);
                    }
                    catch { }
                    m_tokenSources.TryRemove(point.Id, out _);
                    // Runs on the main thread, the same thread as the Digital handler, which may
                    // already have cleared Switching1.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }
        /// <summary>
        /// Hides the soft keyboard at once and shows the popup instead, with the point's current
        /// value as the placeholder.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is CustomEntry entry)
            {
                if (entry.BindingContext is PointDataModel point)
                {
                    ShowPopViews(true, point.Value);
                    m_selectModel = point;
                }
            }
        }
        /// <summary>
        /// Shows or hides the overlay, group and popup views together; defvalue is used only when
        /// showing.
        /// </summary>
        private void ShowPopViews(bool bshow,string defvalue)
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
        /// The permission check runs before the sender is looked at, so for a Level above 3 any
        /// popup button shows the alert and leaves the popup open. Buttons other than Entry_Confirm
        /// just close the popup.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender == Entry_Confirm)
            {
                try
                {
                    string strNumber = Entry_Number.Text;
                    // The popup closes before the toast, and this early return skips hiding the
                    // keyboard.
                    if (string.IsNullOrEmpty(strNumber))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    // Only text that BitUtils.IsNumeric accepts is sent, unchanged, to the point.
                    if (BitUtils.IsNumeric(strNumber))
                    {
                        Result result = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, strNumber);
                        if (result.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            // Updates the local value at once instead of waiting for a push.
                            m_selectModel.Value = strNumber;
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
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            // Reached after every confirm outcome except empty input, and after any other button,
            // closing the popup and keyboard.
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// A tap on the dimmed background closes the popup without writing anything; the typed text
        /// stays in Entry_Number.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false,"");
        }
    }
}
