/*
 * Displays one device program and lets the user edit its trigger, schedule, formula, valve and
 * trigger-point choices. The constructor only stores the program model. The first OnAppearing
 * awaits the device's formulas, sensor points and common programs in turn, then UpdateBindingViews
 * fills the controls from the model. The trigger condition switches between a timed layout
 * (weekday flags plus start times) and a sensor layout (a list of trigger points). Popups for
 * formulas or conditions, the time picker and the point list all sit on the dimmed bgStack, and
 * the working selections are kept in page fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.ViewModel;
using IOTPlatform.Pages.Device.ShuifeiJi.set;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Plugin.Segmented.Event;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Load flag: 0 until the first OnAppearing finishes its requests, then 1, so later
        /// appearances skip reloading and only read ObjectDataReturn.
        /// </summary>
        int m_dataLoad = 0;
        int m_deviceId;

        List<Formula> m_formulas = new List<Formula>();        // 配方数据
        /// <summary>
        /// Every sensor point fetched for the device; Query filters this list by name, and it stays
        /// empty if the request fails.
        /// </summary>
        List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();   //原始传感器数据点

        Formula m_selectedFormula;                 // 选中配方数据
        ConditionName m_selCondition;              // 选中条件数据
        /// <summary>
        /// Set only by the odd-day, even-day and every-day cases of UpdateWeekCollectionView (128,
        /// 256, 512), each a single bit above the seven weekday bits 0–6 read from TimingMode.
        /// </summary>
        int m_selDayIndex = 0;                     // 选中的星期数据

        IDataUpdatable m_parentReload = null;      // 确定按键按下后，是否回调父级的Reload方法


        /// <summary>
        /// Points ticked in the point popup but not yet confirmed; it is emptied on both confirm
        /// and cancel.
        /// </summary>
        List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();               //已选择的记录点
        /// <summary>
        /// Confirmed trigger points shown in lvwPoint; Query leaves these out of the candidates,
        /// and choosing a new condition clears the list.
        /// </summary>
        List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();       //最终选择记录点
        List<ProgramValvePoint> m_selectRushenPoint = new List<ProgramValvePoint>();     //已选冲身数据
        /// <summary>
        /// Filled by a page that was pushed with this instance as its IDataReturnBack; OnAppearing
        /// reads it when the user comes back.
        /// </summary>
        public object ObjectDataReturn { get; set; }

        /// <summary>
        /// A multiplier, so 1 means 100%; it keeps this default unless UpdateSliderView runs while
        /// slider_view is visible.
        /// </summary>
        double m_sliderValue = 1;               // T 为百分比调节

        SFJRoundingComminProgramModel m_currentProgram;
        /// <summary>
        /// Rebuilt by RequestCommonProgramData, which clears it first so repeated calls do not pile
        /// up entries.
        /// </summary>
        List<SFJRoundingComminProgramModel> m_sFJCommonPrograms = new List<SFJRoundingComminProgramModel>();

        public ProgramCommonInfoPage(int devId, SFJRoundingComminProgramModel model, IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Alpha 0.7 dims the page behind every popup that shows bgStack.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            lbl_title.Text = model.Name;
            m_deviceId = devId;
            m_parentReload = dataReload;

            m_currentProgram = model;

            // The segment index picked here goes straight to UpdateWeekCollectionView, so the
            // order of this list has to match that method's cases 0–3.
            SegmentedControl.ItemsSource = ComConstants.SFJ_Program_TimingList;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // On the first appearance the three requests run one after another, and the formulas
            // must already be loaded because UpdateBindingViews looks up FormulaId in m_formulas.
            // If a request fails, its list stays empty and the binding continues.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestFormulaData(m_deviceId);               // 获得所有配方数据
                await RequestSensorPointData(m_deviceId);           // 获得传感器点数据,用于触发数据的选择
                await RequestCommonProgramData();

                UpdateBindingViews();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            else
            {
                if (ObjectDataReturn != null)
                {
                    // Any other type in ObjectDataReturn is ignored, which keeps the current valve
                    // selection.
                    if (ObjectDataReturn is List<ProgramValvePoint> vlist)
                    {
                        m_selectRushenPoint = vlist;          // 选择了阀门点数据
                    }
                }
            }
        }

        void UpdateBindingViews()
        {
            // The whole model becomes the page's binding context, so XAML bindings read the
            // model's properties directly.
            BindingContext = m_currentProgram;      //含有 ValvePoints , TriggerPoints


            // TriggerMode works as an index into the condition list. If it is out of range, the
            // whole condition block is skipped and m_selCondition stays null.
            if (ComConstants.SFJ_ConditionList.Count > m_currentProgram.TriggerMode)
            {
                m_selCondition = ComConstants.SFJ_ConditionList[m_currentProgram.TriggerMode];
                UpdateWeekDayCondition(m_selCondition);

                // An Id above zero means a sensor trigger, so the model's trigger points are
                // copied into a new list. This lets later edits change that copy and leave the
                // model's collection unchanged.
                if (m_selCondition.Id > 0)
                {
                    m_finalSelectTriggerPoints = m_currentProgram.TriggerPoints.ToList();
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    // The timed layout uses TimingModeIndex to choose the schedule kind, while the
                    // weekday flags come from TimingMode.
                    UpdateWeekCollectionView(m_currentProgram.TimingModeIndex);

                    TimeSpanViewModel timespanSource = new TimeSpanViewModel();
                    int Idx = 0;
                    // OpenTimes are minutes after midnight. For example, 90 becomes 01:30 and is
                    // shown as "01:30"; Ids are numbered 0, 1, 2… in list order. A value of 1440
                    // or more would show only the hours within a day in the hh format.
                    foreach (int val in m_currentProgram.OpenTimes)
                    {
                        TimeSpanModel model = new TimeSpanModel()
                        {
                            Id = Idx++,
                            Timespan = TimeSpan.FromMinutes(val),
                            StrTimespan = TimeSpan.FromMinutes(val).ToString(@"hh\:mm"),
                        };
                        timespanSource.StartTimeSpans.Add(model);
                    }
                    // Only this branch gives time_collection a TimeSpanViewModel. Adding and
                    // deleting times check for that type and do nothing without it.
                    time_collection.BindingContext = timespanSource;
                }
            }

            m_selectRushenPoint = m_currentProgram.ValvePoints.ToList() ;   // 选择阀门数据

            // 配方
            if (!string.IsNullOrEmpty(m_currentProgram.FormulaId))
            {
                // The formula is matched by Id; if none matches, m_selectedFormula stays null and
                // the entry stays blank.
                foreach (Formula f in m_formulas)
                {
                    if (f.Id == m_currentProgram.FormulaId)
                    {
                        m_selectedFormula = f;
                        entry_peifang.Text = f.Name;
                        break;
                    }
                }
            }

            // The factor is shown as a percentage only if the slider view is visible at this
            // point.
            UpdateSliderView(m_currentProgram.Factor);
        }

        public async Task RequestSensorPointData(int id)
        {
            try
            {
                ArrayResult<SFJDevicePoint> res = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                // Status 0 means success. When Result is null, the previous list is kept. A
                // non-zero status shows the server's Msg, and any exception shows a fixed
                // network-error toast; the other two request methods follow the same pattern.
                if (res.Status == 0)
                {
                    if (res.Result != null)
                    {
                        m_orgPointList = res.Result?.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        public async Task RequestFormulaData(int id)
        {
            try
            {
                ArrayResult<Formula> resFormulaInfo = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (resFormulaInfo.Status == 0)
                {
                    if (resFormulaInfo.Result != null)
                    {
                        m_formulas = resFormulaInfo.Result?.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resFormulaInfo.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        public async Task RequestCommonProgramData()
        {
            try
            {
                // The list is cleared before the request, so a failed call leaves it empty and
                // does not keep stale entries.
                m_sFJCommonPrograms.Clear();
                ArrayResult<SFJCommonProgram> results = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(this.m_deviceId);

                if (results.Status == 0)
                {
                    SFJCommonProgram[] programs = results.Result;
                    if (programs != null)
                    {
                        foreach (SFJCommonProgram program in programs)
                        {
                            // Each server program is copied field by field into the page's model,
                            // and every copy gets ProgramType 1.
                            SFJRoundingComminProgramModel valveValueModel = new SFJRoundingComminProgramModel
                            {
                                Id = program.Id,
                                Name = program.Name,
                                TriggerMode = program.TriggerMode,
                                TimingMode = program.TimingMode,
                                OpenTimes = program.OpenTimes,
                                TriggerPoints = program.TriggerPoints,
                                StartValue = program.StartValue,
                                StopValue = program.StopValue,
                                MaxV = program.MaxV,
                                FormulaId = program.FormulaId,
                                Status = program.Status,
                                ValvePoints = program.ValvePoints,
                                ProgramType = 1
                            };
                            m_sFJCommonPrograms.Add(valveValueModel);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(results.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        #region  switch 时间安排 & 定时
        void SegmentedControl_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            // NewValue is the index of the tapped segment in SFJ_Program_TimingList.
            UpdateWeekCollectionView(e.NewValue);
        }

        //更新星期选择
        void UpdateWeekCollectionView(int timingModelIndex)
        {
            // Case 0 shows the weekday grid; cases 1–3 hide it and show a fixed label instead. Any
            // other index changes nothing.
            switch (timingModelIndex)
            {
                case 0: //自定义
                    cg_collview.IsVisible = true;
                    stack_jiange.IsVisible = false;
                    WeekDayViewModel weekViewModel = new WeekDayViewModel();  // 初始化

                    // Bit 0 of TimingMode drives the day with Id 7, and bits 1–6 drive Ids 1–6.
                    // For example, flag 5 (binary 101) lights Id 7 and Id 2 and leaves the rest
                    // normal.
                    int flag = m_currentProgram.TimingMode;

                    foreach (var model in weekViewModel.WeekDayModels)
                    {
                        switch (model.Id)
                        {
                            case 7:
                                model.Source = ((flag & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 1:
                                model.Source = ((flag >> 1 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 2:
                                model.Source = ((flag >> 2 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 3:
                                model.Source = ((flag >> 3 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 4:
                                model.Source = ((flag >> 4 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 5:
                                model.Source = ((flag >> 5 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                            case 6:
                                model.Source = ((flag >> 6 & 0x01) == 0x01) ? model.SourceOn : model.SourceNormal;
                                break;
                        }
 
                    }

                    // A fresh WeekDayViewModel is bound each time, so toggles made before
                    // switching segments are thrown away when case 0 is chosen again.
                    cg_collview.BindingContext = weekViewModel;
                    break;
                case 1:                                             // 奇数日 , 128
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "奇数日";
                    m_selDayIndex = 128;
                    break;
                case 2:                                             // 偶数日  256
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "偶数日";
                    m_selDayIndex = 256;
                    break;
                case 3:                                             // 每日  512
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "每日";
                    m_selDayIndex = 512;
                    break;
            }
        }

        /// <summary>
        ///  返回按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The pop is not awaited, so the handler returns right away.
            Navigation.PopAsync();
        }

        //立刻浇水
        void NowWater_Tapped(object sender, EventArgs e)
        {
            // This only changes the tapped label's look.
            if (sender is Label lab)
            {
                lab.TextColor = Color.Blue;
                lab.TextDecorations = TextDecorations.Underline;
            }
        }

        void Weekday_Clicked(object sender, EventArgs e)
        {
            if (sender is ImageButton btn)
            {
                if (btn.BindingContext is WeekDayModel selModel)
                {
                    ChangeDay(selModel);
                }
            }
        }

        void ChangeDay(WeekDayModel selModel)
        {
           
            // A day counts as selected only through its Source image. Toggling swaps between
            // SourceOn and SourceNormal, and nothing else records the change.
            if (selModel.Source == selModel.SourceOn)
            {
                selModel.Source = selModel.SourceNormal;
            }
            else
            {
                selModel.Source = selModel.SourceOn;
            }
            
        }

        #endregion

        #region 百分比调节

        // 拖拽结束后，放开
        void Slider_DragCompleted(object sender, EventArgs e)
        {
            if (sender is Slider sl)
            {
                // The label and m_sliderValue are updated only when the drag is released, not
                // while it is moving.
                UpdateSliderView(sl.Value);
            }
        }

        // 更新滑动
        void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                m_sliderValue = value;
                // For example, a value of 0.5 is shown as "50%".
                lbl_slider.Text = (m_sliderValue * 100).ToString() + "%";
            }
        }

        #endregion

        #region 定时
        void TimeLen_Set_Tapped(object sender, EventArgs e) // 冲身
        {
            // 阀门时长设置
            Navigation.PushAsync(new ProgramTimeLenPage(this.m_deviceId, this, this.m_selectRushenPoint));
        }

        void AddOperation_Click(object sender, System.EventArgs e)
        {
            ShowTimePicker(true);
        }

        #endregion



        #region 背景选择事件

        void SlBackground_Tapped(object sender, System.EventArgs e)
        {
            // A tap on the dimmed background closes whichever popup is open.
            HiddenAllPopView();
        }

        void HiddenAllPopView()        // 隐藏所有的POP UP选择
        {
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            // The time picker is hidden through its own flag as well as its container.
            new_timepicker.IsShowTimePicker = false;
            groupView.IsVisible = false;
            pop_listview.IsVisible = false;   // 可弹出视图
            pointStack.IsVisible = false;
        }

        #endregion

        async void ConfirmButton_Clicked(object sender, System.EventArgs e)    // 确定时间添加
        {
            // The picker is hidden before the time is read, and the time stays in ReciveTime after
            // the picker closes.
            ShowTimePicker(false);                                     // 隐藏时间选择器

            TimeSpan timeSpan = new_timepicker.ReciveTime;
            if (time_collection.BindingContext is TimeSpanViewModel spanVM)
            {
                // A non-empty return string is a message from the view model explaining a
                // rejection, and it is shown as a toast.
                string retv = spanVM.AddTimeSpanView(new TimeSpanModel()
                {
                    Timespan = timeSpan,
                    StrTimespan = timeSpan.ToString(@"hh\:mm"),
                });

                if (!string.IsNullOrEmpty(retv))
                {
                    DependencyService.Get<IMessage>().ShortAlert(retv);
                }
            }
        }

        async void DeleteTime_Tapped(object sender, System.EventArgs e)   // 删除时间
        {

            // The user must confirm before anything is removed; on cancel, nothing changes.
            if (await DisplayAlert(string.Empty, "确定删除时间?", "确定", "取消"))
            {
                if (time_collection.BindingContext is TimeSpanViewModel spanVM)
                {
                    if (sender is Label lab)
                    {
                        // The tapped label's binding context identifies which start time to
                        // remove.
                        if (lab.BindingContext is TimeSpanModel timeSpanData)
                        {
                            string retv = spanVM.RemoveTimeSpanView(timeSpanData);
                            if (!string.IsNullOrEmpty(retv))
                            {
                                DependencyService.Get<IMessage>().ShortAlert(retv);
                            }
                        }
                    }
                }
            }
        }

        #region POP弹出层

        void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;

                // Turning the current time into "HH:mm:ss" text and parsing it back gives the time
                // of day cut to whole seconds. For example, 14:05:33.7 becomes 14:05:33.
                new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                // This flag is set after InitTime so the picker starts from that value.
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;     // 隐藏所有背景
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }


        #endregion

        #region 已选择的配方数据
        void Peifang_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry entry)
            {
                // The same popup list serves both formulas and conditions, so its ItemsSource is
                // swapped in before it is shown.
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }
            // The entry only opens the popup, so the keyboard that focusing raised is hidden
            // again.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopPeifangView(false);
            // The popup's items are told apart by type: Formula updates the formula, and
            // ConditionName updates the condition.
            if (e.SelectedItem is Formula f)
            {
                entry_peifang.Text = f.Name;
                m_selectedFormula = f;
            }
            else if (e.SelectedItem is ConditionName cname)
            {
                entry_condition.Text = cname.Name;
                m_selCondition = cname;

                UpdateWeekDayCondition(cname);  // 更新View可见情况

                // A new condition makes earlier trigger points invalid, so the list is emptied and
                // lvwPoint is unbound.
                m_finalSelectTriggerPoints.Clear();
                lvwPoint.ItemsSource = null;
            }
            // Clearing the selection lets the same item be picked again next time. It also raises
            // this handler once more with null, which matches neither type and only hides the
            // popup.
            peifang_listview.SelectedItem = null;
        }

        void UpdateWeekDayCondition(ConditionName condition)
        {
            // Id 0 is the timed layout; any other Id uses the sensor layout.
            if (condition.Id == 0)           // 定时任务
            {
                grid_aboutpoint.IsVisible = false;
                grig_start_stop.IsVisible = false;
                // The start-value entry is emptied when switching to timed mode.
                entry_open.Text = ""; // 讲start内容置为空

                stack_weekDay.IsVisible = true;
                time_collection.IsVisible = true;
            }
            else   // 传感器
            {
                grid_aboutpoint.IsVisible = true;
                grig_start_stop.IsVisible = true;

                stack_weekDay.IsVisible = false;
                time_collection.IsVisible = false;
            }

        }

        void Condition_Focused(object sender, FocusEventArgs e)
        {
            peifang_listview.ItemsSource = ComConstants.SFJ_ConditionList;
            ShowPopPeifangView(true);

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// 选择节点功能
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private IEnumerable<SFJDevicePoint> Query(string text)
        {
            // Names are matched with Contains, which is case-sensitive, and empty text matches
            // every point.
            IEnumerable<SFJDevicePoint> firstDevices = m_orgPointList.Where(item => item.Name.Contains(text));
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return firstDevices;    // 则全部返回
            }
            else
            {
                List<SFJDevicePoint> removeExitPoints = new List<SFJDevicePoint>();
                foreach (SFJDevicePoint m in firstDevices)
                {
                    if (m_finalSelectTriggerPoints.Count > 0)
                    {
                        // A candidate is kept only if the loop reaches the last confirmed point
                        // without a match on both DeviceCode and Name. A match breaks out early,
                        // so points that are already selected are dropped.
                        for (int i = 0; i < m_finalSelectTriggerPoints.Count; i++)      //判断是否相等
                        {
                            ProgramTriggerPoint data = m_finalSelectTriggerPoints[i];
                            if (m.DeviceCode == data.DeviceCode && m.Name == data.Name)
                            {
                                break;
                            }
                            else
                            {
                                if (i == m_finalSelectTriggerPoints.Count - 1)
                                {
                                    removeExitPoints.Add(m);
                                }
                            }
                        }
                    }
                }

                return removeExitPoints;  // 相同的删掉
            }
        }
        #endregion

        #region 记录点
        void Entry_Confirm_Clicked(object sender, System.EventArgs e)      // 选择记录点
        {
            // Ticked points are appended without a duplicate check; Query is what keeps selected
            // points out of the candidate list.
            if (m_selectPoints.Count > 0)
            {
                foreach (SFJDevicePoint p in m_selectPoints)
                {
                    ProgramTriggerPoint newSelPoint = new ProgramTriggerPoint()
                    {
                        Name = p.Name,
                        Register = p.Register,
                        DeviceName = p.DeviceName,
                        DeviceCode = p.DeviceCode,
                    };
                    m_finalSelectTriggerPoints.Add(newSelPoint);
                }
                // Setting ItemsSource to null first forces the list view to rebind, because
                // assigning the same List instance again would not count as a change.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
            }
            // The pending selection is cleared after copying, so the next time the popup opens it
            // starts empty.
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        void Entry_Cancel_Clicked(object sender, System.EventArgs e)
        {
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// Showing the popup also shows its button row, and hiding it leaves stack_btn as it was.
        /// </summary>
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

        void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is CheckBox ck)
            {
                if (ck.BindingContext is SFJDevicePoint p)
                {
                    // Each check adds the bound point and each uncheck removes it, so
                    // m_selectPoints follows the checkbox states until confirm or cancel.
                    if (ck.IsChecked)
                    {
                        m_selectPoints.Add(p);
                    }
                    else
                    {
                        m_selectPoints.Remove(p);
                    }
                }
            }
        }

        #endregion
    }
}
