/*
 * Edit page for one rounding program of a device: it loads the device's formulas, sensor points
 * and rounding groups, fills the form from the program model, and on save sends an updated
 * RoundingProgram back to the server. OnAppearing fetches data once, then UpdateBindingViews
 * copies model values into fields and controls. A single overlay, bgStack, backs three popups: a
 * time picker, a shared list for formulas and start conditions, and a checkbox list of sensor
 * points. The chosen trigger points live in m_finalSelectTriggerPoints until BtnSave_Click
 * validates the form and PutRoundProgramData sets the parent's reload flag and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;
using IOTPlatform.Pages.Me;
using IOTPlatform.Views;
using IOTPlatform.Model;
using IOTPlatform.Utils;
using IOTPlatform.Common;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramRoundInfoPage : ContentPage
    {
        /// <summary>
        /// Load flag: 0 until the first full data load in OnAppearing finishes, then 1, so later
        /// appearances only refresh the groups.
        /// </summary>
        int m_dataLoad;
        int m_deviceId;

        /// <summary>
        /// Formulas fetched for this device; UpdateBindingViews searches it for the program's
        /// FormulaId, so it must be filled before that call.
        /// </summary>
        List<Formula> m_formulas;
        Formula m_selectedFormula;
        ConditionName m_selCondition;
        /// <summary>
        /// Every sensor point of the device; Query filters it by name for the add-point popup.
        /// </summary>
        List<SFJDevicePoint> m_orgPointList;
        /// <summary>
        /// Working list of trigger points shown in lvwPoint and sent on save; it is a copy, so
        /// edits do not touch the model's own TriggerPoints until the server accepts the update.
        /// </summary>
        List<ProgramTriggerPoint> m_finalSelectTriggerPoints;
        List<SFJRoundingGroupModel> m_roundGroupModels;
        SFJRoundingComminProgramModel m_currentProgram;

        double m_sliderValue;
        /// <summary>
        /// Points ticked in the add-point popup but not yet confirmed; cleared on both confirm and
        /// cancel.
        /// </summary>
        List<SFJDevicePoint> m_selectPoints;
        /// <summary>
        /// Selects which time field the picker's confirm writes to; only value 0 (start time) is
        /// handled.
        /// </summary>
        int m_bStartClick; /*0开始*/

        IDataUpdatable m_parentReload;
        /// <summary>
        /// Program start time of day; it is sent to the server as whole minutes since midnight.
        /// </summary>
        TimeSpan m_dpStartTime;

        /// <summary>
        /// Keeps the program model and the parent's reload flag holder; data fetching waits until
        /// OnAppearing.
        /// </summary>
        public ProgramRoundInfoPage(int devId, SFJRoundingComminProgramModel model, IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Black at 70 percent opacity, so the overlay dims the page behind each popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            m_formulas = new List<Formula>();
            m_orgPointList = new List<SFJDevicePoint>();
            m_selectPoints = new List<SFJDevicePoint>();
            m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();
            m_roundGroupModels = new List<SFJRoundingGroupModel>();

            m_sliderValue = 1;
            m_deviceId = devId;
            m_parentReload = dataReload;
            m_currentProgram = model;           
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // CompareExchange with equal values reads the flag atomically without changing it.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                // Formulas must be fetched before UpdateBindingViews so the saved formula's name
                // can be resolved.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestRoudingGroups();

                UpdateBindingViews();
                // Set only after all three requests and the binding succeed in order; a failed
                // request shows an alert but still lets this line run.
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
            else
            {
                // On a later appearance, groups are fetched again only when a child page or save
                // has raised the shared flag, then the flag is lowered.
                if (m_parentReload.IsDataReUpdate == true)
                {
                    await RequestRoudingGroups();
                    m_parentReload.IsDataReUpdate = false;
                }
            }
        }

        void UpdateBindingViews()
        {
            this.BindingContext = m_currentProgram;
                            
            // TriggerMode is used as an index into the condition list; a mode outside the list
            // leaves m_selCondition null and BtnSave_Click will then demand a condition.
            if (ComConstants.SFJ_ConditionList.Count > m_currentProgram.TriggerMode)
            {
                m_selCondition = ComConstants.SFJ_ConditionList[m_currentProgram.TriggerMode];
                UpdateConditionView(m_selCondition);

                // Id 0 is the condition with no sensor points; any other Id shows the program's
                // saved trigger points.
                if (m_selCondition.Id > 0)
                {
                    m_finalSelectTriggerPoints = m_currentProgram.TriggerPoints.ToList();
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
            }

            // StartTime is minutes after midnight, e.g. 390 becomes 06:30.
            m_dpStartTime = TimeSpan.FromMinutes(m_currentProgram.StartTime);
            if (!String.IsNullOrEmpty(m_currentProgram.FormulaId))
            {
                // Linear search by Id; when no formula matches, m_selectedFormula stays null and
                // the formula field stays empty.
                foreach (Formula temp in m_formulas)
                {
                    if (temp.Id == m_currentProgram.FormulaId)
                    {
                        m_selectedFormula = temp;
                        entry_peifang.Text = temp.Name;
                        break;
                    }
                }
            }

            UpdateSliderView(m_currentProgram.Factor);
        }

        #region 获取测点
        /// <summary>
        /// Replaces m_orgPointList only on status 0 with a result; on a non-zero status or an
        /// exception it shows an alert and keeps the old list.
        /// </summary>
        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var jsonResult = await Iiot.Api.ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                if (jsonResult.Status == 0)
                {
                    if (jsonResult.Result != null)
                    {
                        m_orgPointList = jsonResult.Result.ToList();
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(jsonResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 获取配方信息
        /// <summary>
        /// Same pattern as the point request: m_formulas is replaced only on success, else a short
        /// alert is shown.
        /// </summary>
        public async Task RequestFormulaData(int id)
        {
            try
            {
                var jsonResult = await Iiot.Api.ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (jsonResult.Status == 0)
                {
                    if (jsonResult.Result != null)
                    {
                        m_formulas = jsonResult.Result.ToList();
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(jsonResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 修改程序
        /// <summary>
        /// On success it raises the parent's reload flag before popping, so the previous page
        /// refetches when it appears again.
        /// </summary>
        public async Task PutRoundProgramData(RoundingProgram program)
        {
            try
            {
                var jsonResult = await Iiot.Api.ApiClient.GetInstance().PutRoundProgramDataAsync(m_deviceId, m_currentProgram.Id, program);
                if (jsonResult.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("程序修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(jsonResult.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 顶部
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // A running program cannot be edited; the user must stop it first.
            if (m_currentProgram.BStatus == true)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先停止程序的运行");
                return;
            }

            string pName = entry_name.Text;
            if (String.IsNullOrEmpty(pName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }

            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择启动条件");
                return;
            }

            //开始日期
            DateTime dpStartDateTime = dpStartDate.Date;

            //循环次数,必须大于0
            string cycle = entry_cycle.Text;
            // The cycle count must be a valid integer string before Convert.ToInt32 is called when
            // the model is built.
            if (String.IsNullOrEmpty(cycle) || !BitUtils.IsVoildInt(cycle))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环次数(正整数)");
                return;
            }

            //最大开阀数
            string maxValue = entry_maxv.Text;
            int iMaxValue;
            // The parsed value is used as is; the alert text is shown only when the string is
            // empty or not a valid integer.
            if (!String.IsNullOrEmpty(maxValue) && BitUtils.IsVoildInt(maxValue))
            {
                iMaxValue = Convert.ToInt32(maxValue);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            //循环间隔 +此程序容许运行的分钟数
            string interval = lbl_interval.Text;
            int iCycleLimit;
            if (!String.IsNullOrEmpty(interval) && BitUtils.IsVoildInt(interval))
            {
                iCycleLimit = Convert.ToInt32(interval);

                // 60 * 24 * 7 = 10080 minutes, one week; 10080 is accepted and 10081 is rejected.
                if (iCycleLimit > 60 * 24 * 7)
                {
                    DependencyService.Get<IMessage>().ShortAlert("循环间隔不超过7天");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环间隔(正整数)");
                return;
            }

            double startValue = 0.0; double endValue = 0.0;
            // Point-based conditions need at least one trigger point and a numeric start value;
            // for Id 0 both checks are skipped and StartValue stays 0.0.
            if (m_selCondition.Id > 0)  //液位及压力条件
            {
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }

                //开阀值——大于启动
                string startV = entry_open.Text.ToString();
                if (!String.IsNullOrEmpty(startV) && BitUtils.IsNumeric(startV))
                {
                    startValue = Convert.ToDouble(startV);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }

            // The switch maps to 1 when on and 0 when off.
            int rainStop = sw_rain.IsToggled == true ? 1 : 0;
            // Status is copied unchanged from the current program; only form fields are changed by
            // this save.
            RoundingProgram model = new RoundingProgram()
            {
                Id = m_currentProgram.Id,
                Name = pName,
                TriggerMode = m_selCondition.Id,
                StartDate = dpStartDateTime.ToString("yyyy-MM-dd"),
                StartTime = Convert.ToInt32(m_dpStartTime.TotalMinutes),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),

                StartValue = startValue,
                StopValue = endValue,
                MaxV = iMaxValue,
                CycleCount = Convert.ToInt32(cycle),
                CycleInterval = iCycleLimit,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = m_currentProgram.Status,
                RainStop = rainStop,
            };

            await PutRoundProgramData(model);
        }
        #endregion

        #region 灌水深度
        /// <summary>
        /// The label is updated only when dragging ends, not on every value change.
        /// </summary>
        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            Slider temp = sender as Slider;
            if (temp != null)
            {
                UpdateSliderView(temp.Value);                
            }
        }
        /// <summary>
        /// Shows the value as a percentage, e.g. 0.5 gives "50%"; nothing changes while slider_view
        /// is hidden.
        /// </summary>
        void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible == true)
            {
                m_sliderValue = value;
                lbl_slider.Text = (m_sliderValue * 100.0).ToString() + "%";
            }
        }
        #endregion

        #region 时间选择框
        /// <summary>
        /// The keyboard is hidden first so it does not cover the picker popup.
        /// </summary>
        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            ShowTimePicker(true);
            StackLayout temp = sender as StackLayout;
            if (temp != null)
            {
                if (temp == start_layout)
                {
                    m_bStartClick = 0;
                }
            }
        }
        void ShowTimePicker(bool bshow)
        {
            if (bshow == true)
            {                
                bgStack.IsVisible = true; customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // The picker opens at the current clock time, not at the program's saved start
                // time.
                new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false; customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }            
        }

        /// <summary>
        /// Tapping the dim background closes every popup at once: time picker, formula or condition
        /// list, and point list.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            new_timepicker.IsShowTimePicker = false;

            groupView.IsVisible = false;
            pop_listview.IsVisible = false;
            pointStack.IsVisible = false; stack_btn.IsVisible = false; more_point_listview.IsVisible = false;
        }

        /// <summary>
        /// Closes the picker first, then reads its time; with m_bStartClick at 0 the value becomes
        /// the new start time, shown as hh:mm.
        /// </summary>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);

            var selectTime = new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                m_dpStartTime = selectTime;
                start_label.Text = selectTime.ToString(@"hh\:mm");
            }
        }

        #endregion

        #region Peifang，开阀方式

        /// <summary>
        /// 选择配方，开阀方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // One list serves both formulas and conditions, so the selected item's type decides
            // which field is updated.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPeifangView(false);

            Formula temp = e.SelectedItem as Formula;
            if (temp != null)
            {
                entry_peifang.Text = temp.Name;
                m_selectedFormula = temp;
            }
            else
            {
                //条件视图
                ConditionName condition = e.SelectedItem as ConditionName;
                if (condition != null)
                {
                    entry_condition.Text = condition.Name;
                    m_selCondition = condition;

                    UpdateConditionView(condition);

                    //切换条件后，清除选择的测点
                    m_finalSelectTriggerPoints.Clear();
                    // Points chosen for one condition are dropped when the condition changes, so a
                    // save cannot keep points from another condition.
                    lvwPoint.ItemsSource = null;
                }
            }

            //设置不选择
            peifang_listview.SelectedItem = null;
        }

        /// <summary>
        /// Id 0 hides the point list and start value grids and empties the start value, matching
        /// BtnSave_Click skipping those checks for Id 0.
        /// </summary>
        void UpdateConditionView(ConditionName condition)
        {
            if (condition.Id == 0)
            {
                grid_aboutpoint.IsVisible = false;
                grig_start_stop.IsVisible = false;
                entry_open.Text = "";
            }
            else
            {
                grig_start_stop.IsVisible = true;
                grid_aboutpoint.IsVisible = true;
            }
        }

        /// <summary>
        /// 关闭视图
        /// </summary>
        /// <param name="bShow"></param>
        void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        /// <summary>
        /// Points the shared popup list at the conditions; Peifang_Focused points it at the
        /// formulas instead.
        /// </summary>
        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            //显示条件列表
            peifang_listview.ItemsSource = ComConstants.SFJ_ConditionList;
            ShowPopPeifangView(true);

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        #endregion

        #region 相关测点
        /// <summary>
        /// Returns device points whose name contains the text and which are not already chosen,
        /// with a match meaning equal DeviceCode and Name.
        /// </summary>
        IEnumerable<SFJDevicePoint> Query(string text)
        {
            //筛选出名称匹配部分
            IEnumerable<SFJDevicePoint> query = m_orgPointList.Where(
             item => item.Name.Contains(text)
           );

            // The early return is needed: with an empty chosen list the inner loop never runs and
            // nothing would be added.
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return query;
            }

            //排序
            List<SFJDevicePoint> final = new List<SFJDevicePoint>();
            foreach (SFJDevicePoint temp in query)
            {
                //如果最终的列表中包含，则过滤掉
                for (int i = 0; i < m_finalSelectTriggerPoints.Count; ++i)
                {
                    ProgramTriggerPoint selPoint = m_finalSelectTriggerPoints[i];
                    if (temp.DeviceCode == selPoint.DeviceCode && temp.Name == selPoint.Name)
                    {
                        break;
                    }

                    // A point is added only when the last chosen entry is reached with no match;
                    // e.g. with chosen [A, B], C is added at i = 1, while B breaks at i = 1.
                    if (i == m_finalSelectTriggerPoints.Count - 1)
                    {
                        final.Add(temp);
                    }
                }
            }
            return final;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            //更新测点集合
            if (m_selectPoints.Count > 0)
            {
                foreach (SFJDevicePoint temp in m_selectPoints)
                {
                    // Device points become trigger points by copying name, register and device
                    // fields.
                    ProgramTriggerPoint model = new ProgramTriggerPoint()
                    {
                        Name = temp.Name,
                        Register = temp.Register,
                        DeviceName = temp.DeviceName,
                        DeviceCode = temp.DeviceCode,
                    };
                    m_finalSelectTriggerPoints.Add(model);
                }

                //重新设置
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
            }

            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        void ShowMorePointDataView(bool show)
        {
            if (show == true)
            {
                bgStack.IsVisible = true; pointStack.IsVisible = true; stack_btn.IsVisible = true; more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false; pointStack.IsVisible = false; groupView.IsVisible = false; more_point_listview.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// Ticking adds the bound point to the pending list and unticking removes it; nothing is
        /// committed until confirm.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            var context = checkBox.BindingContext as SFJDevicePoint;
            if (context != null)
            {
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(context);
                }
                else
                {
                    m_selectPoints.Remove(context);
                }
            }
        }
        #endregion
              

        #region 配方

        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
            // The popup opens only when the focused control is a CustomEntry.
            if (sender is CustomEntry)
            {
                //显示配方列表
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        #endregion

        #region 更多测点

        private void AddPoint_Click(object sender, EventArgs e)
        {
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先选择启动条件");
                return;
            }

            //设置为更适合条件的点            
            string condSubString = m_selCondition.Name.Substring(0,2);
            more_point_listview.ItemsSource = Query(condSubString);

            //显示测点列表
            ShowMorePointDataView(true);

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        #endregion

        #region 组相关
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Levels above 3 may not change trigger points.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Walks two parents up from the button to the ViewCell to reach the bound trigger
            // point, so it depends on that depth in the row layout.
            ViewCell contentView = (sender as ImageButton).Parent.Parent as ViewCell;
            if (contentView != null)
            {
                ProgramTriggerPoint model = contentView.BindingContext as ProgramTriggerPoint;
                // The item must still be in the working list; otherwise an error alert is shown.
                if (model != null && m_finalSelectTriggerPoints.Contains(model))
                {
                    m_finalSelectTriggerPoints.Remove(model);
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }

        private async void Delete_Program_Tapped(object sender, EventArgs e)
        {
            //权限
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                // Nothing is sent unless the user confirms.
                bool confirm = await DisplayAlert(string.Empty, "是否要删除程序?", "是", "否");
                if (confirm == true)
                {
                    var jsonResult = await Iiot.Api.ApiClient.GetInstance().DeleteWaterFertilizerRoundingProgramAsync(m_deviceId, m_currentProgram.Id);
                    if (jsonResult.Status == 0)
                    {
                        // On success the reload flag is raised, the page pops and a toast is shown
                        // on the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });

                    }
                    else
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(jsonResult.Msg);
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        private void AddOperation_Click(object sender, EventArgs e)
        {
            // The child page gets the shared group list and reload flag holder, so a change there
            // makes OnAppearing here fetch the groups again.
            Navigation.PushAsync(new AddProgramGroupPage(m_deviceId, m_currentProgram, m_roundGroupModels, m_parentReload));
        }

        private void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            SFJRoundingGroupModel temp = e.SelectedItem as SFJRoundingGroupModel;
            if (temp != null)
            {
                // Opens the tapped group with the same shared state as AddOperation_Click.
                Navigation.PushAsync(new ProgramGroupsInfoPage(m_deviceId, m_currentProgram, temp, m_roundGroupModels, m_parentReload));
            }

            // Clearing the selection lets the same group be tapped again; the null event it fires
            // is ignored by the type check.
            lvwDevices.SelectedItem = null;
        }
        #endregion
    }
}
