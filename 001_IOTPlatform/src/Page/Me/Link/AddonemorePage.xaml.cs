/*
 * Builds a linkage rule on a form: a trigger condition, one trigger point, threshold values A and
 * B, three alarm-channel checkboxes and a list of linked points, then posts it to the API. Points
 * are fetched into m_orgPointList each time the page appears. Overlay panels (device picker, point
 * multi-picker, condition picker) share a background layer and are toggled by the Update*DataView
 * helpers. Picking a condition must come before picking the trigger point, because the condition
 * index decides which points are offered and resets any earlier choice. Multi-picked points are
 * staged in m_selectPoints and moved to m_finalSelectPoints only on confirm.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps do not pop a second page.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Index into m_conditionNames of the chosen condition; -1 means none chosen yet and blocks
        /// the trigger-point picker.
        /// </summary>
        private int m_condition_index = -1;
        /// <summary>
        /// Condition entries sorted by Id, so list positions line up with the rows shown in
        /// condition_listview.
        /// </summary>
        private readonly List<ConditionName> m_conditionNames;
        /// <summary>
        /// The single point whose value fires the linkage; cleared whenever the condition changes.
        /// </summary>
        private PointEx m_firstDevice;
        private List<LinkPoint> m_linkPoints = new List<LinkPoint>();
        /// <summary>
        /// All points returned by the last GetPointAsync call; both pickers draw from this list.
        /// </summary>
        private readonly List<PointEx> m_orgPointList = new List<PointEx>();
        /// <summary>
        /// Points checked in the open multi-picker but not yet confirmed.
        /// </summary>
        private readonly List<PointEx> m_selectPoints = new List<PointEx>();
        /// <summary>
        /// Confirmed linked points shown in lvwPoint and sent with the rule.
        /// </summary>
        private readonly List<PointEx> m_finalSelectPoints = new List<PointEx>();
        /// <summary>
        /// Flagged after a successful save so the previous page knows to reload its data.
        /// </summary>
        private IDataUpdatable m_parentReload;

        public AddOneMorePage(IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Order by Id, so the same conditions always appear in the same positions.
            m_conditionNames = ComConstants.Link_dictValues.Values.OrderBy(item => item.Id).ToList();
            lbl_entryName.TextChanged += EdtValue_TextChanged;
            m_parentReload = dataReload;
        }

        /// <summary>
        /// Enables and whitens the save button the first time the name text changes; later edits
        /// skip the branch.
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the point list is refreshed after returning from
            // another page.
            await RequestPoints();
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make the pop happen at most once for this page instance.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        /// <summary>
        /// Each Update*DataView helper shows or hides its own panel together with the shared
        /// background and always hides the other panels, so at most one picker is open.
        /// </summary>
        private void UpdateDevDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void UpdatePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                // The single-select variant hides the confirm/cancel buttons and the multi-select
                // list.
                stack_btn.IsVisible = false;
                more_point_listview.IsVisible = false;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void UpdateMorePointDataView(bool show)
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
            }
            groupStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void UpdateConditionDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            pointStack.IsVisible = false;
        }

        /// <summary>
        /// Tapping the dimmed background closes whichever picker is open.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void Device_Focused(object sender, FocusEventArgs e)
        {
            UpdateDevDataView(true);
            // A condition is required first because the point filter below depends on it.
            if (m_condition_index < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            dev_listview.ItemsSource = null;
            if (m_orgPointList.Count > 0)
            {
                IEnumerable<PointEx> list = null;
                // Condition 0 offers points with RwMode 0 and SignalType 0; condition 1 offers
                // RwMode 0 with SignalType 1.
                switch (m_condition_index)
                {
                    case 0:
                        list = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 0);
                        break;
                    case 1:
                        list = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 1);
                        break;
                }
                dev_listview.ItemsSource = list.ToList();
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Closes the picker even when the event carries a null selection.
            UpdateDevDataView(false);
            if (e.SelectedItem != null)
            {
                m_firstDevice = e.SelectedItem as PointEx;
                device_entry_ld1.Text = m_firstDevice.DeviceName + "[" + m_firstDevice.DeviceComCode + "] -" + m_firstDevice.Name;
            }
            // Clearing the selection lets the same row be picked again; the ItemSelected event
            // this raises has a null item and only re-hides the panel.
            dev_listview.SelectedItem = null;
        }

        /// <summary>
        /// Shows entry A or B only when the condition's name contains the letter 'A' or 'B'; for
        /// example, a name containing both shows both entries, and one containing neither hides
        /// both.
        /// </summary>
        void UpdateParam12(int index)
        {
            if (m_conditionNames == null)
            {
                entry_a.IsVisible = false;
                entry_b.IsVisible = false;
                return;
            }
            var vCondition = m_conditionNames[index];
            if (vCondition != null)
            {
                if (vCondition.Name.Contains('A'))
                {
                    entry_a.IsVisible = true;
                }
                else
                {
                    entry_a.IsVisible = false;
                }
                if (vCondition.Name.Contains('B'))
                {
                    entry_b.IsVisible = true;
                }
                else
                {
                    entry_b.IsVisible = false;
                }
            }
        }

        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            condition_listview.ItemsSource = m_conditionNames;
            // Sizes the list to exactly one row height per condition, so it shows without
            // scrolling.
            condition_listview.HeightRequest = condition_listview.RowHeight * m_conditionNames.Count;
            UpdateConditionDataView(true);
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateConditionDataView(false);
            ConditionName item = e.SelectedItem as ConditionName;
            if (item != null)
            {
                // A new condition changes which points qualify, so the previously picked trigger
                // point is dropped.
                m_firstDevice = null;
                device_entry_ld1.Text = "";
                m_condition_index = e.SelectedItemIndex;
                UpdateParam12(m_condition_index);
                lbl_condition.Text = item.Name;
            }
        }

        private async System.Threading.Tasks.Task AddTrigger()
        {
            // Users whose level is above 3 are refused before any validation runs.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            string vName = lbl_entryName.Text;
            if (string.IsNullOrEmpty(vName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
                return;
            }
            if (m_firstDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            // Validation order is name, trigger point, condition, then the A/B range, then at
            // least one linked point; the first failure shows a toast and stops.
            if (string.IsNullOrEmpty(lbl_condition.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }
            int conditionid = m_conditionNames[m_condition_index].Id;
            // GetAmlModel returns three binary digits (email, message, app), read here as base 2;
            // for example email and app checked give "101", so val is 5.
            int val = Convert.ToInt32(GetAmlModel(), 2);
            float fvalue1 = 0.0f;
            float fvalue2 = 0.0f;
            var value1 = entry_a.Text;
            // Text that is not numeric leaves the float at 0; the floats serve only the range
            // check, and the raw texts are what get posted.
            if (value1 != null && Utils.BitUtils.IsNumeric(value1))
            {
                fvalue1 = Convert.ToSingle(value1);
            }
            var value2 = entry_b.Text;
            if (value2 != null && Utils.BitUtils.IsNumeric(value2))
            {
                fvalue2 = Convert.ToSingle(value2);
            }
            // For condition 1, A must not exceed B; for example A=10 and B=5 is rejected.
            if (m_condition_index == 1)
            {
                if (fvalue1 > fvalue2)
                {
                    DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                    return;
                }
            }
            List<LinkPoint> points = new List<LinkPoint>();
            if (m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择联动设备");
                return;
            }
            foreach (var item in m_finalSelectPoints)
            {
                points.Add(new LinkPoint() { DeviceName = item.DeviceName, PointId = item.Id, PointName = item.Name });
            }
            try
            {
                // The name is trimmed before sending; the trigger point supplies device name,
                // point name and id.
                var result = await ApiClient.GetInstance().PostLinkageAsync(vName.Trim(), m_firstDevice.DeviceName, m_firstDevice.Name, m_firstDevice.Id, conditionid, value1, value2, val, points);
                if (result.Status == 0)
                {
                    // The parent is flagged before popping, so its reload sees the new rule.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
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

        private async void AddPoint_Click(object sender, EventArgs e)
        {
            // Fetches points lazily if the list is still empty, for example after an earlier fetch
            // failed.
            if (m_orgPointList.Count == 0)
            {
                await RequestPoints();
            }
            // Starting the picker drops any unconfirmed checks from a previous opening.
            m_selectPoints.Clear();
            // Setting ItemsSource to null before reassigning forces the list to rebuild its rows.
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = Query();
            UpdateMorePointDataView(true);
        }

        /// <summary>
        /// Excludes points already confirmed, so the same point cannot be added twice through the
        /// picker; with none confirmed, the full list is returned.
        /// </summary>
        private IEnumerable<PointEx> Query()
        {
            if (m_finalSelectPoints.Count > 0)
            {
                return m_orgPointList.Where(item => !m_finalSelectPoints.Contains(item)).ToList();
            }
            return m_orgPointList;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                // Appends the staged points; lvwPoint is rebound because a plain List raises no
                // change notifications.
                m_finalSelectPoints.AddRange(m_selectPoints);
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }
            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }

        /// <summary>
        /// Discards the staged checks without touching the confirmed list.
        /// </summary>
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }

        private async System.Threading.Tasks.Task RequestPoints()
        {
            try
            {
                // The list is cleared before the request, so a failed call leaves it empty rather
                // than stale.
                m_orgPointList.Clear();
                var result = await ApiClient.GetInstance().GetPointAsync();
                if (result.Status == 0)
                {
                    foreach (PointEx item in result.Result)
                    {
                        m_orgPointList.Add(item);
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
        /// Removes one confirmed linked point; needs the same permission level as saving.
        /// </summary>
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The tapped ImageButton's grandparent is taken to be the row's ViewCell, whose
            // BindingContext is the PointEx to remove.
            var deleteItem = (ViewCell)(sender as ImageButton).Parent.Parent;
            if (deleteItem != null)
            {
                PointEx conditionName = deleteItem.BindingContext as PointEx;
                if (conditionName != null)
                {
                    m_finalSelectPoints.Remove(conditionName);
                    // Rebinds the list so the removed row disappears.
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectPoints;
                }
            }
        }

        /// <summary>
        /// Keeps m_selectPoints in step with the checkboxes in the multi-picker; unchecking removes
        /// the point again.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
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

        private void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a three-character 0/1 string in the order email, message, app; for example only
        /// the message box checked gives "010".
        /// </summary>
        private string GetAmlModel()
        {
            string sEmail = "";
            if (check_email.IsChecked)
            {
                sEmail = sEmail + "1";
            }
            else
            {
                sEmail = sEmail + "0";
            }
            if (check_mesg.IsChecked)
            {
                sEmail = sEmail + "1";
            }
            else
            {
                sEmail = sEmail + "0";
            }
            if (check_app.IsChecked)
            {
                sEmail = sEmail + "1";
            }
            else
            {
                sEmail = sEmail + "0";
            }
            return sEmail;
        }
    }
}
