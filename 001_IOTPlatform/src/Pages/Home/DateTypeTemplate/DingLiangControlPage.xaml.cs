/*
 * Loads the points of one device type from the API once, builds one list row from every group of
 * four consecutive points, and shows the rows in a list. After a successful load it subscribes to
 * analog and digital push messages and updates the matching row on the main thread, under a lock
 * on the page, while the page is not disposed. Toggling a row's switch writes the opposite value
 * and then marks the row busy for up to 25 seconds, or until a digital push for that point cancels
 * the wait. While any such wait is pending, back navigation is refused. A popup sends an automatic
 * task with a mode and a quantity for the row picked through its modify area.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Pages.Device;
using IOTPlatform.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using IOTPlatform.Utils;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    public partial class DingLiangControlPage : ContentPage
    {
        /// <summary>
        /// Set when back navigation goes through; the push handlers check it under lock(this) so
        /// rows stop changing once the page is leaving.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Rows keyed by the Id of the first point in each group of four; TryAdd keeps the first
        /// row if two groups carry the same Id.
        /// </summary>
        private readonly ConcurrentDictionary<int, DingLiangTypeList> m_devices = new ConcurrentDictionary<int, DingLiangTypeList>();
        /// <summary>
        /// Keyed by the PointId that was switched; the digital push handler cancels the matching
        /// source to end that point's 25-second wait early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();
        private readonly int m_typeId;
        /// <summary>
        /// 0 until the list has been filled, then 1; it stops a reload when the page reappears and
        /// gates the push subscriptions.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Number of switch writes whose wait has not finished; Switch_Toggled allows at most 4,
        /// and both back paths refuse to leave while it is above zero.
        /// </summary>
        private int m_switchCount = 0;//设备操作计数
        /// <summary>
        /// Row picked by the modify tap and used by ConfirmButton_Clicked; cleared after the task
        /// request succeeds.
        /// </summary>
        private DingLiangTypeList m_selectDevice;
        public DingLiangControlPage(string name, int deviceTypeId)
        {
            InitializeComponent();
            // Black at alpha 0.7, used as the dimming layer behind the popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_typeId = deviceTypeId;
        
            lblTitle.Text = name;

        }

        #region 交互事件
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // If an earlier load failed, the flag is still 0, so appearing again retries the
            // request.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribing only after a successful load means pushes find a filled m_devices;
                // after a failed load nothing is subscribed until a later appearance succeeds.
                if (Thread.VolatileRead(ref m_dataLoad) == 1)
                    AddNotify();
            }
        }
        private void AddNotify()
        {
            //============= 监听主页推送消息============
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Pushes are marshalled to the main thread because they change properties of bound
                // rows.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                DingLiangTypeList dingliang;
                                if (m_devices.TryGetValue(model.DeviceId, out dingliang))
                                {
                                    // Param2 keeps the same form as in the initial load, value
                                    // text followed by Unit2, e.g. "5" and "t" give "5t".
                                    if (dingliang.Param2Point == model.PointId)
                                    {
                                        dingliang.Param2 = model.Value + dingliang.Unit2;
                                    }
                                    else if (dingliang.TwoPointId == model.PointId)
                                    {
                                        dingliang.Value2 = model.Value;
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
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                DingLiangTypeList dingliang;
                                if (m_devices.TryGetValue(model.DeviceId, out dingliang))
                                {
                                    // A push for the main point also starts a fresh read of the
                                    // second value through RequestPointValue, which is not
                                    // awaited; a push for Param1Point is turned into mode text.
                                    if (dingliang.PointId == model.PointId)
                                    {
                                        dingliang.Value = model.Value;
                                        
                                        RequestPointValue(dingliang);
                                      
                                    }
                                    else if(dingliang.Param1Point == model.PointId)
                                    {
                                        dingliang.Param1 = GetModelByValue(model.Value);
                                    }
                                    // Any push whose device is in the list refreshes the time and
                                    // clears the busy flag, even when its point matches none of
                                    // the row's points.
                                    dingliang.UpdateTime = model.Time;
                                    dingliang.SwitchDianCi = false;
                                    // Cancelling ends the Task.Delay in Switch_Toggled at once, so
                                    // its counter decrement and busy reset run without waiting out
                                    // the 25 seconds.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource cts))
                                    {
                                        cts.Cancel();
                                    }
                                }
                            }
                            catch
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

        }
        /// <summary>
        /// 获取泵累积  calc-yyxx
        /// </summary>
        /// <param name="dingliang"></param>
        /// <returns></returns>
        private async Task RequestPointValue(DingLiangTypeList dingliang)
        {
            try
            {
                // Status 0 with a non-null result writes the returned text into Value2; -10 shows
                // a network alert; any other status leaves the row unchanged without a message.
                var result = await ApiClient.GetInstance().GetPointsValue(dingliang.TwoPointId);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        string model = result.Result;
                        dingliang.Value2 = model;

                    }
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);
                // The indicator is hidden once the call returns, whatever the status; an exception
                // thrown by the call skips these lines.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        DevicePoint[] pointArray = result.Result;
                        // Cleared before rebuilding, so a reload does not mix rows from an older
                        // response.
                        this.m_devices.Clear();
                        // Points are read in groups of four: main switch point, second value,
                        // Param1 mode point and Param2 point. With 10 points, groups start at 0, 4
                        // and 8; the last group has only indices 8 and 9, so its Param1 and Param2
                        // fields stay unset.
                        for (int i = 0; i < pointArray.Length; i += 4)
                        {
                            DevicePoint point = pointArray[i];
                            DingLiangTypeList dingliang = new DingLiangTypeList
                            {

                                Id = point.Id,
                                Name = point.Name,
                                DeviceType = lblTitle.Text,
                                Code = point.ComCode,
                                SignalType = point.DataType,
                                DevImage = string.IsNullOrEmpty(point.Image) ? string.Empty : point.Image,
                                Value = point.Value,
                                OffAlm = point.OffAlm,
                                Unit = point.Unit,
                                PointId = point.PointId,
                                PointName = point.PointName ,
                                UpdateTime = point.UpdateTime,
                                DeviceTypeId = typeId,
                                VideoId = point.VideoId,//摄像头Id
                                Power = point.Power,//电压
                                Signal = point.Signal,

                            };
                            if (i + 1 < pointArray.Length)
                            {
                                DevicePoint value2 = pointArray[i + 1];
                                dingliang.TwoPointId = value2.PointId;
                                dingliang.PointName2 = value2.PointName;
                                dingliang.Unit2 = value2.Unit;
                                dingliang.Value2 = value2.Value;
                            }
                            if (i + 2 < pointArray.Length)
                            {
                                DevicePoint param1 = pointArray[i + 2];
                                dingliang.Param1Point = param1.PointId;
                                dingliang.Param1 = GetModelByValue(param1.Value);
                            }
                            if (i + 3 < pointArray.Length)
                            {
                                DevicePoint param2 = pointArray[i + 3];
                                dingliang.Param2Point = param2.PointId;
                                dingliang.Param2 = param2.Value + dingliang.Unit2;
                            }
                            // The group's start index (0, 4, 8, ...) is stored so the list can be
                            // shown in server order, since the dictionary's enumeration order is
                            // not that order.
                            dingliang.OrderNo = i;
                            this.m_devices.TryAdd(dingliang.Id, dingliang);
                        }

                        lvwPoints.ItemsSource = this.m_devices.Values.OrderBy(item => item.OrderNo).ToList();
                        // Set only after the list is assigned; any failure or non-zero status
                        // leaves it at 0.
                        Thread.VolatileWrite(ref m_dataLoad, 1);
                    }
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }
       
        #endregion
        /// <summary>
        /// 计算定量模式
        /// </summary>
        /// <param name="param1"></param>
        /// <returns></returns>
        private string GetModelByValue(string param1)
        {
            string str_model = "标准模式";
            // Null or empty gives standard mode and 1 gives quantitative mode; any other integer
            // also gives standard mode, while text that is not an integer makes Convert.ToInt32
            // throw, which the caller's catch handles.
            if (string.IsNullOrEmpty(param1))//0标准模式,1定量模式
            {
                return str_model;
            }    
            if (Convert.ToInt32(param1) == 1)
            {
                str_model = "定量模式";
            }
            return str_model;
        }

        /// <summary>
        /// 左上角返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is refused while a switch wait is pending.
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    return;
                }
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (this.m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量任务正在执行");
                    // Returning true consumes the hardware back press, so the page stays.
                    return true;
                }
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    this.m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }
            // Once disposed, further back presses are consumed here.
            return true;
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var point = e.SelectedItem as DingLiangTypeList;
            if (point != null)
            {
                // The tapped row is copied into the shared CommonCache before DevicePage opens,
                // because DevicePage is given only the type id.
                CommonCache.GetInstance().DeviceName = point.Name;
                CommonCache.GetInstance().DeviceId = point.Id;
                CommonCache.GetInstance().DeviceCode = point.Code;
                CommonCache.GetInstance().VideoId = point.VideoId;
                CommonCache.GetInstance().Offline = !point.IsOnline;
                Navigation.PushAsync(new DevicePage(point.DeviceTypeId));
            }
            // Clearing the selection lets the same row be tapped again.
            lvwPoints.SelectedItem = null;
        }

        /// <summary>
        /// 气泡开关点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Users above level 3 are refused before any write.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // At most four switch waits may be pending at once.
            if (this.m_switchCount >= 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
                return;
            }
            if (sender is AbsoluteLayout aLayout)
            {
                var model = aLayout.BindingContext;
                if (model is DingLiangTypeList point)
                {
                    if (point.IsOnline)
                    {

                        if (point.SwitchDianCi)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }
                        // Writes the opposite of the current state: true sends "0", false sends
                        // "1".
                        string strSwitchValue = point.BooleanValue ? "0":"1";
                        var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, strSwitchValue);
                        if (result.Status == 0)
                        {
                            // Counted only after the write succeeds, so a failed write never
                            // blocks navigation.
                            Interlocked.Increment(ref this.m_switchCount);

                            point.SwitchDianCi = true;
                            var cts = new CancellationTokenSource();
                            // Registering the source lets the digital push handler cancel this
                            // wait when the device reports back.
                            m_tokenSources.TryAdd(point.PointId, cts);
                            try
                            {
                                // A cancelled delay throws, which is swallowed; timeout and
                                // cancellation both continue to the cleanup.
                                await Task.Delay(25000, cts.Token);
                            }
                            catch { }
                            m_tokenSources.TryRemove(point.PointId, out _);

                            // The decrement and the busy reset run on the main thread, where the
                            // push handler also changes SwitchDianCi.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Interlocked.Decrement(ref this.m_switchCount);

                                point.SwitchDianCi = false;

                            });
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }

                }
            }
        }
     
        #region 自定义Pop
        private async Task RequestAutoTask(DingLiangTypeList model, int status, float param1, float param2)
        {
            try
            {
                // Sends the device Id, the mode status and the quantity, with the remaining two
                // arguments passed from the caller as 0 and fixed at 0 here.
                var result = await ApiClient.GetInstance().PutDeviceAutoTask(model.Id,status,param1,param2,0);
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                if (result.Status == 0)
                {
                    // After success another confirm needs a new modify tap, since the selected row
                    // is cleared.
                    m_selectDevice = null;
                }
                else if (result.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The popup closes before validation, so after a rejected entry the user must reopen
            // it.
            ShowPopViews(false);
            string val = entry_dl.Text;
            float val1 = 0;
            // Empty input counts as 0, and 0 is accepted; other values must lie within 0.1 to
            // 1000. Example: "0.05" is rejected, "500" is sent as 500f.
            if (string.IsNullOrEmpty(val) || BitUtils.IsNumeric(val))
            {
                val1 = string.IsNullOrEmpty(val) ? 0 : Convert.ToSingle(val);
                if (val1 != 0 && (val1 < 0.1 || val1 > 1000))
                {
                    DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                    return ;

                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("定量值输入有误，请输入0.1~1000");
                return;
            }
            val = entry_dl.Text.Trim();
            if (m_selectDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            // Switch on sends status 1, off sends 0.
            int param1 = sw_tog.IsToggled ? 1 : 0;
            await RequestAutoTask(m_selectDevice, param1, val1, 0);
            
        }
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            if (bshow)
            {
                // Each opening resets the popup to switch on and quantity "0".
                sw_tog.IsToggled = true;
                entry_dl.Text = "0";
                
            }
            else
            {
                // Hiding the keyboard on close keeps it from staying over the list after the entry
                // loses its popup.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
        #endregion

        private void Modify_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                var model = grid.BindingContext;
                if (model is DingLiangTypeList point)
                {
                    
                    // A row whose BooleanValue is true is refused with a task-running alert and no
                    // popup.
                    if (point.BooleanValue)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                        return;
                    }
                  
                    ShowPopViews(true);
                    // The row is kept for ConfirmButton_Clicked, which sends the task for it.
                    this.m_selectDevice = point;

                }
            }
        }


    }
}
