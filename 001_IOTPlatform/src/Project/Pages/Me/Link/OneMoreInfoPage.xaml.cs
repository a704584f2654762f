/*
 * Shows one linkage control's details on a page and lets the user change its alarm channels and
 * A/B parameters, add or remove its linked points, or delete it. OnAppearing loads the linkage
 * detail first and then the full point list. The m_firstReload flag holds back alarm-checkbox
 * events while the first load fills the checkboxes. The add-point popup lists only points not yet
 * linked, gathers ticked points into m_selectPoints, and on confirm posts them and reloads the
 * detail. Each successful server change sets the parent's IsDataReUpdate flag.
 */
using Iiot.Api;
using Iiot.Api.Models;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Api;
using IOTPlatform.Common;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    using Device = Xamarin.Forms.Device;

	/// <summary>
	/// 联动控制-更多信息-首页
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has started a pop, so repeated taps cannot pop the navigation
        /// stack more than once.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// 联动控制的Id
        /// </summary>
        private int m_Id;

        /// <summary>
        /// 检测点原始列表
        /// </summary>
        List<PointEx> m_orgPointList = new List<PointEx>();

        /// <summary>
        /// 临时检测点列表
        /// </summary>
        List<PointEx> m_selectPoints = new List<PointEx>();

        /// <summary>
        /// 当前详情 
        /// </summary>
        private IOTPlatform.Api.Models.Link m_currentLink;

        /// <summary>
        /// 父容器数据重载函数
        /// </summary>
        private IDataUpdatable m_parentReload;

        /// <summary>
        /// 初始条件触发被调用的标志位
        /// </summary>
        private bool m_firstReload = false;

        /// <summary>
        /// 载入时响应的触发条件
        /// </summary>
        private ConditionName m_conditionName;

        /// <summary>
        /// The id identifies the linkage for every request the page makes, and dataUpdatable is the
        /// parent that gets flagged for reload after changes.
        /// </summary>
        public OneMoreInfoPage(int id, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_Id = id;

            // Black at 0.7 alpha gives a dimmed backdrop behind the add-point popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_parentReload = dataUpdatable;

            // Stays true until the first OnAppearing finishes both loads, so
            // CheckAlm_CheckedChanged ignores the checkbox states that RequestDetail sets.
            m_firstReload = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The detail must load before the points because Query filters the point list against
            // the detail's linked points.
            await RequestDetail();
            await RequestPoints();

            // 初始化完成
            m_firstReload = false;
        }

        /// <summary>
        /// 请求获取数据
        /// </summary>
        async Task RequestDetail()
        {
            try
            {
                // Reset first so that a failed request leaves it null, which makes AddPoint_Click
                // request the detail again.
                m_currentLink = null;

                // Status 0 means success, and any other status shows the server's Msg instead.
                var result = await ApiClient.GetInstance().GetLinkByIdAsync(m_Id);
                if (result.Status == 0)
                {
                    m_currentLink = result.Result;
                    if (m_currentLink != null)
                    {
                        this.stack_content.BindingContext = m_currentLink;

                        // "F" is fixed-point with the culture's default number of decimals, so 3.5
                        // usually shows as "3.50".
                        string param1 = string.Format("{0:F}", m_currentLink.Param1);
                        string param2 = string.Format("{0:F}", m_currentLink.Param2);

                        // 得到联动控制的两个值的信息
                        ComConstants.Link_dictValues.TryGetValue(m_currentLink.Condition, out m_conditionName);
                        // TryGetValue sets m_conditionName to null when the Condition key is
                        // missing, so the label and the A/B entries are left unchanged.
                        if (m_conditionName != null)
                        {
                            lbl_condition.Text = m_conditionName.Name;
                            UpdateParam12(m_conditionName.Name, param1, param2);
                        }

                        // Bit 0 drives the app checkbox, bit 1 the message checkbox and bit 2 the
                        // email checkbox, matching the order in which GetAmlModel builds its
                        // binary string.
                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 0))
                            check_app.IsChecked = true;
                        else check_app.IsChecked = false;

                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 1))
                            check_mesg.IsChecked = true;
                        else check_mesg.IsChecked = false;

                        if (BitUtils.GetBitValue(m_currentLink.AlarmMode, 2))
                            check_email.IsChecked = true;
                        else check_email.IsChecked = false;

                        if (m_currentLink.linkPoints != null)
                        {
                            var points = m_currentLink.linkPoints.ToList();
                            // Setting ItemsSource to null first makes the ListView rebind even
                            // when the same list contents come back.
                            lvwPoint.ItemsSource = null;
                            lvwPoint.ItemsSource = points;
                        }
                    }
                }
                else DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception ex)
            {
                // Every exception, not only a network error, ends up with this weak-network
                // message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 更新输入值的显示
        /// </summary>
        void UpdateParam12(string conditionName, string param1, string param2)
        {
            // A condition name containing 'A' shows entry_a with param1, and one containing 'B'
            // shows entry_b with param2, so a name with both letters shows both. This method only
            // ever makes the entries visible, and it hides only the grid and its divider line.
            bool bUpdate = false;
            if (conditionName.Contains('A'))
            {
                entry_a.IsVisible = true;
                entry_a.Text = param1;
                bUpdate = true;
            }

            if (conditionName.Contains('B'))
            {
                entry_b.IsVisible = true;
                entry_b.Text = param2;
                bUpdate = true;
            }

            if (bUpdate)
            {
                entry_line.IsVisible = true;
                grid_entry.IsVisible = true;
            }
            else
            {
                entry_line.IsVisible = false;
                grid_entry.IsVisible = false;
            }
        }

        /// <summary>
        /// 检测点选择事件
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Keeps m_selectPoints in step with the popup's checkboxes, adding a point when ticked
            // and removing it when cleared.
            CheckBox checkBox = sender as CheckBox;
            PointEx point = checkBox.BindingContext as PointEx;
            if (point != null)
            {
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(point);
                }
                else
                {
                    m_selectPoints.Remove(point);
                }
            }
        }

        /// <summary>
        /// 添加测点入口
        /// </summary>
        private async void AddPoint_Click(object sender, EventArgs e)
        {
            // The detail and the point list are fetched again only when an earlier load left them
            // empty.
            if (m_currentLink == null)
            {
                // 请求联动控制详情
                await RequestDetail();
            }

            if (m_orgPointList.Count == 0)
            {
                // 请求检测点
                await RequestPoints();
            }

            // 新的测点数据源
            m_selectPoints.Clear();
            // The selection is cleared first so that points ticked in an earlier popup are not
            // posted again.
            more_point_listview.ItemsSource = Query();

            // 显示控件
            ShowPointView(true);
        }

        /// <summary>
        /// 更新检测点数据
        /// </summary>
        private IEnumerable<PointEx> Query()
        {
            // Takes the PointId of each linked point whose own Id is not 0. The query is lazy, so
            // it is evaluated again for each Contains call below.
            var ids = m_currentLink?.linkPoints?
                       .Where(item => item.Id != 0)
                       .Select(item => item.PointId);

            var idlist = ids?.ToList();
            // With linked PointIds {4,7} and points {3,4,7,9}, the popup lists {3,9}. When the
            // detail or its linkPoints is null, the whole m_orgPointList itself is returned.
            if (ids != null)
            {
                return m_orgPointList.Where(item => !ids.Contains(item.Id)).ToList();
            }

            return m_orgPointList;
        }

        /// <summary>
        /// 请求检测点列表
        /// </summary>
        async Task RequestPoints()
        {
            try
            {
                // Cleared before the request so that a failure leaves it empty, which makes
                // AddPoint_Click fetch it again.
                m_orgPointList.Clear();
                ArrayResult<PointEx> result = await ApiClient.GetInstance().GetPointAsync();
                if (result.Status == 0)
                {
                    // 检测点值
                    foreach (var item in result.Result)
                    {
                        m_orgPointList.Add(item);
                    }
                }
                else
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed backdrop closes the popup without posting the selection.
            ShowPointView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPointView(false);
        }

        private async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The popup closes first, and an empty selection sends nothing.
            ShowPointView(false);

            if (m_selectPoints.Count > 0)
            {
                List<IOTPlatform.Api.Models.LinkPoint> pts = new List<IOTPlatform.Api.Models.LinkPoint>();
                foreach (var item in m_selectPoints)
                {
                    // Maps each PointEx into a new LinkPoint, with Name becoming PointName and Id
                    // becoming PointId. The link-point Id is not set here.
                    pts.Add(new IOTPlatform.Api.Models.LinkPoint()
                    {
                        DeviceName = item.DeviceName,
                        PointName = item.Name,
                        PointId = item.Id
                    });
                }

                var result = await ApiClient.GetInstance().PostLinkPointsAsync(m_Id, pts.ToArray());
                if (result.Status == 0)
                {
                    this.m_parentReload.IsDataReUpdate = true;
                    // The detail is reloaded so that lvwPoint shows the newly linked points with
                    // the Id values the server assigned, which deletion needs.
                    await RequestDetail();
                }
                else
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
        }

        /// <summary>
        /// 显示检测点
        /// </summary>
        private void ShowPointView(bool bshow)
        {
            // All parts of the popup are shown or hidden together.
            more_point_listview.IsVisible = bshow;
            lbl_poptitle.IsVisible = bshow;
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_btn.IsVisible = bshow;
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 cannot delete linked points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var image = sender as ImageButton;
            // Depends on the XAML placing the image button two levels below its ViewCell, and the
            // cell's BindingContext is the LinkPoint to remove.
            ViewCell viewcell = (ViewCell)image.Parent.Parent;

            if (viewcell != null)
            {
                var point = viewcell.BindingContext as IOTPlatform.Api.Models.LinkPoint;
                var isremove = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (isremove)
                {
                    // 从数据库移除
                    var result = await ApiClient.GetInstance().DelLinkPointsAsync(point.Id);
                    if (result.Status == 0)
                    {
                        // The list is updated locally instead of reloading the detail. Remove
                        // drops the same item that is bound to the cell, and the new array is
                        // written back so that Query also sees the change.
                        List<IOTPlatform.Api.Models.LinkPoint> points = m_currentLink.linkPoints.ToList();
                        points.Remove(point);

                        // 重新刷新显示
                        m_currentLink.linkPoints = points.ToArray();

                        this.lvwPoint.ItemsSource = points;
                        this.m_parentReload.IsDataReUpdate = true;

                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 参数A和B的回车响应事件
        /// </summary>
        private async void Entry_Completed(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            if (entry != null)
            {
                float param1 = 0;
                float param2 = 0;

                // Both entries are read on every Completed event, and an empty or non-numeric text
                // counts as 0, so the check below compares the current pair.
                string param = this.entry_a.Text;
                if (param != null && BitUtils.IsNumeric(param))
                {
                    param1 = Convert.ToSingle(param);
                }

                param = this.entry_b.Text;
                if (param != null && BitUtils.IsNumeric(param))
                {
                    param2 = Convert.ToSingle(param);
                }   

                // 合法性校验
                if (m_conditionName.Id == 1 && param1 > param2)
                {
                    DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                    return;
                }

                // Only the value of the entry that raised the event is sent to the server.
                if (entry == entry_a)
                {
                    var result = await ApiClient.GetInstance().ModifyLinkParam1Async(m_Id, param1);
                    if (result.Status == 0)
                    {
                        this.m_parentReload.IsDataReUpdate = true;
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
                else if (entry == entry_b)
                {
                    var result = await ApiClient.GetInstance().ModifyLinkParam2Async(m_Id, param2);
                    if (result.Status == 0)
                    {
                        this.m_parentReload.IsDataReUpdate = true;
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
        }

        /// <summary>
        /// 报警设置触发的响应事件
        /// </summary>
        private async void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Ignores the changes raised while RequestDetail fills the checkboxes on first load.
            if (this.m_firstReload == true) return;

            try
            {
                // Reads the email/message/app string as binary, so email and app ticked gives
                // "101", which is 5.
                int almMode = Convert.ToInt32(GetAmlModel(), 2);

                var result = await ApiClient.GetInstance().ModifyLinkAlarmAsync(m_currentLink.Id, almMode);
                if (result.Status == 0)
                {
                    this.m_parentReload.IsDataReUpdate = true;

                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else if (result.Status != -2)
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取报警模式
        /// </summary>
        private string GetAmlModel()
        {
            // Builds three characters, with the email checkbox as the highest bit and the app
            // checkbox as the lowest.
            string aml = "";

            if (check_email.IsChecked)
                aml += "1";
            else aml += "0";

            if (check_mesg.IsChecked)
                aml += "1";
            else aml += "0";

            if (check_app.IsChecked)
                aml += "1";
            else aml += "0";

            return aml;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag let a burst of taps start only one PopAsync, which is not
            // awaited.
            lock (this)
            {
                if (!m_disposed)
                {
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Remove_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 cannot delete the linkage.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var isremove = await DisplayAlert(string.Empty, "是否要删除联动控制?", "是", "否");
                if (isremove)
                {
                    var result = await ApiClient.GetInstance().DelLinkageAsync(m_Id);
                    if (result.Status == 0)
                    {
                        // On success the parent is flagged for reload and the page pops on the
                        // main thread.
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            this.m_parentReload.IsDataReUpdate = true;
                            _ = Navigation.PopAsync();

                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // 返回上一页
                        await this.Navigation.PopAsync();
                        // On failure the page still pops, and the server message is shown
                        // afterwards.
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
