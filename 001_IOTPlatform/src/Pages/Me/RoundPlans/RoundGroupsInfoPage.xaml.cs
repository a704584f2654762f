/*
 * Shows one irrigation rotation group with its name, opening time and the list of points it
 * drives. The page also lets the user edit or delete the group and keeps the point values live
 * from pushed messages. Each time the page appears, OnAppearing reloads the points from the API
 * into m_deviceTionary, keyed by point id, and rebinds the list. The push handler, subscribed only
 * on the first appearance, writes into that same dictionary. The back handlers set m_disposed
 * under the same lock so that late push callbacks return early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Me.RoundPlans.setting;
using IOTPlatform.Pages.Me.Timing;
using Iiot.Api;
using zaldeVia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundGroupsInfoPage : ContentPage
    {
        #region 成员变量

        /// <summary>
        /// Set once the user leaves through a back path, and read under lock(this) by the push
        /// callback so that updates stop after the page is left.
        /// </summary>
        private bool m_disposed;


        private readonly long m_id;
        private readonly string m_name = string.Empty;
        private readonly string m_OpenSpan = string.Empty;
        private readonly bool m_IsEnabled;
        private bool m_bStartClick;

        private readonly int m_deviceId;
        /// <summary>
        /// Rows of the point list keyed by PointId; rebuilt on every load, mutated by pushed
        /// messages and handed to AddTimingDevicePage by reference.
        /// </summary>
        private readonly ConcurrentDictionary<int, RoundPointsList> m_deviceTionary = new ConcurrentDictionary<int, RoundPointsList>();
        private readonly List<RoundGroups> m_roundGroups = new List<RoundGroups>();
        /// <summary>
        /// 0 until the push subscription is made, so repeated appearances do not subscribe again.
        /// </summary>
        private int m_dataLoad;
        private int m_async;

        #endregion 成员变量

        #region 构造函数 

        /// <summary>
        /// Copies id, name and opening span out of groups, which must be non-null; isEnablad
        /// decides whether the page allows editing.
        /// </summary>
        public RoundGroupsInfoPage(RoundGroups groups, bool isEnablad, int deviceId)
        {
            InitializeComponent();
            m_id = groups.Id;
            m_deviceId = deviceId;
            m_name = groups.Name;
            m_OpenSpan = groups.OpenSpan;
            m_IsEnabled = isEnablad;

        }

        #endregion 构造函数

        #region 基类方法

        /// <summary>
        /// Runs on every appearance, so returning from the add-device or rename pages reloads the
        /// point list from the server before the edit state is applied.
        /// </summary>
        protected async override void OnAppearing()
        {
            lblGroupsName.Text = m_name;
            start_label.Text = m_OpenSpan;
            await IninRoudPoints();
            UpdateViewsEnable(m_IsEnabled);
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                AddNotify();
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        #region 函数

        /// <summary>
        /// 更新当前页面编辑功能
        /// </summary>
        /// <param name="bEnable"></param>
        void UpdateViewsEnable(bool bEnable)
        {
            // Editable groups get the tappable time and name rows plus the add button; otherwise
            // those rows are disabled and the add button is hidden.
            if (bEnable)
            {
                start_layout.IsEnabled = true;
                layout_name.IsEnabled = true;
                btn_add.IsVisible = true;
                return;
            }
            start_layout.IsEnabled = false;
            layout_name.IsEnabled = false;
            btn_add.IsVisible = false;
        }

        void AddNotify()
        {
            // Pushed values arrive off the UI thread, so the update is marshalled to the main
            // thread before the bound rows are touched.
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender,model) =>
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
                             // Only points already listed on this page are updated; pushes for
                             // other point ids are ignored.
                             if (m_deviceTionary.TryGetValue(model.PointId, out RoundPointsList roundPoints))
                             {
                                 roundPoints.Value = model.Value;
                                 roundPoints.UpdateTime = model.Time;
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
        #endregion 


        #region 按键方法

        protected override bool OnBackButtonPressed()
        {
            if (Volatile.Read(ref m_async) == 1)
            {
                return false;
            }
            // Shares the lock with the push callback so that a callback cannot run halfway while
            // the page is being marked disposed.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }
            // Once the page is already disposed, a further back press is reported as handled, so
            // nothing is popped a second time.
            return true;
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    if (Volatile.Read(ref m_async) == 1)
                    {
                        return;
                    }
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    Navigation.PopAsync();
                    // Also empties the shared TimingPoints cache in CommonCache when the page is
                    // left with the back button.
                    IOTPlatform.DataLogic.CommonCache.GetInstance().TimingPoints.Clear();
                    m_disposed = true;
                }
            }
            return;
        }

        /// <summary>
        /// 删除项目组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Remove_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused before any confirmation dialog is shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await DisplayAlert("", "是否要删除轮灌程序?", "是", "否"))
                {
                    Result result = await ApiClient.GetInstance().DeleteRoundGroupAsync(m_id);
                    // The page is popped whether or not the delete succeeded; only the toast
                    // differs, showing the server's message on failure.
                    if (result.Status == 0)
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        #endregion 按键方法

        private  async Task IninRoudPoints()
        {
            try
            {
                // The dictionary is cleared before the request, so a failed or thrown request
                // leaves the list empty rather than stale.
                m_deviceTionary.Clear();
                ArrayResult<RoundPoints> arrayResult = await ApiClient.GetInstance().GetRoundPoints(m_id);
                if (arrayResult.Status == 0)
                {
                    if (arrayResult.Result != null)
                    {
                        int index = 0;
                        foreach (var item in arrayResult.Result)
                        {
                            RoundPointsList roundPoints = new RoundPointsList
                            {
                                Id = item.Id,
                                DeviceName = item.DeviceName,
                                ComCode = item.ComCode,
                                Typeid = item.Typeid,
                                DeviceType = item.DeviceType,
                                Deviceid = item.Deviceid,
                                Address = item.Address,
                                PointId = item.PointId,
                                Status = item.Status,
                                Value = item.Value,
                                UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            // OrderNo keeps the server's order because the dictionary values come
                            // back unordered; for example, the third item gets OrderNo 2.
                            roundPoints.OrderNo = index++;
                            // TryAdd keeps the first row when two items share a PointId; later
                            // duplicates are dropped.
                            m_deviceTionary.TryAdd(item.PointId, roundPoints);
                        }

                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // Setting the source to null first forces the ListView to rebind even if the new list
            // looks the same.
            lvwPoint.ItemsSource = null;
            lvwPoint.ItemsSource = m_deviceTionary.Values.OrderBy(item => item.OrderNo).ToList();
            // Each row is sized at 50 units, so four points give a height request of 200.
            lvwPoint.HeightRequest = m_deviceTionary.Values.Count * 50;
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private  void AddPoint_Click(object sender, EventArgs e)
        {
            // The dictionary is passed by reference, so the add page sees the rows that are
            // currently listed.
            Navigation.PushAsync(new AddTimingDevicePage(m_id,true, m_deviceTionary,m_deviceId));
        }

        private void LvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is RoundPointsList list)
            {
                Navigation.PushAsync(new HistoricalDataPage(list.PointId,list.DeviceName, ""));
            }
            // Clearing the selection lets the same row be tapped again; the resulting null
            // selection fails the type check and opens nothing.
            lvwPoint.SelectedItem = null;
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(true);
            // Seeds the picker with the current label value when it parses as a TimeSpan, for
            // example "07:30"; otherwise the picker keeps its previous time.
            if (TimeSpan.TryParse(start_label.Text, out TimeSpan openSpan))
            {
                new_timepicker.InitTime = openSpan;
            }
            // The flag becomes true only when the sender is start_layout; a different StackLayout
            // leaves it unchanged, and any other sender resets it.
            if (sender is Xamarin.Forms.StackLayout layout)
            {
                if (layout == start_layout)
                {
                    m_bStartClick = true;
                }
            }
            else
            {
                m_bStartClick = false;
            }
        }

        private async  Task StartTime()
        {
            try
            {
                // Sends whatever the label holds, so confirming without a start tap resends the
                // unchanged time.
                Result result = await ApiClient.GetInstance().ModifyRoundGoupsTimePathAsync(m_id, start_label.Text);
                if (result.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    await  DisplayAlert("", "修改失败", "确定");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

   
      

        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var ts = new_timepicker.ReciveTime;
            if (m_bStartClick)
            {
                // Formats as two-digit hours and minutes, for example 7 h 5 min becomes "07:05".
                start_label.Text = ts.ToString((@"hh\:mm"));
            }
            // Reset before the request so that the next confirm needs a fresh tap on the start
            // row.
            m_bStartClick = false;
            await StartTime();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(false);
        }

        private void ShowTimePicker( bool bshow)
        {
            if (bshow)
            {
                // The overlay, the custom view and the picker are always shown or hidden together.
                OperationStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
            }
            else
            {
                OperationStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }

        private void TapName_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SetRoundGroupNamePage(m_id, m_name));
        }

        async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }
            // Rows can only be removed while the page was opened as editable.
            if (!m_IsEnabled)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前任务状态不支持编辑");
                return;
            }
            try
            {
                // The delete button sits two levels below the ViewCell, and that cell's
                // BindingContext is the row to delete.
                if (((ImageButton)sender).Parent.Parent is ViewCell viewCell)
                {
                    if (viewCell.BindingContext is RoundPointsList operation)
                    {
                        if (await DisplayAlert("提示", "是否要删除计划?", "是", "否"))
                        {
                            // Deletes by the row's Id, not its PointId, and then reloads the whole
                            // list from the server.
                            var result = await ApiClient.GetInstance().DeleteRoundGroupPoinsAsync(operation.Id);
                            if (result.Status == 0)
                            {
                                await IninRoudPoints();
                                DependencyService.Get<IMessage>().ShortAlert("删除成功");
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion 基类方法
    }
}
