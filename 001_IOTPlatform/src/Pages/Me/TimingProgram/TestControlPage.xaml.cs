/*
 * Lists the data points of one device and lets the user switch writable boolean points on or off
 * through the remote API. The constructor stores the device id, and each time the page appears
 * PointInit fetches the points, rebuilds the id-keyed dictionary and rebinds the list. Tapping a
 * switch cell checks the point, sends the new state and, on success, reloads every point.
 */
using Iiot.Api;
using Iiot.Api.Models;
using zaldeVia.Services;
using IOTPlatform.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.DataLogic;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestControlPage : ContentPage
    {
        /// <summary>
        /// Set after the first PopAsync, so repeated back taps, checked under the lock, pop the
        /// page only once.
        /// </summary>
        private bool m_disposed;
        private int m_deviceId;
        /// <summary>
        /// Keyed by point id; PointInit clears and refills it, and its values become the list's
        /// items.
        /// </summary>
        private Dictionary<int, PointDataModel> m_pointTionary = new Dictionary<int, PointDataModel>();

        public TestControlPage(int id)
        {
            InitializeComponent();
            m_deviceId = id;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.PointInit();
        }

        #region Button
        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            lock (this)
            {
                if (m_disposed == false)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Switch_Tapped(object sender, System.EventArgs e)
        {

            // The tapped cell's BindingContext is the point; its first child must be the Switch
            // and its second the ActivityIndicator, or nothing happens.
            if (sender is AbsoluteLayout layout)
            {
                 PointDataModel point = layout.BindingContext as PointDataModel;
                if (point == null) return;
                // RwMode 0 marks a read-only point, which is refused before any request.
                if (point.RwMode == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备为只读");
                    return;
                }

                // The request asks for the opposite state: true here sends false with OpenSpan 0,
                // while false sends true only when OpenSpan is above 0, so 30 passes and 0 is
                // refused.
                bool booleanValue = point.BooleanValue;
                if (booleanValue) //如果是打开，则设置定时开启时间为0
                    point.OpenSpan = 0;
                else //如果是关闭，则检测开启时间不能为0
                {
                    if (point.OpenSpan <= 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("开启时间不能为0");
                        return;
                    }
                }

                var view = layout.Children[0];

                if (view is Switch swBooleanValue)
                {
                    view = layout.Children[1];
                    if (view is ActivityIndicator indicator)
                    {
                        if (!CommonCache.GetInstance().Offline)
                        {
                            // The running indicator doubles as a busy flag, so a tap during a
                            // pending request sends nothing.
                            if (indicator.IsRunning)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            try
                            {
                                indicator.IsRunning = true;
                                indicator.IsVisible = true;
                                Result result = await ApiClient.GetInstance().SetPointTimeOpenSpanAsync(point.Id, point.OpenSpan, !booleanValue);
                                if (result.Status == 0)
                                {
                                    // The switch is flipped only after status 0, then the points
                                    // are reloaded to show the server's values.
                                    swBooleanValue.IsToggled = !swBooleanValue.IsToggled;
                                    this.PointInit();
                                }
                                else
                                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                            }
                            catch (System.Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                            finally
                            {
                                // Runs after success, error status or exception alike, so the cell
                                // never stays marked busy.
                                indicator.IsRunning = false;
                                indicator.IsVisible = false;
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                }
            }
        }

        void LvwPoints_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Because it is async void, callers cannot await it, and the list updates whenever the
        /// request finishes.
        /// </summary>
        async void PointInit()
        {
            try
            {
                if (m_deviceId == 0) return;
                ArrayResult<IotPoint> resut = await ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
                if (resut.Status == 0)
                {
                    IotPoint[] points = resut.Result;
                    if (points != null)
                    {
                        // Cleared only after a successful, non-null response, so a failed load
                        // keeps the previous points.
                        m_pointTionary.Clear();
                        foreach (IotPoint iotPoint in points)
                        {
                            PointDataModel dataModel = new PointDataModel
                            {
                                Id = iotPoint.Id,
                                Name = iotPoint.Name,
                                SignalType = iotPoint.SignalType,
                                DataType = iotPoint.DataType,
                                RwMode = iotPoint.RwMode,
                                Value = iotPoint.Value,
                                Unit = iotPoint.Unit,
                                UpdateTime = iotPoint.UpdateTime
                            };
                            // Add throws on a repeated Id, and that exception ends in the catch
                            // below with the network message.
                            m_pointTionary.Add(dataModel.Id, dataModel);
                        }
                        // A new list is assigned each time, so the list view rebinds to the fresh
                        // points.
                        lvwPoints.ItemsSource = m_pointTionary.Values.ToList();
                    }
                }
            }
            catch (System.Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
