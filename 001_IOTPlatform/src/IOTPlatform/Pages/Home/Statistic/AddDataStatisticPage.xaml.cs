/*
 * Edits or creates one statistic item for a key chosen by okeyId. The constructor loads an item
 * handed over under "STATISTIC_ITT" in Application.Current.Properties, and OnAppearing applies a
 * category chosen elsewhere under "CLASSIFY_KEY"; both then load that key's devices and data
 * points from ApiServer. Tapping a device replaces point_lst with its points, tapping a point
 * fetches its data type into ittTypes through a MessagingCenter exchange, and picking a condition
 * fills conditions. BtnSave_Clicked copies all of this into statistic_item, posts it with
 * AddStatistic, publishes it, and closes the modal page when the same item comes back on the
 * subscriber channel.
 */
using IOTPlatform.Models.Home;
using IOTPlatform.Pages.Home.Statistic.Category;
using IOTPlatform.ViewModels;
using LanvaTia.Business.Common.Models.Response;
using LanvaTia.Business.Common.Utility;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage
    {
        // ===========================数据
        // 1.切换项目
        // 2.添加数据点
        // 3.添加条件

        List<int> ittTypes = new List<int>();//统计类型
        /// <summary>
        /// After a condition is chosen this holds exactly two expressions: index 0 is the lower
        /// bound and index 1 the upper bound, with "#" meaning no bound. It stays empty until
        /// ConditionListview_ItemSelected runs.
        /// </summary>
        List<string> conditions = new List<string>();//设备上下限条件

        /// <summary>
        /// Every request on this page goes through this one instance, and each call returns its
        /// result directly rather than being awaited.
        /// </summary>
        ApiServer apiServer = new ApiServer();
        List<StatisticDevice> device_lst = new List<StatisticDevice>();
        /// <summary>
        /// Points shown for selection and handed to PointSelectDialog; BtnSave_Clicked reads
        /// point_lst[0], so saving needs at least one loaded point.
        /// </summary>
        List<StatisticData> point_lst = new List<StatisticData>();
        /// <summary>
        /// Starts as an empty item for a new statistic and is replaced in the constructor when an
        /// existing item was handed over.
        /// </summary>
        StatisticItt statistic_item = new StatisticItt();

        public AddDataStatisticPage()
        {
            InitializeComponent();
            // The key is checked first because the Properties indexer throws for a missing key;
            // the entry is removed once read so the next opening of the page starts from a new
            // item.
            if (Application.Current.Properties.ContainsKey("STATISTIC_ITT") == true && (StatisticItt)Application.Current.Properties["STATISTIC_ITT"] != null)
            {
                statistic_item = (StatisticItt)Application.Current.Properties["STATISTIC_ITT"];
                lbl_entryName.Text = statistic_item.name;
                statis_type.Text = GetEventCategory(statistic_item.ittType);
                swNetwork.IsToggled = statistic_item.enabled;
                Application.Current.Properties.Remove("STATISTIC_ITT");
                // statistic_item is assigned just above, which matters because getPoint_List
                // queries statistic_item.okeyId rather than this argument.
                getDeviceList(statistic_item.okeyId);
            }
            else
            {
                // Default title when no item was handed over.
                lbl_entryName.Text = "统计数据点";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including the return from the category page; the key is
            // removed after use so the same choice is not applied twice.
            if (Application.Current.Properties.ContainsKey("CLASSIFY_KEY"))
            {
                KeyCategoriesModel classifyCategories = (KeyCategoriesModel)Application.Current.Properties["CLASSIFY_KEY"];
                // Set before getDeviceList because getPoint_List reads the key from
                // statistic_item, not from the argument.
                statistic_item.okeyId = classifyCategories.okeyId;
                lbl_entryName.Text = classifyCategories.okeyName;
                getDeviceList(classifyCategories.okeyId);
                Application.Current.Properties.Remove("CLASSIFY_KEY");
            }
        }
        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <param name="okeyId"></param>
        private void getDeviceList(string okeyId)
        {
            device_lst.Clear();
            // The device list view is bound directly to the list returned for okeyId.
            dev_listview.ItemsSource = apiServer.GetDeviceLst(okeyId);
            if (device_lst != null)
            {
                getPoint_List();//默认选择设备的第一个点数据
            }
        }
        /// <summary>
        /// 默认选择设备的第一个点数据
        /// </summary>
        private void getPoint_List()
        {
            try
            {
                // Each attribute is named PositionName.DataPointName; for example position "A" and
                // point "T" give "A.T".
                List<HttpDeviceAttrInfo> httpDeviceAttrInfo = apiServer.GetDevicePointList(statistic_item.okeyId);
                foreach (HttpDeviceAttrInfo info in httpDeviceAttrInfo)
                {
                    MoreDeviceData moreDeviceData = new MoreDeviceData();
                    moreDeviceData.dataPointHandle = info.DataPointHandle;
                    moreDeviceData.pointName = info.PositionName + "." + info.DataPointName;
                    // A point is appended only when isOnePoint finds no equal entry, as judged by
                    // StatisticData.Equals, which keeps repeated loads from adding it twice.
                    if (isOnePoint(point_lst, moreDeviceData))
                        point_lst.Add(info.ToStatistic());
                }
                more_point_listview.ItemsSource = point_lst;
            }
            catch (Exception)
            {
                // Any failure in the request or loop ends here; points already appended stay in
                // point_lst, but the list view is not rebound.
                LDMessageHost.Show("发生异常，请刷新重试");
            }
        }
        /// <summary>
        /// 筛选不一样的数据点
        /// </summary>
        /// <param name="point_lst"></param>
        /// <param name="deviceData"></param>
        private bool isOnePoint(List<StatisticData> point_lst, MoreDeviceData deviceData)
        {
            // Builds a temporary StatisticData from the handle and name so it can be compared with
            // StatisticData.Equals; returns true when nothing matches, including for an empty
            // list.
            StatisticData statisticData = new StatisticData();
            statisticData.dataPointHandle = deviceData.dataPointHandle;
            statisticData.pointName = deviceData.pointName;
            foreach (StatisticData data in point_lst)
            {
                if (data.Equals(statisticData))
                    return false;
            }
            return true;
        }

        private string GetEventCategory(int ittType)
        {
            String ittType_str = "未知";
            // Only 1, 2, 3 and 6 have labels; any other value, such as 4 or 5, yields the unknown
            // label.
            switch (ittType)
            {
                case 1:
                    ittType_str = "总用电量";
                    break;
                case 2:
                    ittType_str = "运行天数";
                    break;
                case 3:
                    ittType_str = "总运行时长";
                    break;
                case 6:
                    ittType_str = "总开机时长";
                    break;
            }
            return ittType_str;
        }
        /// <summary>
        /// 返回按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            // DisplayAlert returns true for its accept button, which here is the one that skips
            // saving, so a false result means the user chose to save.
            var result = await DisplayAlert("是否保存？", "点击保存按钮才会保存统计信息", "取消保存", "保存");
            if (!result)
                BtnSave_Clicked(null, null);
            // Clears any item still stored under this key so the next opening of the page does not
            // pick it up.
            Application.Current.Properties.Remove("STATISTIC_ITT");
            await Navigation.PopModalAsync(false);
        }
        /// <summary>
        /// 保存统计数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            if (DataChecked())
            {
                statistic_item.name = lbl_entryName.Text;
                statistic_item.okeyId = statistic_item.okeyId;
                statistic_item.enabled = swNetwork.IsToggled;
                statistic_item.groupID = 0;
                // ittType is taken only when the picker's index falls inside ittTypes; otherwise
                // the item keeps the ittType it already had.
                if (statis_type.SelectedIndex >= 0 && statis_type.SelectedIndex < ittTypes.Count)
                    statistic_item.ittType = ittTypes[statis_type.SelectedIndex];
                // A picked condition always adds two entries, so both expressions are written
                // together; with no pick the item keeps its existing expressions.
                if (conditions.Count > 1)
                {
                    statistic_item.preDefExpression = conditions[0];
                    statistic_item.postDefExpression = conditions[1];
                }
                statistic_item.dataPointHandle = point_lst[0].dataPointHandle;
                btnSave.Text = "保存请求中";
                // The returned statHandle is copied onto the item so the published item carries
                // the server's identifier.
                HttpStatisticItem httpStatisticItem = apiServer.AddStatistic(statistic_item);
                statistic_item.statHandle = httpStatisticItem.statHandle;
                btnSave.Text = "保存成功";
                // Subscribes before the send below so a reply is not missed; the page closes only
                // when the item received equals the one just saved.
                MessagingCenter.Subscribe<UpdateStatistic>(this, "AddStatistic_subscriber", async (sender2) =>
                {
                    UpdateStatistic updateStatistic = sender2 as UpdateStatistic;
                    StatisticItt statisticItt = updateStatistic.Data as StatisticItt;
                    if (statisticItt.Equals(statistic_item))
                    {
                        await Navigation.PopModalAsync(false);
                    }
                });
                MessagingCenter.Send(new UpdateStatistic(statistic_item), "AddStatistic_publisher");
                btnSave.Text = "保存";
            }
            else
                LDMessageHost.Show("请检查输入数据信息是否正确");
        }
        /// <summary>
        /// 检查输入合法性（else）
        /// </summary>
        /// <returns></returns>
        private bool DataChecked()
        {
            // Valid when the name is not empty and one_entry_ld2 no longer shows its prompt asking
            // for at least one data point.
            bool ischecked = !lbl_entryName.Text.Equals("") && one_entry_ld2.Text != "请至少选择一个数据点";
            return ischecked;
        }
        /// <summary>
        /// 给entry 添加选取数据点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void AddPoint_Click(object sender, FocusEventArgs e)
        {
            // The dialog receives this page's point_lst reference rather than a copy.
            await Navigation.PushModalAsync(new PointSelectDialog(point_lst), false);
        }
        /// <summary>
        /// 设置 条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void Device_Focused(object sender, FocusEventArgs eventArgs)
        {
            conditionStack.IsVisible = true;
            pointStack.IsVisible = false;
            // Read as proportional values, these bounds centre the group view and size it to 80%
            // of the width and 70% of the height.
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));
        }
        /// <summary>
        /// 设置条件内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            try
            {
                // Cleared first so exactly two entries follow any choice. Anything other than the
                // two matched texts counts as an upper bound; for example the lower-bound choice
                // gives ">=20" and "#", shown below as ">=20|#".
                conditions.Clear();
                if (eventArgs.SelectedItem.Equals("无"))
                {
                    conditions.Add("#");
                    conditions.Add("#");
                }
                else if (eventArgs.SelectedItem.Equals("有下界"))
                {
                    conditions.Add(">=20");
                    conditions.Add("#");
                }
                else
                {
                    conditions.Add("#");
                    conditions.Add("<20");
                }
                conditionStack.IsVisible = false;
                statis_type.Text = conditions[0] + "|" + conditions[1];
            }
            catch (Exception)
            {
                // A null selection, as when the selection is cleared, makes the Equals call throw
                // and lands here.
                LDMessageHost.Show("发生异常，请重试");
            }
        }
        /// <summary>
        /// 点击背景事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Hides both overlays without changing any selection.
            conditionStack.IsVisible = false;
            pointStack.IsVisible = false;
        }
        /// <summary>
        /// 显示设备选项中的数据点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs eventArgs)
        {
            try
            {
                // A selected item that is not an EventGeneralData makes the cast throw and shows
                // the error message.
                var item_source = (EventGeneralData)eventArgs.SelectedItem;
                pointStack.IsVisible = false;
                statistic_item.okeyId = item_source.okeyId;
                // Unlike getPoint_List, this replaces the list instead of merging into it, so
                // points of the previously chosen device are dropped.
                point_lst.Clear();
                List<HttpDeviceAttrInfo> from_httpDeviceAttrInfo = apiServer.GetDevicePointList(statistic_item.okeyId);
                foreach (var info in from_httpDeviceAttrInfo)
                {
                    StatisticData statisticData = new StatisticData();
                    statisticData.dataPointHandle = info.DataPointHandle;
                    statisticData.pointName = info.PositionName + "." + info.DataPointName;
                    point_lst.Add(statisticData);
                }
                more_point_listview.ItemsSource = point_lst;
                pointStack.IsVisible = false;
                // The types belonged to the previous device's point; until a point is tapped
                // again, the index check in BtnSave_Clicked fails and ittType is left unchanged.
                ittTypes.Clear();
            }
            catch (Exception)
            {
                LDMessageHost.Show("发生异常，请重试");
            }
        }
        /// <summary>
        /// 选中数据点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void more_point_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            pointStack.IsVisible = true;
            try
            {
                // The handler captures e, the tapped item, and stores the handle of the received
                // point, then fetches its data type. GetType appends the type to ittTypes, then
                // Clear and Add leave a single entry; for example DataType 6 shows "Float" and
                // ittTypes becomes [6].
                MessagingCenter.Subscribe<DeviceAttrPoint>(this, "DeviceDataPointMessage_subscriber", async (sender2) =>
                {
                    DeviceAttrPoint deviceAttrPoint = sender2 as DeviceAttrPoint;
                    StatisticData device_point_source = e.Item as StatisticData;
                    if (!device_point_source.Equals(null))
                    {
                        statistic_item.dataPointHandle = deviceAttrPoint.DataPointHandle;
                        try
                        {
                            HttpAttrPoint httpAttrPoint = apiServer.GetDataPointType(deviceAttrPoint.DataPointHandle);
                            String point_type = GetType(httpAttrPoint.DataType);
                            statis_type.Text = point_type;
                            ittTypes.Clear();
                            ittTypes.Add(httpAttrPoint.DataType);
                        }
                        catch (Exception)
                        {
                            LDMessageHost.Show("发生网络异常，请重试");
                        }
                    }
                });
                // Sent after subscribing so a reply delivered during this call still reaches the
                // handler above.
                MessagingCenter.Send(new DeviceAttrPoint(17, null), "DeviceDataPointMessage_publisher");
            }
            catch (Exception)
            {
                LDMessageHost.Show("发生异常，请重试");
            }
            // pointStack is shown only while the exchange above runs and is hidden again here.
            pointStack.IsVisible = false;
        }
        /// <summary>
        /// 获取数据点类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private String GetType(int type)
        {
            String point_type = "未知";
            // Values 1 to 9 map to type names and others give the unknown label. The value is also
            // appended to ittTypes, so a caller that wants one entry must clear the list
            // afterwards, as the point handler does.
            switch (type)
            {
                case 1:
                    point_type = "Bool";
                    break;
                case 2:
                    point_type = "Byte";
                    break;
                case 3:
                    point_type = "Short";
                    break;
                case 4:
                    point_type = "Int";
                    break;
                case 5:
                    point_type = "Long";
                    break;
                case 6:
                    point_type = "Float";
                    break;
                case 7:
                    point_type = "Double";
                    break;
                case 8:
                    point_type = "Bytes";
                    break;
                case 9:
                    point_type = "String";
                    break;
            }
            ittTypes.Add(type);
            return point_type;
        }
    }
}
