/*
 * Builds a "common" program for a device from the page's inputs, checks the inputs, and posts the
 * program to the server. The save handler first checks the program limit, the name and the start
 * condition. A condition with a positive Id needs trigger points and a numeric start value.
 * Condition 0 instead needs a weekday mask and start times, and must not overlap other
 * time-triggered programs. The two tap handlers edit the trigger-point selection that the save
 * handler later reads from m_finalSelectTriggerPoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Services;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.ViewModel;
using IOTPlatform.Utils;
using Iiot.Api;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Setting
{
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        private async void BtnSave_Click(System.Object sender, System.EventArgs e)
        {
            // The limit of 6 is checked against the programs already loaded, before any input is
            // read, so a full list rejects the save whatever was entered.
            if (m_sFJCommonPrograms.Count >= 6)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("普通程序个数不超过6个");
                return;
            }
            string name = entry_name.Text;
            if (String.IsNullOrEmpty(name))
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入程序名称");
                return;
            }
            if (m_selCondition == null)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择启动条件");
                return;
            }
            // stValue, times and the day bits are filled only on their own branch; the other
            // branch sends stValue as 0 or an empty times array.
            double stValue = 0;
            double spValue = 0;
            List<int> times = new List<int>();
            // timingMode starts from m_selDayIndex, and the weekday bits are added to it only when
            // that index is below 128.
            int timingMode = m_selDayIndex;
            // A positive condition Id means a value-triggered program, so at least one trigger
            // point and a numeric start value are required. Id 0 falls to the timed branch.
            if (m_selCondition.Id > 0)
            {
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择关联测点");
                    return;
                }
                string stText = entry_open.Text;
                if (!String.IsNullOrEmpty(stText) && BitUtils.IsNumeric(stText))
                {
                    stValue = Convert.ToDouble(stText);
                }
                else
                {
                    Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }
            else
            {
                // Each toggled-on weekday adds its own bit: Sunday 1, Monday 2 and so on up to
                // Saturday 64. For example, index 0 with Monday and Wednesday on gives 2 + 8 = 10.
                if (m_selDayIndex < 128)
                {
                    var viewModel = cg_collview.BindingContext as WeekDayViewModel;
                    if (viewModel != null)
                    {
                        List<WeekDayModel> selItems = viewModel.WeekDayModels.ToList();
                        foreach (var item in selItems)
                        {
                            // A day counts as selected when its current image Source equals its
                            // SourceOn image. The switch relies on item.Id holding WeekEnum
                            // values.
                            if (item.Source == item.SourceOn)
                            {
                                switch (item.Id)
                                {
                                    case (int)WeekEnum.Sunday:
                                        {
                                            timingMode += 1;
                                        }
                                        break;
                                    case (int)WeekEnum.Monday:
                                        {
                                            timingMode += 2;
                                        }
                                        break;
                                    case (int)WeekEnum.Tuesday:
                                        {
                                            timingMode += 4;
                                        }
                                        break;
                                    case (int)WeekEnum.Wednesday:
                                        {
                                            timingMode += 8;
                                        }
                                        break;
                                    case (int)WeekEnum.Thursday:
                                        {
                                            timingMode += 16;
                                        }
                                        break;
                                    case (int)WeekEnum.Friday:
                                        {
                                            timingMode += 32;
                                        }
                                        break;
                                    case (int)WeekEnum.Saturday:
                                        {
                                            timingMode += 64;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                // If the time list's binding context is not a TimeSpanViewModel, no start times
                // are collected and no alert is raised.
                var vModel = time_collection.BindingContext as TimeSpanViewModel;
                if (vModel != null)
                {
                    List<TimeSpanModel> selItems = vModel.StartTimeSpans.ToList();
                    if (selItems == null || selItems.Count == 0)
                    {
                        Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请添加开启时间");
                        return;
                    }
                    else
                    {
                        foreach (var item in selItems)
                        {
                            // Each start time is stored as minutes since midnight, rounded by
                            // Convert.ToInt32; for example, 06:30 becomes 390.
                            times.Add(Convert.ToInt32(item.Timespan.TotalMinutes));
                        }
                    }
                }
            }
            string maxvText = entry_maxv.Text;
            int maxV = 0;
            // The maximum open-valve count must pass BitUtils.IsVoildInt, and that check is the
            // only one applied to it here.
            if (!String.IsNullOrEmpty(maxvText) && BitUtils.IsVoildInt(maxvText))
            {
                maxV = Convert.ToInt32(maxvText);
            }
            else
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }
            if (m_selectRushenPoint.Count == 0)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }
            // The rain switch is sent as an int flag: 1 when toggled, otherwise 0.
            int rainStop = sw_rain.IsToggled ? 1 : 0;
            // An unselected formula is sent as an empty FormulaId. A new program always starts
            // with the idle status.
            SFJCommonProgram sFJCommon = new SFJCommonProgram()
            {
                Name = name,
                TriggerMode = m_selCondition.Id,
                TimingMode = timingMode,
                OpenTimes = times.ToArray(),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),
                StartValue = stValue,
                StopValue = spValue,
                MaxV = maxV,
                RainStop = rainStop,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = (int)ProgramStatus.StatusCstIdle,
                ValvePoints = m_selectRushenPoint.ToArray()
            };
            // Only timed programs are checked for overlap. The values are copied into a rounding
            // model so its duration and intersection helpers can be used.
            if (m_selCondition.Id == 0)
            {
                SFJRoundingComminProgramModel sFJCommonmodel = new SFJRoundingComminProgramModel()
                {
                    Id = sFJCommon.Id,
                    Name = sFJCommon.Name,
                    TriggerMode = sFJCommon.TriggerMode,
                    TimingMode = sFJCommon.TimingMode,
                    OpenTimes = sFJCommon.OpenTimes,
                    TriggerPoints = sFJCommon.TriggerPoints,
                    StartValue = sFJCommon.StartValue,
                    StopValue = sFJCommon.StopValue,
                    MaxV = sFJCommon.MaxV,
                    FormulaId = sFJCommon.FormulaId,
                    Status = sFJCommon.Status,
                    ValvePoints = sFJCommon.ValvePoints,
                    ProgramType = 1,
                };
                // The run length comes from the valve points and MaxV. Together with the model's
                // Factor, it defines how long each start time occupies.
                int timeSpan = sFJCommonmodel.GetTaskTimeSpan(sFJCommon.ValvePoints.ToList(), sFJCommon.MaxV, 1);
                foreach (SFJRoundingComminProgramModel program in m_sFJCommonPrograms)
                {
                    // Each other program with TriggerMode 0 is compared against the new weekday
                    // mask and start times; the first overlap aborts the save.
                    if (program.Id != sFJCommonmodel.Id && program.TriggerMode == 0)
                    {
                        bool isIntersect = program.IntersectTime(sFJCommonmodel.TimingMode, times, timeSpan, sFJCommonmodel.Factor);
                        if (isIntersect)
                        {
                            Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("时间冲突，程序无效");
                            return;
                        }
                    }
                }
            }
            try
            {
                var result = await ApiClient.GetInstance().PostCommonProgramDataAsync(m_deviceId, sFJCommon);
                // Status 0 means success. The parent page is flagged to reload before this page is
                // popped, so it refreshes when shown again.
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    // Any other status shows the server's Msg text as is.
                    Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void AddPoint_Click(System.Object sender, System.EventArgs e)
        {
            // Trigger points are filtered by the start condition, so one must be chosen first.
            if (m_selCondition == null)
            {
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请先选择启动条件");
                return;
            }
            // The point list is queried by the first two characters of the condition name, so that
            // name needs at least two characters.
            more_point_listview.ItemsSource = Query(m_selCondition.Name.Substring(0, 2));
            ShowMorePointDataView(true);
            // The keyboard is hidden so it does not cover the point picker that was just shown.
            Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        private async void RemovePoin_Tapped(System.Object sender, System.EventArgs e)
        {
            // Users with a Level above 3 cannot remove points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(String.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The tapped ImageButton's grandparent is taken as the row's ViewCell, whose
            // BindingContext holds the trigger point.
            ViewCell viewCell = (ViewCell)(sender as ImageButton).Parent.Parent;
            if (viewCell != null)
            {
                var weatherPoint = viewCell.BindingContext as ProgramTriggerPoint;
                if (weatherPoint != null && m_finalSelectTriggerPoints.Contains(weatherPoint))
                {
                    m_finalSelectTriggerPoints.Remove(weatherPoint);
                    // Setting ItemsSource to null and then back makes the list view rebind to the
                    // changed collection.
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                    return;
                }
                // This alert is reached only when the row's point is missing or is not in the
                // current selection.
                Xamarin.Forms.DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("移除测点错误");
            }
        }
    }
}
