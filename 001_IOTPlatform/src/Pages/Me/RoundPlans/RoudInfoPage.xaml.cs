/*
 * Shows one device's round plan and lets the user view or change its rounds, cycle settings and
 * start time. The constructor calls RefreshList. It reads the RoundPlanResult stored in
 * PubMessager under "UpdateUI" and finds the device's entry in App.WifiStationDic by DeviceId.
 * That entry's RoundPlanList becomes operationList, which the round handlers index by position.
 * Most setting handlers show a toast and stop when lvwDevices has no item source, and otherwise
 * open a popup. The reset confirmation sends a HandleRoundPlan message with Action 0 over the
 * device's web socket, then navigates to the main timing route two seconds later.
 */
using IOTPlatform.Common;
using IOTPlatform.Models;
using IOTPlatform.Pages.Seting;
using IOTPlatform.ViewModels;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoudInfoPage : ContentPage
    {
        public RoudInfoPage()
        {
            InitializeComponent();

            // RefreshList writes to elements named in XAML, so it can only run after
            // InitializeComponent has created them.
            RefreshList();
        }


        /// <summary>
        /// 页面刷新 
        /// </summary>
        public void RefreshList()
        {
            // 轮
            #region
            var RoundPlanViewModel = PubMessager.GetInstance().Get<RoundPlanResult>("UpdateUI");
            this.roundPlanInfo = RoundPlanViewModel != null ? RoundPlanViewModel : null;
            // A RoundPlanResult must already be stored under "UpdateUI", and its DeviceId must be
            // a key of App.WifiStationDic, or this lookup throws.
            this.Wisdoms = App.WifiStationDic[this.roundPlanInfo.DeviceId];
            // CurrentPhase counts rounds from 1 while the list counts from 0: phase "2" gives
            // index 1. operationList must therefore hold at least CurrentPhase entries.
            int index = Convert.ToInt32(this.roundPlanInfo.CurrentPhase) - 1;
            operationList = this.Wisdoms.RoundPlanList;
            #endregion

            // 阀门
            #region
            // 循环次数
            lblCycleTimes.Text = this.roundPlanInfo.CycleTimes > 0 ? this.roundPlanInfo.CycleTimes + "次" : "无限";
            // 轮数 
            lbl_roundIndex.Text = $"{this.roundPlanInfo.CurrentPhase}轮 " + $"( 阀门数:{operationList[index].Details.Count}, 间隔时间:{operationList[index].Interval}分钟)";
            lbl_starTime.Text = this.roundPlanInfo.InitialTime.ToString("yyyy-MM-dd HH:mm:ss"); 
            // The device list starts with the plan's own Operations. LvwOperation_ItemSelected
            // later swaps in a chosen round's Details.
            lvwDevices.ItemsSource = this.roundPlanInfo.Operations;
            #endregion


            // 时间
            #region
            this.time.Text = this.roundPlanInfo.Interval > 0 ? "每隔 " + this.roundPlanInfo.Interval + " 天" : "不循环";
            #endregion

            // 开始时刻
            #region
            List<string> cbxMinuteValues = new List<string>();
            // Builds the choices "1" to "60", so a selected index n stands for n + 1 minutes (see
            // ConfirmButton_Clicked).
            for (int i = 1; i <= 60; i++)
            {
                cbxMinuteValues.Add($"{i}");
            }
            cbxMinute.ItemsSource = cbxMinuteValues;
            // Only the time-of-day part of InitialTime is shown; the date part is not used here.
            new_timepicker.Time = this.roundPlanInfo.InitialTime.TimeOfDay;
            #endregion
        }

        /// <summary>
        /// 打开日期选择器
        /// </summary>
        async void TapOpenTime_Tapped(object sender, System.EventArgs e)
        {
            // The same guard appears in the other setting handlers. Because RefreshList sets
            // ItemsSource to Operations, it is null only when the plan has no Operations list.
            if (this.lvwDevices.ItemsSource == null)
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
                return;
            }
            await new_timepicker.LabelTap();
        }

        /// <summary>
        /// 打开时分秒选择
        /// </summary>
        void TimeLayout_Tapped(object sender, System.EventArgs e)
        {
            if (this.lvwDevices.ItemsSource == null)
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
                return;
            }
            // The pattern check means Focus is called only when the picker really is a
            // CustomTimePicker; otherwise the tap does nothing.
            if (new_timepicker is CustomTimePicker)
            {
                (new_timepicker as CustomTimePicker).Focus();
            }
        }

        /// <summary>
        /// 确定按钮-设置组数和间隔
        /// </summary>
        public void ConfirmButton_Clicked(object sender, System.EventArgs e)
        {
            // An index of -1 means no interval has been picked.
            if (this.cbxMinute.SelectedIndex == -1)
            {
                ToastHelper.ShowToast("请设置间隔时间");
                return;
            }
            // Maps the index back to minutes: index 4 shows "5 分钟". Hiding customView also leaves
            // round-modify mode (see LvwOperation_ItemSelected).
            this.interval_label.Text = (cbxMinute.SelectedIndex + 1) + " 分钟";
            this.customView.IsVisible = false;
        }

        /// <summary>
        /// 设置循环次数
        /// </summary>
        async void CycleTimes_Tapped(object sender, System.EventArgs e)
        {
            if (this.lvwDevices.ItemsSource == null)
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
                return;
            }
            ModifyView modifyView = new ModifyView("循环次数", 0);
            await PopupNavigation.Instance.PushAsync(modifyView);
        }

        /// <summary>
        /// 设置最大开阀数
        /// </summary>
        async void MaxVCount_Tapped(object sender, System.EventArgs e)
        {
            if (this.lvwDevices.ItemsSource == null)
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
                return;
            }
            ModifyView modifyView = new ModifyView("最大开阀数", 0);
            await PopupNavigation.Instance.PushAsync(modifyView);
        }

        /// <summary>
        /// 循环间隔
        /// </summary>
        async void TapOpenTimeLabel_Tapped(object sender, System.EventArgs e)
        {
            if (this.lvwDevices.ItemsSource == null)
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
                return;
            }
            ModifyView modifyView = new ModifyView("循环间隔", 0);
            await PopupNavigation.Instance.PushAsync(modifyView);
        }


        /// <summary>
        /// Holds the device's RoundPlanList. It is assigned in RefreshList and SlBackground_Tapped,
        /// and position 0 is round 1.
        /// </summary>
        List<Infos> operationList = null;
        /// <summary>
        /// 轮数
        /// </summary>
        async void AddOperation_Click(object sender, System.EventArgs e)
        {
            // The returned button text picks the branch. Any result that matches none of the
            // listed labels falls through and does nothing.
            string result = await DisplayActionSheet("轮数操作", "取消", null, "查看", "添加", "修改");
            if (result == "取消")
            {
                return;
            }
            if (result == "查看")
            {
                this.lvwOperation.ItemsSource = new List<string>();
                operationList.ForEach(P =>
                {
                    ((List<string>)this.lvwOperation.ItemsSource).Add(P.Name);
                });
                // In view mode only OperationStack is shown. "修改" instead hides it and shows
                // customView, which LvwOperation_ItemSelected uses to tell the two modes apart.
                OperationStack.IsVisible = true;
            }
            else if (result == "添加")
            {
                AddOperations addOperations = new AddOperations("添加");
                await PopupNavigation.Instance.PushAsync(addOperations);
            }
            else if (result == "修改")
            {
                // Modify needs at least one round to pick from.
                if (operationList.Count == 0)
                {
                    ToastHelper.ShowToast("添加轮数以后才可以进行修改");
                    return;
                }
                OperationStack.IsVisible = false;
                this.lvwOperation.ItemsSource = new List<string>();
                operationList.ForEach(P =>
                {
                    ((List<string>)this.lvwOperation.ItemsSource).Add(P.Name);
                });
                customView.IsVisible = true;
            }

        }


        /// <summary>
        /// 点击切换轮
        /// </summary>
        async void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A visible customView means "修改" mode. The tapped index is then passed to ModifyView
            // as the round to edit.
            if (this.customView.IsVisible)
            {
                ModifyView modifyView = new ModifyView("轮数", e.SelectedItemIndex);
                await PopupNavigation.Instance.PushAsync(modifyView);
            }
            else
            {
                this.customView.IsVisible = true;
                this.lblName.Text = operationList[e.SelectedItemIndex].DeviceGroup;
                customView.IsVisible = true;
                // After these three assignments customView ends up hidden, so view mode stays in
                // effect.
                customView.IsVisible = false;
                this.lvwDevices.ItemsSource = operationList[e.SelectedItemIndex].Details;
                // Relabels the header for the chosen round: SelectedItemIndex 2 shows "3轮" along
                // with that round's valve count and interval.
                this.lbl_roundIndex.Text = $"{e.SelectedItemIndex + 1}轮 " + $"( 阀门数:{operationList[e.SelectedItemIndex].Details.Count}, 间隔时间:{operationList[e.SelectedItemIndex].Interval}分钟)";
            }

        }

        /// <summary>
        /// 操作状态
        /// </summary>
        private void Status_Tapped(object sender, System.EventArgs e)
        {
            // Both conditions must hold: there must be a list, and the selected row must be a
            // TimingItemViewModel. Anything else gets the no-task toast.
            if (this.lvwDevices.ItemsSource != null && this.lvwDevices.SelectedItem is TimingItemViewModel selectedItem)
            {
                // Only the one selected valve's control command is put forward for confirmation.
                List<OperationModel> ideviceList = new List<OperationModel>();
                ideviceList.Add(new OperationModel
                {
                    Ctrl = selectedItem.Ctrl,
                    InstructParams = selectedItem.InstructParams,
                });
                ControlConfirmationView control = new ControlConfirmationView(roundPlanInfo.DeviceGroup, ideviceList, roundPlanInfo.DeviceId);

                // The page is registered under "new_timingPage" only while the confirmation popup
                // is open. The Disappearing handler clears the registration.
                PubMessager.GetInstance().Set("new_timingPage", this);
                control.Disappearing += (sender1, e1) =>
                {
                    PubMessager.GetInstance().Set("new_timingPage", null);
                };
                // The push is not awaited, so this handler returns before the popup is shown.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(control);
            }
            else
            {
                ToastHelper.ShowToast(ConstMessage.对不起当前暂时没有任务无法设置);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        void SlBackground_Tapped(object sender, System.EventArgs e)
        {
            // Closes both overlays and reloads the plan the same way RefreshList does. Only the
            // device list and group name are restored here.
            OperationStack.IsVisible = false;
            customView.IsVisible = false;
            // 轮
            #region
            var RoundPlanViewModel = PubMessager.GetInstance().Get<RoundPlanResult>("UpdateUI");
            this.roundPlanInfo = RoundPlanViewModel != null ? RoundPlanViewModel : null;
            this.Wisdoms = App.WifiStationDic[this.roundPlanInfo.DeviceId];
            int index = Convert.ToInt32(this.roundPlanInfo.CurrentPhase) - 1;
            operationList = this.Wisdoms.RoundPlanList;

            #endregion
            lvwDevices.ItemsSource = this.roundPlanInfo.Operations;
            // The group name comes from the current phase's round, not from any round picked
            // earlier.
            this.lblName.Text = operationList[index].DeviceGroup;
        }

        /// <summary>
        /// 重置确认按钮
        /// </summary>
        void ResetTapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                // If the device has no web socket entry, nothing is sent and no message is shown.
                if (App.WebSocketHelperDic.ContainsKey(this.roundPlanInfo.DeviceId))
                {
                    Dictionary<string, object> json = new Dictionary<string, object>
                    {
                        { "AppFunCode", GlobalStaticConfig.GetAppFunCode(AppFunCode.HandleRoundPlan) },
                        {
                            "data",
                            new
                            {
                                Action = 0
                            }
                        }
                    };
                    App.WebSocketHelperDic[this.roundPlanInfo.DeviceId].SendMessage(this.roundPlanInfo.DeviceId, json);
                    // Due time 2000 with period -1 makes this a one-shot timer. Its callback runs
                    // off the UI thread, so the UI work is posted to the main thread. Success is
                    // reported after this fixed delay; no reply from the device is examined here.
                    var tm = new System.Threading.Timer(_ =>
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            indicator.IsRunning = false;
                            ToastHelper.ShowToast("设置成功");
                            // JumpToPage is not awaited; it handles its own navigation errors.
                            JumpToPage();
                        });
                    }, null, 2000, -1);
                }
            }
            catch (Exception ex)
            {
                // Only errors thrown while building or sending the message reach this catch.
                // Errors inside the timer callback happen later and are not caught here.
                LogHelper.Log($"任务页管理页面TimingPage_ResetTapGestureRecognizer_Tapped:{ex.Message}", LogHelper.LogMessageType.Error, ex);
                ToastHelper.ShowToast("设置失败");
            }
        }

        /// <summary>
        /// 跳转页面
        /// </summary>
        async Task JumpToPage()
        {
            try
            {
                // The "//" prefix makes this an absolute Shell route, replacing the current
                // navigation stack with MainTimingPage.
                await Shell.Current.GoToAsync("//MainTimingPage"); 
            }
            catch (Exception ex)
            {
                LogHelper.Log($"任务页管理页面MainTimingPage_GotoOldTitleTapGestureRecognizer_Tapped:{ex.Message}", LogHelper.LogMessageType.Error, ex);
                ToastHelper.ShowToast("页面跳转失败");
            }
        }

    }
}
