/*
 * Drives a home screen that shows device regions and local weather. On construction it fetches the
 * device-group tree, fills the region list, selects the first region and loads device counts for
 * its subregions; picking another region repeats that load. Each time the page appears it reloads
 * weather until current conditions have been stored. User weather settings first supply
 * coordinates and a key into the shared CompanySetting, then current conditions, the fifteen-day
 * forecast, short-term precipitation and alerts are fetched in that order. Other handlers push
 * detail pages or toggle panels, and network failures are reported as short toasts instead of
 * being thrown.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Device;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeRegionPage : ContentPage
    {
        /// <summary>
        /// Icon code of the current conditions, passed with the weather key to the weather detail
        /// page; stays 0 until conditions load.
        /// </summary>
        int m_icon;
        /// <summary>
        /// Load flag: 0 until current conditions have been stored, then 1 so later OnAppearing
        /// calls skip the weather fetch; accessed only through Thread.VolatileRead and
        /// VolatileWrite.
        /// </summary>
        int m_isLoad = 0;

        /// <summary>
        /// Latest current-conditions payload; a non-null value is what marks the weather as loaded.
        /// </summary>
        ALDate OneWeatherData;
        /// <summary>
        /// Root of the group tree built from the API; its Children are the top-level regions bound
        /// to land_regions.
        /// </summary>
        DevGroup m_root;
        /// <summary>
        /// Region whose subregions are on screen; set after a region's counts load without an API
        /// error status.
        /// </summary>
        DevGroup m_selectGroup;
        /// <summary>
        /// Forecast array from the fifteen-day call, handed to the list page when the weather tile
        /// is tapped; null until that call succeeds.
        /// </summary>
        FifteenForecast[] m_Threemodels;

        public HomeRegionPage()
        {
            InitializeComponent();

            // Not awaited: InitializeAsync is async void, so construction finishes while groups
            // load, and its errors are handled inside it.
            InitializeAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Weather is fetched again on every appearance until a previous attempt has stored
            // current conditions.
            if (Thread.VolatileRead(ref m_isLoad) == 0)
            {
                try
                {
                    await InitWheather();
                }
                catch (Exception)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
                // The flag is set only on success, so a failed or partial load is retried the next
                // time the page appears.
                if (OneWeatherData != null)
                    Thread.VolatileWrite(ref m_isLoad, 1);
            }
        }

        async void InitializeAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // A non-zero status falls back to an empty group, so the branches below always
                // have a root to display.
                if (result.Status == 0)
                {
                    m_root = new DevGroup(result.Result);
                }
                else
                {
                    m_root = new DevGroup();
                }
                //更新区域
                if (m_root.Children != null && m_root.Children.Count > 0)
                {
                    // With child regions, the list shows them and the first is auto-selected and
                    // loaded.
                    land_regions.ItemsSource = m_root.Children;
                    m_selectGroup = m_root.Children[0];
                    await UpdateRegionData(m_selectGroup);
                }
                else
                {
                    // With no child regions, the root itself is shown as the only, highlighted
                    // region and its own device count is loaded.
                    m_root.BgkColor = "#F0F0F0";
                    land_regions.ItemsSource = new List<DevGroup>() { m_root };
                    await UpdateDefultData(m_root);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async Task UpdateDefultData(DevGroup selGroup)
        {
            try
            {
                // Counts devices directly in the group; on a failed status the count is left as it
                // was but the list is still bound.
                var result = await ApiClient.GetInstance().GetDeviceGroupDevicesAsync(selGroup.Id);
                if (result.Status == 0 && result.Result != null)
                {
                    selGroup.SubDevicesCount = result.Result.Length;
                }
                // A one-item list, so the subregion list shows the group itself.
                sub_region.ItemsSource = new List<DevGroup>() { selGroup };
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async Task UpdateRegionData(DevGroup selGroup)
        {
            // Selection events can carry no group; nothing changes then.
            if (selGroup == null) return;
            try
            {
                //更新列表选择背景
                foreach (var item in m_root.Children)
                {
                    // Highlights by Id: the matching region gets #F0F0F0 and every other one
                    // #00000000, which is fully transparent in ARGB form.
                    if (item.Id == selGroup.Id)
                    {
                        item.BgkColor = "#F0F0F0";
                    }
                    else
                    {
                        item.BgkColor = "#00000000";
                    }
                }
                //更新子区域
                if (selGroup.Children == null || selGroup.Children.Count == 0)
                {
                    // A leaf group shows its own device count in place of subregions.
                    await UpdateDefultData(selGroup);
                }
                else
                {
                    foreach (var item in selGroup.Children)
                    {
                        // Builds a prefix filter on the group path, doubling single quotes so the
                        // path stays inside the quoted literal; "%25" is the percent-encoded "%"
                        // wildcard, so path a'b gives "grouppath like'a''b%25'".
                        var result = await ApiClient.GetInstance().GetDevicesStatusAsync("grouppath like'" + item.Path?.Replace("'", "''") + "%25'");
                        if (result.Status == 0)
                        {
                            if (result.Result != null)
                            {
                                item.SubDevicesCount = result.Result.Length;
                            }
                        }
                        else
                        {
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                            // Stops at the first error status: counts already set are kept, but
                            // sub_region and m_selectGroup are not updated.
                            return;
                        }
                    }
                    // Bound only after every subregion count has been fetched.
                    sub_region.ItemsSource = selGroup.Children;
                }
                m_selectGroup = selGroup;
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires for the region list; a cleared selection yields no DevGroup and is ignored.
            var but = sender as CollectionView;
            if (but != null)
            {
                DevGroup selGroup = but.SelectedItem as DevGroup;
                if (selGroup != null)
                {
                    await UpdateRegionData(selGroup);
                }
            }
        }

        //天气详情
        void Percent_Tapped(object sender, EventArgs e)
        {
            // Uses whatever key and icon code are stored; before weather loads these are still
            // their defaults.
            Navigation.PushAsync(new WeatherPercentPage(m_weatherKey, m_icon));
        }

        //初始化气象数据
        async Task InitWheather()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetUserWeatherAsync();
                if (result.Status == 0)
                {
                    var temp = result.Result;
                    // A zero latitude or longitude counts as unset, and fixed fallback coordinates
                    // are substituted.
                    if (temp.Lat == 0 || temp.Lng == 0)
                    {
                        temp.Lng = 116.303659;
                        temp.Lat = 39.989715;                        
                    }

                    // The key and coordinates must be stored before the four fetches below, since
                    // each of them reads them.
                    m_weatherKey = temp.Key;
                    CompanySetting.GetInstance().Lat = temp.Lat;
                    CompanySetting.GetInstance().Lng = temp.Lng;

                    // Runs one after another; each fetch catches its own errors, so one failure
                    // does not stop the rest.
                    await GetOneWeatherInit();
                    await GetThreeWeatherInit();
                    await GetSanTian();
                    await GetSameDay();
                }
            }
            catch (Exception )
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //获取当前天气
        public async Task GetOneWeatherInit()
        {
            try
            {
                var result = await ApiClient.GetInstance().MJWeatherConditionAsync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (result != null && result.Code == 0)
                {
                    OneWeatherData = result.Data;
                    // The icon code also picks the image file, e.g. icon 3 gives "W3.png".
                    m_icon = OneWeatherData.condition.Icon;
                    var tempIcon = "W" + OneWeatherData.condition.Icon.ToString() + ".png";
                    if (tempIcon != null)
                    {
                        wea_rq.Source = tempIcon;
                    }
                    wea_tq.Text = Convert.ToString(OneWeatherData.condition.Temp);
                    // Humidity is shown with a percent sign, e.g. 65 gives "65%".
                    lblPrec.Text = $"{OneWeatherData.condition.Humidity}%";
                    lblWind_dir.Text = $"{OneWeatherData.condition.WindDir}";
                    lblWind_class.Text = $"{OneWeatherData.condition.WindLevel}级";
                    lbl_weather.Text = OneWeatherData.condition.Condition;
                    wea_loc.Text = OneWeatherData.city.Name;
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("天气获取失败");
            }
        }

        //降水量
        public async Task GetSanTian()
        {
            try
            {
                // Fetches short-term precipitation; the label changes only when the result has a
                // non-empty percent array.
                var result = await ApiClient.GetInstance().ShortforecastAssync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (result != null && result.Code == 0)
                {
                    var temp = result.Data;
                    if (temp != null)
                    {
                        double Percent = 0;
                        var p = temp.sfc;
                        if (p != null && p.percent != null && p.percent.Length > 0)
                        {
                            // Compared against the exact banner text saying there will be no rain
                            // in the next hour; then the label reads 0mm without summing.
                            if (p.Banner == "未来一小时不会下雨")
                            {
                                lblPercent_class.Text = $"{0}mm";
                            }
                            else
                            {
                                // Sums the percent value of every entry, e.g. 0.5, 0.25 and 0 give
                                // "0.75mm".
                                for (int i = 0; i < p.percent.Length; i++)
                                {
                                    var sigle = p.percent[i].percent;
                                    Percent = Percent + sigle;
                                }
                                lblPercent_class.Text = $"{Percent}mm";
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("天气获取失败");
            }
        }

        //气象预警
        public async Task GetSameDay()
        {
            try
            {
                var result = await ApiClient.GetInstance().AlertforecastAssync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (result != null && result.Code == 0)
                {
                    var temp = result.Data;
                    if (temp != null)
                    {
                        // Only the first alert's title is shown; with no alerts the label keeps
                        // its previous text.
                        var p = temp.Alerts;

                        if (p != null && p.Length > 0)
                        {
                            {
                                if (p[0] != null)
                                {
                                    labl_wea.Text = $"{p[0].Title}";
                                }
                            }
                        }
                    }
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("天气获取失败");
            }
        }

        //近快天气
        void OneWeather_Tapped(object sender, EventArgs e)
        {
            // Passes the stored forecast, which is null if the fifteen-day call has not succeeded.
            Navigation.PushAsync(new OneWeatherListPage(m_Threemodels));
        }

        //获取未来15天
        public async Task GetThreeWeatherInit()
        {
            try
            {
                var result = await ApiClient.GetInstance().MJWeathe15DaysAsync(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng, m_weatherKey);
                if (result != null && result.Code == 0)
                {
                    // Kept for the forecast list page, then rendered here.
                    m_Threemodels = result.Data.forecast;
                    UpdateWeather(m_Threemodels);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("天气获取失败");
            }
        }

        //update 15天天气
        public void UpdateWeather(FifteenForecast[] models)
        {
            // A null or empty forecast leaves the current list untouched.
            if (models == null || models.Length == 0)
                return;

            var source = new List<FifteenForecast>();

            var index = 0;
            foreach (var item in models)
            {
                // Each day's image comes from its daytime condition id, e.g. 7 gives "W7.png".
                var temp = "W" + item.ConditionIdDay.ToString() + ".png";
                if (temp != null)
                {
                    item.Local_image = temp;
                }
                // Position alone decides the label: entries 0, 1 and 2 become yesterday, today and
                // tomorrow, and later entries keep their own Weekdays value.
                if (index < 3)
                {
                    switch (index)
                    {
                        case 0:
                            item.Weekdays = "昨天";
                            break;
                        case 1:
                            item.Weekdays = "今天";
                            break;
                        case 2:
                            item.Weekdays = "明天";
                            break;
                    }
                    index++;
                }
                source.Add(item);
            }
            weather_forever.ItemsSource = source;
        }

        //群组名称点击事件
        void GroupName_Tapped(object sender, EventArgs e)
        {
            // Handles two sender kinds: a StackLayout opens devices for its group's DeviceTypeId,
            // and an ImageButton does the same except for one group name, which opens type 19.
            var tapGestureRecognizer = sender as StackLayout;
            if (tapGestureRecognizer != null)
            {
                var type = tapGestureRecognizer.Parent.BindingContext as Iiot.Api.Models.DeviceTypeGroup;
                if (type != null)
                {
                    Navigation.PushAsync(new DevicesPage(type.DeviceTypeId, true));
                }
            }
            else
            {
                var tapGestureRecognizer2 = sender as ImageButton;
                if (tapGestureRecognizer2 != null)
                {
                    var type = tapGestureRecognizer2.Parent.BindingContext as Iiot.Api.Models.DeviceTypeGroup;
                    if (type != null)
                    {
                        // An exact name match, trailing " >" included.
                        if (type.Name == "PLC设备 >")
                        {
                            Navigation.PushAsync(new DevicesPage(19, true));
                        }
                        else
                        {
                            Navigation.PushAsync(new DevicesPage(type.DeviceTypeId, true));
                        }
                    }
                }
            }
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the backdrop hides the type-group panel.
            typeGroupStack.IsVisible = false;
        }

        //设备搜索
        void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceSearchPage());
        }

        void TapDevice_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DevicesPage());
        }

        void TapVideos_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Me.VideosPage());
        }

        void TapBasicInfo_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Home.Statistic.DataStatisticPage());
        }

        void TapHisAlarm_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MessagePage());
        }

        void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Console.WriteLine(e);
            // Any item selection closes the type-group panel.
            UpdateDataTypeView(false);
        }

        void UpdateDataTypeView(bool show)
        {
            if (show)
            {
                typeGroupStack.IsVisible = true;
            }
            else
            {
                typeGroupStack.IsVisible = false;
            }
        }

        void Folder_Clicked_Tapped(object sender, EventArgs e)
        {
            var sl = sender as StackLayout;
            // Toggles the group's IsFold and mirrors it onto the layout's second child; the layout
            // is expected to hold that ListView at index 1.
            var data = sl.BindingContext as Iiot.Api.Models.DeviceTypeGroup;
            if (data != null)
            {
                data.IsFold = !data.IsFold;
                var lv = (sl.Children[1]) as ListView;
                if(lv != null)
                {
                    lv.IsVisible = data.IsFold;
                    // Setting ItemsSource to null first makes the list rebind its children even
                    // when the same collection is set again.
                    lv.ItemsSource = null;
                    lv.ItemsSource = data.Children;
                }
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Only alerts when the tapped item has no binding context; otherwise it does nothing.
            var tapGestureRecognizer = sender as TapGestureRecognizer;
            if (tapGestureRecognizer != null)
                if (tapGestureRecognizer.BindingContext == null)
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("选取信息无效！");
                    return;
                }
        }

        void LblMoreControl_Tapped(object sender, EventArgs e)
        {
            // Opens the same grouping page as LblMoreCollection_Tapped, with argument 2 in place
            // of 3.
            Navigation.PushAsync(new DeviceTypeGroupingPage(2));
        }

        void LblMoreCollection_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceTypeGroupingPage(3));
        }

        void sub_region_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CollectionView but = sender as CollectionView;
            if (but != null)
            {
                // Opens the devices page for the tapped subregion, then clears the selection so
                // the same item fires SelectionChanged again on its next tap.
                DevGroup selGroup = but.SelectedItem as DevGroup;
                if (selGroup != null)
                {
                    //更新界面
                    Navigation.PushAsync(new Home.Region.HomeRegionDevicesPage(selGroup));                 
                    ((CollectionView)but).SelectedItem = null;
                }
            }
        }
    }
}
