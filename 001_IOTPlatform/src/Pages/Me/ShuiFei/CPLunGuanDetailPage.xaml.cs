/*
 * A Xamarin.Forms page that shows and edits a scheduled scheme made of timed group operations,
 * each of which targets a list of valve groups. The first constructor fetches a scheme from the
 * server by type and id, and the second builds the page from a single operation passed in. Both
 * fill the shared groupOperationDto collection and the devList editing list. AddDevices projects
 * groupOperationDto into numbered list rows with countdown text, and UpdateView refreshes the
 * summary labels around that. Confirming appends a new operation built from selected device
 * counts; deleting posts the removal, then resubmits the whole scheme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IOTPlatform.Helper;
using IOTPlatform.Models.Dto.ShuiFei.Read;
using IOTPlatform.Pages.Me.ShuiFei.Add;
using IOTPlatform.Services.ShuiFei;
using IOTPlatform.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CPLunGuanDetailPage : ContentPage
    {
        #region 全局变量

        /// <summary>
        /// Sent with SchemeId as the query to load the scheme; the second constructor sets it to 5.
        /// </summary>
        public int Type;
        public string SchemeId;
        /// <summary>
        /// Device groups being edited, rebuilt from whichever operation or scheme was last loaded
        /// or selected; ConfirmButton_Clicked reads their ValveSelectedCount.
        /// </summary>
        List<DeviceGroupDto> devList;
        /// <summary>
        /// Operations of the scheme: the source for the list view, the summary labels and the
        /// posted scheme body.
        /// </summary>
        ObservableCollection<GroupOperationDto> groupOperationDto;
        SchemeInfo schemeInfo;
        /// <summary>
        /// Position in groupOperationDto of the operation that PostDelOperationOneAsync deletes.
        /// </summary>
        int operationIndex;
        List<string> typeList;

        #endregion

        public CPLunGuanDetailPage(int type, string schemeId)
        {
            InitializeComponent();
            Type = type;
            SchemeId = schemeId;
            devList = new List<DeviceGroupDto> { };
            schemeInfo = new SchemeInfo();
            groupOperationDto = new ObservableCollection<GroupOperationDto> { };
            // Indexed by an operation's numeric Operation value, so 0, 1 and 2 map to these three
            // entries.
            typeList = new List<string>() { "执行开闭阀多组设备", "执行重置任务多组设备", "执行关阀多组设备" };

            lblName.Text = "定时排程信息";

            // Not awaited, so the constructor returns while the request runs and the page is
            // filled in once it completes.
            GetSchemeDetails(type, schemeId);
        }
        /// <summary>
        /// Opens the page for one existing operation; its Operation must be 0 to 2 for the typeList
        /// lookup, and its Timing must parse as a TimeSpan such as "08:30:00".
        /// </summary>
        public CPLunGuanDetailPage(GroupOperationDto groupOperation, int index)
        {
            InitializeComponent();
            devList = new List<DeviceGroupDto> { };
            typeList = new List<string>() { "执行开闭阀多组设备", "执行重置任务多组设备", "执行关阀多组设备" };
            groupOperationDto = new ObservableCollection<GroupOperationDto> { };
            if (groupOperation != null)
            {
                groupOperationDto = new ObservableCollection<GroupOperationDto> { };
                groupOperationDto.Add(groupOperation);
                // Operation is used as a list index, so any value outside 0–2 throws here.
                lblStatus.Text = typeList[groupOperation.Operation];
                new_timepicker.Time = TimeSpan.Parse(groupOperation.Timing);
                operationIndex = index;
                // ValveGroupList is iterated without a null check, so it must be non-null.
                foreach (var item in groupOperation.ValveGroupList)
                {
                    // Both the total and free counts are taken from OnlineCount; the organisation
                    // name needs the USER_ORG_NAME key in Application.Current.Properties,
                    // otherwise the indexer throws.
                    DeviceGroupDto dto = new DeviceGroupDto() { 
                    CompanyId = item.CompanyId,
                    CroupId = item.GroupId,
                    GroupName = item.GroupName,
                    ValveAllCount = item.OnlineCount,
                    ValveFreeCount = item.OnlineCount,
                    CompanyName = Application.Current.Properties[ConstHelper.USER_ORG_NAME].ToString()
                    };
                    devList.Add(dto);
                }
            }
            lblName.Text = "批量操作";
            Type = 5;
            // Fills the list view from the single operation; UpdateView is not called here, so the
            // summary labels keep their XAML values.
            AddDevices();
        }
        #region 页面逻辑

        /// <summary>
        /// 查询方案信息方案信息
        /// </summary>
        /// <returns></returns>
        async Task GetSchemeDetails(int type, string id)
        {
            try
            {
                // Posts id and type as query values; any exception from the call or the parsing
                // below lands in the catch, which shows a network error.
                HttpContent content = await WebService.GetAsync(ShuiFei_Url.Read_GetSchemeDetails(), new Dictionary<string, object> { { "id", id }, { "type", type } });

                // Hides the loading indicator as soon as a response body is available, before any
                // of the checks.
                IndecatorStateChange(false, false);
                string result = await content.ReadAsStringAsync();
                // A body that mentions "unauthorized" is treated as a network failure rather than
                // parsed.
                if (result.Contains("unauthorized"))
                {
                    UserDialog.Current.Alert(ConstHelper.ERROR_NETWORK, "提示", "确定");
                    return;
                }
                ResponseContext<SchemeInfo> response = JsonHelper.DeserializeJsonToObject<ResponseContext<SchemeInfo>>(result);
                if (response == null)
                {
                    UserDialog.Current.Alert(ConstHelper.ERROR_NETWORK, "提示", "确定");
                    return;
                }

                // A scheme is applied only when state equals ConstHelper.SUCCESS; otherwise the
                // server's msg is shown and nothing on the page changes.
                if (!response.state.Equals(ConstHelper.SUCCESS))
                {
                    //获取发生错误
                    UserDialog.Current.Alert(response.msg, "提示", "确定");
                    return;
                }
                schemeInfo = response.obj;
                // Clear empties the old collection, and the next line replaces the reference with
                // the server's list, so later appends go into that list.
                groupOperationDto.Clear();
                groupOperationDto = response.obj.GroupOperationList;

                // The scheme-wide Timing string must parse as a TimeSpan or the catch below runs.
                new_timepicker.Time = TimeSpan.Parse(response.obj.Timing);
                devList.Clear();
                // Each operation is turned into one device group entry using its own CompanyId,
                // GroupId, GroupName and OnlineCount.
                foreach (var item in response.obj.GroupOperationList)
                {
                    DeviceGroupDto dto = new DeviceGroupDto()
                    {
                        CompanyId = item.CompanyId,
                        CroupId = item.GroupId,
                        GroupName = item.GroupName,
                        ValveAllCount = item.OnlineCount,
                        ValveFreeCount = item.OnlineCount,
                        CompanyName = Application.Current.Properties[ConstHelper.USER_ORG_NAME].ToString()
                    };
                    devList.Add(dto);
                    
                }
                // Refreshes the labels and rebuilds the list rows from the freshly loaded
                // operations.
                UpdateView();

            }
            catch (Exception ex)
            {
                // Any failure in loading, parsing or building the view ends here with the
                // indicator hidden and a generic network alert.
                IndecatorStateChange(false, false);
                UserDialog.Current.Alert(ConstHelper.ERROR_NETWORK, "提示", "确定");
            }
        }

        #region 可执行操作列表

        /// <summary>
        /// 设备项点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selected row is a copy made by AddDevices, so editing its fields does not change
            // groupOperationDto.
            var item = lvwDevices.SelectedItem; //被点击的这一项

            if (item != null)
            {
                GroupOperationDto operationDto = (GroupOperationDto)item;
                OperationStack.IsVisible = true;
                customView.IsVisible = true;
                lblStatus.Text = operationDto.OperationString;
                // Loads the chosen operation's time and valve groups into the editor panel.
                new_timepicker.Time = TimeSpan.Parse(operationDto.Timing);
                devList.Clear();
                foreach (var dev in operationDto.ValveGroupList)
                {
                    DeviceGroupDto dto = new DeviceGroupDto()
                    {
                        CompanyId = dev.CompanyId,
                        CroupId = dev.GroupId,
                        GroupName = dev.GroupName,
                        ValveAllCount = dev.OnlineCount,
                        ValveFreeCount = dev.OnlineCount,
                        CompanyName = Application.Current.Properties[ConstHelper.USER_ORG_NAME].ToString()
                    };
                    devList.Add(dto);
                }
            }
            // Runs even when nothing is selected; IndexOf(null) then gives -1. The cast holds
            // because AddDevices always assigns a List<GroupOperationDto>.
            operationIndex = ((List<GroupOperationDto>)lvwDevices.ItemsSource).IndexOf((GroupOperationDto)item);
        }

        #endregion

        #endregion

        #region 页面UI

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 删除定时任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void RemoveTiming_Tapped(object sender, EventArgs e)
        {
            // Only a confirmed dialog leads to deleting the operation at operationIndex.
            bool confirm = await DisplayAlert("删除方案", "是否确定删除本方案？", "确定", "取消");
            if (confirm)
            {
                await PostDelOperationOneAsync();
            }
        }
        /// <summary>
        /// 状态点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Status_Tapped(object sender, EventArgs e)
        {
            customView.IsVisible = true;
            OperationStack.IsVisible = true;
        }

        /// <summary>
        /// 添加操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void AddOperation_Click(object sender, EventArgs e)
        {
            // Passes this page and true to AddDeviceTimingPage.
            await Navigation.PushAsync(new AddDeviceTimingPage(this,true));
        }


        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            // Turns both time labels opaque black once tapped.
            lbl_starTime.TextColor = new Color(0, 0, 0, 1);
            lbl_startDate.TextColor = new Color(0, 0, 0, 1);
        }

        private void MaxVCount_Tapped(object sender, EventArgs e)
        {
            // Shows the overlay without the operation panel, unless the overlay is already
            // visible.
            if (customView.IsVisible == false)
            {
                customView.IsVisible = true;
                OperationStack.IsVisible = false;
            }
            lblMaxVCount.TextColor = new Color(0, 0, 0, 1);
        }
        private void CycleTimes_Tapped(object sender, EventArgs e)
        {
            if (customView.IsVisible == false)
            {
                customView.IsVisible = true;
                OperationStack.IsVisible = false;
            }

            lblCycleTimes.TextColor = new Color(0, 0, 0, 1);
        }

        private void ResetTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            customView.IsVisible = true;
            OperationStack.IsVisible = false;
        }

        /// <summary>
        /// 确定按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // Only groups whose ValveSelectedCount is positive enter the new operation, and
            // OnlineCount carries the selected count, not the group's full count.
            var newList = new List<ValveGroupDto> { };
            foreach (var item in devList)
            {
                if (item.ValveSelectedCount > 0)
                {
                    newList.Add(new ValveGroupDto()
                    {
                        GroupId = item.CroupId,
                        GroupName = item.GroupName,
                        OnlineCount = item.ValveSelectedCount
                    });
                }
            }
            // With no positive selection an alert is shown and nothing is added.
            if (newList.Count < 1)
            {
                UserDialog.Current.Alert("请选择要添加的设备组", "提示", "确定");
                return;
            }
            // The new operation has no UID and keeps the default Operation value; its label text
            // and the picker time, for example "07:45:00", become OperationString and Timing.
            GroupOperationDto groupOperation = new GroupOperationDto()
            {
                OperationString = lblStatus.Text,
                Timing = new_timepicker.Time.ToString(),
                ValveGroupList = newList,
            };
            // Appended only locally; the server sees it only when PostSchemeDetailsAsync posts the
            // whole list.
            groupOperationDto.Add(groupOperation);
            UpdateView();

            OperationStack.IsVisible = false;
            customView.IsVisible = false;
        }
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            OperationStack.IsVisible = false;
            customView.IsVisible = false;
        }

        #endregion
        #region 界面通用

        /// <summary>
        /// 更新界面数据
        /// </summary>
        void UpdateView()
        {
            // Shows the picker time in TimeSpan format, for example "06:00:00".
            lbl_starTime.Text = new_timepicker.Time.ToString();
            lbl_timecount.Text = groupOperationDto.Count.ToString()+"次";
            // Orders operations by how many valve groups each one targets, largest first.
            var maxV = from t in  groupOperationDto orderby t.ValveGroupList.Count descending select t;
            // Shows the largest group count, or "0" when there are no operations; for operations
            // with 2 and 3 groups it reads "3".
            lblMaxVCount.Text = !maxV.Any()?"0":""+ maxV.First().ValveGroupList.Count;
            AddDevices();
            //添加序號
            if (lvwDevices.ItemsSource != null)
            {
                // Renumbers rows from 1 in display order, matching the Id values AddDevices
                // already assigned.
                int i = 1;
                foreach (GroupOperationDto item in lvwDevices.ItemsSource)
                {
                    item.Id = i;
                    i++;
                }
            }
            // Closes the overlay and the operation panel after every refresh.
            ResultCancelView();
        }
        void ResultCancelView()
        {
            OperationStack.IsVisible = false;
            customView.IsVisible = false;
        }
        /// <summary>
        /// 配置界面数据，传入参数为安装地列表数据
        /// </summary>
        void AddDevices()
        {
            // Builds new row objects instead of binding the originals, giving each a 1-based Id
            // and its countdown text at the time of this call.
            var lvwDataSource = groupOperationDto.Select((item, index) => new GroupOperationDto()
            {
                UID = item.UID,
                Operation = item.Operation,
                Timing = item.Timing,
                OperationString = item.OperationString,
                ValveGroupList = item.ValveGroupList,
                Id = index + 1,
                CountDownTime= GetCountdownLabel(item)
            }).ToList<GroupOperationDto>();

            // Assigning a new list replaces all rows, so the list view reflects groupOperationDto
            // only after this runs again.
            lvwDevices.ItemsSource = lvwDataSource;

        }
        string GetCountdownLabel(GroupOperationDto guanDang)
        {
            // An operation with null or empty Timing gets an empty label.
            int zero = 0;
            if (!string.IsNullOrEmpty(guanDang.Timing))
            {
                // Compares clock times of day only, ignoring dates, and truncates both to whole
                // seconds.
                TimeSpan currentTime = DateTime.Now.TimeOfDay;
                TimeSpan guanDangTime = TimeSpan.Parse(guanDang.Timing);

                //这两个相应的时分秒来探查现在的时间与得到的区别。
                TimeSpan ts1 = new TimeSpan(currentTime.Hours, currentTime.Minutes, currentTime.Seconds);
                TimeSpan ts2 = new TimeSpan(guanDangTime.Hours, guanDangTime.Minutes, guanDangTime.Seconds);

                //相应的时分秒扣除现在的时分秒。也就是相应的时差。
                TimeSpan ts = ts2.Subtract(ts1);

                // The largest non-zero unit is reported: 1:45:00 yields "1小时后操作" because Hours is
                // 1, and -0:20:00 yields "逾期20分钟未操作" because Hours is 0 and Minutes is -20.
                if (ts.Days == zero)
                {
                    if (ts.Hours == zero)
                    {
                        return ts.Minutes < zero ? $"逾期{-ts.Minutes}分钟未操作" : $"{ts.Minutes}分钟后操作";
                    }
                    else
                    {
                        return ts.Hours < zero ? $"逾期{-ts.Hours}小时未操作" : $"{ts.Hours}小时后操作";
                    }
                }
                else
                {
                    return ts.Days < zero ? $"逾期{-ts.Days}天未操作" : $"{ts.Days}天后操作";
                }
            }
            return "";
        }

        /// <summary>
        /// 方案详情修改
        /// </summary>
        /// <returns></returns>
        async Task PostSchemeDetailsAsync()
        {
            try
            {
                // Writes the picker time, the current operation list and Operation 0 into
                // schemeInfo, then serializes that object as the request body.
                schemeInfo.Timing = new_timepicker.Time.ToString();
                schemeInfo.GroupOperationList = groupOperationDto;
                schemeInfo.Operation = 0;
                string row_json = JsonHelper.SerializeObject(schemeInfo);
                HttpContent content = HttpContentTools.CreateStringContent(row_json);
                HttpResponseMessage response = await WebService.PostAsync(ShuiFei_Url.Write_PostScheme(), content);
                // Hides the indicator once the post completes, whatever the result.
                IndecatorStateChange(false, false);
                if (response != null)
                {
                    // A body is parsed only on HTTP 200; any other status or a null response gives
                    // a network toast.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK) // success
                    {
                        var apires = await response.Content.ReadAsStringAsync();
                        var res = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(apires);
                        // On success the page closes; otherwise the server's msg is shown and the
                        // page stays open.
                        if (res.GetValue("state").ToString().Equals("success"))
                        {
                            UserDialog.Current.Toast("方案设置成功", null, 2000);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            UserDialog.Current.Toast(res.GetValue("msg").ToString(), null, 2000);
                        }
                    }
                    else
                    {
                        UserDialog.Current.Toast(ConstHelper.ERROR_NETWORK, null, 2000);
                    }
                }
                else
                {
                    UserDialog.Current.Toast(ConstHelper.ERROR_NETWORK, null, 2000);
                }
            }
            catch
            {
                // Any exception, including from parsing the reply, only hides the indicator, with
                // no message.
                IndecatorStateChange(false, false);
            }
        }

        async Task PostDelOperationOneAsync()
        {
            try
            {
                // Sends the UID of the operation at operationIndex together with SchemeId; an
                // index outside the collection throws here and goes to the catch.
                Dictionary<string, object> param = new Dictionary<string, object> { { "uid", groupOperationDto[operationIndex].UID }, { "id", SchemeId } };
                string row_json = JsonHelper.SerializeObject(param);
                HttpContent content = HttpContentTools.CreateStringContent(row_json);
                HttpResponseMessage response = await WebService.PostAsync(ShuiFei_Url.Write_PostDelOperationOne(), content);
                IndecatorStateChange(false, false);
                if (response != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK) // success
                    {
                        var apires = await response.Content.ReadAsStringAsync();
                        var res = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(apires);
                        if (res.GetValue("state").ToString().Equals("success"))
                        {
                            UserDialog.Current.Toast("删除成功", null, 2000);
                            // Removes the same index locally only after the server reports
                            // success, so both sides stay in step.
                            groupOperationDto.RemoveAt(operationIndex);
                            // Not awaited; it posts the shortened list as the new scheme and
                            // closes the page on success, with its own catch handling errors.
                            PostSchemeDetailsAsync();
                        }
                        else
                        {
                            // On a rejected delete the editor panels are closed and the server
                            // message is shown.
                            OperationStack.IsVisible = false;
                            customView.IsVisible = false;
                            UserDialog.Current.Toast(res.GetValue("msg").ToString(), null, 2000);
                        }
                    }
                    else
                    {
                        UserDialog.Current.Toast(ConstHelper.ERROR_NETWORK, null, 2000);
                    }
                }
                else
                {
                    UserDialog.Current.Toast(ConstHelper.ERROR_NETWORK, null, 2000);
                }
            }
            catch
            {
                // Any exception, such as a bad index or a malformed reply, only hides the
                // indicator.
                IndecatorStateChange(false, false);
            }
        }
        #endregion
    }
}
