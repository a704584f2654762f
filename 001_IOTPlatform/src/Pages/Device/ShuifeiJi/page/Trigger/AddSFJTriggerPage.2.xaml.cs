/*
 * Hosts the page that creates or edits a SFJTimedTask trigger: Init copies an existing task into
 * labels, entries, the v_sfj_data field and more_point_listview, and the event handlers then let
 * the user change the condition, device, alarm level and timed task points. more_point_listview
 * does two jobs: it shows Category items as the condition menu, and it holds the chosen Point
 * items that BtnSave_Clicked later reads back with OfType<Point>. A scheduled choice opens
 * SFJTimeRuntimePage, and its callback rebuilds the points and the blue chips in WiterinGrid.
 * Saving rebuilds v_sfj_data, checks for a time clash, stores the task locally and on the server,
 * announces the change and closes the page, so Init must run before save.
 */
using IOTPlatform.Popup;
using IOTPlatform.Util;
using IOTPlatform.Views;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    /// <summary> 添加水肥机触发器 </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSFJTriggerPage : ContentPage
    {
        #region 变量 属性 常量

        #region 通用

        /// <summary>用于编辑</summary>
        private SFJTimedTask v_sfj_data;

        #endregion 通用

        #region 列表

        /// <summary>设备列表数据源</summary>
        public List<DeviceNode> devList;

        /// <summary>当前选中的设备</summary>
        public DeviceNode currDev;

        #endregion 列表

        #region 触发条件

        /// <summary>当前选中的触发条件</summary>
        public Category currCondition;

        #endregion 触发条件

        #region 弹出窗口

        /// <summary>设备列表</summary>
        private bool isDevices = false;

        /// <summary>条件列表</summary>
        private bool isConditon = false;

        #endregion 弹出窗口

        #endregion 变量 属性 常量

        #region 构造方法

        public AddSFJTriggerPage()
        {
            InitializeComponent();

            // 加载设备列表数据
            LoadAllSFJ();

            // 绑定触发条件列表项单击事件
            this.more_point_listview.ItemSelected += ElementSelectListview_ItemSelected;
        }

        #endregion 构造方法

        #region 主要方法

        /// <summary>初始化(编辑)</summary>
        /// <param name="element"></param>
        public void Init(SFJTimedTask element)
        {
            // The same instance is kept and later changed by BtnSave_Clicked, so the local list
            // entry with this Id gets the edits.
            v_sfj_data = element;
            lbl_entryName.Text = element.jobName;//任务名称
            // Each sun-based trigger type shows a fixed "(自动计算)" label; any other type shows
            // triggerTime in the "f" full date and short time format, which later makes
            // CondtionTapGestureRecognizer_Tapped offer only the scheduled option.
            lbl_condition.Text = element.triggerType == SFJTimedTask.TriggerCondition.earlyMorning ? "清晨(自动计算)" :
                                element.triggerType == SFJTimedTask.TriggerCondition.sunrise ? "日出(自动计算)" :
                                 element.triggerType == SFJTimedTask.TriggerCondition.sunset ? $"日落(自动计算)" :
                                 element.triggerType == SFJTimedTask.TriggerCondition.nightfall ? "傍晚(自动计算)" :
                                 $"{element.triggerTime:f}"; //触发条件 
            // Rebuilds the Category the condition menu would have produced, using Values 1 to 4
            // for the sun-based types and -1 with a new Guid and the trigger time as "HH:mm:ss"
            // for anything else, so saving without touching the menu keeps the same condition.
            currCondition = element.triggerType == SFJTimedTask.TriggerCondition.earlyMorning ? new Category { Description="清晨",Value=1,Type=0 } :
                                 element.triggerType == SFJTimedTask.TriggerCondition.sunrise ? new Category { Description = "日出", Value = 2,Type=0 } :
                                 element.triggerType == SFJTimedTask.TriggerCondition.sunset ? new Category { Description = "日落", Value = 3, Type = 0 } :
                                 element.triggerType == SFJTimedTask.TriggerCondition.nightfall ? new Category { Description = "傍晚", Value = 4, Type = 0 } :
                                 new Category { Category_Id = Guid.NewGuid().ToString(), Description = $"预约定时", Value = -1, Type = 0, DateTime = element.triggerTime.ToString("HH:mm:ss") }; // 默认选中一个触发条件
            device_entry_ld1.Text = element.triggerDevice.deviceName;//触发设备
            currDev = element.triggerDevice;//当前选中的设备
            stack_condition.IsVisible = false;
            entry_a.Text = element.triggerFrom.ToString();//大于
            entry_b.Text = element.triggerTo.ToString();//小于
            alarm_entry_level.Text = element.triggerLevel.ToString();//警告等级

            // Each SFJTaskExecute becomes a Point for the list and a chip in WiterinGrid; the grid
            // is not cleared first.
            List<Label> labels = new List<Label>();
            List<Point> oldSource = new List<Point>();
            stack_btn.IsVisible = true;
            var grid = WiterinGrid;
            foreach (var item in element.taskExecutes)
            {
                // The Point reuses Equipment_Id for the execute Id and DateTime for the start
                // time, which is the shape BtnSave_Clicked turns back into SFJTaskExecute items.
                oldSource.Add(new Point
                {
                    Equipment_Id = item.Id,
                    Description = item.watering_child_section_name,
                    DateTime = item.watering_child_section_startTime.ToString("HH:mm:ss")
                });
                labels.Add(new Label
                {
                    Text = item.watering_child_section_name,
                    TextColor = Color.White,
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TranslationX = 5,
                    TranslationY = 1
                });
                labels.Last().SetValue(Grid.RowProperty, 0);
                labels.Last().SetValue(Grid.ColumnProperty, 0);

                // The chip width is 16 units per character, so a three-character name gives 48;
                // every box and label goes into row 0, column 0, so the chips share the same cell.
                var boxView = new BoxView
                {
                    CornerRadius = 5,
                    HeightRequest = 26,
                    WidthRequest = labels.Last().Text.Length * 16,
                    BackgroundColor = Color.DodgerBlue
                };
                boxView.SetValue(Grid.RowProperty, 0);
                boxView.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(boxView);
                grid.Children.Add(labels.Last());
            }
            // Loading the points here lets a save with no changes rebuild the same taskExecutes.
            more_point_listview.ItemsSource = oldSource;
        }

        #endregion 主要方法

        #region 控件事件

        #region 弹出框

        /// <summary>设备列表点击事件</summary>
        private void Device_Focused(object sender, FocusEventArgs e)
        {
            isDevices = true;
        }

        /// <summary>警报等级点击事件</summary>
        private void Level_Focused(object sender, FocusEventArgs e)
        {
            isConditon = true;
            // Index 0 is "一级警报" and index 1 is "二级警报"; ConditionListview_ItemSelected turns the
            // picked index into the number shown.
            condition_listview.ItemsSource = new List<string> { "一级警报", "二级警报" };
            more_point_listview.IsVisible = false;
            conditionStack.IsVisible = true;
        }

        /// <summary>弹出框背景点击事件</summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the background clears both popup flags and hides both popups, so a later
            // device pick no longer closes anything.
            isDevices = false;
            isConditon = false;
            more_point_listview.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        #endregion 弹出框

        #region 触发条件

        /// <summary>触发条件点击事件</summary>
        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // While the label shows a sun-based condition, all five choices are offered; after
            // Init with a timed task, or after a scheduled pick has blanked the label, only "预约定时"
            // is listed.
            if (lbl_condition.Text.Contains("清晨") || lbl_condition.Text.Contains("日出") || lbl_condition.Text.Contains("日落") || lbl_condition.Text.Contains("傍晚"))
            {
                // Putting Category items here replaces any chosen Point items, so saving while
                // this menu is loaded finds no Points and shows the "请选择执行的水肥机任务" alert.
                more_point_listview.ItemsSource = new List<Category>
                {
                    new Category { Description="清晨", Value=1, Type=0 },
                    new Category { Description="日出", Value=2, Type=0 },
                    new Category { Description="日落", Value=3, Type=0 },
                    new Category { Description="傍晚", Value=4, Type=0 },
                    new Category { Description="预约定时", Value=-1, Type=0}
                };
                more_point_listview.IsVisible = true;
                conditionStack.IsVisible = false;
            }
            else
            {
                more_point_listview.ItemsSource = new List<Category>
                 {
                    new Category { Description="预约定时", Value=-1,Type=0 }
                 };
                more_point_listview.IsVisible = true;
                conditionStack.IsVisible = false;
            }
        }

        /// <summary>触发条件结果点击事件</summary>
        public void ElementSelectListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A cleared selection raises this event with a null item, which is ignored.
            if (e.SelectedItem == null)
                return;
            stack_btn.IsVisible = false;
            Category category = (Category)e.SelectedItem;
            // Each sun-based choice only updates the label and clears the list, so BtnSave_Clicked
            // later finds a null ItemsSource and keeps the matching trigger type with no executes.
            if (category.Description == "清晨")
            {
                lbl_condition.Text = "清晨(自动计算)";
                more_point_listview.ItemsSource = null;
                more_point_listview.IsVisible = false;
                stack_condition.IsVisible = false;
            }
            else if (category.Description == "日出")
            {
                lbl_condition.Text = "日出(自动计算)";
                more_point_listview.ItemsSource = null;
                more_point_listview.IsVisible = false;
                stack_condition.IsVisible = false;
            }
            else if (category.Description == "日落")
            {
                lbl_condition.Text = "日落(自动计算)";
                more_point_listview.ItemsSource = null;
                more_point_listview.IsVisible = false;
                stack_condition.IsVisible = false;
            }
            else if (category.Description == "傍晚")
            {
                lbl_condition.Text = "傍晚(自动计算)";
                more_point_listview.ItemsSource = null;
                more_point_listview.IsVisible = false;
                stack_condition.IsVisible = false;
            }
            else//预约定时
            {
                // A scheduled choice opens SFJTimeRuntimePage with an empty TimerData list, and
                // the rest of the work runs in its Callback once that page returns a list.
                var homeRuntimePage = new SFJTimeRuntimePage(new List<TimerData>());
                homeRuntimePage.Callback += (list) =>
                {
                    // Each returned item becomes a Point, carrying Category_Id as Equipment_Id and
                    // the "HH:mm:ss" text as DateTime.
                    List<Point> points = new List<Point>();
                    //触发条件列表选中
                    foreach (var item in list)
                    {
                        points.Add(new Point
                        {
                            Equipment_Id = item.Category_Id,
                            Description = item.Description,
                            DateTime = item.DateTime
                        });
                    }

                    more_point_listview.ItemsSource = points;
                    stack_btn.IsVisible = true;

                    var grid = WiterinGrid;

                    // The grid is cleared here, unlike in Init, so the chips match only the
                    // returned list.
                    grid.Children.Clear();
                    // 生成灌溉栏
                    List<Label> labels = new List<Label>();
                    foreach (var item in points)
                    {
                        labels.Add(new Label
                        {
                            Text = item.Description,
                            TextColor = Color.White,
                            FontSize = 12,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TranslationX = 5,
                            TranslationY = 1
                        });
                        labels.Last().SetValue(Grid.RowProperty, 0);
                        labels.Last().SetValue(Grid.ColumnProperty, 0);

                        var boxView = new BoxView
                        {
                            CornerRadius = 5,
                            HeightRequest = 26,
                            WidthRequest = labels.Last().Text.Length * 16,
                            BackgroundColor = Color.DodgerBlue
                        };
                        boxView.SetValue(Grid.RowProperty, 0);
                        boxView.SetValue(Grid.ColumnProperty, 0);
                        grid.Children.Add(boxView);
                        grid.Children.Add(labels.Last());
                    }


                    // The controls are looked up by name from the page content; an empty list
                    // brings back the "触发条件" placeholder and shows stack_condition, while a
                    // non-empty list blanks the label.
                    Layout<View> ct = this.Content as Layout<View>;
                    (ct.FindByName("stack_btn") as StackLayout).IsVisible = list.Count > 0;
                    (ct.FindByName("stack_condition") as StackLayout).IsVisible = list.Count <= 0;
                    (ct.FindByName("lbl_condition") as Label).Text = list.Count <= 0 ? "触发条件" : string.Empty;

                    more_point_listview.IsVisible = false;
                    stack_btn.IsVisible = true;
                    conditionStack.IsVisible = false;
                };

                // The push is not awaited, so the method goes on at once and sets currCondition to
                // the scheduled Category before the callback runs.
                Navigation.PushAsync(homeRuntimePage);
            }

            // Stored for every choice, so a scheduled pick leaves Value -1 and a possibly empty
            // DateTime for the save logic.
            currCondition = category;
            stack_btn.IsVisible = true;
        }

        #endregion 触发条件

        #region 设备列表

        /// <summary>设备列表单击事件</summary>
        public void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            // 获得选中的设备名称
            DeviceNode deviceModel = (DeviceNode)e.SelectedItem;
            device_entry_ld1.Text = deviceModel.deviceName;
            currDev = deviceModel;

            //隐藏col侧边栏
            if (isDevices) { more_point_listview.IsVisible = false; ; conditionStack.IsVisible = false; isDevices = false; }
        }

        #endregion 设备列表

        #region 警报等级

        /// <summary>警报等级单击列表事件</summary>
        public void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;

            // 获得选中警报等级(一级警报为1、二级警报为2，与编辑时显示的等级数一致，保存时按数字读取)
            string level = (e.SelectedItemIndex + 1).ToString();
            alarm_entry_level.Text = level;

            isConditon = false;
            conditionStack.IsVisible = false;
        }

        #endregion 警报等级

        #region 按钮点击

        /// <summary>返回按钮</summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>触发条件页面 确定按钮点击</summary>
        private async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            //使用列表中的所选内容更新listview
            var regionArray = ((IEnumerable<object>)more_point_listview.ItemsSource).OfType<Point>().ToList();
            stack_btn.IsVisible = true;
            var grid = WiterinGrid;
            grid.Children.Clear();
            //生成灌溉栏
            List<Label> labels = new List<Label>();
            foreach (var item in regionArray)
            {
                labels.Add(new Label
                {
                    Text = item.Description,
                    TextColor = Color.White,
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TranslationX = 5,
                    TranslationY = 1
                });
                labels.Last().SetValue(Grid.RowProperty, 0);
                labels.Last().SetValue(Grid.ColumnProperty, 0);

                var boxView = new BoxView
                {
                    CornerRadius = 5,
                    HeightRequest = 26,
                    WidthRequest = labels.Last().Text.Length * 16,
                    BackgroundColor = Color.DodgerBlue
                };
                boxView.SetValue(Grid.RowProperty, 0);
                boxView.SetValue(Grid.ColumnProperty, 0);
                grid.Children.Add(boxView);
                grid.Children.Add(labels.Last());
            }

            // The label is blanked and stack_condition hidden even when no points remain.
            Layout<View> ct = (Layout<View>)this.Content;
            (ct.FindByName("stack_btn") as StackLayout).IsVisible = true;
            (ct.FindByName("stack_condition") as StackLayout).IsVisible = false;
            (ct.FindByName("lbl_condition") as Label).Text = string.Empty;


            // Copying into a new list gives ItemsSource a fresh List<Point> holding the same
            // items, which is what BtnSave_Clicked reads.
            List<Point> regionList = new List<Point>();
            foreach (var item in regionArray)
                regionList.Add(item);
            more_point_listview.ItemsSource = regionList;

            more_point_listview.IsVisible = false;
            stack_btn.IsVisible = true;
            conditionStack.IsVisible = false;
        }

        /// <summary>弹出框 取消按钮点击</summary>
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            isConditon = false;
            more_point_listview.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>保存按钮点击</summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // A null or non-enumerable ItemsSource gives null here, which passes the check below;
            // a list with no Point items, such as the condition menu, stops the save with an
            // alert.
            var regionArray = (more_point_listview.ItemsSource as System.Collections.Generic.IEnumerable<object>)?.OfType<Point>().ToList();
            if ((regionArray != null) && (regionArray.Count == 0))
            {
                await DisplayAlert("操作失败", "请选择执行的水肥机任务", "确定");
                return;
            }

            // A null result happens after a sun-based pick set ItemsSource to null and is treated
            // as having no executes.
            regionArray = regionArray ?? new List<Point>();
            lbl_condition.Text = regionArray.Count > 0 ? string.Empty : lbl_condition.Text;
            stack_condition.IsVisible = regionArray.Count <= 0;


            #region 整理信息

            v_sfj_data.jobName = lbl_entryName.Text.Trim();
            v_sfj_data.triggerDevice = currDev;
            // Without points the condition Value is cast to the enum, so "日出" with Value 2 gives
            // TriggerCondition.sunrise; with any points the type is always time.
            v_sfj_data.triggerType = regionArray.Count <= 0 ? (SFJTimedTask.TriggerCondition)currCondition.Value : SFJTimedTask.TriggerCondition.time;

            // Only when the stored condition itself casts to time is the trigger time taken from
            // its DateTime text; otherwise it is set to the current moment.
            if ((SFJTimedTask.TriggerCondition)currCondition.Value == SFJTimedTask.TriggerCondition.time)
            {
                switch (v_sfj_data.triggerType)
                {
                    case SFJTimedTask.TriggerCondition.earlyMorning:
                    case SFJTimedTask.TriggerCondition.sunrise:
                    case SFJTimedTask.TriggerCondition.sunset:
                    case SFJTimedTask.TriggerCondition.nightfall:
                        break;
                    default:
                        // Today's "yyyy-MM-dd" text, a space and the stored "HH:mm:ss" are joined
                        // and parsed, so "08:30:00" becomes today at 08:30:00.
                        v_sfj_data.triggerTime = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + ' ' + currCondition.DateTime);
                        break;
                }
            }
            else
                v_sfj_data.triggerTime = System.DateTime.Now;

            // 进行一次时间检测
            if (v_sfj_data.triggerType == SFJTimedTask.TriggerCondition.time)
            {
                // A fixed endpoint is fetched with GET, and its body is kept as plain text for
                // substring matching.
                var readUrl = new Uri("http://api.iot-platform.example/info/ReadTiming");
                HttpClient clientRead = new HttpClient();
                var responseRead = await clientRead.GetAsync(readUrl);
                var jsonRead = await responseRead.Content.ReadAsStringAsync();
                var time = jsonRead;
                var timeList = new List<string>();

                // The trigger time and every point time are formatted as "HH:mm:ss" so they can be
                // matched against the server text.
                timeList.Add(v_sfj_data.triggerTime.ToString("HH:mm:ss"));
                // creator is overwritten with the condition's Category_Id whenever the two differ.
                if (currCondition.Category_Id != v_sfj_data.creator)
                    v_sfj_data.creator = currCondition.Category_Id;
                foreach (var item in regionArray)
                    timeList.Add(item.DateTime);

                foreach (var item in timeList)
                {
                    // Any substring match counts as a clash, so a single hit stops the save before
                    // anything is stored or sent.
                    if (time.Contains(item))
                    {
                        await DisplayAlert("提示", "该时间已有水肥机任务，请修改", "确定");
                        return;
                    }
                }
            }

            // The placeholder texts "数字" and "级别" count as 0; any other text must parse as an
            // integer, or int.Parse throws.
            v_sfj_data.triggerFrom = int.Parse(entry_a.Text == "数字" ? "0" : entry_a.Text);
            v_sfj_data.triggerTo = int.Parse(entry_b.Text == "数字" ? "0" : entry_b.Text);
            v_sfj_data.triggerLevel = int.Parse(alarm_entry_level.Text == "级别" ? "0" : alarm_entry_level.Text);


            // The executes are rebuilt from the current points; with no points the task keeps an
            // empty taskExecutes list.
            v_sfj_data.taskExecutes.Clear();
            foreach (var item in regionArray)
            {
                v_sfj_data.taskExecutes.Add(new SFJTaskExecute
                {
                    Id = item.Equipment_Id,
                    watering_child_section_name = item.Description,
                    watering_child_section_startTime = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + ' ' + item.DateTime),
                    watering_child_secsion_upTime = Convert.ToDateTime(System.DateTime.Now.ToString("yyyy-MM-dd") + ' ' + item.DateTime).AddMinutes(1)
                });
            }

            #endregion 整理信息


            // The loading popup stays up until the server call, local save, messages and the one
            // second delay have finished.
            LoadingPopup loadingPopup = new LoadingPopup();
            await Navigation.PushPopupAsync(loadingPopup);

            // 编辑的情况 ( 本地修改 )
            var result = await Task.Factory.StartNew(() =>
            {
                // Runs on a pool thread and returns true when a task with the same Id is already
                // stored; otherwise v_sfj_data is appended and false is returned.
                var model = StaticUtil.LocalData.SFJTimedTasks.Find(el => el.Id == v_sfj_data.Id);
                if (model != null)
                    return true;
                else
                {
                    StaticUtil.LocalData.SFJTimedTasks.Add(v_sfj_data);
                    return false;
                }
            });

            // The task is sent to UpdateTrigger for both new and edited tasks, before the local
            // data is saved.
            await WebApi.CreateAsync($"{StaticMethod.WebApiUrlPrefix}api/SFJTimedTask/UpdateTrigger", v_sfj_data);

            StaticUtil.LocalDataService.Save();

            var sendMessage = new { command = "UpdateSFJTimer", data = string.Empty };
            // The JSON is built by hand, so the written text is
            // {"command":"UpdateSFJTimer","data":""} with an empty data value.
            string json = $"{{\"command\":\"{sendMessage.command}\",\"data\":\"{sendMessage.data}\"}}";
            blueManager.Write(BlueToothWriteType.Web_BlueTooth, json);

            // 消息盒子
            MessagingCenter.Send("", "UpdateSFJTask");
            // Waits one second before the popup and then this page are popped, and the order
            // matters because the popup sits above the page.
            await Task.Delay(1000);
            await Navigation.PopPopupAsync();
            await Navigation.PopAsync();
        }

        #endregion 按钮点击

        #endregion 控件事件
    }
}
