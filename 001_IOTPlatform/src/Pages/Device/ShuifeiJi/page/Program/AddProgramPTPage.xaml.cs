/*
 * Backs a Xamarin.Forms page for building an irrigation program for one device, collecting a
 * formula, a trigger condition, run days, start times, trigger sensor points and a slider ratio.
 * On first appearance it fills its view models and loads formulas, sensor points and common
 * programs from ApiClient in turn into private lists. Tapping controls opens overlay popups that
 * share the dimmed bgStack backdrop, and confirming a popup copies its choice into page fields.
 * The same peifang_listview serves both formulas and conditions, so its selection handler tells
 * them apart by item type. ObjectDataReturn carries a valve point list back from a pushed page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Device.ShuifeiJi.ViewModel;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Load-once flag read and written with Thread.Volatile calls: 0 until the three startup
        /// requests finish, then 1, so later appearances skip reloading.
        /// </summary>
        int m_dataLoad;
        int m_deviceId;
        /// <summary>
        /// Formulas from RequestFormulaData, shown in the shared popup list when the formula entry
        /// gains focus.
        /// </summary>
        List<Formula> m_formulas = new List<Formula>();
        /// <summary>
        /// All sensor points of the device; Query filters this list by name and drops points
        /// already chosen as triggers.
        /// </summary>
        List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();

        /// <summary>
        ///  当前选中的配方
        /// </summary>
        Formula m_selectedFormula = null;

        /// <summary>
        ///  选中的模式
        /// </summary>
        ConditionName m_selCondition = null;
        /// <summary>
        /// Day flag set by the odd day, even day and daily segments (0x80, 0x100, 0x200); the
        /// weekly segment does not assign it.
        /// </summary>
        int m_selDayIndex = 0;

        /// <summary>
        /// Points checked in the point popup but not yet confirmed; cleared on both confirm and
        /// cancel.
        /// </summary>
        List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();
        /// <summary>
        /// Confirmed trigger points bound to lvwPoint; cleared whenever a different trigger
        /// condition is picked.
        /// </summary>
        List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();
        /// <summary>
        /// Valve point list handed to ProgramTimeLenPage and replaced by any
        /// List&lt;ProgramValvePoint&gt; found in ObjectDataReturn.
        /// </summary>
        List<ProgramValvePoint> m_selectRushenPoint = new List<ProgramValvePoint>();
        /// <summary>
        /// Reload callback received from the constructor.
        /// </summary>
        IDataUpdatable m_parentReload;
        /// <summary>
        /// Slider ratio, 1 by default, rendered as a percentage by UpdateSliderView.
        /// </summary>
        double m_sliderValue = 1;
        /// <summary>
        /// Common programs rebuilt as SFJRoundingComminProgramModel items with ProgramType fixed at
        /// 1.
        /// </summary>
        List<SFJRoundingComminProgramModel> m_sFJCommonPrograms = new List<SFJRoundingComminProgramModel>();

        /// <summary>
        /// Set from outside through IDataReturnBack; OnAppearing reads it each time the page shows,
        /// which includes coming back from a pushed page.
        /// </summary>
        public object ObjectDataReturn { get; set; }

        /// <summary>
        /// devId selects which device every request and the time length page work on.
        /// </summary>
        public AddProgramPTPage(int devId, IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Alpha 0.7 on black gives the translucent backdrop placed behind every popup.
            this.bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            m_parentReload = dataReload;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is written only after all three awaits complete, so this block runs on the
            // first appearance and its view models are not rebuilt when returning from a child
            // page.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                this.cg_collview.BindingContext = new WeekDayViewModel();
                this.SegmentedControl.ItemsSource = ComConstants.SFJ_Program_TimingList;
                this.time_collection.BindingContext = new TimeSpanViewModel();
                // Shows the slider's initial value as a percentage before any drag.
                UpdateSliderView(this.slider_view.Value);
                // The first condition becomes the default, which sets the visible sections through
                // UpdateConditionView; with no conditions the sections keep their XAML state.
                if (ComConstants.SFJ_ConditionList != null && ComConstants.SFJ_ConditionList.Count > 0)
                {
                    m_selCondition = ComConstants.SFJ_ConditionList[0];
                    UpdateConditionView(m_selCondition);
                }
                // The requests run one after another; each handles its own errors, so a failure in
                // one does not stop the next.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestCommonProgramData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            // Only a List<ProgramValvePoint> is accepted; any other object leaves
            // m_selectRushenPoint unchanged.
            if (ObjectDataReturn != null)
            {
                var pointList = ObjectDataReturn as List<ProgramValvePoint>;
                if (pointList != null)
                {
                    m_selectRushenPoint = pointList;
                }
            }
        }

        /// <summary>
        /// 加载传感器数据
        /// </summary>
        public async Task RequestSensorPointData(int id)
        {
            // Status 0 is success; a non-zero status shows the server's message, and any exception
            // shows a network error toast, leaving m_orgPointList as it was.
            try
            {
                ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        // The array is copied into a new list, so m_orgPointList holds the latest
                        // response only when the cast succeeds.
                        var sensorPoints = result.Result as SFJDevicePoint[];
                        if (sensorPoints != null)
                        {
                            m_orgPointList = sensorPoints.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 加载配方数据
        /// </summary>
        public async Task RequestFormulaData(int id)
        {
            // Same pattern as the sensor request: status 0 replaces m_formulas, anything else
            // leaves the previous list and shows a toast.
            try
            {
                ArrayResult<Formula> result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var formulas = result.Result as Formula[];
                        if (formulas != null)
                        {
                            m_formulas = formulas.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 加载常用程序数据
        /// </summary>
        public async Task RequestCommonProgramData()
        {
            try
            {
                // Cleared before the request, so a failed call or error status leaves the list
                // empty rather than stale.
                m_sFJCommonPrograms.Clear();
                ArrayResult<SFJCommonProgram> result = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    // Each program is copied field by field into the model type and tagged as a
                    // rotation subprogram.
                    var programs = result.Result as SFJCommonProgram[];
                    if (programs != null)
                    {
                        foreach (var item in programs)
                        {
                            SFJRoundingComminProgramModel temp = new SFJRoundingComminProgramModel()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                TriggerMode = item.TriggerMode,
                                TimingMode = item.TimingMode,
                                OpenTimes = item.OpenTimes,
                                TriggerPoints = item.TriggerPoints,
                                StartValue = item.StartValue,
                                StopValue = item.StopValue,
                                MaxV = item.MaxV,
                                FormulaId = item.FormulaId,
                                Status = item.Status,
                                ValvePoints = item.ValvePoints,
                                ProgramType = 1//轮灌子程序
                            };
                            m_sFJCommonPrograms.Add(temp);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SegmentedControl_OnSegmentSelected(object sender, Plugin.Segmented.Event.SegmentSelectEventArgs e)
        {
            // e.NewValue is the index of the chosen segment in
            // ComConstants.SFJ_Program_TimingList.
            UpdateWeekCollectionView(e.NewValue);
        }

        /// <summary>
        ///  运行模式选择回调
        /// </summary>
        void UpdateWeekCollectionView(int timingModelIndex)
        {
            // Index 0 shows the weekday grid with a fresh WeekDayViewModel, resetting any days
            // picked before; indexes 1 to 3 hide it, show a label and store a day flag; other
            // indexes change nothing.
            switch (timingModelIndex)
            {
                case 0: // 每周
                    this.cg_collview.IsVisible = true;
                    this.stack_jiange.IsVisible = false;
                    this.cg_collview.BindingContext = new WeekDayViewModel();
                    break;
                case 1: // 奇数日
                    this.cg_collview.IsVisible = false;
                    this.stack_jiange.IsVisible = true;
                    this.stack_jiange.Text = "奇数日";
                    m_selDayIndex = 0x80;
                    break;
                case 2://偶数日
                    this.cg_collview.IsVisible = false;
                    this.stack_jiange.IsVisible = true;
                    this.stack_jiange.Text = "偶数日";
                    m_selDayIndex = 0x100;
                    break;
                case 3://每日
                    this.cg_collview.IsVisible = false;
                    this.stack_jiange.IsVisible = true;
                    this.stack_jiange.Text = "每日";
                    m_selDayIndex = 0x200;
                    break;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private void NowWater_Tapped(object sender, EventArgs e)
        {
            // Turns the tapped label blue and underlined; nothing in this page turns it back.
            var obj = sender as Label;
            if (obj != null)
            {
                obj.TextColor = Color.Blue;
                obj.TextDecorations = TextDecorations.Underline;
            }
        }

        private void Weekday_Clicked(object sender, EventArgs e)
        {
            var obj = sender as ImageButton;
            if (obj != null)
            {
                // The tapped button's BindingContext is the WeekDayModel it shows; other contexts
                // are ignored.
                var selModel = obj.BindingContext as WeekDayModel;
                if (selModel != null)
                {
                    ChangeDay(selModel);
                }
            }
        }

        /// <summary>
        ///  更新星期显示
        /// </summary>
        void ChangeDay(WeekDayModel selModel)
        {
            // Toggles by image: a day showing SourceOn becomes SourceNormal, and any other source
            // becomes SourceOn.
            if (selModel.Source == selModel.SourceOn)
            {
                selModel.Source = selModel.SourceNormal;
            }
            else
            {
                selModel.Source = selModel.SourceOn;
            }
        }

        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            var obj = sender as Slider;
            if (obj != null)
            {
                // The value is taken only when the drag ends, so the label does not follow the
                // thumb while dragging.
                UpdateSliderView(obj.Value);
            }
        }

        /// <summary>
        /// 更新滑块
        /// </summary>
        void UpdateSliderView(double value)
        {
            // When the slider is hidden neither the stored ratio nor the label changes. Example:
            // value 0.5 gives m_sliderValue 0.5 and the text "50%".
            if (this.slider_view.IsVisible == true)
            {
                m_sliderValue = value;
                lbl_slider.Text = (m_sliderValue * 100).ToString() + "%";
            }
        }

        private void TimeLen_Set_Tapped(object sender, EventArgs e)
        {
            //浸泡时间设置
            this.Navigation.PushAsync(new IOTPlatform.Pages.Device.ShuifeiJi.set.ProgramTimeLenPage(m_deviceId, this, m_selectRushenPoint));
        }

        private void AddOperation_Click(object sender, EventArgs e)
        {
            ShowTimePicker(true);
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            HiddenAllPopView();
        }

        void HiddenAllPopView()
        {
            // Closes every popup and the backdrop at once, whichever one was open.
            this.bgStack.IsVisible = false;
            this.customView.IsVisible = false;
            this.new_timepicker.IsShowTimePicker = false;
            this.groupView.IsVisible = false;
            this.pop_listview.IsVisible = false;
            this.pointStack.IsVisible = false;
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            // Reads the picked time before the model is built; StrTimespan keeps hours and minutes
            // only, so 07:05:30 becomes "07:05".
            TimeSpan selTimespan = this.new_timepicker.ReciveTime;
            var insertModel = this.time_collection.BindingContext as TimeSpanViewModel;
            if (insertModel != null)
            {
                // The view model reports a rejected time as a non-empty message instead of
                // throwing; the message is shown as a toast.
                string errMsg = insertModel.AddTimeSpanView(new TimeSpanModel()
                {
                    Timespan = selTimespan, //时间
                    StrTimespan = selTimespan.ToString(@"hh\:mm")
                });
                if (!string.IsNullOrEmpty(errMsg))
                {
                    DependencyService.Get<IMessage>().ShortAlert(errMsg);
                }
            }
        }

        private async void DeleteTime_Tapped(object sender, EventArgs e)
        {
            // Nothing is removed unless the user confirms; the label's BindingContext identifies
            // which time to remove.
            var isSure = await this.DisplayAlert(string.Empty, "确定删除时间?", "确定", "取消");
            if (isSure == true)
            {
                var timeCollec = this.time_collection.BindingContext as TimeSpanViewModel;
                if (timeCollec != null)
                {
                    var pointLab = sender as Label;
                    if (pointLab != null)
                    {
                        var obj = pointLab.BindingContext as TimeSpanModel;
                        if (obj != null)
                        {
                            string errMsg = timeCollec.RemoveTimeSpanView(obj);
                            if (!string.IsNullOrEmpty(errMsg))
                            {
                                DependencyService.Get<IMessage>().ShortAlert(errMsg);
                            }
                        }
                    }
                }
            }
        }

        void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                this.bgStack.IsVisible = true;
                this.customView.IsVisible = true;
                this.new_timepicker.IsShowTimePicker = true;
                // Seeds the picker with the current wall clock time in 24 hour form, e.g. 14:03:27
                // becomes a TimeSpan of 14:03:27.
                this.new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                this.new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.customView.IsVisible = false;
                this.new_timepicker.IsShowTimePicker = false;
            }
        }

        /// <summary>
        ///  选方
        /// </summary>
        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
            // Binds the formula list to the shared popup; the keyboard is hidden either way so the
            // entry acts as a picker, not a text field.
            if (sender is CustomEntry)
            {
                this.peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        ///  方案选中回调
        /// </summary>
        void ShowPopPeifangView(bool bShow)
        {
            // Shows or hides the backdrop, group frame and shared list together.
            this.bgStack.IsVisible = bShow;
            this.groupView.IsVisible = bShow;
            this.pop_listview.IsVisible = bShow;
        }

        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The popup closes on any selection, including the null selection raised when
            // SelectedItem is reset below.
            ShowPopPeifangView(false);
            var obj = e.SelectedItem as Formula;
            if (obj != null)
            {
                this.entry_peifang.Text = obj.Name;
                m_selectedFormula = obj;
            }
            else
            {
                // A non-formula item is treated as a condition; changing condition drops all
                // confirmed trigger points because they belong to the old condition.
                var objCondition = e.SelectedItem as ConditionName;
                if (objCondition != null)
                {
                    m_selCondition = objCondition;
                    UpdateConditionView(m_selCondition);
                    m_finalSelectTriggerPoints.Clear();
                    this.lvwPoint.ItemsSource = null;
                }
            }
            // Clearing the selection lets the same row be picked again; the second event it raises
            // has a null item and only closes the popup.
            peifang_listview.SelectedItem = null;
        }

        /// <summary>
        ///  程序触发条件回调
        /// </summary>
        void UpdateConditionView(ConditionName condition)
        {
            this.entry_condition.Text = condition.Name;
            // Id 0 is the time-based mode: weekday and time list are shown, point and start/stop
            // sections hidden, and the open entry text cleared. Any other Id shows the point
            // sections instead.
            if (condition.Id == 0)
            {
                this.grid_aboutpoint.IsVisible = false;
                this.grig_start_stop.IsVisible = false;
                this.entry_open.Text = string.Empty;
                this.stack_weekDay.IsVisible = true;
                this.time_collection.IsVisible = true;
            }
            else
            {
                this.grid_aboutpoint.IsVisible = true;
                this.grig_start_stop.IsVisible = true;
                this.stack_weekDay.IsVisible = false;
                this.time_collection.IsVisible = false;
            }
        }

        /// <summary>
        ///  触发显示程序触发选择条件的界面
        /// </summary>
        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            // Reuses the formula popup list with the condition list; peifang_listview_ItemSelected
            // tells the two apart by item type.
            this.peifang_listview.ItemsSource = ComConstants.SFJ_ConditionList;
            ShowPopPeifangView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private IEnumerable<SFJDevicePoint> Query(string text)
        {
            // Name match uses case-sensitive Contains; an empty text matches every point.
            var result = m_orgPointList.Where(item => item.Name.Contains(text));
            // With no confirmed triggers the filtered sequence is returned unchanged.
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return result;
            }
            List<SFJDevicePoint> orgList = new List<SFJDevicePoint>();
            // A point is kept only if it reaches the last confirmed trigger without a DeviceCode
            // and Name match. Example: with triggers A and B, point C passes both and is added at
            // i = 1; point A breaks at i = 0 and is skipped.
            foreach (var item in result)
            {
                for (int i = 0; i < m_finalSelectTriggerPoints.Count; i++)
                {
                    var selectPt = m_finalSelectTriggerPoints[i];
                    if (item.DeviceCode == selectPt.DeviceCode && item.Name == selectPt.Name)
                    {
                        break;
                    }
                    if (i == m_finalSelectTriggerPoints.Count - 1)
                    {
                        orgList.Add(item);
                    }
                }
            }
            return orgList;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Each checked sensor point becomes a ProgramTriggerPoint with its name, register and
            // device fields appended to the confirmed list.
            if (m_selectPoints.Count > 0)
            {
                foreach (var item in m_selectPoints)
                {
                    var pointObj = new ProgramTriggerPoint()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceName = item.DeviceName,
                        DeviceCode = item.DeviceCode
                    };
                    m_finalSelectTriggerPoints.Add(pointObj);
                }
                // Resetting to null first makes the list view rebind, since a plain List raises no
                // change events.
                this.lvwPoint.ItemsSource = null;
                this.lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
            }
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel discards the checked points without touching the confirmed list.
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        void ShowMorePointDataView(bool show)
        {
            // Opens or closes the point selection popup with its buttons, backdrop and group
            // frame.
            if (show)
            {
                this.bgStack.IsVisible = true;
                this.pointStack.IsVisible = true;
                this.stack_btn.IsVisible = true;
                this.more_point_listview.IsVisible = true;
                this.groupView.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.pointStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.more_point_listview.IsVisible = true;
                this.stack_btn.IsVisible = false;
            }
        }

        /// <summary>
        /// Checking adds the bound point to the pending list and unchecking removes it; the list is
        /// applied only by Entry_Confirm_Clicked.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var obj = sender as CheckBox;
            var point = obj.BindingContext as SFJDevicePoint;
            if (point != null)
            {
                if (obj.IsChecked)
                {
                    m_selectPoints.Add(point);
                }
                else
                {
                    m_selectPoints.Remove(point);
                }
            }
        } 
    }
}
