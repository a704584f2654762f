/*
 * Shows one device's points and keeps their values current from "Digital" pushes, with controls to
 * change a value. PointInitAsync loads the points once: the first goes to lvwPoints and the rest
 * to CvwPoints, each as a PointDataModel kept by Id in one of two dictionaries. The message
 * handler from AddNotify updates those same models in place and cancels a switch's pending wait.
 * Switch_Tapped toggles a point and then blocks further switching and back navigation until the
 * push arrives or 25 seconds pass. The popup entry path (CustomEntry_Focused then Button_Clicked)
 * writes a typed value to the point chosen last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Utils;
using IOTPlatform.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KillLampPointPage : ContentPage
    {
        /// <summary>
        /// True while no switch command is waiting for confirmation; Switch_Tapped, the back button
        /// and IbtnBack_Click all check it before acting.
        /// </summary>
        private bool m_switchesNumber = true;

        /// <summary>
        /// Set once the page is left, so later pushes are dropped and a second back press does
        /// nothing.
        /// </summary>
        private bool m_disposed;

        private int m_deviceId;

        private string m_deviceName;

        /// <summary>
        /// Holds only the first point returned for the device, keyed by point Id, and feeds
        /// lvwPoints.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();

        /// <summary>
        /// Holds every point after the first, keyed by Id, and feeds CvwPoints.
        /// </summary>
        private readonly ConcurrentDictionary<int, PointDataModel> m_pointTionary = new ConcurrentDictionary<int, PointDataModel>();

        /// <summary>
        /// Point whose entry was focused last; Button_Clicked writes the popup value to it.
        /// </summary>
        private PointDataModel m_selectModel;

        /// <summary>
        /// One token per point with a switch wait in progress, so a matching push can end that wait
        /// early.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

        /// <summary>
        /// Stays 0 until the first load finishes, then 1; read and written with volatile access.
        /// </summary>
        private int m_dataLoad;

        public KillLampPointPage(string name, int id)
        {
            InitializeComponent();
            m_deviceId = id;
            m_deviceName = name;
            lblTitle.Text = name;
            // Semi-transparent black backdrop shown behind the value popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loads and subscribes only on the first appearance, so coming back from a pushed page
            // such as the history view neither reloads the list nor adds a second subscription.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();
                await PointInitAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
            {
                // The push can arrive off the UI thread, so model changes that drive bindings are
                // moved to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        // After the page is left, pushes are ignored.
                        if (m_disposed)
                        {
                            return;
                        }
                        try
                        {
                            // A point may be in either dictionary, so both are searched; Ids found
                            // in neither are ignored.
                            if (m_dictionary.TryGetValue(model.PointId, out var value) || m_pointTionary.TryGetValue(model.PointId, out value))
                            {
                                value.Value = model.Value;
                                value.UpdateTime = model.Time;
                                // Clears the busy mark and cancels the token, so the 25-second
                                // wait in Switch_Tapped ends at once for this point.
                                value.Switching1 = false;
                                if (m_tokenSources.TryGetValue(model.PointId, out var value2))
                                {
                                    value2.Cancel();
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

        private async Task PointInitAsync()
        {
            // A zero Id, a non-zero status or a null result returns early and leaves both lists as
            // they were.
            if (m_deviceId == 0)
            {
                return;
            }
            ArrayResult<IotPoint> devicePointsAsync = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
            if (devicePointsAsync.Status != 0)
            {
                return;
            }
            IotPoint[] result = devicePointsAsync.Result;
            if (result == null)
            {
                return;
            }
            m_dictionary.Clear();
            m_pointTionary.Clear();
            // OrderNo is 1-based in server order. For three points A, B, C: A gets 1 and is the
            // only item in lvwPoints, B and C get 2 and 3 in CvwPoints.
            int num = 1;
            int num2 = 0;
            IotPoint[] array = result;
            foreach (IotPoint iotPoint in array)
            {
                PointDataModel pointDataModel = new PointDataModel
                {
                    Id = iotPoint.Id,
                    Name = iotPoint.Name,
                    SignalType = iotPoint.SignalType,
                    DataType = iotPoint.DataType,
                    RwMode = iotPoint.RwMode,
                    Value = iotPoint.Value,
                    Unit = iotPoint.Unit,
                    UpdateTime = iotPoint.UpdateTime,
                    OrderNo = num++
                };
                if (num2 == 0)
                {
                    // TryAdd keeps the first model for an Id; a repeated Id is dropped.
                    m_dictionary.TryAdd(pointDataModel.Id, pointDataModel);
                }
                else
                {
                    m_pointTionary.TryAdd(pointDataModel.Id, pointDataModel);
                }
                num2++;
            }
            // Lists are rebuilt from the dictionaries, sorted by OrderNo, since dictionary order
            // is not defined.
            lvwPoints.ItemsSource = m_dictionary.Values.OrderBy((PointDataModel item) => item.OrderNo).ToList();
            CvwPoints.ItemsSource = m_pointTionary.Values.OrderBy((PointDataModel item) => item.OrderNo).ToList();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Leaving is blocked while a switch waits for confirmation.
                if (!m_switchesNumber)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                }
                else if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    base.Navigation.PopAsync();
                    // Marks the page as left after popping, so AddNotify's handler stops updating
                    // the models.
                    m_disposed = true;
                }
            }
        }

        private void Alarms_Tapped(object sender, EventArgs e)
        {
            base.Navigation.PushAsync(new AlarmPage(m_deviceId, m_deviceName));
        }

        private void Text_Click(object sender, EventArgs e)
        {
            // The grid's binding context is the point row it belongs to.
            if ((sender as Grid) is Grid { BindingContext: PointDataModel bindingContext })
            {
                base.Navigation.PushAsync(new HistoricalDataPage(bindingContext.Id, bindingContext.Name, bindingContext.Unit));
            }
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // The system keyboard is hidden because the value is typed into the popup entry
            // instead.
            DependencyService.Get<IOTPlatform.Services.IKeyboardHelper>().HideKeyboard();
            if ((sender as IOTPlatform.Views.CustomEntry) is IOTPlatform.Views.CustomEntry { BindingContext: PointDataModel bindingContext })
            {
                // Opens the popup with the point's current value as placeholder and remembers the
                // point for Button_Clicked.
                ShowPopViews(bshow: true, bindingContext.Value);
                m_selectModel = bindingContext;
            }
        }

        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                // Only the placeholder is set; any text left in Entry_Number from earlier stays.
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            base.Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Users with Level above 3 are refused before any button is handled.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            else if ((Button)sender == Entry_Confirm)
            {
                try
                {
                    string text = Entry_Number.Text;
                    if (string.IsNullOrEmpty(text))
                    {
                        // An empty entry closes the popup and returns, so the keyboard hide at the
                        // end is skipped on this path.
                        ShowPopViews(bshow: false, "");
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    // Text is sent only if BitUtils.IsVoildInt accepts it.
                    if (BitUtils.IsVoildInt(text))
                    {
                        var data = await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id, text);
                        if (data.Status == 0)
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改成功");
                            // Updates the local model right away instead of waiting for a push.
                            m_selectModel.Value = text;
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
            ShowPopViews(bshow: false, "");
            DependencyService.Get<IOTPlatform.Services.IKeyboardHelper>().HideKeyboard();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(bshow: false, "");
        }

        private void OpenTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This grid is bound to a KillLampPointViewModel rather than a single point, and opens
            // the history for its ZeroModel.
            if ((sender as Grid) is Grid { BindingContext: KillLampPointViewModel bindingContext })
            {
                PointDataModel zeroModel = bindingContext.ModelResult.Result.ZeroModel;
                base.Navigation.PushAsync(new HistoricalDataPage(zeroModel.Id, zeroModel.Name, zeroModel.Unit));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_switchesNumber)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
                    // Returning true consumes the back press, so the page stays while a switch is
                    // pending or after it was already left.
                    return true;
                }
                if (m_disposed)
                {
                    return true;
                }
                MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                m_disposed = true;
            }
            // Otherwise navigation goes on as normal.
            return base.OnBackButtonPressed();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel pointDataModel)
            {
                base.Navigation.PushAsync(new HistoricalDataPage(pointDataModel.Id, pointDataModel.Name, pointDataModel.Unit));
            }
            // Clearing the selection lets the same row open again; the resulting null selection
            // fails the type check above.
            lvwPoints.SelectedItem = null;
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            if (!m_switchesNumber)
            {
                return;
            }
            // The stack's binding context must be a PointDataModel.
            if ((sender as StackLayout) is StackLayout { BindingContext: var bindingContext } && bindingContext is PointDataModel { } point)
            {
                if (CommonCache.GetInstance().Offline)
                {
                    await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    return;
                }
                if (point.Switching1)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                // Sends the opposite of the current state: "0" when BooleanValue is true,
                // otherwise "1".
                var data = await ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                if (data.Status == 0)
                {
                    point.Switching1 = true;
                    // Switching is blocked for every point, not only this one, until the wait
                    // ends.
                    m_switchesNumber = false;
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.Id, cancellationTokenSource);
                    try
                    {
                        // Waits up to 25 seconds; a push for this point cancels the token and ends
                        // the wait early, and the empty catch absorbs that cancellation.
                        await Task.Delay(25000, cancellationTokenSource.Token);
                    }
                    catch
                    {
                    }
                    // The token is removed before the flags are reset, so a later push does not
                    // cancel a token that is no longer used.
                    m_tokenSources.TryRemove(point.Id, out var _);
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
                    {
                        point.Switching1 = false;
                        m_switchesNumber = true;
                    });
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络异常");
                }
            }
        }
    }
}
