/*
 * Edits and deletes a common program on a device whose current settings the page holds in fields.
 * Saving checks the form in order: the program must be stopped, then it needs a name, a start
 * condition, a trigger threshold or day mask with start times, a maximum valve count and valve
 * points. For timed programs it also rejects any clash with the device's other timed programs
 * before it sends the update. Removing a trigger point edits the page's point list, and deleting
 * asks first. Save and delete set the parent's reload flag on success and pop back to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Iiot.Api;
using IOTPlatform.Pages.Device.ShuifeiJi.ViewModel;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Pages.Me;
using zaldeVia.Services;
using IOTPlatform.Utils;
using System.Linq;

namespace IOTPlatform.Pages.Setting
{
    using Device = Xamarin.Forms.Device;

    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Each failed check shows a short alert and returns, so nothing is sent until every field
        /// is valid.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (m_currentProgram.BStatus)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先停止程序的运行");
                return;
            }

            string name = this.entry_name.Text;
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
            double closeValue = 0;

            List<int> startTimes = new List<int>();
            // A condition Id above 0 means a point-triggered program, which needs trigger points
            // and a numeric start value. Any other Id takes the timed branch, which builds a day
            // mask and start-time list instead.
            if (m_selCondition.Id > 0)
            {
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }

                string strStart = this.entry_open.Text.ToString();
                if (!string.IsNullOrEmpty(strStart) && strStart.IsNumeric())
                {
                    startValue = Convert.ToDouble(strStart);
                }
                else {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }

            }
            else
            {
                // A mask below 128 is rebuilt from the day toggles. The seven day bits sum to at
                // most 127, so a value of 128 or more is kept as it is.
                if (m_selDayIndex < 128)
                {
                    WeekDayViewModel viewModel = this.cg_collview.BindingContext as WeekDayViewModel;
                    if (viewModel != null)
                    {
                        // Reset before summing so that days switched off since the last save drop
                        // out of the mask.
                        m_selDayIndex = 0;
                        List<WeekDayModel> weekDayModels = viewModel.WeekDayModels.ToList();
                        foreach (WeekDayModel model in weekDayModels)
                        {
                            if (model.Source == model.SourceOn)
                            {
                                // Id 7 maps to the lowest bit and Ids 1 to 6 to the next bits up.
                                // For example, toggles with Ids 7 and 1 switched on give 1 + 2 =
                                // 3.
                                switch (model.Id)
                                {
                                    case 7: // 0x01 00000001
                                        m_selDayIndex += 1;
                                        break;
                                    case 1: // 0x02 00000010
                                        m_selDayIndex += 2;
                                        break;
                                    case 2:// 0x04 00000100
                                        m_selDayIndex += 4;
                                        break;
                                    case 3:// 0x08 00001000
                                        m_selDayIndex += 8;
                                        break;
                                    case 4: // 0x10 00010000
                                        m_selDayIndex += 16;
                                        break;
                                    case 5: // 0x20 00100000
                                        m_selDayIndex += 32;
                                        break;
                                    case 6: // 0x40 01000000
                                        m_selDayIndex += 64;
                                        break;
                                }
                            }
                        }
                    } 
                }

                TimeSpanViewModel model1 = this.time_collection.BindingContext as TimeSpanViewModel;
                if (model1 != null)
                {
                    List<TimeSpanModel> timeSpanModels = model1.StartTimeSpans.ToList();
                    if (timeSpanModels == null || timeSpanModels.Count == 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请添加开启时间");
                        return;
                    }
                    foreach(TimeSpanModel model2 in timeSpanModels)
                    {
                        // Each start time becomes whole minutes, so 07:30 gives 450.
                        // Convert.ToInt32 rounds any fractional minutes.
                        startTimes.Add(Convert.ToInt32(model2.Timespan.TotalMinutes));
                    }
                } 
            }

            string max = this.entry_maxv.Text.ToString();
            int maxV = 0;
            // IsVoildInt decides what counts as valid. The alert wording asks for a value no
            // greater than 8.
            if (!string.IsNullOrEmpty(max) && max.IsVoildInt())
            {
                maxV = Convert.ToInt32(max);
            }
            else {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            if (m_selectRushenPoint.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }

            // The rain switch is stored as 1 when on and 0 when off.
            int nRainStop = this.sw_rain.IsToggled ? 1 : 0;

            SFJCommonProgram sFJCommonProgram = new SFJCommonProgram
            {
                Id = m_currentProgram.Id,
                Name = name,
                TriggerMode = m_selCondition.Id,
                TimingMode = m_selDayIndex,
                OpenTimes = startTimes.ToArray(),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),
                StartValue = startValue,
                StopValue = closeValue,
                MaxV = maxV,
                RainStop = nRainStop,
                FormulaId = this.m_selectedFormula == null ? "" : this.m_selectedFormula.Id,
                Status = this.m_currentProgram.Status,
                ValvePoints = this.m_selectRushenPoint.ToArray()
            };
            
            
          
            // Only Id 0 programs are checked for time clashes. The clash check uses a copy with
            // ProgramType 1, and the server still receives sFJCommonProgram.
            if (m_selCondition.Id == 0)
            {
                SFJRoundingComminProgramModel sFJRoundingComminProgramModel = new SFJRoundingComminProgramModel()
                {
                    Id = sFJCommonProgram.Id,
                    Name = sFJCommonProgram.Name,
                    TriggerMode = sFJCommonProgram.TriggerMode,
                    TimingMode = sFJCommonProgram.TimingMode,
                    OpenTimes = sFJCommonProgram.OpenTimes,
                    TriggerPoints = sFJCommonProgram.TriggerPoints,
                    StartValue = sFJCommonProgram.StartValue,
                    StopValue = sFJCommonProgram.StopValue,
                    MaxV = sFJCommonProgram.MaxV,
                    FormulaId = sFJCommonProgram.FormulaId,
                    Status = sFJCommonProgram.Status,
                    ValvePoints = sFJCommonProgram.ValvePoints,
                    ProgramType = 1
                };
                // The run length of the new program comes from its valve points and maximum
                // open-valve count. It is used below as the length of each run from every start
                // time.
                int nNewTaskTimeSpan = sFJRoundingComminProgramModel.GetTaskTimeSpan(sFJCommonProgram.ValvePoints.ToList(), sFJCommonProgram.MaxV, 1);
                foreach (SFJRoundingComminProgramModel sFJCommonProgram1 in this.m_sFJCommonPrograms)
                {
                    // The program is skipped against itself by Id, and only other programs with
                    // TriggerMode 0 are compared.
                    if (sFJCommonProgram1.Id != sFJRoundingComminProgramModel.Id && sFJCommonProgram1.TriggerMode == 0)
                    {
                        // Any overlap between the new day mask and start times, over the computed
                        // length and Factor, blocks the save.
                        if (sFJCommonProgram1.IntersectTime(sFJRoundingComminProgramModel.TimingMode, startTimes, nNewTaskTimeSpan,sFJRoundingComminProgramModel.Factor))
                        { 
                            DependencyService.Get<IMessage>().ShortAlert("时间冲突，程序无效");
                            return;
                        }
                        
                    }
                } 
            }

            try
            {
                // The update goes to this device and program Id. A nonzero Status is treated as a
                // refusal and its Msg is shown.
                Result result = await ApiClient.GetInstance().PutCommonProgramDataAsync(this.m_deviceId, m_currentProgram.Id, sFJCommonProgram);
                if (result.Status != 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    return;
                }

                // Setting the flag before popping tells the parent page to reload its list when it
                // reappears.
                m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
                DependencyService.Get<IMessage>().ShortAlert("程序修改成功");
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            // The point query is filtered by the selected condition, so a condition must be chosen
            // first.
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先选择启动条件");
                return;
            }
            // The first two characters of the condition name are the filter passed to Query.
            this.more_point_listview.ItemsSource = this.Query(this.m_selCondition.Name.Substring(0, 2));
            this.ShowMorePointDataView(true);
            // The keyboard is hidden so it does not cover the point list that just opened.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users with a level above 3 are refused this action.
            if (ApiClient.GetInstance().Level >3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The tapped button sits two levels below its ViewCell, whose binding context is the
            // point to remove.
            ViewCell viewCell = (ViewCell)((Element)(sender as ImageButton)).Parent.Parent;
            if (viewCell != null)
            {
                ProgramTriggerPoint bindingContext = viewCell.BindingContext as ProgramTriggerPoint;
                if (bindingContext != null && m_finalSelectTriggerPoints.Contains(bindingContext))
                { 
                    m_finalSelectTriggerPoints.Remove(bindingContext);
                    // Setting the source to null and then back makes the list view re-read the
                    // changed collection.
                    this.lvwPoint.ItemsSource = (IEnumerable)null;
                    this.lvwPoint.ItemsSource = (IEnumerable)m_finalSelectTriggerPoints;
                } else
                {
                    // This alert is shown when the cell holds no trigger point or the point is not
                    // in the selected list.
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }

        private async void Delete_Program_Tapped(object sender, EventArgs e)
        {
            // This uses the same level check as point removal.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                bool select = await DisplayAlert(string.Empty, "是否要删除程序?", "是", "否");
                if (select)
                {
                    Result result = await ApiClient.GetInstance().DeleteWaterFertilizerCommonProgramAsync(this.m_deviceId, m_currentProgram.Id);
                    if (result.Status == 0)
                    {
                        // The success steps are queued on the UI thread after the awaited call.
                        // PopAsync is not awaited here, so the alert may show while the page is
                        // still closing.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            this.Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                       
                    }
                    else {
                        // When the server refuses the delete, the page still closes and the
                        // server's message is shown.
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
    }
}
