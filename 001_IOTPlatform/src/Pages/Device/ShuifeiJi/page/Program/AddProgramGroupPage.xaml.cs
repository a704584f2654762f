/*
 * Builds one rounding group (a name, an open duration and a set of valve points) for an existing
 * program on a device and posts it to the server. Point keys already used by the program's other
 * groups are collected when the page is built, and the device's full point list is fetched once
 * when the page first appears. The picker overlay shows only points whose "DeviceCode,Register"
 * key is not yet taken. Checked points wait in a pending list until confirmed, and only confirmed
 * points are sent. After a successful save the parent is flagged to reload and the page pops
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Iiot.Api;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramGroupPage : ContentPage
    {
        /// <summary>
        /// Becomes 1 once the first point request has completed, so later appearances skip the
        /// fetch; read and written with volatile access.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// The device's full point list from the server; it stays empty if the request fails or
        /// returns no result.
        /// </summary>
        private List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();
        /// <summary>
        /// Points checked in the picker overlay but not yet confirmed; cleared on both confirm and
        /// cancel.
        /// </summary>
        private readonly List<SFJDevicePoint> m_selectValvePoints = new List<SFJDevicePoint>();
        /// <summary>
        /// Confirmed valve points that are shown in lvwPoint and submitted as the group's
        /// ValvePoints.
        /// </summary>
        private readonly List<RoundingProgramValvePoint> m_finalSelectValvePoints = new List<RoundingProgramValvePoint>();
        /// <summary>
        /// "DeviceCode,Register" keys used to hide points in the picker, for example code A1 and
        /// register 40001 give "A1,40001". The list also holds keys from the program's other
        /// groups, which are never submitted with this group.
        /// </summary>
        private readonly List<string> m_finalSelectControlPointKeys = new List<string>();
        private readonly int m_deviceId;
        /// <summary>
        /// Set once the page has been popped so that PopLastPage never pops twice.
        /// </summary>
        private bool m_disposed;
        private TimeSpan m_startTime;

        private SFJRoundingComminProgramModel m_currentProgram;
        private IDataUpdatable m_parentReload;

        public AddProgramGroupPage(int id, SFJRoundingComminProgramModel model, List<SFJRoundingGroupModel> roundingGroups, IDataUpdatable dataReload)
        {
            this.InitializeComponent();
            // Black at 0.7 alpha, so the overlay dims the page behind the picker.
            this.bgStack.BackgroundColor = Color.FromRgba(0, 0, 0, 0.7);
            this.m_deviceId = id;
            this.m_currentProgram = model;
            this.m_parentReload = dataReload;
            this.InitRoundingGroupData(roundingGroups);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                await this.RequestControlPointData(this.m_deviceId);
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        /// <summary>
        /// Does nothing on a null or empty list, which leaves every fetched point selectable.
        /// </summary>
        private void InitRoundingGroupData(List<SFJRoundingGroupModel> roundingGroups)
        {
            if (roundingGroups == null || roundingGroups.Count == 0)
            {
                return;
            }
            foreach (var item in roundingGroups)
            {
                foreach (RoundingProgramValvePoint code in item.ValvePoints)
                {
                    this.m_finalSelectControlPointKeys.Add(code.DeviceCode + "," + code.Register);
                }
            }
        }
    
        /// <summary>
        /// Status 0 with a null Result keeps the previous list; a non-zero status shows the
        /// server's message, and any exception shows a network alert instead of propagating.
        /// </summary>
        public async Task RequestControlPointData(int id)
        {
            try
            {
                ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        SFJDevicePoint[] points = result.Result;
                        this.m_orgPointList = points.ToList();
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
        /// Checks in order the name, then the duration, then that at least one point is confirmed;
        /// the first failure shows an alert and stops. A duration text of "30" becomes OpenSpan 30.
        /// </summary>
        private async void AddTiming_Tapped(object sender, EventArgs e)
        {
            string grpName = this.lbl_name.Text;
            if (string.IsNullOrEmpty(grpName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入分组名称");
                return;
            }

            string timeParam = this.lbl_timelen.Text;
            int timeLen;
            if (!string.IsNullOrEmpty(timeParam) && BitUtils.IsVoildInt(timeParam))
            {
                timeLen = Convert.ToInt32(timeParam);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择有效时长");
                return;
            }

            if (this.m_finalSelectValvePoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }
            SFJRoundingGroup group = new SFJRoundingGroup()
            {
                Name = grpName,
                OpenSpan = timeLen,
                ValvePoints = this.m_finalSelectValvePoints.ToArray()
            };

            await this.RequestPostRoundGroups(group);
        }

        /// <summary>
        /// On status 0 it sets IsDataReUpdate on the parent so that page reloads, then pops;
        /// otherwise the page stays open and shows the message.
        /// </summary>
        private async Task RequestPostRoundGroups(SFJRoundingGroup group)
        {
            try
            {
                Result result = await ApiClient.GetInstance().PostSFJRoundProgramGroupsAsync(this.m_deviceId, this.m_currentProgram.Id, group);
                if (result.Status == 0)
                {
                    this.m_parentReload.IsDataReUpdate = true;
                    this.PopLastPage();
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
        /// Rebuilds the picker source on each open, dropping every point whose key is already
        /// taken. With keys {"A1,1"}, points A1/1 and A1/2 leave only A1/2.
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {
            this.ShowMorePointDataView(true);
            
            // Clearing the source first makes the list view rebind even when the same list
            // instance is assigned again.
            this.more_point_listview.ItemsSource = null;
            if (this.m_finalSelectControlPointKeys.Count > 0)
            {
                List<SFJDevicePoint> tempMoreList = new List<SFJDevicePoint>();
                foreach (var item in this.m_orgPointList)
                {
                    if (!this.m_finalSelectControlPointKeys.Contains((item.DeviceCode + "," + item.Register)))
                    {
                        tempMoreList.Add(item);
                    }  
                }
                this.more_point_listview.ItemsSource = tempMoreList;
            }
            else
            {
                this.more_point_listview.ItemsSource = this.m_orgPointList;
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Converts each pending device point into a valve point and records its key, so reopening
        /// the picker hides it.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (this.m_selectValvePoints.Count > 0)
            {
                RoundingProgramValvePoint point;
                foreach (SFJDevicePoint dp in this.m_selectValvePoints)
                {
                    point = new RoundingProgramValvePoint()
                    {
                        Name = dp.Name,
                        Register = dp.Register,
                        DeviceName = dp.DeviceName,
                        DeviceCode = dp.DeviceCode
                    };
                    this.m_finalSelectValvePoints.Add(point);
                    this.m_finalSelectControlPointKeys.Add(dp.DeviceCode + "," + dp.Register);
                }
                // List<T> raises no change notifications, so the source is reset to null and
                // reassigned to redraw the rows.
                this.lvwPoint.ItemsSource = null;
                this.lvwPoint.ItemsSource = this.m_finalSelectValvePoints;
            }
            // Runs even when nothing was checked, so stale pending points never carry over into
            // the next opening.
            this.m_selectValvePoints.Clear();
            this.ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            this.m_selectValvePoints.Clear();
            this.ShowMorePointDataView(false);
        }

        /// <summary>
        /// Toggles the overlay views together; the picker and its buttons only make sense while the
        /// dim background is shown.
        /// </summary>
        private void ShowMorePointDataView(bool show)
        {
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
                this.more_point_listview.IsVisible = false;
                this.groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// The lock and flag make both the back button and a successful save go through one guarded
        /// pop.
        /// </summary>
        private void PopLastPage()
        {
            lock (this)
            {
                if (!this.m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.PopLastPage();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            this.ShowMorePointDataView(false);
        }

        /// <summary>
        /// Users whose Level is above 3 get a denial dialog and nothing is removed.
        /// </summary>
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The button sits two levels below the ViewCell, whose binding context is the row's
            // valve point.
            ViewCell cell =((sender as ImageButton).Parent.Parent as ViewCell);
            if (cell != null)
            {
                RoundingProgramValvePoint point = cell.BindingContext as RoundingProgramValvePoint;
                if (point != null && this.m_finalSelectValvePoints.Contains(point))
                {
                    this.m_finalSelectValvePoints.Remove(point);
                    // Removing the key makes the point selectable in the picker again; List.Remove
                    // drops only the first matching key.
                    this.m_finalSelectControlPointKeys.Remove(point.DeviceCode + "," + point.Register);
                    this.lvwPoint.ItemsSource = null;
                    this.lvwPoint.ItemsSource = this.m_finalSelectValvePoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }

        /// <summary>
        /// Keeps the pending list in step with each checkbox; unchecking removes the bound point so
        /// only points still checked are confirmed.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            SFJDevicePoint point = box.BindingContext as SFJDevicePoint;
            if (point != null)
            {
                if (box.IsChecked)
                {
                    this.m_selectValvePoints.Add(point);
                }
                else
                {
                    this.m_selectValvePoints.Remove(point);
                }
            }
        }
    }
}
