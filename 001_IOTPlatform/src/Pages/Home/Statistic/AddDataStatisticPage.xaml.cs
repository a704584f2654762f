/*
 * Builds a Xamarin.Forms page that creates a statistic from a name and one chosen data point. The
 * constructor starts loading devices into m_allDevices, and each OnAppearing reloads the full
 * point list into m_orgPointList. Tapping the point field filters that list into
 * more_point_listview, and tapping a row stores m_selectPoint. Save checks the user level and the
 * name, then posts both with the selected point's device and point identity. Pickers appear as
 * overlays over bgStack, driven by the Update*DataView helpers, and a tap on the background hides
 * them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using Iiot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage
    {
        public AddDataStatisticPage(IDataUpdatable dataReload)
        {
            InitializeComponent();

            // Any edit to the name turns the save button on, so saving is only possible once the
            // user has typed something.
            lbl_entryName.TextChanged += EdtValue_TextChanged;

            m_parentReload = dataReload;
            // DealwithData is async void and is not awaited, so the device list can still be
            // filling after the page is shown.
            DealwithData("TypeId > 0"); //获取设备 
        }

        #region ---Public Method---
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check keeps the white background and enabled state from being set again on every
            // keystroke after the first.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to this page refetches the points;
            // RequestPoints clears the list first, so no duplicates build up.
            await RequestPoints();
        }
        #endregion
        #region ---Control Event---
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the m_disposed flag mean repeated back taps pop the page once; later
            // taps do nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        #region Full

        /// <summary>
        /// Each Update*DataView helper shows or hides the shared overlay (bgStack, groupView) with
        /// one panel and always hides the other panels, so at most one picker is visible.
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
                // The plain point panel hides the extra point list; UpdateMorePointDataView is the
                // variant that shows it.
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
        #endregion

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // 隐藏
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// The device overlay opens before the condition check, so it stays visible even when the
        /// method returns early with a prompt.
        /// </summary>
        private void Device_Focused(object sender, FocusEventArgs e)
        {
            // 弹出点表
            UpdateDevDataView(true);

            // m_condition_index stays -1 until a condition row is chosen.
            if (m_condition_index < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }

            // 隐藏键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Clearing ItemsSource first forces the list to rebind when the filtered result is
            // assigned.
            dev_listview.ItemsSource = null;
            if (m_orgPointList.Count > 0)
            {
                IEnumerable<PointEx> enumerable = null;
                // Condition 0 keeps points with RwMode 0 and SignalType 0; condition 1 keeps
                // RwMode 0 with SignalType 1.
                switch (m_condition_index)
                {
                    case 0:
                        enumerable = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 0);
                        break;
                    case 1:
                        enumerable = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 1);
                        break;
                }
                dev_listview.ItemsSource = enumerable.ToList();
            }
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateDevDataView(false);
            // Resetting SelectedItem lets the same row fire ItemSelected again on the next tap;
            // the selection itself is not stored.
            dev_listview.SelectedItem = null;
        }

        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            condition_listview.ItemsSource = m_conditionNames;
            // The list is sized to fit every row without scrolling, e.g. 3 names at RowHeight 40
            // give 120.
            condition_listview.HeightRequest = condition_listview.RowHeight * m_conditionNames.Count;
            UpdateConditionDataView(true);
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A selected item that is not a ConditionName becomes null, IndexOf then returns -1,
            // and Device_Focused keeps rejecting.
            m_condition_index = m_conditionNames.IndexOf(e.SelectedItem as ConditionName);
            UpdateConditionDataView(false);
        }

        #endregion
        #region ---Private Method---
        private async System.Threading.Tasks.Task AddTrigger()
        {
            // Users whose level is above 3 are refused before any input is checked.
            if (ApiClient.GetInstance().Level > 3)
            {
                //大于普通用户，无此权限
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // 配置名称
            var name = lbl_entryName.Text;
            // An empty or null name stops here; a name of only spaces passes this check and is
            // trimmed to empty in the post.
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入统计名称");
                return;
            }

            try
            {

                // The statistic is tied to the selected point's device id and name and the point's
                // own id and name; the remaining arguments are fixed.
                var model = await ApiClient.GetInstance().PostStatisticsAsync(name.Trim(), m_selectPoint.DeviceId, m_selectPoint.DeviceName, m_selectPoint.Id, m_selectPoint.Name, 0, 0, "", "", "", 1);
                if (model.Status == 0)
                {
                    // Flagging the parent before popping tells it to reload its data when it
                    // reappears.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(model.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async System.Threading.Tasks.Task RequestPoints()
        {
            try
            {
                // Cleared before the request, so a failed or non-zero status leaves the list empty
                // and AddPoint_Click will try again.
                m_orgPointList.Clear();
                var arrPonint = await ApiClient.GetInstance().GetPointAsync();
                if (arrPonint.Status == 0)
                {
                    foreach (var t in arrPonint.Result)
                    {
                        m_orgPointList.Add(t);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(arrPonint.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Appends to m_allDevices without clearing it, so each call adds its results to those
        /// already loaded.
        /// </summary>
        public async void DealwithData(string where)
        {
            try
            {
                var arrayResult = await ApiClient.GetInstance().GetDevicesStatusAsync(where);
                if (arrayResult.Status == 0 && arrayResult.Result != null)
                {
                    var result = arrayResult.Result;
                    // An empty result returns silently with no message.
                    if (result.Length == 0) return;

                    foreach (var item in result)
                    {
                        // Time is reformatted to "yyyy-MM-dd HH:mm:ss", online status is the
                        // inverse of OffAlm, and a null image becomes an empty string.
                        m_allDevices.Add(new DeviceListItemModel
                        {
                            Id = item.Id, ComCode = item.ComCode, Name = item.Name, DeviceType = item.DeviceType,
                            LastDate = Convert.ToDateTime(item.Time).ToString("yyyy-MM-dd HH:mm:ss"),
                            IsOnline = !item.OffAlm, VideoId = item.VideoId,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(arrayResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Loads the points of one device id, maps them to PointDataModel and shows them in the
        /// extra point list.
        /// </summary>
        private async System.Threading.Tasks.Task RequestDevicePointsData(int id)
        {
            try
            {
                var items = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (items.Status == 0)
                {
                    List<PointDataModel> data = new List<PointDataModel>();
                    var dataItems = items.Result;
                    if (dataItems != null)
                    {
                        foreach (var item in dataItems)
                        {
                            data.Add(new PointDataModel
                            {
                                Id = item.Id, Name = item.Name, SignalType = item.SignalType, DataType = item.DataType,
                                RwMode = item.RwMode, Value = item.Value, Unit = item.Unit, UpdateTime = item.UpdateTime
                            });
                        }
                        // The panel and list update only when Status is 0 and Result is not null;
                        // otherwise nothing is shown.
                        UpdatePointDataView(true);
                        more_point_listview.ItemsSource = data;
                    }
                }
                else if (items.Status == -2)
                {
                    // Status -2 is treated as an expired login: the cached login flag is cleared
                    // and navigation returns to the root page.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void OneEntry_Focused(object sender, FocusEventArgs e)
        {
            // 隐藏键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // 弹出点表
            UpdateDevDataView(true);
            // Lists every device loaded by DealwithData, whatever condition is set.
            dev_listview.ItemsSource = m_allDevices;
        }
        private async void OneEntry2_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // A point must already be chosen, since its Id is what gets requested.
            if (m_selectPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            await RequestDevicePointsData(m_selectPoint.Id);
            // Runs after the request even when it failed, so the point panel opens either way.
            UpdatePointDataView(true);
        }

        private async void AddPoint_Click(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Fetches again only when the list is empty, such as after a failed load in
            // OnAppearing.
            if (m_orgPointList.Count == 0)
            {
                await RequestPoints();
            }

            // 重新赋值
            more_point_listview.ItemsSource = null;
            // Reassigning after null makes the list pick up the new Query result.
            more_point_listview.ItemsSource = Query();
            UpdateMorePointDataView(true);
        }

        /// <summary>
        /// With a point already selected, it returns a new list without that point, so it is not
        /// offered twice; otherwise it returns m_orgPointList itself.
        /// </summary>
        private IEnumerable<PointEx> Query()
        {
            if (m_selectPoint != null)
            {
                return m_orgPointList.Where(item => !m_selectPoint.Equals(item)).ToList();
            }
            else
            {
                return m_orgPointList;
            }
        }

        private void more_point_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // 设置查询到的点位名称
            var point = e.Item as PointEx;
            if (point != null)
            {
                m_selectPoint = point;
                // Shows device name, communication code in brackets, then point name, e.g. "Pump",
                // "A01", "Temp" give "Pump(A01)Temp".
                one_entry_ld2.Text = point.DeviceName + "(" + point.DeviceComCode + ")" + point.Name;
            }
            // The panel closes even when the tapped item is not a PointEx.
            UpdateMorePointDataView(false);
        }
        #endregion
        #region ---Public Variable---

        #endregion
        #region ---Private Variable---
        /// <summary>
        /// Set once the page has been popped from the back button.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Index into m_conditionNames; -1 means no condition has been picked yet.
        /// </summary>
        private int m_condition_index = -1;
        private readonly List<ConditionName> m_conditionNames = new List<ConditionName>(); //存储条件名称
        private IDataUpdatable m_parentReload;

        private List<LinkPoint> m_linkPoints = new List<LinkPoint>();  //存放页面显示信息

        /// <summary>
        /// Holds every point from GetPointAsync; Query and Device_Focused filter it without
        /// changing it.
        /// </summary>
        private List<PointEx> m_orgPointList = new List<PointEx>(); // 用于展示点位信息
        private readonly List<DeviceListItemModel> m_allDevices = new List<DeviceListItemModel>(); // 展示设备列表
        /// <summary>
        /// Set only by tapping a row in the extra point list; AddTrigger reads its device and point
        /// fields to post the statistic.
        /// </summary>
        private PointEx m_selectPoint; // 选择的点位信息
        #endregion


    }
}
