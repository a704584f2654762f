/*
 * Loads the points of one device type from the API, groups them three at a time into one list row
 * per device, and shows the rows in API order. After a load succeeds, the page subscribes to
 * "Analog" push messages and writes each pushed value and time into the matching row on the main
 * thread. The load and the push handler share m_dictionary, which is keyed by device id.
 * m_dataLoad stops later appearances from reloading. m_disposed is guarded by lock(this) and is
 * set when the page is left, after which push updates are skipped.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 控制列表页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeControlTemplatePage : ContentPage
    {
        /// <summary>
        /// Set once, by the first back-button or swipe-back exit; the push handler and both back
        /// handlers check it under lock(this), so each acts at most once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 数据集合，下标为设备id
        /// </summary>
        private readonly ConcurrentDictionary<int, ThreeDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, ThreeDeviceTypeList>();
        /// <summary>
        /// 设备分类Id
        /// </summary>
        private readonly int m_typeId;

        /// <summary>
        /// Stays 0 until a load returns status 0 with a non-null result, then becomes 1; if a load
        /// fails it stays 0, so the next appearance retries.
        /// </summary>
        private int m_dataLoad;

        public ThreeControlTemplatePage(string name, int typeId)
        {
            InitializeComponent();

            this.m_typeId = typeId;
            this.lblTitle.Text = name;
        }

        /// <summary>
        /// 页面出现
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Returning from DevicePage raises OnAppearing again, but once the flag is 1 no new
            // request or second subscription is made.
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                // Subscribes only if this load succeeded.
                if (Thread.VolatileRead(ref this.m_dataLoad) == 1)
                    AddNotify();
            }
        }


        /// <summary>
        /// 中心推送
        /// </summary>
        private void AddNotify()
        {
            // The null source argument accepts messages from any LoginPage instance.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
            {
                // Row properties are updated on the main thread because the list shows them.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!this.m_disposed)
                        {
                            try
                            {
                                // Messages for device ids not in the dictionary are ignored.
                                if (this.m_dictionary.TryGetValue(model.DeviceId, out ThreeDeviceTypeList value))
                                {
                                    // 第一个点
                                    if (value.PointId == model.PointId)
                                    {
                                        value.Value = Convert.ToString(model.Value);
                                    }
                                    // 第二个点
                                    else if (value.TwoPointId == model.PointId)
                                    {
                                        value.Value2 = Convert.ToString(model.Value);
                                    }
                                    // 第三个点
                                    else if (value.ThreePointId == model.PointId)
                                    {
                                        value.Value3 = Convert.ToString(model.Value);
                                    }

                                    // Runs even when the point id matches none of the three slots,
                                    // so only the time changes in that case.
                                    value.UpdateTime = model.Time;
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);
        }

        /// <summary>
        /// 请求设备类型数据
        /// </summary>
        private async System.Threading.Tasks.Task RequestDeviceTypeData(int typeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(typeId);

                // The indicator is hidden for any returned status, but it stays running if the
                // call throws.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // On a non-zero status or a null result, the list and m_dataLoad are left
                // unchanged.
                if (result.Status == 0 && result.Result != null)
                {
                    var data = result.Result;
                    // Clears the dictionary so rows from an earlier load cannot remain.
                    this.m_dictionary.Clear();

                    // Each device's points arrive as consecutive triples, and the device fields
                    // come from the first point of each triple. For example, with 7 points, rows
                    // start at indexes 0, 3 and 6; the row at 3 takes points 3, 4 and 5, and the
                    // row at 6 has only its first slot filled.
                    for (int i = 0; i < data.Length; i += 3)
                    {
                        var point = data[i];
                        var one = new ThreeDeviceTypeList
                        {
                            Id = point.Id,
                            Name = point.Name,
                            DeviceType = this.lblTitle.Text,
                            Code = point.ComCode,
                            SignalType = point.DataType,
                            DevImage = string.IsNullOrEmpty(point.Image) ? string.Empty : point.Image,
                            Value = point.Value,
                            OffAlm = point.OffAlm,
                            Unit = point.Unit,
                            PointId = point.PointId,
                            PointName = point.PointName,
                            UpdateTime = point.UpdateTime,
                            DeviceTypeId = typeId,
                            VideoId = point.VideoId,
                            Power = point.Power,
                            Signal = point.Signal,
                        };

                        // Guards the last, partial triple.
                        if (i + 1 < data.Length)
                        {
                            var point2 = data[i + 1];

                            one.PointName2 = point2.PointName;
                            one.Unit2 = point2.Unit;
                            one.TwoPointId = point2.PointId;
                            one.Value2 = point2.Value;
                            one.TwoUpdateTime = point2.UpdateTime;
                        }

                        if (i + 2 < data.Length)
                        {
                            var point2 = data[i + 2];

                            one.PointNames = point2.PointName;
                            one.ThreePointId = point2.PointId;
                            one.Unit3 = point2.Unit;
                            one.Value3 = point2.Value;
                            one.ThreeUpdateTime = point2.UpdateTime;
                        }

                        one.OrderNo = i;

                        // If two triples share an Id, TryAdd keeps the first and drops the later
                        // one.
                        this.m_dictionary.TryAdd(one.Id, one);
                    }

                    // Pushes change the same row objects that this list holds, so updates appear
                    // without rebuilding ItemsSource.
                    this.lvwPoints.ItemsSource = this.m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    Thread.VolatileWrite(ref this.m_dataLoad, 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        /// <summary>
        /// 返回按钮
        /// </summary>
        private void IbtnBack_Click(Object sender, EventArgs e)
        {
            // Shares the lock with the push handler, so no update runs after m_disposed is set; a
            // second tap does nothing.
            lock (this)
            {
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    // PopAsync is not awaited; m_disposed is set right after it starts.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 右划返回之前
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }

                // Once the page is already disposed, the back press is consumed.
                return true;
            }
        }

        /// <summary>
        /// Item选择
        /// </summary>
        private void LwvDevice_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            // Selections that are not ThreeDeviceTypeList rows are ignored.
            var item = e.SelectedItem as ThreeDeviceTypeList;
            if (item != null)
            {
                // Writes the selected device into the shared CommonCache before pushing DevicePage
                // with the row's type id.
                CommonCache.GetInstance().DeviceName = item.Name;
                CommonCache.GetInstance().DeviceId = item.Id;
                CommonCache.GetInstance().DeviceCode = item.Code;
                CommonCache.GetInstance().VideoId = item.VideoId;
                this.Navigation.PushAsync(new DevicePage(item.DeviceTypeId));
            }

            // Clearing the selection lets the same row be tapped again; the handler it re-triggers
            // gets a null item and skips navigation.
            this.lvwPoints.SelectedItem = null;
        }
    }
}
