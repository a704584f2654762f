/*
 * Edits one land record of a water-and-fertilizer device: the page binds to the land, keeps a
 * working copy of its linked points, and loads the device's control points from the API when it
 * appears. Points are added through a checkbox popup (ticked device points are staged, then
 * converted to land points on confirm) and removed per row. Saving validates every field, sends a
 * new SFJLand with the working points by PUT, and on success flags the parent for reload and pops.
 * Deleting follows the same success path, and two helpers switch the shared overlay views between
 * the status list and the point picker.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
        /// <summary>
        /// Device id used in every API call on this page.
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// Land being edited; bound as BindingContext and source of Id and Status for the update.
        /// </summary>
        private SFJLand m_currentLand;
        /// <summary>
        /// Control points offered in the add-point popup; stays empty until the request succeeds
        /// with an array result.
        /// </summary>
        private List<SFJDevicePoint> m_controlPoint = new List<SFJDevicePoint>();
        /// <summary>
        /// Device points ticked in the popup but not yet confirmed.
        /// </summary>
        private List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();
        /// <summary>
        /// Working list of linked points shown in lvwPoint and sent on save; edits here leave
        /// m_currentLand.Points untouched until the PUT.
        /// </summary>
        private List<SFJLandPoint> m_finalSelectPoints = new List<SFJLandPoint>();
        /// <summary>
        /// Parent whose IsDataReUpdate flag is set after a successful change.
        /// </summary>
        private IDataUpdatable m_parentReload;
        public LandDetailPage(int id, SFJLand land, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = id;
            m_currentLand = land;
            m_parentReload = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = m_currentLand;
            // ToList creates a new list, so each time the page appears the working points are
            // rebuilt from the land's current Points.
            m_finalSelectPoints = m_currentLand.Points.ToList();
            await RequestControlPointData(m_deviceId);
        }

        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Loads the device's control points into m_controlPoint; a non-zero status shows the
        /// server message, any exception shows a network alert.
        /// </summary>
        public async Task RequestControlPointData(int id)
        {
            try
            {
                var ret = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                if (ret.Status == 0)
                {
                    if(ret.Result != null)
                    {
                        // If Result is not an SFJDevicePoint array, m_controlPoint keeps its
                        // previous contents.
                        if (ret.Result is SFJDevicePoint[] points)
                        {
                            m_controlPoint = points.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch(Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users with Level above 3 are refused; levels 0 to 3 may proceed.
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Expects the remove button to sit two levels below its ViewCell; with another layout
            // the cast gives null and nothing happens.
            var selectStack = ((sender as ImageButton).Parent.Parent) as ViewCell;
            if (selectStack != null)
            {
                SFJLandPoint point = selectStack.BindingContext as SFJLandPoint;
                bool flag = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (flag)
                {
                    // Contains uses the element type's equality; with default equality only the
                    // same instance bound to the row matches.
                    if(m_finalSelectPoints.Contains(point))
                    {
                        m_finalSelectPoints.Remove(point);
                        // List<T> raises no change notifications, so the source is cleared and
                        // reassigned to make the ListView redraw.
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first bad one with its own alert, so
        /// only one error shows per tap.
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
            string area = entry_area.Text;
            double fArea;
            // Area must be non-empty and pass BitUtils.IsNumeric before conversion; for example
            // "12.5" becomes 12.5.
            if (!string.IsNullOrEmpty(area) && BitUtils.IsNumeric(area))
            {
                fArea = Convert.ToDouble(area);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("地块面积输入有误，请重新输入");
                return;
            }
            string low = entry_dowmdamp.Text;
            double dLow;
            if (!string.IsNullOrEmpty(low) && BitUtils.IsNumeric(low))
            {
                dLow = Convert.ToDouble(low);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度下限输入有误，请重新输入");
                return;
            }
            string up = entry_updamp.Text;
            double dUp;
            if (!string.IsNullOrEmpty(up) && BitUtils.IsNumeric(up))
            {
                dUp = Convert.ToDouble(up);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度上限输入有误，请重新输入");
                return;
            }
            // Equal bounds pass; a lower bound of 60 with an upper bound of 40 is rejected.
            if(dLow > dUp)
            {
                DependencyService.Get<IMessage>().ShortAlert("湿度下限值不大于上限值，请重新输入");
                return;
            }
            // A land must keep at least one linked point, so removing all rows blocks saving.
            if(m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加地块关联测点");
                return;
            }
            // OrderNo is always 1 and Status is carried over from the loaded land; the Id travels
            // only in the request path.
            SFJLand sfjLand = new SFJLand()
            {
                Name = name,
                Crop = crop,
                SoilType = type,
                Area = fArea,
                OrderNo = 1,
                Status = m_currentLand.Status,
                LowHumi = dLow,
                HighHumi = dUp,
                Points = m_finalSelectPoints.ToArray(),
            };
            await RequestModifyLand(sfjLand);
        }

        /// <summary>
        /// Sends the update; on status 0 it flags the parent, pops, then shows success, otherwise
        /// shows the server message.
        /// </summary>
        private async Task RequestModifyLand(SFJLand sfjLand)
        {
            try
            {
                // The target is addressed by device id and the loaded land's Id, not by any field
                // of sfjLand.
                Result ret = await ApiClient.GetInstance().PutWaterFertilizerLandAsync(m_deviceId, m_currentLand.Id, sfjLand);
                if (ret.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("地块修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Same permission rule as point removal, then asks for confirmation before calling the
        /// delete API.
        /// </summary>
        private async void Delete_Land_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                bool flag = await DisplayAlert(string.Empty, "是否要删除地块?", "是", "否");
                if (flag)
                {
                    Result result = await ApiClient.GetInstance().DeleteWaterFertilizerLandAsync(m_deviceId, m_currentLand.Id);
                    if (result.Status == 0)
                    {
                        // Flag, pop and alert are queued to the main thread; the flag is set
                        // before the pop.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // On a failed delete the page still closes, then shows the server message.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch(Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The status field opens a pick list instead of text input, so the keyboard is hidden
        /// before the popup shows.
        /// </summary>
        private void State_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowConditionPopView(true);
            condition_listview.ItemsSource = ComConstants.SFJ_Land_StatusList;
        }

        /// <summary>
        /// Shows whatever m_controlPoint holds when tapped; if loading failed the list is empty.
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {
            ShowPointDataView(true);
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = m_controlPoint;
        }

        /// <summary>
        /// Tapping the dim background closes both popups at once.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Selecting a status only closes the popup.
        /// </summary>
        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowConditionPopView(false);
            var item = e.SelectedItem as ConditionName;
        }

        /// <summary>
        /// Keeps m_selectPoints in step with the checkboxes; rows whose BindingContext is not an
        /// SFJDevicePoint are ignored.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var chk = sender as CheckBox;
            var listSource = chk.BindingContext as SFJDevicePoint;
            if (listSource != null)
            {
                if (chk.IsChecked)
                {
                    m_selectPoints.Add(listSource);
                }
                else
                {
                    m_selectPoints.Remove(listSource);
                }
            }
        }

        /// <summary>
        /// Each staged device point is copied into a new SFJLandPoint with Name, Register,
        /// DeviceCode and DeviceName and appended to the working list.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                foreach (var item in m_selectPoints)
                {
                    SFJLandPoint point = new SFJLandPoint()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceCode = item.DeviceCode,
                        DeviceName = item.DeviceName
                    };
                    m_finalSelectPoints.Add(point);
                }
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }
            // Staging is cleared on confirm and on cancel, so each popup session starts empty.
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        /// <summary>
        /// Discards ticked points without touching the working list.
        /// </summary>
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        /// <summary>
        /// Toggles the status popup and its backdrop; the point picker is hidden either way so the
        /// two never show together.
        /// </summary>
        private void ShowConditionPopView(bool show)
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
            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Toggles the point picker, its buttons and the backdrop; the status list is always
        /// hidden.
        /// </summary>
        private void ShowPointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_btn.IsVisible = true;
                point_stack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                point_stack.IsVisible = false;
                groupView.IsVisible = false;
            }
            // stack_btn is shown here but not hidden when the picker closes.
            conditionStack.IsVisible = false;
        }
    }
}
