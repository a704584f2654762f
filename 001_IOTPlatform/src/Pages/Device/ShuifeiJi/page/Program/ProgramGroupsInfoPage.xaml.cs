/*
 * Lets the user edit one group of a device's rounding program (its name, open span and list of
 * valve points) or delete the group. The constructor collects a "DeviceCode,Register" key for
 * every valve point in all of the program's groups. The first OnAppearing loads the device's
 * control points and shows the group. The add overlay lists only points whose key is not yet
 * taken, and checked points move into the group on confirm. m_finalSelectValvePoints and
 * m_finalSelectControlPointKeys are changed together on every add and remove, and saving sends the
 * final list to the server and flags the parent page for reload.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramGroupsInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the page starts leaving; the lock in both back handlers checks it so the page
        /// is popped at most once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Stays 0 until the first OnAppearing has loaded data, so later appearances, such as
        /// returning from HistoricalDataPage, keep the user's unsaved edits.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// When this is 1, IbtnBack_Click ignores the tap.
        /// </summary>
        private int m_async;

        private readonly int m_deviceId;
        private readonly SFJRoundingGroupModel m_currentGroup;
        private readonly string m_programId;
        /// <summary>
        /// Copied from program.BStatus; while true, BtnSave_Click refuses to save.
        /// </summary>
        private bool m_IsEnabled;

        /// <summary>
        /// Every control point of the device from the server; the add overlay picks from this list.
        /// </summary>
        private List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();
        /// <summary>
        /// Points checked in the overlay, held until Entry_Confirm_Clicked or Entry_Cancel_Clicked.
        /// </summary>
        private readonly List<SFJDevicePoint> m_selectValvePoints = new List<SFJDevicePoint>();
        /// <summary>
        /// The group's valve points as edited; this list is what gets saved.
        /// </summary>
        private List<RoundingProgramValvePoint> m_finalSelectValvePoints = new List<RoundingProgramValvePoint>();
        /// <summary>
        /// Keys such as "D1,5" for device code D1 and register 5, covering points in any of the
        /// program's groups plus points added here; they hide points that are already used.
        /// </summary>
        private readonly List<string> m_finalSelectControlPointKeys = new List<string>();
        /// <summary>
        /// Its IsDataReUpdate is set after a successful save or delete so the parent can refresh.
        /// </summary>
        private IDataUpdatable m_parentReload;
        
        public ProgramGroupsInfoPage(int deviceId, SFJRoundingComminProgramModel program, SFJRoundingGroupModel group, 
            List<SFJRoundingGroupModel> roundGroupModels, IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Black with alpha 0.7, a dimmed backdrop behind the point overlay.
            bgStack.BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.7);
            m_deviceId = deviceId;
            m_programId = program.Id;
            m_currentGroup = group;
            m_IsEnabled = program.BStatus;
            m_parentReload = dataReload;
            // The current group's own points are included too, so they do not appear as candidates
            // to add again.
            InitRoundingGroupData(roundGroupModels);
        }

        protected override async void OnAppearing()
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Awaited first so m_orgPointList is filled before the overlay can be used; on
                // failure a toast shows and the list stays empty.
                await RequestControlPointData(m_deviceId);
                lbl_name.Text = m_currentGroup.Name;
                lbl_timelen.Text = m_currentGroup.OpenSpan.ToString();
                if (m_currentGroup.ValvePoints != null)
                {
                    // ToList copies the list so adding and removing points leaves m_currentGroup
                    // unchanged until a save.
                    m_finalSelectValvePoints = m_currentGroup.ValvePoints.ToList();
                    lvwPoint.ItemsSource = m_finalSelectValvePoints;
                }
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void InitRoundingGroupData(List<SFJRoundingGroupModel> roundingGroups)
        {
            // With no groups the key list stays empty and AddPoint_Click offers every point.
            if (roundingGroups == null || roundingGroups.Count == 0)
                return;

            foreach (var rGroup in roundingGroups)
            {
                if (rGroup.ValvePoints == null)
                    continue;
                foreach (var point in rGroup.ValvePoints)
                {
                    m_finalSelectControlPointKeys.Add(point.DeviceCode + "," + point.Register);
                }
            }
        } 

        protected override bool OnBackButtonPressed()
        {
            if (Thread.VolatileRead(ref m_async) == 1)
                return false;
            lock (this)
            {
                // A second back press returns true, which cancels it, so the page is not popped
                // twice.
                if (m_disposed)
                    return true;
                m_disposed = true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// 返回
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Shares the lock and flag with OnBackButtonPressed, so only one back path pops the
            // page.
            lock (this)
            {
                if (m_disposed)
                    return;
                if (Thread.VolatileRead(ref m_async) == 1)
                    return;
                Navigation.PopAsync();
                m_disposed = true;
            }
        }

        /// <summary>
        /// 删除程序组
        /// </summary>
        private async void Remove_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 get a permission alert and cannot delete.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除轮灌程序分组?", "是", "否"))
                {
                    var result =
                        await ApiClient.GetInstance().DeleteSFJRoundProgramGroupsAsync(m_deviceId, m_programId, m_currentGroup.Id);
                    if (result.Status == 0)
                    {
                        // The flag is set only on success; a failed status below also closes the
                        // page but shows the server message and leaves the parent unflagged.
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync();
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in this block, including from the dialog or navigation, is
                // reported as a network problem.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取控制点列表
        /// </summary>
        public async System.Threading.Tasks.Task RequestControlPointData(int id)
        {
            try
            {
                // Status 0 means success; a null Result keeps the previous list.
                ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        m_orgPointList = result.Result.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 添加设备测点
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {
            ShowMorePointDataView(true);
            more_point_listview.ItemsSource = null;

            if (m_finalSelectControlPointKeys.Count > 0)
            {
                List<SFJDevicePoint> pointList = new List<SFJDevicePoint>();
                foreach (var point in m_orgPointList)
                {
                    // Keys are compared as strings, so a point is hidden when any group already
                    // holds its device code and register; each check scans the whole key list.
                    if (!m_finalSelectControlPointKeys.Contains(point.DeviceCode + "," + point.Register))
                    {
                        pointList.Add(point);}
                }
                more_point_listview.ItemsSource = pointList;
            }
            else
            {
                more_point_listview.ItemsSource = m_orgPointList;
            }
            // Hides the soft keyboard, which may still be open from the name or time entry.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// 确认选中当前选中的设备
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Each checked point becomes a RoundingProgramValvePoint with only Name, Register,
            // DeviceName and DeviceCode set, and its key is recorded so it drops out of later
            // overlays.
            if (m_selectValvePoints.Count > 0)
            {
                foreach (var point in m_selectValvePoints)
                {
                    var control = new RoundingProgramValvePoint
                    {
                        Name = point.Name,
                        Register = point.Register,
                        DeviceName = point.DeviceName,
                        DeviceCode = point.DeviceCode
                    };
                    m_finalSelectValvePoints.Add(control);
                    m_finalSelectControlPointKeys.Add(point.DeviceCode + "," + point.Register);
                }
                // Setting null and then the same List instance forces the ListView to redraw,
                // since a plain List raises no change events.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectValvePoints;
            }
            // Cleared on both confirm and cancel so the next overlay starts with no pending
            // points.
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// 取消选中的设备测点
        /// </summary>
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// Shows or hides the backdrop, point panel, list, buttons and group view as one unit.
        /// </summary>
        private void ShowMorePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                stack_btn.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                stack_btn.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// The checkbox's BindingContext is its row's SFJDevicePoint; checking adds it to the
        /// pending list and unchecking removes it.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var cb = sender as CheckBox;
            var item = cb.BindingContext as SFJDevicePoint;
            if (item != null)
            {
                if (cb.IsChecked)
                    m_selectValvePoints.Add(item);
                else
                    m_selectValvePoints.Remove(item);
            }
        }

        /// <summary>
        /// 历史数据
        /// </summary>
        private void LvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Only a RoundPointsList item opens HistoricalDataPage with its PointId and
            // DeviceName; the selection is then cleared so the same row can be tapped again.
            var item = e.SelectedItem as RoundPointsList;
            if (item != null)
                Navigation.PushAsync(new HistoricalDataPage(item.PointId, item.DeviceName, ""));
            lvwPoint.SelectedItem = null;
        }

        /// <summary>
        /// 弹出的选择背景
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the backdrop closes the overlay without adding any points.
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// 移除当前设备
        /// </summary>
        private void RemovePoin_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The remove button sits two levels below the row's ViewCell; any other layout
                // makes viewCell null and the tap does nothing.
                ViewCell viewCell = (sender as ImageButton).Parent.Parent as ViewCell;
                if (viewCell != null)
                {
                    var item = viewCell.BindingContext as RoundingProgramValvePoint;
                    if (item != null && m_finalSelectValvePoints.Contains(item))
                    {
                        m_finalSelectValvePoints.Remove(item);
                        // List.Remove drops the first matching key, so the point is offered again
                        // in the add overlay.
                        m_finalSelectControlPointKeys.Remove(item.DeviceCode + "," + item.Register);
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectValvePoints;
                    }
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Checks run in order (name, then time span, then program status), and each failure
            // shows a toast and stops the save.
            var name = lbl_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请输入名称");
                return;
            }
            var timespanStr = lbl_timelen.Text;
            int timespan;
            // The text must be non-empty and pass BitUtils.IsVoildInt before Convert.ToInt32
            // parses it.
            if (!string.IsNullOrEmpty(timespanStr) && BitUtils.IsVoildInt(timespanStr))
            {
                timespan = Convert.ToInt32(timespanStr);
            }
            else
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("请选择有效时长");
                return;
            }
            if (m_IsEnabled)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("当前任务状态正在执行，不支持编辑");
                return;
            }

            try
            {
                // Keeps the group's Id and takes a ToArray snapshot of the edited valve points.
                var saveGroup = new SFJRoundingGroup
                {
                    Id = m_currentGroup.Id,
                    Name = name,
                    OpenSpan = timespan,
                    ValvePoints = m_finalSelectValvePoints.ToArray()
                };

                if (await DisplayAlert("提示", "是否要保存修改?", "是", "否"))
                {
                    // On success the parent is flagged and the page closes; otherwise the page
                    // stays open with the server message so the user can retry.
                    var result = await ApiClient.GetInstance().PutSFJRoundProgramGroupsAsync(m_deviceId, m_programId, saveGroup);
                    if (result.Status == 0)
                    {
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync();
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
