/*
 * Shows one timing plan and lets the user edit or delete it: its start and end dates, an
 * interval-day mode, its operations (open time plus duration) and the points it controls. Each
 * time the page appears with m_dataLoad at 0, it loads operations, then points, then subscribes to
 * "Digital" push messages that update the loaded points in place. After that m_dataLoad is set to
 * 1. Edits go straight to ApiClient and, on success, are copied to the shared TimingPlanList
 * instance. Leaving by the back button or IbtnBack unsubscribes and sets m_disposed, which late
 * push handlers check under lock(this).
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using Iiot.Timing.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Me.Timing;
using IOTPlatform.Utils;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using IOTPlatform.DataLogic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Point = Iiot.Timing.Models.Point;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingInfoPage : ContentPage
    {
        /// <summary>
        /// Loaded points keyed by PointId, so a push message can find its point without searching;
        /// filled only by InitPoint.
        /// </summary>
        ConcurrentDictionary<long, Point> m_dictionary = new ConcurrentDictionary<long, Point>();

        /// <summary>
        /// DeviceId mapped to that device's point addresses joined by commas, for example device 7
        /// with addresses 3 and 5 gives "3,5"; handed to TimingPointPage when adding points.
        /// </summary>
        ConcurrentDictionary<int, string> m_devicePointDict = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Set once the page has unsubscribed from push messages; read under lock(this) so a queued
        /// push callback does not touch a page that is leaving.
        /// </summary>
        private bool m_disposed;

        private readonly long m_id;

        /// <summary>
        /// 0 until a load finishes and again after the page disappears, so each reappearance
        /// reloads; also used by EntryModel_TextChanged to ignore text changes made before loading
        /// finishes.
        /// </summary>
        private int m_dataLoad;

        public TimingInfoPage(TimingPlanList plan)
        {
            InitializeComponent();
            m_id = plan.Id;
            lblName.Text = plan.Name;
            lblstartData.Date = Convert.ToDateTime(plan.StartDate);
            lblendData.Date = Convert.ToDateTime(plan.EndDate);
            // Handlers are attached after the initial dates are assigned, so setting those dates
            // does not send an update request.
            lblendData.DateSelected += DpEndDate_Click;
            lblstartData.DateSelected += DpStartDate_Click;
            // Setting this text raises TextChanged while m_dataLoad is still 0, so the handler
            // returns without calling the server.
            entry_model.Text = plan.Mode.ToString();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Operations and points are awaited in order, and the subscription comes after the
                // points, so pushes arriving before then find no entry and are dropped.
                await IninOperations();

                await InitPoint();

                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resetting the flag makes the next OnAppearing fetch operations and points again,
            // which picks up changes made on the pages this one pushes.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (LoginPage sender, MessagePushModel model) =>
            {
                // Push handlers can arrive off the UI thread; the update is moved to the main
                // thread because the points are bound to lvwPoint.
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
                            // Only points already loaded are updated; the Point object is the same
                            // one in the list view's ItemsSource, so the change is made on the
                            // bound item.
                            if (m_dictionary.TryGetValue(model.PointId, out var item))
                            {
                                item.Value = model.Value;
                                item.UpdateTime = model.Time;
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

        private async Task InitPoint()
        {
            try
            {
                // Both dictionaries are cleared before the request, so a non-zero status leaves
                // them empty while lvwPoint keeps its previous items.
                m_dictionary.Clear();
                m_devicePointDict.Clear();
                var ret = await ApiClient.GetInstance().GetTimingPlanPointsAsync(m_id);
                if (ret.Status != 0)
                {
                    return;
                }

                if (ret.Result != null)
                {
                    foreach (TimingPoint tp in ret.Result)
                    {

                        Point point = new Point()
                        {
                            Id = tp.Id,
                            DeviceName = tp.DeviceName,
                            DeviceId = tp.DeviceId,
                            ComCode = tp.ComCode,
                            DeviceType = tp.DeviceType,
                            TypeId = tp.TypeId,
                            PointId = tp.PointId,
                            BoolValue = tp.Value,
                            Address = tp.Address,
                            UpdateTime = DateTime.TryParse(tp.UpdateTime, out var datetime) ? datetime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = tp.Status
                        };
                        // TryAdd keeps the first point when two share a PointId; the address map
                        // below still gets every address.
                        m_dictionary.TryAdd(point.PointId, point);

                        // Addresses for a device already seen are appended after a comma; the
                        // first address starts the entry.
                        if (m_devicePointDict.ContainsKey(point.DeviceId))
                        {
                            m_devicePointDict.TryGetValue(point.DeviceId, out string addressS);
                            addressS += ",";
                            addressS += point.Address.ToString();
                            m_devicePointDict[point.DeviceId] = addressS;
                        }
                        else
                        {
                            m_devicePointDict.TryAdd(point.DeviceId, point.Address.ToString());
                        }
                    }

                }
                // Clearing first and then binding a new list makes the view rebind even though the
                // dictionary object is the same.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_dictionary.Values.ToList();
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task IninOperations()
        {
            // Built locally and assigned after the try, so a parse error mid-loop still shows the
            // operations parsed before it.
            List<Operation> operList = new List<Operation>();
            try
            {
                var ret = await ApiClient.GetInstance().GetTimingPlanOperationsAsync(m_id);
                if (ret.Status != 0)
                {
                    return;
                }

                if (ret.Result != null)
                {
                    foreach (var item in ret.Result)
                    {
                        // TimeSpan.Parse throws on an unreadable time, which lands in the catch
                        // and shows the network alert.
                        TimeSpan timeOpen = TimeSpan.Parse(item.OpenTime);
                        TimeSpan timeClose = TimeSpan.Parse(item.CloseTime);
                        // CloseTime is turned into a duration: open 08:00 and close 10:30 give
                        // 02:30:00; a close time earlier than the open time gives a negative span.
                        TimeSpan closeSpan = timeClose.Add(-timeOpen);

                        operList.Add(new Operation() { Id = item.Id, OpenTime = timeOpen.ToString(), CloseTime = closeSpan.ToString() });
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            lvwDevices.ItemsSource = operList;
            // Each row gets 50 units, so three operations request a height of 150.
            lvwDevices.HeightRequest = operList.Count * 50;
        }

        void DpEndDate_Click(object sender, DateChangedEventArgs e)
        {
            DataEndMethodAsync();
        }

        async void DataEndMethodAsync()
        {
            if (string.IsNullOrEmpty(lblendData.Date.ToString()))
            {
                await DisplayAlert(string.Empty, "没有输入日期，请重新填写", "确定");
                return;
            }

            // The server receives the date as yyyy-MM-dd, and the same string is stored on the
            // shared plan.
            String Review = lblendData.Date.ToString("yyyy-MM-dd");
            try
            {
                var ret = await ApiClient.GetInstance().ModifyTimingEndDataPathAsync(m_id, Review);
                if (ret.Status != 0)
                {
                    // Status -2 means the login token was rejected; the page then logs out instead
                    // of reporting a failed edit.
                    if (ret.Status == -2)
                    {
                        await ResultTokenInvalid();
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "修改失败", "确定");
                    }
                    return;
                }
                else
                {
                    // The shared plan instance is updated only after the server accepts the
                    // change.
                    TimingPlanList.GetInstance().EndDate = Review;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void DpStartDate_Click(object sender, DateChangedEventArgs e)
        {
            startDataMethodAsync();
        }

        async void startDataMethodAsync()
        {
            if (string.IsNullOrEmpty(lblstartData.Date.ToString()))
            {
                await DisplayAlert(string.Empty, "没有输入日期，请重新填写", "确定");
                return;
            }

            // Same flow as DataEndMethodAsync, but for the start date and its endpoint.
            string Review = lblstartData.Date.ToString("yyyy-MM-dd");
            try
            {
                var ret = await ApiClient.GetInstance().ModifyTimingStartDataPathAsync(m_id, Review);
                if (ret.Status != 0)
                {                  
                    if (ret.Status == -2)
                    {
                        await ResultTokenInvalid();
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "修改失败", "确定");
                    }
                    return;
                }
                else
                {
                    TimingPlanList.GetInstance().StartDate = Review;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async Task ResultTokenInvalid()
        {
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            // Clearing the login flag before popping to root leaves the app in the logged-out
            // state for the root page.
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // lock(this) and m_disposed make a second tap a no-op, so the page is not popped twice
            // or unsubscribed twice.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                // The first back press unsubscribes and lets the base handle navigation; later
                // presses return true, which consumes the press.
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        void Name_Tapped(object sender, EventArgs e)
        {

        }

        async void RemoveTiming_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 may not delete; the check runs before the confirmation
            // dialog.
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                var select = await DisplayAlert(string.Empty, "是否要删除定时程序?", "是", "否");
                if (select)
                {
                    // The result of the delete is not checked; the page pops whenever the call
                    // returns without throwing.
                    await ApiClient.GetInstance().DeleteTimingPlansAsync(m_id);
                    await Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var operation = e.SelectedItem as Operation;
            if (operation != null)
            {
                Navigation.PushAsync(new ModifyOperationTimePage(operation.Id, operation.OpenTime, operation.CloseTime));
            }
            // Clearing the selection lets the same row be chosen again; the null check above
            // covers the event that clearing raises.
            lvwDevices.SelectedItem = null;
        }

        void LvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var point = e.SelectedItem as Point;
            if (point != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.PointId, point.DeviceName, string.Empty));
            }
            lvwPoint.SelectedItem = null;
        }
        /// <summary>
        /// Overload for the tap event, using e.Item rather than e.SelectedItem; it opens the same
        /// history page as the selection handler.
        /// </summary>
        void LvwPoint_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            var point = e.Item as Point;
            if (point != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.PointId, point.DeviceName, string.Empty));
            }
            lvwPoint.SelectedItem = null;
        }
        async void AddOperation_Click(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OperationPlanPage(m_id));
        }

        async void AddPoint_Click(object sender, EventArgs e)
        {
            // Passes the address map itself, not a copy, so TimingPointPage sees this page's
            // current point addresses.
            await Navigation.PushAsync(new TimingPointPage(this.m_id, m_devicePointDict));
        }

        void StartDateTime_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ModifyTimingStartDateTime(m_id, TimingPlanList.GetInstance().StartDate));
        }

        void EndDateTime_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ModifyTimingEndTimePage(m_id, TimingPlanList.GetInstance().StartDate));
        }

        async void EntryModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips changes made while the page is not loaded, including the text set in the
            // constructor.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }

            if (e.NewTextValue == null || e.NewTextValue.Length == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入间隔天数");
                return;
            }

            if(!BitUtils.IsVoildInt(e.NewTextValue))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效正整数");
                return;
            }

            int intNum = Convert.ToInt32(e.NewTextValue);
            DateTime end = Convert.ToDateTime(lblendData.Date);
            DateTime start = Convert.ToDateTime(lblstartData.Date);
            
            // Whole days between the picked dates; with start and end 10 days apart, entering 12
            // is rejected here.
            int  TheDaysOfTwoDay = end.Subtract(start).Days;
            if(intNum > TheDaysOfTwoDay)
            {
                DependencyService.Get<IMessage>().ShortAlert("添加失败，间隔时间无效");
                return;
            }
            // Range check runs after the date check, so with a 30-day range, 16 is rejected here
            // and 0 through 15 are accepted.
            if(intNum > 15 || intNum < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("间隔天数范围0~15,包含区间边界值");
                return;
            }
            try
            {
                var ret = await ApiClient.GetInstance().ModifyTimingModePathAsync(m_id, intNum);
                if (ret.Status != 0)
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                    return;
                }
                else
                {
                    // The shared plan's Mode changes only when the server reports status 0.
                    TimingPlanList.GetInstance().Mode = intNum;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async void Remove_Tapped(object sender, EventArgs e)
        {
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The ImageButton's grandparent is taken as its ViewCell; the cell's BindingContext is
            // the Operation on that row.
            var viewCell = ((sender as ImageButton).Parent.Parent) as ViewCell;
            if(viewCell != null)
            {
                var mod = viewCell.BindingContext as Operation;

                var select = await DisplayAlert(string.Empty, "是否要删除计划?", "是", "否");
                if(select)
                {
                  var ret = await ApiClient.GetInstance().DeleteOperationsAsync(mod.Id);
                    if(ret.Status == 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        // Operations are reloaded from the server after a delete instead of
                        // removing the row locally.
                        await IninOperations();
                    }
                    else
                    {
                        // On failure the server's own message is shown.
                        DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                    }
                }
                else
                {
                    return;
                }


            }
        }

        async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Same cell lookup as Remove_Tapped, but the row is bound to a Point and it is deleted
            // by its Id, not its PointId.
            var viewCell = ((sender as ImageButton).Parent.Parent) as ViewCell;
            if (viewCell != null)
            {
                var mod = viewCell.BindingContext as Point;

                var select = await DisplayAlert(string.Empty, "是否要删除计划?", "是", "否");
                if (select)
                {
                    var ret = await ApiClient.GetInstance().DeletePointsAsync(mod.Id);
                    if (ret.Status == 0)
                    {
                        // Reloading rebuilds both the point list and the address map, so the
                        // deleted point's address leaves the map passed to TimingPointPage.
                        await InitPoint();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                    }
                }
            }
        }
    }
}
