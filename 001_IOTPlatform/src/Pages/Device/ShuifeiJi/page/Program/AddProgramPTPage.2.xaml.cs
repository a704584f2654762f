/*
 * Lets the user compose a watering and fertilising program for a garden device and fills the form
 * back in from an existing program. Week-day controls in stack_weekDay are rebuilt whenever the
 * segment changes, and that segment is reset on every appearance. Point selection opens
 * PointToPoisonPage, which is handed one of three point lists and this page; CompletePointWare
 * later acts on whichever list type was opened last. Recipe search fills peiFangItemModels through
 * the static EffectFriendlyDisplay, and pop_listview is shown by Condition_selectEvent and hidden
 * by several entry and list events. GetDataExchangeBack is the IDataReturnBack callback that
 * copies a returned ProgramsModel into the controls.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IOTPlatform.Views;
using IOTPlatform.Models;
using IOTPlatform.Utils;
using Rg.Plugins.Popup.Extensions;
using IOTPlatform.Pages.Device.Program;
using static IOTPlatform.Models.TypeIoTDevice;
using IOTPlatform.Models.Devices.Garden;
using Plugin.Media;
using Plugin.Media.Abstractions;
using IOTPlatform.Services;
using ProgramsModel = IOTPlatform.Models.Devices.Garden.ProgramsModel;
using Color = Xamarin.Forms.Color;
using System.Collections.ObjectModel;

namespace IOTPlatform.Pages.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        //设备ID
        public string DeviceId = "";
        //引用自编码模式及默认程序页面
        public ProgramPage programPage { get; set; }


        /// <summary>
        /// Starts as an empty instance, so ShowPointWare and RemoveOpen can read DeviceModel before
        /// any caller sets it, unless a caller assigns null.
        /// </summary>
        private XiaoShuiChiGardenDevice _DeviceModel = new XiaoShuiChiGardenDevice();
        //制作页面传递过来的设备
        public XiaoShuiChiGardenDevice DeviceModel
        {
            get { return _DeviceModel; }
            set { _DeviceModel = value; }
        }
        //程序制作
        private ProgramsModel _editProgramsModel = new ProgramsModel();
        public ProgramsModel editProgramsModel
        {
            get { return _editProgramsModel; }
            set { _editProgramsModel = value; }
        }


        
        //开始区域点位、停止区域点位
        List<PointItemModel> _startPoints = new List<PointItemModel>();
        /// <summary>
        /// The popup receives _startPoints for type 1 and _stop_points for type 2, and
        /// CompletePointWare2 reads _stop_points to build open commands.
        /// </summary>
        List<PointItemModel> _stop_points = new List<PointItemModel>();
        //点位应该判断，防止重复选择点位
        public ObservableCollection<PointItemModel> pointItemModels = new ObservableCollection<PointItemModel>();
        //某个程序默认最多可关联3个点位
        public ObservableCollection<PointItemModel> morePointItems = new ObservableCollection<PointItemModel>();
        //已添加配方
        public ObservableCollection<PeiFangItemModel> peiFangItemModels = new ObservableCollection<PeiFangItemModel>();


        //静态显示周几
        List<string> Weekstrs = new List<string>();
        /// <summary>
        /// Only ever decremented, in Weekday_Clicked, each time a day name is taken out of
        /// Weekstrs.
        /// </summary>
        int weekInt = 0;

        // 点击周期 tap
        public int clickWeekIndex = 0;

        //配方
        string[] positions = new string[] { "浇灌时间", "停止时间", "肥料配方" };

        public static List<string> selectNames = new List<string>(new string[] { "任意多个点位", "任意只有一个点位" });
        /// <summary>
        /// Listed Sunday first; the constructor and every branch of SegmentedIndexChanged build one
        /// control per entry in this order.
        /// </summary>
        public static List<string> weekDays = new List<string>(new string[] { "周日", "周一", "周二", "周三", "周四", "周五", "周六", });

        /// <summary>
        /// Seeds the placeholder points, draws the default day labels, binds the segment source and
        /// wires the handlers that hide the recipe popup.
        /// </summary>
        public AddProgramPTPage()
        {
            InitializeComponent();

            // Three empty models make more_point_listview show three blank rows, matching the
            // three-point limit in the field comment.
            morePointItems.Add(new PointItemModel());
            morePointItems.Add(new PointItemModel());
            morePointItems.Add(new PointItemModel());

            more_point_listview.ItemsSource = morePointItems;

            //周期默认bangbang显示
            foreach (var item in weekDays)
            {
                // Each label's text is also appended to Weekstrs, so after construction it holds
                // the seven day names; OnAppearing then rebuilds the labels through
                // SegmentedIndexChanged and appends the seven names again, giving fourteen
                // entries.
                var lbl = new Label()
                {
                    Text = item,
                    TextColor = Color.FromHex("#4178EA"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Weekstrs.Add(lbl.Text);
                stack_weekDay.Children.Add(lbl);
            }
            time_collection.ItemsSource = positions;

            //选择配方之后 追加显示
            peifang_listview.SelectionChanged += (s, e) =>
            {
                // Picking a recipe closes the popup list so it no longer covers the form.
                pop_listview.IsVisible = false;
            };

            //其他情况下输入 隐藏此小程序界面  bu fang kai jian pan
            this.entry_peifang.Completed += (s, e) =>
            {
                // The popup also closes when the recipe entry is completed or loses focus;
                // Condition_selectEvent is the shown place that opens it again.
                pop_listview.IsVisible = false;
            };
            this.entry_peifang.Unfocused += (s, e) =>
            {
                pop_listview.IsVisible = false;
            };
        }

        /// <summary>
        /// Runs on every appearance, so returning to this page always resets to the first segment,
        /// sets clickWeekIndex to 0 and discards any day toggles already made.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SegmentedIndexChanged("浇灌时间");
        }

        //已关联点位列表项：设备名、点位名及移除按钮
        private DataTemplate CreatePointItemTemplate()
        {
            // The factory runs once per row; the two star columns split the width evenly and the
            // remove button gets a fixed 50 units.
            return new DataTemplate(() =>
            {
                var grid = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var lblDevice = new Label()
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                // DeviceName and Name are read from the row's bound PointItemModel.
                lblDevice.SetBinding(Label.TextProperty, "DeviceName");
                grid.Children.Add(lblDevice, 0, 0);

                var lblName = new Label()
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                lblName.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(lblName, 1, 0);

                var btnRemove = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // RemovePoin_Tapped ignores which row raised it, so any row's button empties the
                // whole point list once the server call succeeds.
                btnRemove.Clicked += RemovePoin_Tapped;
                grid.Children.Add(btnRemove, 2, 0);

                // Wrapped in a ViewCell because ListView rows must be cells.
                return new ViewCell() { View = grid };
            });
        }

        //周期选择项
        private DataTemplate CreateWeekdayItemTemplate()
        {
            // Returns the StackLayout itself rather than a cell, the form a CollectionView item
            // template takes.
            return new DataTemplate(() =>
            {
                var sp = new StackLayout() { VerticalOptions = LayoutOptions.Center };
                var imgBtn = new ImageButton
                {
                    WidthRequest = 40,
                    BackgroundColor = new Color(0, 0, 0, 0),
                    Aspect = Aspect.AspectFit,
                    Scale = 1
                };
                // The image comes from the item's Source property, and taps go to Weekday_Clicked,
                // which expects a PointItemModel as the binding context.
                imgBtn.SetBinding(ImageButton.SourceProperty, "Source");
                imgBtn.Clicked += Weekday_Clicked;
                sp.Children.Add(imgBtn);
                return sp;
            });
        }

        /// <summary>
        /// Flips a day button between the selected and unselected images and keeps Weekstrs in
        /// step, then refreshes the interval label.
        /// </summary>
        private void Weekday_Clicked(object sender, EventArgs e)
        {

            Debug.WriteLine(clickWeekIndex);
            // dynamic lets Source be read and assigned without casting the sender to ImageButton.
            dynamic tapSender = sender;
            BindableObject view = (BindableObject)sender;
            PointItemModel model = view.BindingContext as PointItemModel;
            // Without a PointItemModel context there is no day name to record, so the tap is
            // ignored.
            if (model == null)
            {
                return;
            }
            // Example: with clickWeekIndex 1, only an item whose name contains 休眠周期 is toggled; a
            // 浇灌周期 item is left as it is.
            if ((model.Name.Contains("浇灌周期") && clickWeekIndex == 0) || (model.Name.Contains("休眠周期") && clickWeekIndex == 1))
            {

                // A FileImageSource prints as "File: " plus its file name, so only the unselected
                // image matches; any other source falls into the unselect branch.
                if (tapSender.Source.ToString() == "File: circle_unsleect.png")
                {
                    tapSender.Source = "circle_sleect.png";
                    // Selecting adds the name without a duplicate check, and List.Remove later
                    // drops only the first copy.
                    Weekstrs.Add(model.Name);
                }
                else
                {
                    tapSender.Source = "circle_unsleect.png";
                    if (Weekstrs.Contains(model.Name))
                    {
                        Weekstrs.Remove(model.Name);
                        weekInt--;
                    }
                }

            }

            // This runs on every tap that passes the null check, showing the rain switch state as
            // True or False.
            this.stack_jiange.Text = "间隔：" + this.sw_rain.IsToggled.ToString();
        }

        private void SelectPoint_Tapped(object sender, EventArgs e)
        {
            // Type 0 opens the popup on pointItemModels, the list shown in lvwPoint.
            ShowPointWare(0);
        }

        private void MorePoint_Tapped(object sender, EventArgs e)
        {
            // Type 2 sends the popup the stop-point list.
            ShowPointWare(2);
        }

        /// <summary>
        /// Remembers the last requested list type so CompletePointWare knows which one to finish.
        /// </summary>
        int showPointType = 0;

        //0长按，1起点，2结束点
        private void ShowPointWare(int showPointType)
        {
            // Stored before the Location check, so even a call that returns early changes what
            // CompletePointWare does next.
            this.showPointType = showPointType;
            if (DeviceModel.Location == null)
            {
                return;
            }
            var pointwithpoisonPage = new PointToPoisonPage();
            switch (showPointType)
            {
                case 0:
                    // The popup gets this same collection instance, so anything it adds shows up
                    // in this page's list.
                    pointwithpoisonPage.points = (ObservableCollection<PointItemModel>)this.pointItemModels;
                    break;
                case 1:
                    pointwithpoisonPage.points = this._startPoints;
                    break;
                default:
                    pointwithpoisonPage.points = this._stop_points;
                    break;
            }
            // Gives the popup a reference back to this page.
            pointwithpoisonPage.selectiondata = this;
            pointwithpoisonPage.model = DeviceModel;

            // The push is not awaited, so this method returns before the popup is shown.
            Navigation.PushPopupAsync(pointwithpoisonPage);
        }

        // 完成其他装置选择
        public async void CompletePointWare()
        {
            // Only type 0 does any work; types 1 and 2 return at once.
            switch (showPointType)
            {
                case 0:
                    await CompletePointWare2();
                    break;
                case 1:
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// For each stop point it waits one second and then adds an open command for that point
        /// index, so three stop points take about three seconds; the commands are gathered into
        /// coms.
        /// </summary>
        private async Task CompletePointWare2()
        {
            //循环发送点位控制指令
            int time = 1000;
            int id = 1;

            var coms = new List<Commands>();

            foreach (var item in this._stop_points)
            {
                // Index is converted to int; a value that cannot be converted makes Convert throw
                // and stops the loop.
                id = Convert.ToInt32(item.Index);
                await Task.Delay(time);
                coms.Add(Commands.Open(id, DeviceId));
            }

            // A snapshot is taken first because the collection cannot be enumerated while it is
            // being cleared; clearing and re-adding raises Reset and Add events so bound views
            // redraw.
            var chosenPoints = pointItemModels.ToList();
            pointItemModels.Clear();
            foreach (var item in chosenPoints)
            {
                pointItemModels.Add(item);
            }
        }


        /// <summary>
        /// Returns false with no request when Name or IMEI is an empty string. Otherwise it posts a
        /// fixed id/status JSON body to a path built from ProductKey and IMEI, alerts the user on
        /// any status other than 200, and returns true only for 200. Exceptions from PostAsync
        /// reach the caller.
        /// </summary>
        private async Task<bool> RemoveOpen()
        {
            if (DeviceModel.Name == "" || DeviceModel.IMEI == "")
            {
                return false;
            }
            var sourceStr = $@"http://iot.example:8080/iface/deviceprograms/{DeviceModel.ProductKey}/{DeviceModel.IMEI}/id/status";
            string str = "{\"id\":\"10\",\"status\":0}";
            var c = new System.Net.Http.StringContent(str);
            // The client is stored in the field and disposed when the using block ends.
            using (client = new System.Net.Http.HttpClient())
            {
                var resultMessage = await client.PostAsync(sourceStr, c);
                if (resultMessage.StatusCode != System.Net.HttpStatusCode.OK)
                    await DisplayAlert("提示信息", "操作失败，关联程序错误", "确定");
                return resultMessage.StatusCode == System.Net.HttpStatusCode.OK;
            }
        }
        System.Net.Http.HttpClient client;

        /// <summary>
        /// Only after RemoveOpen succeeds is the point list replaced by a new empty collection and
        /// rebound to lvwPoint.
        /// </summary>
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            Debug.WriteLine($"开始清除启动点位:");

            bool result = await RemoveOpen();

            if (result == false)
            {
                return;
            }

            // A new instance is created instead of calling Clear, so any holder of the old
            // collection, such as a popup given it earlier, keeps the old items.
            pointItemModels = new ObservableCollection<PointItemModel>();
            this.lvwPoint.ItemsSource = pointItemModels;
        }

        /// <summary>
        /// Three names are handled; an unknown name changes nothing, not even clickWeekIndex.
        /// </summary>
        private void SegmentedIndexChanged(string otion)
        {
            Debug.WriteLine($"{otion}点击了");
            switch (otion)
            {
                case "浇灌时间":
                    {
                        clickWeekIndex = 0;
                        // Clearing drops the previous day controls, so toggles made in another
                        // segment are lost.
                        stack_weekDay.Children.Clear();
                        foreach (var item in weekDays)
                        {
                            var lbl = new Label()
                            {
                                Text = item,
                                TextColor = Color.FromHex("#4178EA"),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.Center
                            };
                            // Each pass through this segment appends seven more names to Weekstrs.
                            Weekstrs.Add(lbl.Text);
                            stack_weekDay.Children.Add(lbl);
                        }
                        break;
                    }
                case "停止时间":
                    {
                        // This segment shows a toggle image above each day label and, unlike the
                        // other two, leaves Weekstrs untouched.
                        clickWeekIndex = 1;
                        stack_weekDay.Children.Clear();
                        foreach (var item in weekDays)
                        {
                            var sp = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center };
                            var lbl = new Label()
                            {
                                Text = item,
                                Margin = new Thickness(0, 0, 0, 0),
                                TextColor = Color.FromHex("#4178EA"),
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            };

                            // Each button starts with the unselected image, so the first tap in
                            // Weekday_Clicked selects it.
                            var imgBtn = new ImageButton
                            {
                                Source = "circle_unsleect.png",
                                WidthRequest = 40,
                                BackgroundColor = new Color(0, 0, 0, 0),
                                Aspect = Aspect.AspectFit,
                                Scale = 1,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            };
                            imgBtn.Clicked += Weekday_Clicked;

                            sp.Children.Add(imgBtn);
                            sp.Children.Add(lbl);
                            stack_weekDay.Children.Add(sp);

                        }
                        break;
                    }
                case "施肥配方":
                    {
                        clickWeekIndex = 2;
                        stack_weekDay.Children.Clear();
                        foreach (var item in weekDays)
                        {
                            var lbl = new Label()
                            {
                                Text = item,
                                TextColor = Color.FromHex("#4178EA"),
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions = LayoutOptions.Center
                            };
                            // Like the first segment, this appends the seven day names to Weekstrs
                            // again.
                            Weekstrs.Add(lbl.Text);
                            stack_weekDay.Children.Add(lbl);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        //确认
        private void ConfirmBtn_Clicked(object sender, EventArgs e)
        {
            // Shows only an alert; the task is not awaited, so the handler returns at once.
            DisplayAlert("提示信息", "新建程序还未做完", "确定");
        }

        //获取风向阈值
        private void GetWindScaleThreshold()
        {
            // Slider and entry show the raw threshold, while the label shows it times 20, cut to
            // an integer; for example 0.37 gives 7.4, shown as 7.
            this.slider_view.Value = DeviceModel.WindScaleThreshold;
            this.entry_maxv.Text = DeviceModel.WindScaleThreshold.ToString();
            lbl_slider.Text = "风速大于(" + ((int)(DeviceModel.WindScaleThreshold * 20)).ToString() + "avg)";

        }

        /// <summary>
        /// 输入最大风速
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Entry_maxv_Completed(object sender, EventArgs e)
        {

            // The entered text is applied to the device model first, then the slider is passed
            // with DeviceId.
            Common.SetMaxv(this.DeviceModel, this.entry_maxv.Text);

            Common.SetWindScaleThreshold(DeviceId, this.slider_view);


        }

        /// <summary>
        /// 风速滑动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindSlider(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 隐藏小键盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OutSizeTapped(object sender, EventArgs e)
        {

            // Hides the overlay and the cancel entry when the user taps outside them.
            this.bgStack.IsVisible = false;
            this.Entry_Cancel.IsVisible = false;

        }

        /// <summary>
        /// 新的时间选择按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewTimePicker_Completed(object sender, EventArgs e)
        {

        }

        private void Entry_SearchBar_Completed(object sender, EventArgs e)
        {
            // A selected item that is not an ExpandItemModel makes this cast throw; null means
            // nothing is selected and leads to the search branch.
            var model = (ExpandItemModel)this.peifang_listview.SelectedItem;
            if (model != null)
            {
                // The recipe list is cleared before the selected model's display items are laid
                // out.
                peiFangItemModels.Clear();
                foreach (var item in model.DisplayItems)
                {
                    this.peifang_listview.SelectedItem = null;
                    int j;
                    if (System.Text.RegularExpressions.Regex.IsMatch(item.Name.ToString(), "^[a-zA-Z0-9]+$"))
                    {
                        j = item.Name.ToString().Length;
                    }
                    else
                    {
                        j = item.Name.ToString().Length * 2;
                    }
                    // Plain alphanumeric names count one unit per character and other names two.
                    // Example: "A1" gives j = 2 and a margin of 30, a two-character Chinese name
                    // gives j = 4 and 10, and a six-character alphanumeric name gives a margin of
                    // -10.
                    item.Margin = new Thickness(10 * (5 - j));
                }
            }
            else
            {
                string vstr = this.entry_peifang.Text;
                if (vstr == null || vstr == "")
                {
                    // A null entry text is treated as empty, so the call below seeds the defaults
                    // instead of filtering.
                    vstr = "";
                }

                // Seeding or filtering happens only while the collection is empty.
                if (this.peiFangItemModels.Count < 1)
                {
                    EffectFriendlyDisplay(peiFangItemModels, vstr);
                }
            }
        }

        /// <summary>
        /// 牵连其他功能 搜索显示 利于客户观赏
        /// </summary>
        /// <param name="models"></param>
        /// <param name="filter"></param>
        public static void EffectFriendlyDisplay(ObservableCollection<PeiFangItemModel> models, string filter)
        {
            // An empty or null filter seeds the twelve fixed recipe names, but only into an empty
            // collection, and then returns. A non-empty filter builds a case-sensitive list of
            // names containing it. The first item gets that list only if it already had display
            // items, and every other item's DisplayItems is set to null.
            if (string.IsNullOrEmpty(filter))
            {
                if (models.Count == 0)
                {
                    var MS0 = new PeiFangItemModel { Name = "1:1:1.5-16" };
                    var MS1 = new PeiFangItemModel { Name = "1:2.5:3.0-14-28" };
                    var MS2 = new PeiFangItemModel { Name = "1:3:3.5-14-28" };
                    var MS3 = new PeiFangItemModel { Name = "1:3.75:4.25-14-28" };
                    var MS4 = new PeiFangItemModel { Name = "2:1:3.5-14-28" };
                    var MS5 = new PeiFangItemModel { Name = "4:1:2.5-14-28" };
                    var MS6 = new PeiFangItemModel { Name = "4:3:4.5-16-32" };
                    var MS7 = new PeiFangItemModel { Name = "5:4:5.5-16-32" };
                    var MS8 = new PeiFangItemModel { Name = "5:5:7-16-32" };
                    var MS9 = new PeiFangItemModel { Name = "6:4:6.5-16-32" };
                    var MS10 = new PeiFangItemModel { Name = "8:3:3.5" };
                    var MS11 = new PeiFangItemModel { Name = "13:5:8.5-16-32" };

                    // The names are added one by one, so each Add raises its own change event on
                    // the bound collection.
                    var items = new ObservableCollection<PeiFangItemModel>();
                    items.Add(MS0);
                    items.Add(MS1);
                    items.Add(MS2);
                    items.Add(MS3);
                    items.Add(MS4);
                    items.Add(MS5);
                    items.Add(MS6);
                    items.Add(MS7);
                    items.Add(MS8);
                    items.Add(MS9);
                    items.Add(MS10);
                    items.Add(MS11);

                    foreach (var item in items)
                    {
                        models.Add(item);
                    }
                }
                return;
            }
            var vm = models.Where(i => i.Name.Contains(filter)).ToList();

            for (int j = 0; j < models.Count; j++)
            {
                if (models[j].DisplayItems.Count > 0 && j < 1)
                {
                    models[j].DisplayItems = vm;
                }
                else
                {
                    models[j].DisplayItems = null;
                }
            }
        }

        private void Entry_SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The loop only logs matches and does not change the list.
            var vstr = e.NewTextValue;
            foreach (var item in peiFangItemModels)
            {
                if (item.Name.Contains(vstr))
                {
                    Debug.WriteLine($"已经搜索到配方了");
                }
            }

            if (vstr == null || vstr == "")
            {
                vstr = "";
            }
            if (this.peiFangItemModels.Count < 1)
            {
                EffectFriendlyDisplay(peiFangItemModels, vstr);
            }

            // Rebinding makes the list show the collection even when nothing was seeded this time.
            this.peifang_listview.ItemsSource = peiFangItemModels;
        }

        private void Inxxxxxxxx(object sender, SelectedItemChangedEventArgs e)
        {
            // Hides the recipe popup when the list selection changes.
            this.pop_listview.IsVisible = false;
        }

        /// <summary>
        /// 点击或输入时间 显示已存储的配置
        /// </summary>
        ///  <param name="sender"></param>
        /// <param name="e"></param>
        private void Condition_selectEvent(object sender, EventArgs e)
        {
            // Opens the popup with the stored recipes.
            this.pop_listview.IsVisible = true;
        }

        private void peifang_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A null filter counts as empty, so this only seeds defaults into an empty list and
            // never filters.
            AddProgramPTPage.EffectFriendlyDisplay(peiFangItemModels, null);

            this.peifang_listview.ItemsSource = peiFangItemModels;


            // The tapped item must be an ExpandItemModel, or the cast throws.
            var model = (ExpandItemModel)e.Item;

            foreach (var item in model.DisplayItems)
            {
                this.peifang_listview.SelectedItem = null;

                int j;
                if (System.Text.RegularExpressions.Regex.IsMatch(item.Name.ToString(), "^[a-zA-Z0-9]+$"))
                {
                    j = item.Name.ToString().Length;
                }
                else
                {
                    j = item.Name.ToString().Length * 2;
                }
                // Uses the same margin formula as the search handler and also turns each display
                // item blue.
                item.Margin = new Thickness(10 * (5 - j));
                item.TextColor = Color.Blue;
            }
            // The tapped recipe name is copied into the entry before the popup closes.
            this.entry_peifang.Text = model.Name;
            this.pop_listview.IsVisible = false;
        }

        /// <summary>
        /// Ignores anything that is not a ProgramsModel. entry_open is overwritten on each loop
        /// pass, so the last duration's start time is the one shown. Gap and TimeScheduleBased
        /// choose segment 0 and 1, and Once and WeekDay set the selected item to the whole duration
        /// list.
        /// </summary>
        public void GetDataExchangeBack(object obj)
        {
            var p = obj as ProgramsModel;
            if (p == null)
            {
                return;
            }

            this.entry_name.Text = p.Title;
            this.entry_condition.Text = p.ExcutionCondition;
            this.sw_rain.IsToggled = p.IsLimitFromRainSensor;

            foreach (var item in p.ExcutionDurations)
            {
                switch (item.ExcutionType)
                {
                    case TypeControlModel.Once:
                        //选中button,加载默认值
                        this.entry_open.Text = item.StartShortTime.ToString();
                        this.cg_collview.SelectedItem = p.ExcutionDurations;
                        break;

                    case TypeControlModel.Gap:
                        SegmentedControl.SelectedSegment = 0;
                        this.entry_open.Text = item.StartShortTime.ToString();
                        // Example: a Gap of 3 shows 间隔3天.
                        this.stack_jiange.Text = "间隔" + item.Gap + "天";
                        break;

                    case TypeControlModel.WeekDay:
                        //选中button,加载默认值
                        this.entry_open.Text = item.StartShortTime.ToString();
                        this.cg_collview.SelectedItem = p.ExcutionDurations;
                        break;

                    case TypeControlModel.TimeScheduleBased:
                        this.entry_open.Text = item.StartShortTime.ToString();
                        SegmentedControl.SelectedSegment = 1;
                        break;
                    default:
                        break;
                }
            }


            // The collection view and the point list are bound directly to the program's own
            // collections.
            this.cg_collview.ItemsSource = p.ExcutionDurations;

            this.lvwPoint.ItemsSource = p.Operations;
        }
    }
}
