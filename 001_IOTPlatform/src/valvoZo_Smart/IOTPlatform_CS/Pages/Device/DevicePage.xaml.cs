/*
 * Shows one device's measurement points in a list and keeps their values current from pushed
 * messages. It also lets the user toggle switch points, write numeric values and add a child
 * device by scanning a QR code. PointInit fills m_dictionary from the API, and the "Analog" and
 * "Digital" subscriptions then update those same PointDataModel objects in place. Switch_Tapped,
 * the Digital handler and both back handlers share m_tokenSources and m_switchCount. Leaving the
 * page is refused while any switch command is still waiting. The device id, name and type come
 * from a constructor argument or from CommonCache, and they are fixed for the page's lifetime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Iiot.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using ZXing.Mobile;
using zaldeVia.Services;
using IOTPlatform.Views;

namespace IOTPlatform.Pages.Device
{
    /// <summary>    
    /// 设备界面    
    /// </summary>    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        //页面关闭标记
        private bool m_disposed;

        //扫描添加设备参数
        private readonly String m_Path = string.Empty;
        /// <summary>
        /// m_Path and m_Name are never assigned after initialisation, so Scan passes these initial
        /// values to ScanAddDevicesAsync unchanged.
        /// </summary>
        private readonly String m_Name = string.Empty;
        /// <summary>
        /// Copied into every PointDataModel that PointInit builds, and from there passed on to
        /// ManyHisDataPage.
        /// </summary>
        private readonly int m_DeviceTypeId;

        //防止重复加载标识
        private int m_dataLoad;

        //任务进行中标识位
        private int m_switchCount;

        //开关任务取消源
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        //数据储存字典
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();

        //设备ID
        private readonly int m_deviceId;

        //设备名
        private readonly string m_deviceName;
        /// <summary>
        /// The entry that last received focus; ShowPopViews and Button_Clicked read its
        /// BindingContext to find the point being edited.
        /// </summary>
        private CustomEntry m_currentEntry;

        /// <summary>
        /// Takes the type, id and name all from CommonCache, which is how Scan opens the newly
        /// added device after writing that device into the cache.
        /// </summary>
        public DevicePage()
        {
            InitializeComponent();
            
            m_DeviceTypeId = CommonCache.GetInstance().TypeId;

            m_deviceId = CommonCache.GetInstance().DeviceId;

            m_deviceName = CommonCache.GetInstance().DeviceName;
        }

        /// <summary>
        /// Takes the type from the caller but still reads the device id and name from CommonCache.
        /// </summary>
        public DevicePage(int DeviceTypeId)
        {
            InitializeComponent();

            m_DeviceTypeId = DeviceTypeId;

            m_deviceId = CommonCache.GetInstance().DeviceId;

            m_deviceName = CommonCache.GetInstance().DeviceName;
        }

        /// <summary>
        /// Takes all three values from the caller and does not read CommonCache at all.
        /// </summary>
        public DevicePage(int typeId, int devId, string devName)
        {
            InitializeComponent();
            m_DeviceTypeId = typeId;
            m_deviceId = devId;
            m_deviceName = devName;
        }

        /// <summary>    
        /// 对应于界面的显示加载事件    
        /// </summary>    
        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.lblTitle.Text = this.m_deviceName;

            // The flag keeps the point list from reloading and the handlers from subscribing twice
            // when the page reappears after a pushed page such as BasicInfoPage or AlarmPage is
            // popped. Both back handlers reset it to 0.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Video visibility is read from the shared cache only on the first appearance, so
                // it is not refreshed when the page reappears.
                if (CommonCache.GetInstance().VideoId > 0)
                {
                    this.slVideo.IsVisible = true;
                }
                else
                {
                    this.slVideo.IsVisible = false;
                }

                //查测量点
                PointInit();

                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        /// <summary>
        /// 消息订阅
        /// </summary>
        private void AddNotify()
        {
            // Each push is marshalled to the UI thread because it changes bound model properties.
            // The lock and the m_disposed check make pushes that arrive after the page has been
            // left return without effect.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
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
                            PointDataModel pdm;

                            // Only points already loaded by PointInit are updated; a PointId this
                            // device does not have is dropped.
                            if (m_dictionary.TryGetValue(model.PointId, out pdm))
                            {
                                pdm.Value = model.Value;
                                pdm.UpdateTime = model.Time;
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });

            // A digital push is taken as the result of a switch command. It clears the point's
            // busy flag and cancels that point's waiting token, which ends the 25-second
            // Task.Delay in Switch_Tapped early.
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
                            PointDataModel pdm;

                            if (m_dictionary.TryGetValue(model.PointId, out pdm))
                            {
                                pdm.Value = model.Value;
                                pdm.UpdateTime = model.Time;
                                pdm.Switching1 = false;

                                //任务进行中状态退出
                                CancellationTokenSource cts;

                                if (m_tokenSources.TryGetValue(model.PointId, out cts))
                                {
                                    cts.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }

        /// <summary>    
        /// 测量点初始化    
        /// </summary>    
        private async void PointInit()
        {
            try
            {
                // An id of 0 means no device is selected, so the list is left empty and no request
                // is sent.
                if (m_deviceId == 0)
                {
                    return;
                }

                ArrayResult<Iiot.Api.Models.IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);

                // A non-zero status, or a null point array, leaves both the dictionary and the
                // list as they were.
                if (result.Status == 0)
                {
                    Iiot.Api.Models.IotPoint[] points = result.Result;

                    if (points != null)
                    {
                        // The dictionary is cleared so a reload replaces the old points instead of
                        // merging with them.
                        m_dictionary.Clear();

                        int number = 1;

                        foreach (Iiot.Api.Models.IotPoint item in points)
                        {
                            PointDataModel pdm = new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Store = item.Store,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime,
                                DeviceTypeId = m_DeviceTypeId,
                            };

                            // OrderNo records the server's order, starting at 1. For three points
                            // A, B, C it gives 1, 2, 3, which the OrderBy below uses to restore
                            // that order from the unordered dictionary values.
                            pdm.OrderNo = number++;

                            // When the server returns the same Id twice, TryAdd keeps the first
                            // point and drops the later one, although the later one has already
                            // used up an OrderNo.
                            m_dictionary.TryAdd(pdm.Id, pdm);
                        }

                        // The list shows a sorted copy of the dictionary values, but the items are
                        // the same objects the push handlers change.
                        lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>    
        /// 返回点击事件    
        /// </summary>    
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // While any switch command is waiting for confirmation, leaving the page is
                // refused. Leaving would unsubscribe the Digital handler that ends the wait early.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");

                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");

                    // PopAsync is not awaited, so m_disposed is set right after the pop starts and
                    // any later tap does nothing.
                    Navigation.PopAsync();

                    m_disposed = true;
                }
                // Resetting the flag makes the page reload and subscribe again if the same
                // instance is shown once more.
                Thread.VolatileWrite(ref m_dataLoad, 0);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");

                    // Returning true consumes the hardware back press, so the page stays open.
                    return true;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");

                    m_disposed = true;

                    Thread.VolatileWrite(ref m_dataLoad, 0);
                    // The base result decides whether the system goes on to pop the page. After
                    // the first press m_disposed is true and later presses return true instead.
                    return base.OnBackButtonPressed();
                }
                return true;
            }
        }

        /// <summary>    
        /// 概况信息点击事件    
        /// </summary>    
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>   
        /// 跳转到设备报警界面   
        /// </summary>    
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        /// <summary>   
        /// 跳转到视频播放界面   
        /// </summary>    
        private void Video_Tapped(object sender, EventArgs e)
        {
            if (CommonCache.GetInstance().VideoId > 0)
            {
                Navigation.PushAsync(new VideoPage());
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("此设备未关联摄像机");
            }
        }

        /// <summary>    
        /// 开关机点击事件    
        /// </summary>    
        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Only users whose Level is 3 or lower may send commands; higher levels get an alert.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

                return;
            }

            // The tapped AbsoluteLayout carries the list row's PointDataModel as its
            // BindingContext.
            AbsoluteLayout layout = sender as AbsoluteLayout;

            if (layout != null)
            {
                Object binding = layout.BindingContext;

                PointDataModel point = binding as PointDataModel;

                if (point != null)
                {
                    if (!CommonCache.GetInstance().Offline)
                    {
                        // Switching1 stays true from a successful send until confirmation or
                        // timeout, so a second tap on the same point in that time sends nothing.
                        if (point.Switching1)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");

                            return;
                        }

                        //下发开关命令
                        if ((await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1")).Status == 0)
                        {
                            point.Switching1 = true;

                            // m_switchCount counts the points still waiting for confirmation, and
                            // both back handlers refuse to leave while it is above 0.
                            Interlocked.Increment(ref m_switchCount);

                            //异步任务CancellationTokenSource
                            CancellationTokenSource cts = new CancellationTokenSource();

                            // The token is stored under the point id so that the Digital handler
                            // can find and cancel it.
                            m_tokenSources.TryAdd(point.Id, cts);

                            try
                            {
                                // The wait ends after 25 seconds or when a Digital push cancels
                                // the token. Cancellation throws, and the empty catch below turns
                                // both outcomes into the same path.
                                await Task.Delay(25000, cts.Token);
                            }
                            catch
                            {
                            }

                            m_tokenSources.TryRemove(point.Id, out cts);

                            // The busy flag is cleared and the counter lowered on the UI thread in
                            // both cases, so a confirmed point ends up with Switching1 false
                            // whether or not the push handler already cleared it.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                //退出工作中状态
                                point.Switching1 = false;

                                Interlocked.Decrement(ref m_switchCount);
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络异常");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
        }

        /// <summary>    
        /// 列表点击事件    
        /// </summary>    
        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PointDataModel item = e.SelectedItem as PointDataModel;

            if (item != null)
            {
                // A Store value of 0 is treated as having no history, so the tap only clears the
                // selection.
                if (item.Store == 0)
                {
                    lvwPoints.SelectedItem = null;

                    return;
                }

                Navigation.PushAsync(new HistoricalDataPage(item.Id, item.Name, item.Unit));
            }

            // Clearing the selection lets the same row be tapped again. It also raises
            // ItemSelected again with a null item, which the null check above ignores.
            lvwPoints.SelectedItem = null;
        }

        private async void Scan_Clicked(object sender, EventArgs e)
        {
            // Scanning only starts when BitUtils.CheckPerssion returns true; a cancelled scan
            // gives a null result and nothing further happens.
            if (await BitUtils.CheckPerssion())
            {
                //获取二维码扫描结果
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();

                if (result != null)
                {
                    await Scan(result.Text);
                }
            }
        }

        /// <summary>
        /// 扫描二维码添加设备
        /// </summary>
        public async Task Scan(string Scane)
        {
            try
            {
                if (Scane != null)
                {
                    // The trimmed code must be exactly 13 characters: 3 digits of device type, 8
                    // hex characters of device code, and 2 characters of check code.
                    string scanresult = Scane.Trim();

                    if (scanresult.Length != 13)//判断这个二维码是否完整，如果不是13位的话自动退出这个方法提示错误
                    {
                        await DisplayAlert("该二维码有错误", "", "确定");

                        return;
                    }
                    // When the first three characters are not a number, Convert.ToInt32 throws and
                    // the outer catch shows the unreadable code alert.
                    int type = Convert.ToInt32(scanresult.Substring(0, 3));

                    string code = scanresult.Substring(3, 8).ToLower();

                    //判断这个传感设备码是否是存在非法字符
                    for (int i = 0; i < code.Length; i += 2)
                    {
                        if (BitUtils.IsIllegalHexadecimal(code.Substring(i, 2)))
                        {
                            await DisplayAlert("该二维码有错误", "", "确定");

                            return;
                        }
                    }

                    //截取字符串格式20-A5-CD-A9                  
                    for (int i = 2; i < code.Length - 1; i += 3)
                    {
                        code = code.Insert(i, "-");
                    }

                    //截取CR码
                    string crcCode = scanresult.Substring(11, 2);

                    // Type 0 is rejected with an alert only after the code has passed validation.
                    if (type == 0)
                    {
                        // 设备为链路设备处理
                        await DisplayAlert(string.Empty, "设备为链路设备", "确定");

                        return;
                    }

                    try
                    {
                        //扫描设备加入至上级设备
                        EntityResult<Iiot.Api.Models.DeviceBrif> result = await ApiClient.GetInstance().ScanAddDevicesAsync(code, type, crcCode, CommonCache.GetInstance().DeviceId, m_Name, m_Path);

                        if (result.Status == 0)
                        {
                            //设备入表成功之后再进行重新跳转当前界面

                            Iiot.Api.Models.DeviceBrif info = result.Result;

                            //查看设备是否已经入表

                            EntityResult<Iiot.Api.Models.Device> resultTest = await ApiClient.GetInstance().GetDeviceAsync(info.Id);

                            // The cache is only updated after the new device can also be read back
                            // by id.
                            if (resultTest.Status == 0)
                            {
                                // These cache writes must happen before new DevicePage() below,
                                // because the parameterless constructor reads the id and name from
                                // CommonCache, and OnAppearing reads VideoId from it.
                                CommonCache.GetInstance().DeviceId = info.Id;

                                CommonCache.GetInstance().DeviceName = info.Name;

                                CommonCache.GetInstance().DeviceCode = info.ComCode;

                                CommonCache.GetInstance().VideoId = info.VideoId;

                                //当扫描到终端设备时,路由退出
                                if (info.TypeId != 0)
                                {
                                    //设置扫描标记
                                    CommonCache.GetInstance().IsScan = false;

                                    //退出当前界面
                                    await Navigation.PopAsync();
                                }

                                //展示现设备界面
                                await Navigation.PushAsync(new DevicePage());
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, result.Msg, "确定");
                        }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
            catch (Exception)
            {
                // This catch also covers the Convert.ToInt32 failure, and an exception thrown from
                // the alert calls inside the inner try.
                DependencyService.Get<IMessage>().ShortAlert("该二维码不能识别");
            }
        }

        /// <summary>
        /// 扫描
        /// </summary>
        /// <param name="scanId">扫描到的设备id</param>
        /// <returns></returns>
        public async Task<bool> CheckDeviceDataById(int scanId)
        {
            try
            {
                //判断所展示设备
                ArrayResult<Iiot.Api.Models.DeviceBrif> result = await ApiClient.GetInstance().GetDevicesStatusAsync("1=1");


                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (Iiot.Api.Models.DeviceBrif item in result.Result)
                        {
                            if (item.Id == scanId)
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // False is returned for a non-zero status, a null list, no match and any exception
            // alike; the first and last cases also show a short alert.
            return false;
        }

        /// <summary>   
        /// 背景历史数据展示图   
        /// </summary>    
        private void Swichground_Tapped(object sender, EventArgs e)
        {

            StackLayout pointInfo = sender as StackLayout;
            if (pointInfo != null)
            {
                PointDataModel item = pointInfo.BindingContext as PointDataModel;
                if (item != null)
                {
                    // The tapped StackLayout's BindingContext gives the point, and its type id is
                    // passed on along with the fixed flag true.
                    Navigation.PushAsync(new ManyHisDataPage(item.Id, item.Name, item.Unit, item.DeviceTypeId, true));
                }
            }
        }

        /// <summary>   
        /// 点击背景关闭编辑框   
        /// </summary>   
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>   
        /// 数值修改   
        /// </summary>    
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The same Level check as Switch_Tapped applies; a refused user gets the alert, and
            // the popup stays open.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

                return;
            }

            Button button = (Button)sender;

            // Only the confirm button writes a value. Any other button that uses this handler just
            // closes the popup below.
            if (button == Entry_Confirm)
            {
                PointDataModel pdm = m_currentEntry.BindingContext as PointDataModel;

                // A point with RwMode 0 is treated as read-only, so the popup closes without
                // sending anything.
                if (pdm != null && pdm.RwMode != 0)
                {
                    try
                    {
                        string value = Entry_Number.Text.Trim();

                        // The trimmed text is sent only when BitUtils.IsVoildInt accepts it;
                        // otherwise the user is asked for a valid number.
                        if (BitUtils.IsVoildInt(value))
                        {
                            //下发修改值
                            if ((await ApiClient.GetInstance().SetPointValueAsync(pdm.Id, value)).Status == 0)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("修改成功");

                                // The entry text is updated only when the API reports status 0. A
                                // non-zero status leaves it unchanged without any message.
                                m_currentEntry.Text = value;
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
            }
            // The popup is closed and the keyboard hidden on every path that gets past the Level
            // check.
            ShowPopViews(false);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>   
        /// 选中编辑   
        /// </summary>   
        private void Blue_PWD_Focused(object sender, FocusEventArgs e)
        {
            // The focused entry is not edited directly. It is remembered, and editing happens in
            // the popup's Entry_Number.
            CustomEntry layout = sender as CustomEntry;

            if (layout != null)
            {
                m_currentEntry = layout;
                if (m_currentEntry.IsFocused)
                {
                    ShowPopViews(true);
                }
            }
            // The system keyboard for the row entry is hidden, because input goes through the
            // popup instead.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>   
        /// 是否显示编辑项   
        /// </summary>    
        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // The input box is cleared each time the popup opens, and the point's current
                // value is shown as its placeholder.
                Entry_Number.Text = "";
                PointDataModel pdm = m_currentEntry.BindingContext as PointDataModel;

                if (pdm != null)
                {
                    Entry_Number.Placeholder = pdm.Value;
                }
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
                // Removing focus from the row entry lets the next tap on it raise Focused again
                // and reopen the popup.
                m_currentEntry.Unfocus();
            }
        }
    }
}
