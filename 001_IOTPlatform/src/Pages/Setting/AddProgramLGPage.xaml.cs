/*
 * Lets the user build a new rotational irrigation program for one device and post it to the
 * server. On first appearance the page loads the device's formulas, sensor points and existing
 * programs in sequence, then picks the first start condition from ComConstants.SFJ_ConditionList.
 * Overlay panels for the time picker, the formula or condition list and the point picker share one
 * dimmed background. The chosen values are held in page fields until BtnSave_Click checks them and
 * sends a RoundingProgram through AddProgramData. On success it flags the parent page for a reload
 * and pops back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IOTPlatform.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Services;
using IOTPlatform.Views;
using zaldeVia.Services;
using IOTPlatform.Pages.Me;
using IOTPlatform.Common;
using IOTPlatform.Utils;
using IOTPlatform.Model;
using Iiot.Api;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramLGPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Formulas for the device, filled by RequestFormulaData and shown in the shared popup list
        /// when the formula entry gets focus.
        /// </summary>
        List<Formula> m_formulas = new List<Formula>();

        /// <summary>
        /// Set to 1 after the first load in OnAppearing, so that returning from a pushed page such
        /// as OperationPlanPage does not fetch the data again.
        /// </summary>
        int m_dataLoad = 0;
        int m_deviceId;
        Formula m_selectedFormula;   //选择的配方
        double m_sliderValue = 1;
        /// <summary>
        /// Every sensor point of the device as returned by the server; Query filters this list for
        /// the point picker.
        /// </summary>
        List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();
        /// <summary>
        /// Points ticked in the point picker but not yet confirmed; filled by the checkbox handler
        /// and cleared on both confirm and cancel.
        /// </summary>
        List<SFJDevicePoint> m_selectValvePoints = new List<SFJDevicePoint>();//选择的关联测点
        /// <summary>
        /// Confirmed trigger points that are sent with the program; the list is cleared whenever a
        /// new start condition is picked.
        /// </summary>
        List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>(); //最终确定的关联测点

        /// <summary>
        /// Existing programs on the device, kept so that saving can refuse a seventh program.
        /// </summary>
        List<SFJRoundingComminProgramModel> m_sFJRoundingPrograms = new List<SFJRoundingComminProgramModel>();
        ConditionName m_selCondition;  //启动条件
        /// <summary>
        /// Always 0 in the code shown, so ConfirmButton_Clicked always writes the picked time to
        /// the start time.
        /// </summary>
        int m_bStartClick = 0;    //是否是开始时间
        /// <summary>
        /// Stays at TimeSpan.Zero until a time is confirmed, and BtnSave_Click rejects a zero value
        /// as "not entered".
        /// </summary>
        TimeSpan dpStartTime;//程序开始时间

        /// <summary>
        /// Page that opened this one; AddProgramData sets its IsDataReUpdate after a successful
        /// save.
        /// </summary>
        private IDataUpdatable m_parentReload = null;

        public bool IsDataReUpdate { get; set; }

        public AddProgramLGPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            // Black at 70% opacity, used as the dimmed backdrop behind every popup panel on this
            // page.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            m_parentReload = dataUpdatable;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (m_dataLoad == 0)
            {
                // Awaited one after another so that every list is filled before the slider label
                // and the default condition are set up.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestRoundingProgramData();
                UpdateSliderView(slider_view.Value);
                // Defaults to the first condition so that saving has a condition even if the user
                // never opens the condition list.
                if (ComConstants.SFJ_ConditionList != null && ComConstants.SFJ_ConditionList.Count > 0)
                {
                    m_selCondition = ComConstants.SFJ_ConditionList[0];
                    UpdateConditionView(m_selCondition);
                }
                m_dataLoad = 1;
            }
        }
        public async Task RequestFormulaData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                // Status 0 counts as success; any other status shows the server's Msg and leaves
                // m_formulas as it was.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var formulas = result.Result;
                        if (formulas != null)
                        {
                            // Replaces the previous list instead of adding to it.
                            m_formulas = formulas.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception e)
            {
                // Any exception, including a failed request, ends in the same short network alert
                // and is not rethrown, so OnAppearing goes on to the next request.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var sensorPoints = result.Result;
                        if (sensorPoints != null)
                        {
                            // Replaces the full point list that Query later filters by condition
                            // name.
                            m_orgPointList = sensorPoints.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task AddProgramData(RoundingProgram program)
        {
            try
            {
                var result = await ApiClient.GetInstance().PostRoundProgramDataAsync(m_deviceId, program);
                if (result.Status == 0)
                {
                    // Set before popping so that the flag is already in place when the parent page
                    // becomes visible again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("程序添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //获取轮灌程序
        public async Task RequestRoundingProgramData()
        {
            try
            {
                // Cleared before the request, so after a failed request the list stays empty and
                // the six-program limit in BtnSave_Click does not block saving.
                m_sFJRoundingPrograms.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerRoundProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var programs = result.Result;
                    if (programs != null)
                    {
                        foreach (var program in programs)
                        {
                            // Copies each server program field by field into the page's model;
                            // only the count of this list is used on this page.
                            SFJRoundingComminProgramModel programModel = new SFJRoundingComminProgramModel
                            {
                                Id = program.Id,
                                Name = program.Name,
                                TriggerMode = program.TriggerMode,
                                StartDate = program.StartDate,
                                StartTime = program.StartTime,
                                TriggerPoints = program.TriggerPoints,
                                StartValue = program.StartValue,
                                StopValue = program.StopValue,
                                MaxV = program.MaxV,
                                CycleCount = program.CycleCount,
                                CycleInterval = program.CycleInterval,
                                FormulaId = program.FormulaId,
                                Status = program.Status,
                                RainStop = program.RainStop,
                            };
                            m_sFJRoundingPrograms.Add(programModel);

                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #region UI 事件
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)  //保存程序
        {
            // Refuses a seventh program: with 6 existing programs the count check stops the save
            // before any input is read.
            if (m_sFJRoundingPrograms.Count >= 6)
            {
                DependencyService.Get<IMessage>().ShortAlert("轮灌程序个数不超过6个");
                return;
            }
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择启动条件");
                return;
            }

            double startValue = 0;
            // A condition with Id 0 needs no trigger points or start value, and startValue stays
            // 0; any positive Id needs at least one confirmed point and a numeric start value.
            if (m_selCondition.Id > 0)
            {
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }


                var strOpen = entry_open.Text;
                if (!string.IsNullOrEmpty(strOpen) && BitUtils.IsNumeric(strOpen))
                {
                    startValue = Convert.ToDouble(strOpen);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }

            var startDate = dpStartDate.Date;
            var startTime = dpStartTime;
            // An unset start time and a time of exactly 00:00 are both zero here, so both are
            // rejected.
            if (startTime.TotalMinutes == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请确认输入开始时间");
                return;
            }
            // 开始时间小于等于5分钟
            if ((startDate + startTime - DateTime.Now).TotalMinutes <= 5)
            {
                DependencyService.Get<IMessage>().ShortAlert("程序开启时间距离当前时间大于5分钟");
                return;
            }
            var cycleConut = entry_cycle.Text;
            // The cycle count must pass BitUtils.IsVoildInt before Convert.ToInt32 parses it when
            // the program is built.
            if (string.IsNullOrEmpty(cycleConut) || !BitUtils.IsVoildInt(cycleConut))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环次数(正整数)");
                return;
            }
            int maxV;
            var strMaxV = entry_maxv.Text;
            // Only the format is checked here; the value is not compared with any upper limit
            // before it is sent.
            if ((!string.IsNullOrEmpty(strMaxV) && BitUtils.IsVoildInt(strMaxV)))
            {
                maxV = Convert.ToInt32(strMaxV);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            // The interval is read from a label, not an entry, and is treated as minutes, so 10080
            // is 7 × 24 × 60, that is seven days.
            var cycleInter = lbl_interval.Text;

            int nInter = 0;
            if (!string.IsNullOrEmpty(cycleInter) && BitUtils.IsVoildInt(cycleInter))
            {
                nInter = Convert.ToInt32(cycleInter);
                if (nInter > 10080)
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
            int nRain = sw_rain.IsToggled ? 1 : 0;
            // StopValue is always 0 and Status always 1 for a new program; StartDate is sent as
            // yyyy-MM-dd.
            RoundingProgram program = new RoundingProgram
            {
                Name = name,
                TriggerMode = m_selCondition.Id,
                StartDate = startDate.ToString("yyyy-MM-dd"),
                StartTime = Convert.ToInt32(dpStartTime.TotalMinutes),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),
                StartValue = startValue,
                StopValue = 0,
                MaxV = maxV,
                CycleCount = Convert.ToInt32(cycleConut),
                CycleInterval = nInter,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = 1,
                RainStop = nRain,
            };
            await AddProgramData(program);
        }

        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            if (sender is Slider slider)
            {
                UpdateSliderView(slider.Value);
            }
        }

        /// <summary>
        /// Updates only while the slider is visible, and shows the value as a percentage, so 0.5
        /// becomes "50%".
        /// </summary>
        private void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                m_sliderValue = value;
                lbl_slider.Text = (m_sliderValue * 100).ToString() + "%";
            }
        }

        private async void AddOperation_Click(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OperationPlanPage(0));
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowTimePicker(true);
            if (sender is StackLayout stackLayout)
            {
                if (stackLayout == start_layout)
                {
                    m_bStartClick = 0;
                }
            }
        }
        /// <summary>
        /// Showing the picker always resets it to the current time; formatting as HH:mm:ss and
        /// parsing back drops any fraction of a second.
        /// </summary>
        void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                var currentTime = DateTime.Now.ToString("HH:mm:ss");
                new_timepicker.InitTime = TimeSpan.Parse(currentTime);
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }

        /// <summary>
        /// Tapping the backdrop hides every popup panel at once, whichever one is open, without
        /// applying any pending choice.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            new_timepicker.IsShowTimePicker = false;
            groupView.IsVisible = false;
            pop_listview.IsVisible = false;
            pointStack.IsVisible = false;
            stack_btn.IsVisible = false;
            more_point_listview.IsVisible = false;
        }

        /// <summary>
        /// The picker is hidden first, then its received time is stored and shown as hh:mm on the
        /// start label.
        /// </summary>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan time = new_timepicker.ReciveTime;

            if (m_bStartClick == 0)
            {
                dpStartTime = time;
                start_label.Text = time.ToString("hh\\:mm");
            }
        }

        /// <summary>
        /// One list view serves both the formula list and the condition list, so the selected
        /// item's type decides which value is updated.
        /// </summary>
        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPeifangView(false);
            Formula formula = e.SelectedItem as Formula;
            if (formula != null)
            {
                entry_peifang.Text = formula.Name;
                m_selectedFormula = formula;
            }
            else
            {
                ConditionName condition = e.SelectedItem as ConditionName;
                if (condition != null)
                {
                    m_selCondition = condition;

                    UpdateConditionView(condition);
                    // Confirmed points are dropped on a condition change because the point picker
                    // filters points by the condition's name.
                    m_finalSelectTriggerPoints.Clear();
                    lvwPoint.ItemsSource = null;
                }
            }
            // Clearing the selection allows the same row to be chosen again; the handler then runs
            // again with a null item, which matches neither type and only hides the popup once
            // more.
            peifang_listview.SelectedItem = null;
        }


        /// <summary>
        /// Condition Id 0 hides the point and start/stop sections and clears the start value; any
        /// other Id shows both sections.
        /// </summary>
        void UpdateConditionView(ConditionName condition)
        {
            entry_condition.Text = condition.Name;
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
        void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }
        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            peifang_listview.ItemsSource = ComConstants.SFJ_ConditionList;
            ShowPopPeifangView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Returns the points whose Name contains the text but that are not already confirmed,
        /// matching on both DeviceCode and Name. With confirmed A and B, a point C fails both
        /// checks, reaches the last index and is added, while A matches at index 0 and is skipped
        /// by the break. With no confirmed points the name filter alone is returned.
        /// </summary>
        IEnumerable<SFJDevicePoint> Query(string text)
        {
            var orgList = m_orgPointList.Where(item => item.Name.Contains(text));
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return orgList;
            }

            List<SFJDevicePoint> allPoints = new List<SFJDevicePoint>();
            foreach (var item in orgList)
            {
                for (int i = 0; i < m_finalSelectTriggerPoints.Count; i++)
                {
                    var tri = m_finalSelectTriggerPoints[i];
                    if (item.DeviceCode == tri.DeviceCode && item.Name == tri.Name)
                    {
                        break;
                    }
                    if (i == m_finalSelectTriggerPoints.Count - 1)
                    {
                        allPoints.Add(item);
                    }
                }
            }
            return allPoints;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Each ticked point is copied into a ProgramTriggerPoint with only its name, register,
            // device name and device code.
            if (m_selectValvePoints.Count > 0)
            {
                foreach (var select in m_selectValvePoints)
                {
                    ProgramTriggerPoint programTrigger = new ProgramTriggerPoint
                    {
                        Name = select.Name,
                        Register = select.Register,
                        DeviceName = select.DeviceName,
                        DeviceCode = select.DeviceCode
                    };
                    m_finalSelectTriggerPoints.Add(programTrigger);
                }
                // ItemsSource is set to null and then back to the list so that the view redraws; a
                // plain List does not report its own changes.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
            }
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        void ShowMorePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                groupView.IsVisible = false;
            }

        }

        /// <summary>
        /// Rows are bound to SFJDevicePoint objects, and ticking or unticking a box adds or removes
        /// that point from the pending selection.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            SFJDevicePoint sFJDevicePoint = checkBox.BindingContext as SFJDevicePoint;
            if (sFJDevicePoint != null)
            {
                if (checkBox.IsChecked)
                {
                    m_selectValvePoints.Add(sFJDevicePoint);
                }
                else
                {
                    m_selectValvePoints.Remove(sFJDevicePoint);
                }
            }
        }

        /// <summary>
        /// Shows the formula list in the shared popup; the keyboard is hidden even when the sender
        /// is not a CustomEntry.
        /// </summary>
        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry)
            {
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择启动条件");
                return;
            }
            // Point choices are limited to points whose name contains the first two characters of
            // the selected condition's name.
            more_point_listview.ItemsSource = Query(m_selCondition.Name.Substring(0, 2));
            ShowMorePointDataView(true);
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();

        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused and get an alert instead of removing the
            // point.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(String.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var image = sender as ImageButton;
            // The tapped button's grandparent is taken as the list cell, and that cell's binding
            // context gives the point to remove.
            var frame = image.Parent.Parent as ViewCell;
            if (frame != null)
            {
                ProgramTriggerPoint item = frame.BindingContext as ProgramTriggerPoint;
                if (item != null && m_finalSelectTriggerPoints.Contains(item))
                {
                    m_finalSelectTriggerPoints.Remove(item);
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }
        #endregion
    }


}
