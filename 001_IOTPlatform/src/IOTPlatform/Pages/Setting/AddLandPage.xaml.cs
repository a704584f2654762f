/*
 * Lets the user create a land plot for one device and link it to some of that device's measuring
 * points. Each time the page appears it fetches the device's control points into m_controlPoint.
 * The user ticks points in an overlay picker, which collects them in m_selectPoints; confirming
 * copies them into m_finalSelectPoints, which is shown in lvwPoint. Save checks the form fields
 * one by one, builds an SFJLand with the chosen status and points, posts it, then flags the parent
 * page for reload and pops back. Two helpers switch the dim background, the status picker and the
 * point picker, and each helper hides the other picker.
 */
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using Rg.Plugins.Popup.Extensions;
using IOTPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Pages.Me;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Device id from the constructor, used both to fetch the control points and to save the
        /// new land.
        /// </summary>
        int m_deviceId;
        /// <summary>
        /// Replaced as a whole by each successful fetch; if a fetch fails or returns null, the
        /// earlier list is kept.
        /// </summary>
        List<SFJDevicePoint> m_controlPoint = new List<SFJDevicePoint>();
        /// <summary>
        /// Points ticked in the picker but not yet confirmed; both confirm and cancel empty this
        /// list.
        /// </summary>
        List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();
        /// <summary>
        /// The confirmed points shown in lvwPoint and sent with the land on save; save refuses to
        /// run while this list is empty.
        /// </summary>
        List<SFJLandPoint> m_finalSelectPoints = new List<SFJLandPoint>();
        /// <summary>
        /// After a successful add, its IsDataReUpdate is set to true so the parent page knows its
        /// data is out of date.
        /// </summary>
        IDataUpdatable m_parentReload;
        /// <summary>
        /// Status id picked from the condition list; it stays 0 if the user never makes a choice.
        /// </summary>
        int m_status;
        public AddLandPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_parentReload = dataUpdatable;
            m_deviceId = devId;
        }

        /// <summary>
        /// OnAppearing runs each time the page is shown again, so the control points are fetched
        /// again on every return to this page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RequestControlPointData(m_deviceId);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void NowWater_Tapped(object sender, EventArgs e)
        {
            if (sender is Label lbl)
            {
                lbl.TextColor = Color.Blue;
                lbl.TextDecorations = TextDecorations.Underline;
            }
        }

        /// <summary>
        /// Fields are checked in order and the method stops at the first bad one, so the user sees
        /// one alert at a time.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            string name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块名称输入有误，请重新输入");
                return;
            }

            string crop = entry_crop.Text;
            if (string.IsNullOrEmpty(crop))
            {
                DependencyService.Get<IMessage>().ShortAlert("作物输入有误，请重新输入");
                return;
            }

            string type = entry_type.Text;
            if (string.IsNullOrEmpty(type))
            {
                DependencyService.Get<IMessage>().ShortAlert("土壤类型输入有误，请重新输入");
                return;
            }

            double area;
            string areaTxt = entry_area.Text;
            if (!string.IsNullOrEmpty(areaTxt) && BitUtils.IsNumeric(areaTxt))
            {
                area = Convert.ToDouble(areaTxt);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("地块面积输入有误，请重新输入");
                return;
            }

            double min_humi;
            string minHumiTxt = entry_dowmdamp.Text;
            if (!string.IsNullOrEmpty(minHumiTxt) && BitUtils.IsNumeric(minHumiTxt))
            {
                min_humi = Convert.ToDouble(minHumiTxt);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度下限输入有误，请重新输入");
                return;
            }

            double max_humi;
            string maxHumiTxt = entry_updamp.Text;
            if (!string.IsNullOrEmpty(maxHumiTxt) && BitUtils.IsNumeric(maxHumiTxt))
            {
                max_humi = Convert.ToDouble(maxHumiTxt);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限输入有误，请重新输入");
                return;
            }

            // Equal bounds pass: a lower limit of 30 with an upper limit of 30 is accepted, but 40
            // with 30 is rejected.
            if (min_humi > max_humi)
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度下限值不大于上限值，请重新输入");
                return;
            }

            if(m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加地块关联测点");
                return;
            }
            // Points is filled by ToArray, so later changes to m_finalSelectPoints do not affect
            // this land object; OrderNo is always 1.
            SFJLand land = new SFJLand
            {
                Name = name,
                Crop = crop,
                SoilType = type,
                Area = area,
                LowHumi = min_humi,
                HighHumi = max_humi,
                OrderNo = 1,
                Status = m_status,
                Points = m_finalSelectPoints.ToArray()
            };

            try
            {
                // A Status of 0 counts as success; any other status shows the server's Msg, and
                // any exception shows the network alert.
                Result dt = await ApiClient.GetInstance().AddWaterFertilizerLandAsync(m_deviceId, land);
                if (dt.Status == 0)
                {
                    // The flag is set before PopAsync, so it is already in place when the parent
                    // page becomes visible again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(dt.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Awaited from OnAppearing. Failures show an alert and are not thrown, so the caller
        /// continues either way.
        /// </summary>
        public async Task RequestControlPointData(int id)
        {
            try
            {
                var dt = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                if (dt.Status == 0)
                {
                    if (dt.Result != null)
                    {
                        SFJDevicePoint[] controlPoints;
                        if ((controlPoints = dt.Result) != null)
                        {
                            m_controlPoint = controlPoints.ToList();
                        }
                    }

                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(dt.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Tapping the dim background hides the background and both picker panels.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Each checkbox is bound to an SFJDevicePoint: ticking it adds that point to the pending
        /// list and unticking removes it. Senders with any other binding context are ignored.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (checkBox.BindingContext is SFJDevicePoint point)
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
        }

        /// <summary>
        /// Each pending point becomes a new SFJLandPoint holding its Name, Register, DeviceCode and
        /// DeviceName, and is appended to the confirmed list. For example, 2 confirmed points plus
        /// 3 newly ticked ones give 5.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                foreach (SFJDevicePoint point in m_selectPoints)
                {
                    SFJLandPoint landpoint = new SFJLandPoint
                    {
                        Name = point.Name,
                        Register = point.Register,
                        DeviceCode = point.DeviceCode,
                        DeviceName = point.DeviceName
                    };

                    m_finalSelectPoints.Add(landpoint);
                }
                // ItemsSource is set to null first because setting the same list instance again
                // would not count as a change, and the list view would not refresh.
                this.lvwPoint.ItemsSource = null;
                this.lvwPoint.ItemsSource = m_finalSelectPoints;
            }
            // Cleared on both confirm and cancel, so the picker starts with no pending points the
            // next time it opens.
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        /// <summary>
        /// The point picker is always hidden here, so only one overlay is visible at a time.
        /// </summary>
        void ShowConditionPopView(bool show)
        {
            if (show)
            {
                this.bgStack.IsVisible = true;
                this.conditionStack.IsVisible = true;
                this.groupView.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.conditionStack.IsVisible = false;
                this.groupView.IsVisible = false;
            }
            point_stack.IsVisible = false;
        }

        void ShowPointDataView(bool show)
        {
            if (show)
            {
                this.bgStack.IsVisible = true;
                this.groupView.IsVisible = true;
                this.stack_btn.IsVisible = true;
                this.point_stack.IsVisible = true;
                this.groupView.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.point_stack.IsVisible = false;
                this.groupView.IsVisible = false;
            }
            // The status picker is always hidden here, for the same reason as in
            // ShowConditionPopView.
            conditionStack.IsVisible = false;
        }

        private void State_Focused(object sender, FocusEventArgs e)
        {
            //键盘消失
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // The status field opens a list picker instead of taking typed text, which is why the
            // keyboard is hidden first.
            ShowConditionPopView(true);

            this.condition_listview.ItemsSource = ComConstants.SFJ_Land_StatusList;
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)

        {
            // The picker closes on any selection, but m_status changes only when the selected item
            // is a ConditionName.
            ShowConditionPopView(false);
            if (e.SelectedItem is ConditionName condition)
                m_status = condition.Id;
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            ShowPointDataView(true);
            // The picker is bound again each time it opens, so it shows the list from the latest
            // fetch.
            this.more_point_listview.ItemsSource = null;
            this.more_point_listview.ItemsSource = m_controlPoint;
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are stopped here, before any confirmation is shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            ImageButton imgb = (ImageButton)sender;
            // The button must sit exactly two levels below its ViewCell in the item template; the
            // cell's BindingContext is the land point of that row.
            ViewCell vc = (ViewCell)imgb.Parent.Parent;
            if (vc != null)
            {
                SFJLandPoint point = vc.BindingContext as SFJLandPoint;
                bool answer = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (answer == true)
                {
                    // The point is removed only if the bound object is still in the list;
                    // otherwise an error alert is shown and the list stays as it is.
                    if (m_finalSelectPoints.Contains(point))
                    {
                        m_finalSelectPoints.Remove(point);
                        this.lvwPoint.ItemsSource = null;
                        this.lvwPoint.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }
    }
}
