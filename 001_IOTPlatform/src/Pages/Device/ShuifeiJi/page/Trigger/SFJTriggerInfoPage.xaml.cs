/*
 * Shows the details of the water-fertilizer trigger passed in by the caller and lets the user
 * delete it. Each time the page appears, RequestDetail binds the trigger to the content area. It
 * then looks up the condition and alarm-level names in the ComConstants dictionaries and shows the
 * A/B parameter entries that the condition name calls for. After that, RequestPoints reloads the
 * point list for a popup in which checkbox events collect the selected points. m_conditionName,
 * set by RequestDetail, is later read by Entry_Completed to validate the A/B values.
 */
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    using Device = Xamarin.Forms.Device;

    /// <summary>
    /// 水肥机触发器详情
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJTriggerInfoPage : ContentPage
    {
        /// <summary>
        /// Filled by RequestPoints and cleared at the start of each request, so every appearance
        /// replaces the list instead of appending to it.
        /// </summary>
        private List<PointEx> m_orgPointList = new List<PointEx>();
        /// <summary>
        /// Holds the points whose checkboxes are currently checked, kept in step by
        /// Point_CheckBox_CheckedChanged.
        /// </summary>
        private List<PointEx> m_selectPoints = new List<PointEx>();
        /// <summary>
        /// Set once back navigation has started, so later back taps do nothing.
        /// </summary>
        private bool m_disposed;
        int m_deviceId;
        SFJTrigger m_sfjTrigger;
        /// <summary>
        /// Receives IsDataReUpdate = true after a successful delete, telling the parent page to
        /// reload.
        /// </summary>
        IDataUpdatable m_parentReload;
        private bool m_firstReload;
        ConditionName m_conditionName;//触发条件

        public SFJTriggerInfoPage(int devId, SFJTrigger trigger, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_sfjTrigger = trigger;

            // Semi-transparent black (alpha 0.7) backdrop shown behind the point popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_parentReload = dataUpdatable;
            m_firstReload = true;
        }

        /// <summary>
        /// RequestDetail runs synchronously before the await, so the trigger fields are shown
        /// before the network call for points returns.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            //显示触发器信息
            RequestDetail();
            //异步请求点位
            await RequestPoints();
            m_firstReload = false;
        }

        private void RequestDetail()
        {
            stack_content.BindingContext = m_sfjTrigger;
            // "{0:F}" gives fixed-point text with the culture's default decimal count, for example
            // 3.5 becoming "3.50" where that count is two.
            string paramA = string.Format("{0:F}", m_sfjTrigger.ParamA);
            string paramB = string.Format("{0:F}", m_sfjTrigger.ParamB);
            // If Cdtn has no entry, m_conditionName is left null, and the condition label and A/B
            // entries keep their XAML state.
            ComConstants.SFJ_Alarm_dictValues.TryGetValue(m_sfjTrigger.Cdtn, out m_conditionName);
            if (m_conditionName != null)
            {
                lbl_condition.Text = m_conditionName.Name;
                UpdateParam12(m_conditionName.Name, paramA, paramB);
            }
            ConditionName level;
            ComConstants.SFJ_Alarm_Levels.TryGetValue(m_sfjTrigger.AlarmLevel, out level);
            if (level != null)
            {
                alarm_entry_level.Text = level.Name;
            }
        }

        /// <summary>
        /// Each entry is only ever made visible here, and the shared grid and divider line follow
        /// whether any entry was shown.
        /// </summary>
        private void UpdateParam12(String conditionName, String param1, String param2)
        {
            bool bshow = false;
            // The check is case-sensitive, and a name containing both 'A' and 'B' shows both
            // entries.
            if (conditionName.Contains('A'))
            {
                entry_a.IsVisible = true;
                entry_a.Text = param1;
                bshow = true;
            }
            if (conditionName.Contains('B'))
            {
                entry_b.IsVisible = true;
                entry_b.Text = param2;
                bshow = true;
            }
            if (bshow)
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

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // Each checkbox's BindingContext is its PointEx row; any other context is ignored.
            PointEx p = checkBox.BindingContext as PointEx;
            if(p != null)
            {
                if(checkBox.IsChecked)
                {
                    m_selectPoints.Add(p);
                }
                else
                {
                    m_selectPoints.Remove(p);
                }
            }
        }

        /// <summary>
        /// Returns the whole loaded list with no filtering.
        /// </summary>
        private IEnumerable<PointEx> Query()
        {
            return m_orgPointList;
        }
        /// <summary>
        /// 请求点位
        /// </summary>
        private async Task RequestPoints()
        {
            try
            {
                m_orgPointList.Clear();
                var result = await ApiClient.GetInstance().GetPointAsync();
                // Status 0 means success; any other status shows the server's message, and the
                // list stays empty.
                if (result.Status == 0)
                {
                    foreach (PointEx point in result.Result)
                    {
                        m_orgPointList.Add(point);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (System.Exception)
            {
                // Any exception from the request, not only network failures, ends with this
                // network-error alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPointView(false);
        }


        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPointView(false);

        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The popup is closed first, then each selected point is copied into a LinkPoint with
            // its device name, point name and id.
            ShowPointView(false);
            if (m_selectPoints.Count > 0)
            {
                List<LinkPoint> linkPoints = new List<LinkPoint>();
                foreach (PointEx pointEx in m_selectPoints)
                {
                    LinkPoint linkPoint = new LinkPoint();
                    linkPoint.DeviceName = pointEx.DeviceName;
                    linkPoint.PointName = pointEx.Name;
                    linkPoint.PointId = pointEx.Id;
                    linkPoints.Add(linkPoint);
                }
            }
        }

        /// <summary>
        /// 显示/隐藏点位
        /// </summary>
        /// <param name="bshow"></param>
        private void ShowPointView(bool bshow)
        {
            // All six popup parts are toggled together, so the overlay never shows half-open.
            more_point_listview.IsVisible = bshow;
            lbl_poptitle.IsVisible = bshow;
            bgStack.IsVisible = bshow;
            groupStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_btn.IsVisible = bshow;
        }

        private async void btnRemove_Clicked(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused before any confirmation is shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除水肥机触发器?", "是", "否"))
                {
                    var result = await ApiClient.GetInstance().DeleteSFJTriggerAsync(m_deviceId, m_sfjTrigger.Id);
                    if (result.Status == 0)
                    {
                       
                        // Success work is marshalled to the main thread, and the parent flag is
                        // set before the pop so the parent sees it when it reappears.
                        Device.BeginInvokeOnMainThread(() => {
                            //通知设备详情页,刷新数据
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // A failed delete also leaves the page, then shows the server message.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (System.Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 输入完成后，检查输入有效性
        /// </summary>
        private void Entry_Completed(object sender, EventArgs e)
        {
            Entry entry = sender as Entry;
            if (entry != null)
            {
                // A value that is null or not numeric counts as 0. For example, A = "5" with B
                // empty gives 5 > 0 and triggers the alert.
                float valueA = 0, valueB = 0;
                string aParam = entry_a.Text;
                if (aParam != null && BitUtils.IsNumeric(aParam))
                {
                    valueA = Convert.ToSingle(aParam);
                }
                
                string bParam = entry_b.Text;
                if (bParam != null && BitUtils.IsNumeric(bParam))
                {
                    valueB = Convert.ToSingle(bParam);
                }

                
                //自定义区间a-b，a>b,则报错
                if (m_conditionName.Id == 1 && valueA > valueB)
                {
                    DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                    return;
                }
            }
        }

        //返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together let repeated back taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Level_Focused(object sender, FocusEventArgs e)
        {
        }
    }
}
