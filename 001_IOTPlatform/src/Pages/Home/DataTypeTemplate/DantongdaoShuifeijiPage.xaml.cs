/*
 * Shows one device's points, keeps them current from pushed messages, and lets the user send
 * switch commands and edit setpoint values. On first appearance it subscribes to "Analog" and
 * "Digital" pushes and loads the device's points. Each point is mapped by its position in the list
 * to a slot of a DantongdaoShuifeijiModel, which becomes the BindingContext, and is also kept in
 * m_dictionary by Id so that pushes can update it. A switch command raises m_switchCount and waits
 * until a "Digital" push for that point arrives or 25 seconds pass; back navigation is refused
 * while the count is above zero. Setpoints are edited in an overlay opened by focusing an entry,
 * and a mode list built from three points chooses which of three control grids is visible.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using System.Collections.Concurrent;
using Iiot.Api;
using IOTPlatform.Views;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using zaldeVia.Services;
using IOTPlatform.Common;
using IOTPlatform.Pages.Device;

namespace IOTPlatform.Pages.Home.DataTypeTemplate {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DantongdaoShuifeijiPage : ContentPage {

        /// <summary>
        /// Mode keys: the three mode points are stored in m_modelDict under 1, 2 and 3, and
        /// UpdateCurrentModel switches on the same numbers.
        /// </summary>
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;

        /// <summary>
        /// Pending switch waits keyed by point Id; a "Digital" push for that Id cancels the wait so
        /// RequestOpenClose finishes early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        // 所有点位
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
        // 风机状态图片
        private readonly ConcurrentDictionary<int, int> m_fengjiStateImg = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// Mode options filled from points 20, 21 and 22 under keys 1 to 3; they are shown in
        /// type_listview and looked up by the selected row.
        /// </summary>
        private ConcurrentDictionary<int, PointDataModel> m_modelDict = new ConcurrentDictionary<int, PointDataModel>();

        private int m_deviceId;
        private string m_deviceName;
        /// <summary>
        /// Set once the page is left by either back path; push handlers check it under the same
        /// lock and stop touching the page.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of switch commands still waiting for confirmation, changed with Interlocked;
        /// while it is above zero both back paths refuse to leave.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Load flag, 0 until the first PointInitAsync completes and 1 after; read and written with
        /// volatile access and used to ignore toggles during loading.
        /// </summary>
        private int m_dataLoad;
        private PointDataModel m_selectModel;
        /// <summary>
        /// Entry whose point is being edited in the popup; set on focus and read by
        /// ShowPopViews(bool) and Button_Clicked, so it must be set before either runs.
        /// </summary>
        private CustomEntry m_currentEntry;

        public DantongdaoShuifeijiPage(string name, int id , string url) {
            InitializeComponent();
            // Alpha 0.7 makes bgStack a dimming layer behind the popups.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceName = name;
            m_deviceId = id;
            cus_wkview.WebURL = url;
        }

        protected async override void OnAppearing() {
            base.OnAppearing();
            // Only the first appearance subscribes and loads; returning from pushed pages such as
            // history or alarms keeps the existing data and subscriptions.
            if (Thread.VolatileRead(ref m_dataLoad) == 0) {
                AddNotify();
                await PointInitAsync(m_deviceId);
                // Set only after loading finishes, so Switch_Toggled ignores toggles raised while
                // bindings are being filled.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify() {
            // Analog pushes only refresh value and time, and only for points of this device that
            // are found by Id in m_dictionary; other points are ignored.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    // The update is marshalled to the main thread and done under the lock that the
                    // back handlers use, so that a push arriving after leaving sees m_disposed and
                    // does nothing.
                    lock (this) {
                        if (m_disposed) {
                            return;
                        } else {
                            try {
                                if (m_dictionary.TryGetValue(model.PointId, out var value)) {
                                    value.Value = model.Value;
                                    value.UpdateTime = model.Time;
                                }
                            } catch (Exception) {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
            // Digital pushes also confirm switch commands, so this handler does more than the
            // analog one.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) => {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    lock (this) {
                        if (m_disposed) {
                            return;
                        } else {
                            try {
                                if (m_dictionary.TryGetValue(model.PointId, out var value)) {
                                    value.Value = model.Value;
                                    value.UpdateTime = model.Time;
                                    // The push counts as confirmation, so the switching indicator
                                    // is cleared here as well as when the wait in RequestOpenClose
                                    // ends.
                                    value.Switching1 = false;
                                    // Only read-only points (RwMode 0) get their status image,
                                    // colour and lamp text rebuilt; writable points keep their
                                    // look.
                                    if(value.RwMode == 0) {
                                        UpdateDigitalData(value);
                                    }
                                    // The web view is reloaded on every digital push for a known
                                    // point, so its content follows the new state.
                                    cus_wkview.Reload();
                                    // Cancelling the token ends the 25-second Task.Delay in
                                    // RequestOpenClose at once, which then removes the token and
                                    // lowers m_switchCount.
                                    if (m_tokenSources.TryGetValue(model.PointId, out var cts)) {
                                        cts.Cancel();
                                    }
                                }
                            } catch (Exception) {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e) {
            // The lock orders this against push handlers; while any switch command is pending, the
            // page stays and a toast explains why.
            lock (this) {
                if (m_switchCount > 0) {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                // The m_disposed check makes a second tap after leaving do nothing, so the page is
                // not popped twice.
                if (!m_disposed) {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 手动检测时是否满足条件
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrentState(bool bcheckHandleAuto = false) {
            // Returns true only if the first three entries of NormalModel allow remote operation:
            // the remote point (index 0) is on, the fault point (index 1) is not above zero, and
            // the emergency-stop point (index 2) is on. When bcheckHandleAuto is set,
            // AutoHandleControl must also be off. Each check runs only when the entry exists and
            // its name contains the expected word.
            bool bRet = false;
            if(BindingContext is DantongdaoShuifeijiModel retModel) {
                var modelList = retModel.NormalModel;
                // An empty NormalModel, or a BindingContext of another type, gives false.
                if(modelList.Count > 0) {
                    PointDataModel remoteModel = modelList[0];
                    // Remote point off means local control (UpdateDigitalData shows "本地"), so
                    // phone operation is refused.
                    if(remoteModel != null && remoteModel.Name.Contains("远程") && !remoteModel.BooleanValue) {
                        return bRet;
                    }

                    if(modelList.Count > 1) {
                        PointDataModel errorModel = modelList[1];
                        // Value is converted as an integer, so "1" counts as a fault and "0" does
                        // not.
                        if(errorModel != null && errorModel.Name.Contains("故障") && Convert.ToInt32(errorModel.Value) > 0) {
                            return bRet;
                        }
                    }

                    if (modelList.Count > 2) {
                        PointDataModel stopModel = modelList[2];
                        // For the emergency-stop point, false is the stopped state (shown as
                        // "急停"), so false blocks operation.
                        if (stopModel != null && stopModel.Name.Contains("急停") && !stopModel.BooleanValue) {
                            return bRet;
                        }
                    }

                    // With the extra check, a true AutoHandleControl also blocks operation.
                    if(bcheckHandleAuto) {
                        if (retModel.AutoHandleControl != null) {
                            if (retModel.AutoHandleControl.BooleanValue) {
                                return bRet;
                            }
                        }
                    }
                    // Reached only when no check above returned early.
                    bRet = true;
                }
            }
            return bRet;
        }

        //处理开关量
        private void UpdateDigitalData(PointDataModel point) {
            // Chooses image, colour and lamp text from the point's name: a name containing "远程" is
            // shown as remote or local, "故障" as fault or normal, and "急停" as normal or stopped.
            // Any other name is left unchanged.
            if (point != null) {
                if (point.Name.Contains("远程")) {
                    if (point.BooleanValue) {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "远程";
                    } else {
                        point.Image = "bz_auto_gray.png";
                        point.ValueColor = ComConstants.Text_color_huise;
                        point.BooleanLamp = "本地";
                    }

                } else if (point.Name.Contains("故障")) {
                    // Value must be an integer string; for example "2" is above zero and shows the
                    // red fault look.
                    if (Convert.ToInt32(point.Value) > 0) {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "故障";
                    } else {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                } else if (point.Name.Contains("急停")) {
                    // The emergency-stop input is on in normal operation, so true is shown green
                    // and false red.
                    if (point.BooleanValue) {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    } else {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "急停";
                    }
                }
            }
        }


        protected override bool OnBackButtonPressed() {
            lock (this) {
                // Returning true consumes the hardware back press, so the page stays while
                // commands are pending.
                if (m_switchCount > 0) {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                // Only the first back press unsubscribes and marks the page disposed; later
                // presses are consumed by the else branch.
                if (!m_disposed) {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                } else {
                    return true;
                }
            }
            // Returning the base result lets the platform perform the actual navigation back.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 告警
        /// </summary>
        private void Alarms_Tapped(object sender, EventArgs e) {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        /// <summary>
        /// 查询历史数据
        /// </summary>
        private void text_Click(object sender, EventArgs e) {
            // The tapped grid's BindingContext is the point whose history is opened, with its Id,
            // name and unit.
            var grid = sender as Grid;
            if (grid != null) {
                var point = grid.BindingContext as PointDataModel;
                if (point != null) {
                    Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
                }
            }
        }

        /// <summary>
        /// 设备基本信息
        /// </summary>
        private void IbtnMore_Click(object sender, EventArgs e) {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        // 手自动切换
        private async void Switch_Toggled(object sender, EventArgs e) {
            // 数据未加载完成时，关闭绑定事件
            if (Thread.VolatileRead(ref m_dataLoad) == 0) {
                // Toggles raised while the first load fills the bindings are ignored, so no
                // command is sent.
                return;
            }

            var grid = sender as Grid;
            if (grid != null) {

                var model = grid.BindingContext as DantongdaoShuifeijiModel;
                if (model != null) {
                    PointDataModel point = null;
                    // For grid_auto, only the remote, fault and emergency-stop checks apply, and
                    // the command targets AutoHandleControl.
                    if (grid == grid_auto) {
                        if(!CheckCurrentState()) {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        point = model.AutoHandleControl;
                    } else {
                        if (!CheckCurrentState(true)) {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                    }

                    if (point == null){
                        return;
                    }
                    // Sends the opposite of the current state: a point that is on is sent "0"
                    // (false) and one that is off is sent "1".
                    if (point.BooleanValue) {
                        await RequestOpenClose(point, false);
                    } else {
                        await RequestOpenClose(point, true);
                    }
                }
            }
        }

        /// <summary>
        /// 点位初始化
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private async Task PointInitAsync(int id) {
            // A new model is built and bound even when the request status is not 0; in that case
            // its slots and NormalModel stay unset.
            DantongdaoShuifeijiModel retModel = new DantongdaoShuifeijiModel();
            try {
                // The dictionary is cleared before fetching so that pushes only match points of
                // this load.
                m_dictionary.Clear();
                var result = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (result.Status == 0) {
                    var points = result.Result;
                    if (points != null) {
                        // Points are told apart by their order in the response, not by name, so
                        // index is the only key for the switch below.
                        int index = 0;
                        var normalModel = new System.Collections.Generic.List<PointDataModel>();
                        PointDataModel model;

                        foreach (var item in points) {
                            model = new PointDataModel();
                            model.Id = item.Id;
                            model.Name = item.Name;
                            model.SignalType = item.SignalType;
                            model.DataType = item.DataType;
                            model.RwMode = item.RwMode;
                            model.Store = item.Store;
                            model.Value = item.Value;
                            model.Unit = item.Unit;
                            // UpdateTime is parsed and reformatted as year-month-day
                            // hours:minutes:seconds; a value that cannot be parsed throws into the
                            // catch below and nothing is bound.
                            model.UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");

                            // Index 0 to 2 are the status points that CheckCurrentState reads by
                            // position, 3 to 6 and 14, 15, 18 and 19 fill the control slots, and 8
                            // to 13, 16 and 17 are shown as readings. Index 20 to 22 become mode
                            // options; index 7, 23 to 27 and any later index are stored only in
                            // m_dictionary.
                            switch (index) {
                                case 0:
                                    UpdateDigitalData(model);
                                    normalModel.Add(model);
                                    break;
                                case 1:
                                    UpdateDigitalData(model);
                                    normalModel.Add(model);
                                    break;
                                case 2:
                                    UpdateDigitalData(model);
                                    normalModel.Add(model);
                                    break;
                                // Example: the fourth point (index 3) becomes AutoHandleControl,
                                // which Switch_Toggled sends commands to and CheckCurrentState
                                // tests.
                                case 3:
                                    retModel.AutoHandleControl = model;
                                    break;
                                case 4:
                                    retModel.ChangeControlModel = model;
                                    break;
                                case 5:
                                    retModel.WaterTimeLenControlModel = model;
                                    break;
                                case 6:
                                    retModel.WaterAmountControlModel = model;
                                    break;
                                // Reading points get a fixed icon by position and join NormalModel
                                // after the three status points.
                                case 8:
                                    model.Image = "turang_ec.png";
                                    normalModel.Add(model);
                                    break;
                                case 9:
                                    model.Image = "turang_damp.png";
                                    normalModel.Add(model);
                                    break;
                                case 10:
                                    model.Image = "turang_temp.png";
                                    normalModel.Add(model);
                                    break;
                                case 11:
                                    model.Image = "plc_liuliang.png";
                                    normalModel.Add(model);
                                    break;
                                case 12:
                                    model.Image = "plc_liuliang.png";
                                    normalModel.Add(model);
                                    break;
                                case 13:
                                    model.Image = "fy_ec.png";
                                    normalModel.Add(model);
                                    break;
                                case 14:
                                    retModel.DampDownLimitModel = model;
                                    break;
                                case 15:
                                    retModel.DampUpLimitModel = model;
                                    break;
                                case 16:
                                    model.Image = "EC_down_level.png";
                                    normalModel.Add(model);
                                    break;
                                case 17:
                                    model.Image = "EC_up_level.png";
                                    normalModel.Add(model);
                                    break;
                                case 18:
                                    retModel.StartWaterControlModel = model;
                                    break;
                                case 19:
                                    retModel.EndWaterControlModel = model;
                                    break;
                                case 20:
                                    // Keys 1 to 3 match Con_one to Con_three; TryAdd keeps an
                                    // existing entry if the key is already present.
                                    m_modelDict.TryAdd(1 , model);
                                    break;
                                case 21:
                                    m_modelDict.TryAdd(2, model);
                                    break;
                                case 22:
                                    m_modelDict.TryAdd(3, model);
                                    break;
                                case 23:
                                    // These positions get no slot but still reach m_dictionary
                                    // below, so pushes for them still update the model.
                                    break;
                                case 24:
                                    break;
                                case 25:
                                    break;
                                case 26:
                                    break;
                                case 27:
                                    break;
                            }

                            // Every point is stored by Id for the push handlers; if an Id repeats,
                            // TryAdd keeps the first point.
                            m_dictionary.TryAdd(model.Id, model);
                            ++index;
                        }
                        // NormalModel order is status points first, then readings, which
                        // CheckCurrentState relies on through indexes 0 to 2.
                        retModel.NormalModel = normalModel;
                    }
                    
                }
                // 绑定数据
                BindingContext = retModel;
                // Mode 1 is selected by default, which shows grid_water and the name of the first
                // mode point.
                UpdateCurrentModel(Con_one);
            } catch (Exception) {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 远程下发开关
        /// </summary>
        /// <param name="bValue">true 启动，false 停机</param>
        private async Task RequestOpenClose(PointDataModel point, bool bValue) {
            // Users whose level is above 3 are refused before anything is sent.
            if (ApiClient.GetInstance().Level > 3) {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try {
                // Commands are sent as the strings "1" for start and "0" for stop.
                string value = "0";
                if (bValue) {
                    value = "1";
                }
                var response = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                if (response.Status == 0) {
                    // Switching1 marks the point as waiting for confirmation until a push or the
                    // timeout clears it.
                    point.Switching1 = true;
                    // Raising the count blocks both back paths until the decrement below runs on
                    // the main thread.
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource cts = new CancellationTokenSource();
                    // The token is stored under the point Id so the "Digital" handler can find and
                    // cancel it.
                    m_tokenSources.TryAdd(point.Id, cts);
                    try {
                        // Waits up to 25000 ms (25 seconds); a cancel from the push handler
                        // throws, the exception is swallowed, and the code goes on the same way as
                        // after a timeout.
                        await Task.Delay(25000, cts.Token);
                    } catch {
                    }
                    // Removed before the count drops, so a later push no longer finds a token for
                    // this point.
                    m_tokenSources.TryRemove(point.Id, out _);
                    // The state change is posted to the main thread, where the push handlers and
                    // back handlers also run.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                } else {
                    // A non-zero status shows the server's message, and nothing is marked as
                    // switching.
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            } catch (Exception) {
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }

        /// <summary>
        /// Overload that only uses the given text as the input's placeholder; the background tap
        /// calls it with an empty string to close.
        /// </summary>
        private void ShowPopViews(bool bshow , string defvalue) {
            if (bshow) {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                Entry_Number.Placeholder = defvalue;
            } else {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
            // The mode list is hidden in both cases, so the value popup and the mode list never
            // show together.
            stack_list.IsVisible = false;
        }

        /// <summary>
        /// Shows the mode options from m_modelDict over the dimmed background, with the value popup
        /// hidden; false hides all of them.
        /// </summary>
        public void ShowModelPopList(bool bshow) {
            if(bshow) {
                stack_list.IsVisible = true;
                // The list rows come from the dictionary values, and
                // DataType_listView_ItemSelected maps row n to key n + 1.
                type_listview.ItemsSource = m_modelDict.Values;
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = false;
            } else {
                stack_list.IsVisible = false;
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the selected mode's name and exactly one of the three control grids, then closes
        /// the mode list.
        /// </summary>
        private void UpdateCurrentModel(int index) {
            m_modelDict.TryGetValue(index, out var model);
            if (model != null) {
                lbl_model.Text = model.Name;
            }

            // Index 1 shows grid_water, 2 grid_shuifeiji and 3 grid_damp; any other index leaves
            // the grids as they are.
            switch (index) {
                case Con_one:
                    grid_damp.IsVisible = false;
                    grid_water.IsVisible = true;
                    grid_shuifeiji.IsVisible = false;
                    break;
                case Con_two:
                    grid_damp.IsVisible = false;
                    grid_water.IsVisible = false;
                    grid_shuifeiji.IsVisible = true;
                    break;
                case Con_three:
                    grid_damp.IsVisible = true;
                    grid_water.IsVisible = false;
                    grid_shuifeiji.IsVisible = false;
                    break;
            }

            // Closing the list here means every selection, and the initial load, also hides the
            // overlay.
            ShowModelPopList(false);
        }

        private void SlBackground_Tapped(object sender, EventArgs e) {
            // Tapping the dimmed background closes the value popup without sending anything.
            ShowPopViews(false , "");
        }

        // 类型列表 点击
        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            // SelectedItemIndex counts from zero, so adding 1 gives the m_modelDict key; for
            // example the second row (1) selects key 2 and shows grid_shuifeiji. When the
            // selection is cleared the index is -1, key 0 finds no model, the grids stay as they
            // are and the list closes.
            int index = e.SelectedItemIndex;

            UpdateCurrentModel(index + 1);
        }

        // 点击模式选择
        private void Select_Model_Tapped(object sender, EventArgs e) {
            ShowModelPopList(true);
        }
        
        private async void Button_Clicked(object sender, EventArgs e) {
            // The level check comes before the popup is closed, so a refused user still sees the
            // popup.
            if (ApiClient.GetInstance().Level > 3) {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            Button btn = (Button)sender;
            if (btn == Entry_Confirm) {
                // The point being edited comes from the entry that opened the popup.
                var data = m_currentEntry.BindingContext as PointDataModel;
                if (data != null) {
                    // Read-only points (RwMode 0) are not sent; the popup still closes.
                    if(data.RwMode != 0) {
                        try {
                            var number = Entry_Number.Text.Trim();
                            // Only text accepted by BitUtils.IsVoildInt is sent; anything else
                            // shows a toast and sends nothing.
                            if (BitUtils.IsVoildInt(number)) {
                                var retValue = await ApiClient.GetInstance().SetPointValueAsync(data.Id, number);
                                if (retValue.Status == 0) {
                                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                    // The entry shows the new text only after the server returns
                                    // status 0; other statuses change nothing and show no message.
                                    m_currentEntry.Text = number;
                                }
                            } else {
                                DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                            }
                        } catch (Exception) {
                            DependencyService.Get<IMessage>().ShortAlert("修改失败");
                        }
                    }
                }
            }

            // Any button, confirm or not, closes the popup, and the entry loses focus.
            ShowPopViews(false);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e) {
            var entry = sender as CustomEntry;
            if(entry != null) {
                // The focused entry is remembered so the confirm button knows which point to
                // write.
                m_currentEntry = entry;
                if(m_currentEntry.IsFocused) {
                    // The value is typed in the popup's Entry_Number rather than in the focused
                    // entry.
                    ShowPopViews(true);
                }
            }
            // The keyboard is hidden after focusing so the focused entry itself is not typed into.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ShowPopViews(bool bshow) {
            if (bshow) {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // The input is cleared and the current value is shown as placeholder, so an empty
                // confirm fails the number check.
                Entry_Number.Text = "";
                var data = m_currentEntry.BindingContext as PointDataModel;
                if (data != null) {
                    Entry_Number.Placeholder = data.Value;
                }
            } else {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
                // Unfocusing lets the same entry raise Focused again on the next tap and reopen
                // the popup.
                m_currentEntry.Unfocus();
            }
        }
    }
}
