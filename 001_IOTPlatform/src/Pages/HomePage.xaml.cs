/*
 * Drives the home page. On first appearance it fetches the device-type groups and binds them to
 * the page's lists. It then fetches the user's weather settings and fills the current-conditions,
 * forecast, short-term precipitation and alert views. The weather steps share the coordinates
 * stored in CompanySetting and the static m_weatherKey, so InitWheather must run before any of the
 * weather methods. A load flag stops later appearances from refetching once both the groups and
 * the current weather have arrived. Tap and selection handlers push detail pages, choosing the
 * target from the tapped group's name or DeviceTypeId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device;
using IOTPlatform.Pages.Home;
using IOTPlatform.Pages.Home.DateTypeTemplate;
using IOTPlatform.Pages.Home.Statistic;
using IOTPlatform.Pages.Me;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Groups returned by the last successful GetDeviceTypeGroups call. It stays null until a
        /// call succeeds, which keeps m_isLoad at 0 so the next appearance retries.
        /// </summary>
        private DeviceTypeGroup[] m_deviceTypeGroup;

        /// <summary>
        /// Icon number of the current weather condition, set by GetOneWeatherInit and passed to
        /// WeatherPercentPage. It is 0 until weather loads.
        /// </summary>
        private int m_icon;

        /// <summary>
        /// Load flag: 0 means data still needs loading and 1 means it is loaded. It is read and
        /// written with Thread.VolatileRead and VolatileWrite, and only OnAppearing sets it.
        /// </summary>
        private int m_isLoad;

        /// <summary>
        /// Current-conditions payload. Whether it is non-null is the weather half of the loaded
        /// test in OnAppearing.
        /// </summary>
        private ALDate OneWeatherData;
        /// <summary>
        /// Multi-day forecast array as returned by the server. OneWeather_Tapped hands it to the
        /// list page, and UpdateWeather edits its entries in place, so the list page sees those
        /// edits.
        /// </summary>
        private FifteenForecast[] m_Threemodels;
        /// <summary>
        /// Substring GroupName_Tapped uses to recognise the PLC group. It is matched with Contains
        /// because InitializeAsync appends " &gt;" to group names.
        /// </summary>
        private string m_plcShowName = "PLC设备";

        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The override must be async void because OnAppearing returns void. Both loading steps are
        /// wrapped so a failure shows a short network alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Once an earlier appearance has stored 1, all loading is skipped, so returning from a
            // pushed page does not refetch. While the flag is 0, every appearance retries.
            if (Thread.VolatileRead(ref m_isLoad) == 0)
            {
                try
                {
                    // Groups load first, then weather. If the group step throws past its own
                    // catch, the weather step is skipped for this appearance.
                    await InitializeAsync();
                    await InitWheather();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }

                // The page is marked loaded only when both the groups and the current weather are
                // present. If either failed, the flag stays 0 and the next OnAppearing reloads
                // both.
                if (m_deviceTypeGroup != null && OneWeatherData != null)
                    Thread.VolatileWrite(ref m_isLoad, 1);
            }
        }

        /// <summary>
        /// Fetches the device-type groups, rewrites their display names and routes each known group
        /// to its view. Any exception is logged to the console and shown as a short network alert
        /// rather than rethrown.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                var response = await ApiClient.GetInstance().GetDeviceTypeGroups();
                // Status 0 is the success code. On any other status nothing is rebound, and the
                // previous bindings stay on screen.
                if (response.Status == 0)
                {
                    m_deviceTypeGroup = response.Result;
                    // Each group is compared against four fixed names from ComConstants. A group
                    // matching none of them appears only through GroupListView.
                    foreach (var item in m_deviceTypeGroup)
                        if (item.Name.Equals(ComConstants.DevType_Four)) //设备类型为4的PLC类型
                        {
                            // The name already equals DevType_Four here, so either branch leaves
                            // it as that constant followed by " >". After this the name no longer
                            // equals the constant, which is why later checks use Contains.
                            if (item.DeviceCount > 0) //判断分组信息里面是否有添加设备
                                item.Name += " >";
                            else
                                item.Name = ComConstants.DevType_Four + " >";
                            // The PLC header binds to this same group object, so it shows the
                            // edited Name. GroupName_Tapped later reads this instance back from
                            // BindingContext.
                            plc_type.BindingContext = item;
                        }
                        else if (item.Name.Equals(ComConstants.DevType_First)) //设备类型为1的温湿度类型
                        {
                            if (item.DeviceCount > 0) //判断分组信息里面是否有添加设备
                                item.Name += " >";
                            else
                                item.Name = ComConstants.DevType_First + " >";
                            // Same naming rule as the PLC group. The result binds to the
                            // temperature-humidity header wg_type.
                            wg_type.BindingContext = item;
                        }
                        else if (item.Name.Equals(ComConstants.DevType_Second)) //设备类型为2的控制器
                        {
                            // With no devices, the control list shows one placeholder item and
                            // selection is turned off, so Device_type_SelectionChanged cannot fire
                            // for the placeholder. Otherwise the group's children become
                            // selectable items.
                            if (item.DeviceCount == 0)
                            {
                                kzl_type.SelectionMode = SelectionMode.None;
                                kzl_type.ItemsSource = AddDeviceGroupKZ();
                            }
                            else
                            {
                                kzl_type.SelectionMode = SelectionMode.Single;
                                // ToList binds a separate list holding the children as they are
                                // now; children added to the group later do not appear in it.
                                kzl_type.ItemsSource = item.Children.ToList();
                            }
                        }
                        else if (item.Name.Equals(ComConstants.DevType_Third)) //设备类型为3的采集器
                        {
                            // Same placeholder-or-children rule as the control group, using the
                            // collector placeholder from AddDeviceGroupCJ.
                            if (item.DeviceCount == 0)
                            {
                                cjl_type.SelectionMode = SelectionMode.None;
                                cjl_type.ItemsSource = AddDeviceGroupCJ();
                            }
                            else
                            {
                                cjl_type.SelectionMode = SelectionMode.Single;
                                cjl_type.ItemsSource = item.Children.ToList();
                            }
                        }

                    // Setting ItemsSource to null before reassigning makes the list rebuild its
                    // rows, even when the same array is assigned again with edited names.
                    GroupListView.ItemsSource = null;
                    GroupListView.ItemsSource = m_deviceTypeGroup;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Opens the precipitation page with the weather key and icon captured during weather
        /// loading. Before loading finishes, these are null and 0.
        /// </summary>
        private void Percent_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WeatherPercentPage(m_weatherKey, m_icon));
        }

        /// <summary>
        /// Builds the single placeholder item cjl_type shows when the collector group has no
        /// devices. It has no icon, hidden counts, a no-device background image and a fully
        /// transparent ARGB colour.
        /// </summary>
        private List<DeviceTypeGroup> AddDeviceGroupCJ()
        {
            var three = new DeviceTypeGroup
            {
                Image = "",
                B_IsCount = false,
                ImageCJ = "bg_nodev.png",
                CjColor = "#00000000"
            };
            var img = new List<DeviceTypeGroup>
            {
                three
            };
            return img;
        }

        /// <summary>
        /// Builds the control-list counterpart of AddDeviceGroupCJ. It sets the KZ image and colour
        /// properties so the control item template picks them up.
        /// </summary>
        private List<DeviceTypeGroup> AddDeviceGroupKZ()
        {
            var two = new DeviceTypeGroup
            {
                Image = "",
                B_IsCount = false,
                ImageKZ = "bg_nodev.png",
                KZColor = "#00000000"
            };
            var img = new List<DeviceTypeGroup>
            {
                two
            };
            return img;
        }

        //天气接口
        private static string m_weatherKey;

        /// <summary>
        /// Loads the weather settings, then runs four weather requests one after another. Each
        /// request reads the coordinates and key stored here, so this must finish first.
        /// </summary>
        private async Task InitWheather()
        {
            try
            {
                var response = await ApiClient.GetInstance().GetUserWeatherAsync();
                if (response.Status == 0)
                {
                    var weather = response.Result;
                    // A zero latitude or longitude counts as unset, and both are replaced by fixed
                    // default coordinates. So a response with Lat 0 but a non-zero Lng still gets
                    // the defaults for both.
                    if (weather.Lat == 0 || weather.Lng == 0)
                    {
                        weather.Lng = 116.303659;
                        weather.Lat = 39.989715;
                    }
                    // The key is stored in a static field, so every HomePage instance shares it.
                    m_weatherKey = weather.Key;
                    // The coordinates go to the CompanySetting singleton, and each weather method
                    // reads them back from there.
                    CompanySetting.GetInstance().Lat = weather.Lat;
                    CompanySetting.GetInstance().Lng = weather.Lng;
                    // Current conditions, multi-day forecast, short-term precipitation, then
                    // alerts. Each step catches its own errors, so one failing does not stop the
                    // rest.
                    await GetOneWeatherInit();
                    await GetThreeWeatherInit();
                    await GetSanTian();
                    await GetSameDay(); //预警
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #region 天气

        //实况天气
        public async Task GetOneWeatherInit()
        {
            // Requests current conditions for the stored coordinates and fills the header labels.
            // A non-zero Code shows the server's Msg, and an exception shows a generic
            // weather-failure alert.
            try
            {
                var response = await ApiClient.GetInstance().
                    MJWeatherConditionAsync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                // Code 0 means success for these weather calls, while the group and settings calls
                // check Status instead.
                if (response != null && response.Code == 0)
                {
                    this.OneWeatherData = response.Data;
                    // The icon number also names the image file; for example, icon 3 becomes
                    // "W3.png".
                    m_icon = OneWeatherData.condition.Icon;
                    //通过ConditionId 设置天气图标
                    var tianim = "W" + OneWeatherData.condition.Icon.ToString() + ".png";
                    if (tianim != null)
                        wea_rq.Source = tianim;
                    //设置实时温度
                    wea_tq.Text = Convert.ToString(OneWeatherData.condition.Temp);
                    //湿度
                    lblPrec.Text = string.Format("{0}%", OneWeatherData.condition.Humidity);
                    //风向
                    lblWind_dir.Text = string.Format("{0}", OneWeatherData.condition.WindDir);
                    //风向等级
                    lblWind_class.Text = string.Format("{0}级", OneWeatherData.condition.WindLevel);
                    // 更新天气
                    lbl_weather.Text = OneWeatherData.condition.Condition;
                    //显示城市
                    wea_loc.Text = OneWeatherData.city.Name;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }

        //3小时的降水  
        public async Task GetSanTian()
        {
            // Requests the short-term forecast and shows the total precipitation in millimetres in
            // lblPercent_class. The label is left unchanged when the data or its percent array is
            // missing or empty.
            try
            {
                var response = await ApiClient.GetInstance().
                    ShortforecastAssync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (response != null && response.Code == 0)
                {
                    var weatherData = response.Data;
                    if (weatherData != null)
                        if (weatherData.sfc != null && weatherData.sfc.percent != null && weatherData.sfc.percent.Length > 0)
                        {
                            // The banner decides the branch. Only the exact no-rain phrase yields
                            // 0mm; any other banner, including an empty one, sums the entries.
                            var sfc = weatherData.sfc;
                            /* banner":"未来一小时不会下雨", 有时结果值为空
                             *  banner":"未来一小时有雨，雨势较大，东部将有有一定的降水"  */
                            if (sfc.Banner != "未来一小时不会下雨")
                            {
                                // Adds up every entry's percent value. For example, entries 0.5,
                                // 0.25 and 1 give 1.75, shown as "1.75mm".
                                double numDou = 0.0;
                                //累计三小时内的降水
                                for (var i = 0; i < sfc.percent.Length; i++)
                                {
                                    var percent = sfc.percent[i].percent;
                                    numDou = numDou + percent;
                                }
                                lblPercent_class.Text = string.Format("{0}mm", numDou);
                            }
                            else
                            {
                                lblPercent_class.Text = string.Format("{0}mm", 0);
                            }
                        }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }

        //是否有预警同一天
        public async Task GetSameDay()
        {
            // Requests weather alerts and shows only the title of the first one. With no alerts,
            // the label keeps whatever text it already had.
            try
            {
                var response = await ApiClient.GetInstance().
                    AlertforecastAssync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (response != null && response.Code == 0)
                {
                    var weatherData = response.Data;
                    if (weatherData != null)
                        if (weatherData.Alerts != null && weatherData.Alerts.Length > 0)
                        {
                            // Only the first alert is used; any later alerts in the array are not
                            // shown.
                            var alert = weatherData.Alerts[0];
                            if (alert != null) labl_wea.Text = string.Format("{0}", alert.Title);
                        }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }

        //点击跳转到实况天气界面
        private void OneWeather_Tapped(object sender, EventArgs e)
        {
            // Passes the stored forecast array, which is null until GetThreeWeatherInit succeeds.
            Navigation.PushAsync(new OneWeatherListPage(m_Threemodels));
        }


        //多日天气
        public async Task GetThreeWeatherInit()
        {
            // Requests the multi-day forecast, keeps it in m_Threemodels and hands it to
            // UpdateWeather. A non-zero code is ignored without an alert, leaving the previous
            // forecast in place.
            try
            {
                var response = await ApiClient.GetInstance().
                    MJWeathe15DaysAsync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (response != null && response.Code == 0)
                {
                    m_Threemodels = response.Data.forecast;
                    UpdateWeather(m_Threemodels);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("天气获取失败");
            }
        }


        /// <summary>
        /// Sets each forecast's image name from its daytime condition id and labels the first three
        /// entries, then binds the whole list. The models are changed in place, so m_Threemodels
        /// holds the same labels. Null or empty input leaves the view untouched.
        /// </summary>
        public void UpdateWeather(FifteenForecast[] models)
        {
            if (models == null || models.Length == 0) return;
            var forecasts = new List<FifteenForecast>();
            var num = 0;
            foreach (var model in models)
            {
                // The daytime condition id maps to an image file; for example, id 7 gives
                // "W7.png".
                var imgForeName = "W" + model.ConditionIdDay.ToString() + ".png";
                if (imgForeName != null) model.Local_image = imgForeName;
                //留最近3天
                if (num < 3)
                {
                    // num advances only while it is below 3. So entries 0, 1 and 2 receive 昨天, 今天
                    // and 明天, and every later entry keeps its own Weekdays value.
                    switch (num)
                    {
                        case 0:
                            model.Weekdays = "昨天";
                            break;
                        case 1:
                            model.Weekdays = "今天";
                            break;
                        case 2:
                            model.Weekdays = "明天";
                            break;
                    }

                    num++;
                }

                // Every model is added, labelled or not, so the view shows the whole forecast.
                forecasts.Add(model);
            }

            weather_forever.ItemsSource = forecasts;
        }

        #endregion

        /// <summary>
        ///     分类点击事件(包括“全部”)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupName_Tapped(object sender, EventArgs e)
        {
            // This one handler serves both ImageButton and Grid senders. In both cases it reads
            // the DeviceTypeGroup from BindingContext.
            if (sender is ImageButton img)
                if (img.BindingContext is DeviceTypeGroup group)
                {
                    // A group whose name contains the PLC label opens DevicesPage with type id 19
                    // instead of its own DeviceTypeId; every other group uses its own id.
                    if (group.Name.Contains(m_plcShowName))
                        Navigation.PushAsync(new DevicesPage(19, true));
                    else
                        Navigation.PushAsync(new DevicesPage(group.DeviceTypeId, true));
                }
            // Same routing as the ImageButton branch, for taps on a Grid bound to a group.
            if (sender is Grid grid)
                if (grid.BindingContext is DeviceTypeGroup group)
                {
                    if (group.Name.Contains(m_plcShowName))
                        Navigation.PushAsync(new DevicesPage(19, true));
                    else
                        Navigation.PushAsync(new DevicesPage(group.DeviceTypeId, true));
                }
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceSearchPage());
        }

        private void TapDevice_Tapped(object sender, EventArgs e)
        {
            // Opens the device list with no type filter, unlike GroupName_Tapped, which passes a
            // type id and true.
            Navigation.PushAsync(new DevicesPage());
        }

        private void TapVideos_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new VideosPage());
        }

        private void TapBasicInfo_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DataStatisticPage());
        }

        private void TapHisAlarm_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MessagePage());
        }

        #region 设备类型

        /// <summary>
        /// Any item selection hides the type group panel; the event argument is only written to the
        /// console.
        /// </summary>
        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Console.WriteLine(e);
            UpdateDataTypeView(false); //设备类型
        }

        private void UpdateDataTypeView(bool show)
        {
            if (show)
                typeGroupStack.IsVisible = true;
            else
                typeGroupStack.IsVisible = false;
        }


        /// <summary>
        /// Toggles a group's expanded state and shows or hides its child list. The tapped
        /// StackLayout's second child must be the ListView; if it is another view type, only IsFold
        /// changes.
        /// </summary>
        private void Folder_Clicked_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout layout)
                if (layout.BindingContext is DeviceTypeGroup group)
                {
                    //设置为可展开
                    group.IsFold = !group.IsFold;
                    var view = layout.Children[1];
                    if (view is ListView listView)
                    {
                        //当设备信息分组展开的时候显示下面的列表
                        listView.IsVisible = group.IsFold;
                        //刷新总数
                        listView.ItemsSource = null;
                        // Assigning null first, then Children, makes the list rebuild so updated
                        // child counts show when it reopens.
                        listView.ItemsSource = group.Children;
                    }
                }
        }

        /// <summary>
        /// Alerts only when the tapped recognizer has no bound item. When a binding is present,
        /// this handler does nothing.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is TapGestureRecognizer recognizer)
                if (recognizer.BindingContext == null)
                    DependencyService.Get<IMessage>().ShortAlert("选取信息无效！");
        }

        /// <summary>
        /// Maps the selected group's DeviceTypeId to a detail page, each pushed without animation
        /// along with the group's name and id. Several ids share a page: 2, 19, 20, 28, 40, 41 and
        /// 48 all open WeatherStationTypePage, and any id not listed also falls through to it.
        /// </summary>
        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var co = sender as CollectionView;
            // Clearing the selection below raises this event again with an empty selection. That
            // fails this type test, so the second call does nothing.
            if (e.CurrentSelection.FirstOrDefault() is DeviceTypeGroup group)
            {
                switch (group.DeviceTypeId)
                {
                    case 1: //土壤温湿度
                        Navigation.PushAsync(new OneDeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 2: //气象站
                    case 48:
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 3:
                        Navigation.PushAsync(new CJTypeDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 4: //PLC设备（W08）
                        Navigation.PushAsync(new ThreeControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 5:
                        Navigation.PushAsync(new OneDeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 6:
                        Navigation.PushAsync(new Home.DeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 7:
                        Navigation.PushAsync(new CJTypeDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 8:
                        Navigation.PushAsync(new Home.DeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 9:
                        Navigation.PushAsync(new TwoControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 10:
                        Navigation.PushAsync(new FourCollectionDatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 13:
                        Navigation.PushAsync(new Home.DeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 14:
                        Navigation.PushAsync(new FourCollectionDatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 15:
                        Navigation.PushAsync(new OneDeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 17:
                        Navigation.PushAsync(new TwoControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 18: //智慧用电设备类型
                        Navigation.PushAsync(new DiandongFaPage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 19: //PLC气象站设备
                    case 20: //RF不锈钢网络气象站
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 21:
                        Navigation.PushAsync(new TwoWayControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 22:
                        Navigation.PushAsync(new ControlCollectTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 23: //8路开关量
                        Navigation.PushAsync(new OneDeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 24:
                        Navigation.PushAsync(new CJTypeDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 25:
                        Navigation.PushAsync(new FourCollectionDatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 26:
                        Navigation.PushAsync(new CJTypeDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 28:
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 31:
                        Navigation.PushAsync(new ThreeControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 33: //光照度采集器
                        Navigation.PushAsync(new SixWarmTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 36:
                    case 64: //土壤三参数
                        Navigation.PushAsync(new ControlCollectTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 37:
                        Navigation.PushAsync(new TwoControlFanKuiDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 38:
                        Navigation.PushAsync(new TwoControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 40:
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 41:
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 42:
                        Navigation.PushAsync(new SocketDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 43: //感应器系列
                        Navigation.PushAsync(new Home.DeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 44: //环境数据采集器
                        Navigation.PushAsync(new Home.DeviceTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 45: //电梯
                        Navigation.PushAsync(new TwoControlLightPage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 47: //两路群控单控系列设备
                        Navigation.PushAsync(new ZBFTmplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 52: //WF-F14
                        Navigation.PushAsync(new DingLiangControlPage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 53: //2路简易版（自动|手动）
                    case 56: //2路增强版（强制|取消）
                        Navigation.PushAsync(new DampControlTemplatePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 59:
                        Navigation.PushAsync(new StateFanKuiControlDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 60:
                        Navigation.PushAsync(new H2SControlPage(group.Name, group.DeviceTypeId), false);
                        break;
                    case 66:
                        Navigation.PushAsync(new TwoControlFanKuiDDFDevicePage(group.Name, group.DeviceTypeId), false);
                        break;
                    default:
                        Navigation.PushAsync(new WeatherStationTypePage(group.Name, group.DeviceTypeId), false);
                        break;
                }

                // Clearing the selection lets the same item be tapped again and fire this handler
                // once more.
                co.SelectedItem = null;
            }
        }

        #endregion

        private void LblMoreControl_Tapped(object sender, EventArgs e)
        {
            // Opens the grouping page for group type 2, matching the control group;
            // LblMoreCollection_Tapped passes 3 for the collector group.
            Navigation.PushAsync(new DeviceTypeGroupingPage(2));
        }

        private void LblMoreCollection_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceTypeGroupingPage(3));
        }

        private void Weather_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
