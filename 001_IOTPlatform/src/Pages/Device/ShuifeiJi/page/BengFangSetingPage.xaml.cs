/*
 * Lists a device's points, loading them from the API the first time the page appears and then
 * keeping them current from pushed "Analog" and "Digital" messages matched by point id. Every
 * loaded point is kept in m_dictionary, and both the initial load and the message handlers change
 * those same models; on both paths, analog values are rounded for display by UpdatePointValues.
 * Tapping a switch sends the inverted value, marks the point busy and counts it in m_switchCount
 * until a matching Digital push or a 25-second timeout cancels its token. While any switch is
 * pending, both back paths refuse to leave; leaving calls Unsubscribe, sets m_disposed so later
 * pushes are ignored, and resets m_dataLoad. A popup writes a validated integer string to writable
 * points.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using zaldeVia.Services;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangSetingPage : ContentPage
    {
        /// <summary>
        /// Set once the page is left; the message handlers check it under the same lock, so pushes
        /// handled after that are dropped.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private readonly string m_deviceName;

       
        /// <summary>
        /// Count of switch commands still awaiting confirmation: incremented after a successful
        /// write and decremented when that point's token is cancelled. Back navigation is refused
        /// while it is above zero.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// 0 until the first OnAppearing loads and subscribes, then 1; reset to 0 on leaving, so a
        /// later OnAppearing would load and subscribe again.
        /// </summary>
        private int m_dataLoad;

        //行情事件令牌取消
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources =
            new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// Point models keyed by point id. They are the same instances given to the list, so
        /// updating a model here is how pushed values reach the rows.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();

        public BengFangSetingPage(int devId, string devName)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_deviceName = devName;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads and subscribes only once, not on every reappearance, for example after
            // returning from HistoricalDataPage.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                PointInit();                                    //参变量表
                AddNotify();
                // PointInit is async void, so this flag is set before the fetch has finished.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            //ai指示器
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        //消息订阅
        private void AddNotify()
        {
            // Analog pushes only replace the value and time of a known point; ids not in
            // m_dictionary are ignored. The work is moved to the main thread because it changes
            // models bound to the list.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {

            Device.BeginInvokeOnMainThread(() =>
            {
                lock (this)
                {
                    if (!m_disposed)
                    {
                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out var data))
                            {
                                data.Value = model.Value;
                                data.UpdateTime = model.Time;

                                // Reapplies the display rounding, so a pushed "1.23456" for a
                                // point named with 压力 is shown as "1.23".
                                UpdatePointValues(data);
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception, including a failed number conversion in
                            // UpdatePointValues, becomes this toast instead of escaping the
                            // handler.
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                }
            });
            });

            // Digital pushes also confirm a pending switch command for the same point.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out var data))
                                {
                                    data.Value = model.Value;
                                    data.UpdateTime = model.Time;
                                    // Clears the busy state as soon as the device reports back,
                                    // without waiting for the timeout.
                                    data.Switching1 = false;

                                    if (m_tokenSources.TryGetValue(model.PointId, out var tks))
                                    {
                                        // Cancelling runs the callback registered in
                                        // Switch_Tapped, which removes the token and decrements
                                        // m_switchCount. With no pending switch there is no token,
                                        // and only the value is updated.
                                        tks.Cancel();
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

        //开关数据初始化
        private async void PointInit()
        {

            try
            {
                // With id 0 nothing is fetched and the list stays empty.
                if (m_deviceId == 0)
                {
                    return;
                }
                var rest = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                if (rest.Status == 0 && rest.Result != null)
                {
                    // Cleared so a reload does not keep points from an earlier result.
                    m_dictionary.Clear();
                    // Dictionary enumeration order is not defined, so OrderNo keeps the server's
                    // order for sorting; three points get 1, 2 and 3.
                    int order = 1;
                    foreach (var point in rest.Result)
                    {
                        var pointModel = new PointDataModel
                        {
                            Id = point.Id,
                            Name = point.Name,
                            SignalType = point.SignalType,
                            DataType = point.DataType,
                            RwMode = point.RwMode,
                            Store = point.Store,
                            Value = point.Value,
                            Unit = point.Unit,
                            UpdateTime = point.UpdateTime
                        };

                        UpdatePointValues(pointModel);

                        pointModel.OrderNo = order++;
                        // If the server repeats an id, TryAdd keeps the first model, but the order
                        // counter has already advanced for the duplicate.
                        m_dictionary.TryAdd(pointModel.Id, pointModel);
                    }

                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //更改数据
        private void UpdatePointValues(PointDataModel pointModel)
        {
            // Only signal type 1 is rounded. Names containing 压力, EC, 液位 or 流量 get two decimals,
            // and 12.3456 becomes "12.35". Names with PH, 电压 or 电流 get one, and 7.06 becomes
            // "7.1". The first matching branch wins, and other names are left as sent.
            if (pointModel.SignalType == 1)     //AI 信号类型
            {
                if (pointModel.Name.Contains("压力") || pointModel.Name.ToUpper().Contains("EC") || pointModel.Name.Contains("液位") || pointModel.Name.Contains("流量"))
                {
                    var value = Convert.ToDouble(pointModel.Value);         //转2为小数数据
                    pointModel.Value = $"{value:F2}";
                }
                else if (pointModel.Name.ToUpper().Contains("PH") || pointModel.Name.Contains("电压") || pointModel.Name.Contains("电流"))
                {
                    var value = Convert.ToDouble(pointModel.Value);     //转1为小数数据
                    pointModel.Value = $"{value:F1}";
                }
            }
        }

        //返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A pending switch blocks leaving, so the token callbacks never outlive the page's
                // interest in them.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    //取消订阅
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    Navigation.PopAsync();
                    // Set inside the lock, so handlers queued on the main thread see it when they
                    // run.
                    m_disposed = true;
                }
                // Reset even if the page was already disposed.
                Thread.VolatileWrite(ref m_dataLoad, 0);
            }
        }

        //系统键返回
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
                    //取消订阅
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    Thread.VolatileWrite(ref m_dataLoad, 0);

                    return base.OnBackButtonPressed();
                }
            }
            // Reached when the page is already disposed; the press is consumed.
            return true;
        }
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            //跳转
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            // Users with Level above 3 may not write values.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is AbsoluteLayout container)
            {
                var point = container.BindingContext as PointDataModel;
                if (point != null)
                {
                    // Further taps are ignored while this point waits for confirmation.
                    if (point.Switching1)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                        return;
                    }

                    // Sends "0" when the point is on and "1" when it is off. The shown state is
                    // not changed here; it changes when the Digital push updates Value.
                    var rest = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                    if (rest.Status == 0)
                    {
                        //开关增   设备锁
                        Interlocked.Increment(ref m_switchCount);
                        point.Switching1 = true;

                        //开关切换超时操作
                        //延时取消
                        var tks = new CancellationTokenSource(25000);
                        // Stored by point id so that the Digital handler can cancel it early.
                        m_tokenSources.TryAdd(point.Id, tks);

                        //响应取消
                        tks.Token.Register(() =>
                        {
                            m_tokenSources.TryRemove(point.Id, out _);
                            Interlocked.Decrement(ref m_switchCount);

                            Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                        });
                    }
                    else
                    {
                        //开关状态消息提示
                        DependencyService.Get<IMessage>().ShortAlert(rest.Msg);
                    }
                }
            }
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var point = e.SelectedItem as PointDataModel;
            if (point != null)
            {
                // Points with Store 0 have no history page to open.
                if (point.Store == 0)
                {
                    lvwPoints.SelectedItem = null;
                    return;
                }
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
            }

            // Clearing the selection lets the same row raise ItemSelected again on the next tap.
            lvwPoints.SelectedItem = null;
        }


        //修改页面显示
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var btn = (Button)sender;
            // Only the confirm button saves; any other button just closes the popup.
            if (btn == Entry_Confirm)           //保存 
            {
                var point = m_currentEntry.BindingContext as PointDataModel;
                if (point != null)
                {
                    // Points with RwMode 0 are not written, and the popup simply closes.
                    if (point.RwMode != 0)
                    {
                        try
                        {
                            string value = Entry_Number.Text.Trim();
                            // The trimmed text must pass BitUtils.IsVoildInt before it is sent.
                            if (BitUtils.IsVoildInt(value))
                            {
                                var rest = await ApiClient.GetInstance().SetPointValueAsync(point.Id, value);
                                if (rest.Status == 0)
                                {

                                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                                    // The entry shows the sent value at once instead of waiting
                                    // for a push.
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
            }
            ShowPopViews(false);

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }


        /// <summary>
        /// Entry whose point the popup edits: either the focused entry from the list, or a
        /// temporary one made by AnalogWriteControl_Tapped. It must be set before ShowPopViews
        /// runs, because both showing and hiding the popup use it.
        /// </summary>
        private CustomEntry m_currentEntry;
        private void Blue_PWD_Focused(object sender, FocusEventArgs e)
        {
            var entry = sender as CustomEntry;
            if (entry != null)
            {
                m_currentEntry = entry;
                if (m_currentEntry.IsFocused)
                {
                    ShowPopViews(true);
                }
            }
            // The keyboard is hidden because input goes through the popup's Entry_Number.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        //模拟量输出修改
        private void AnalogWriteControl_Tapped(object sender, EventArgs e)
        {
            // A throwaway entry that only carries the tapped view's BindingContext, so the popup
            // and Button_Clicked can treat both cases alike.
            m_currentEntry = new CustomEntry { BindingContext = ((View)sender).BindingContext };
            ShowPopViews(true);
        }
        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // Cleared each time; the placeholder then shows the point's current value.
                Entry_Number.Text = "";

                PointDataModel pointModel = m_currentEntry.BindingContext as PointDataModel;
                if (pointModel != null)
                {
                    Entry_Number.Placeholder = pointModel.Value;
                }
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
                // Unfocusing lets the same entry raise Focused again on its next tap.
                m_currentEntry.Unfocus();
            }
        }
    }
}
