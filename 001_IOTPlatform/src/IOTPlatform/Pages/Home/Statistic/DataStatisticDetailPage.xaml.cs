/*
 * Shows statistics for one item, the `Statistics` object passed to the constructor, as a total
 * plus a list of values, for a chosen period: a date span, one month or one day. The user taps a
 * condition in a popup list, which sets `m_selectIndex`. `UpdateSelectModel` then shows the
 * matching input grid and list view. The save button calls `InitData`, which routes the selected
 * mode to one of three `ApiClient` queries. Each query fills one of two reused lists, sums its
 * values into `lbl_acount` and rebinds the visible list view on the main thread.
 */
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using zaldeVia.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.Statistic
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps do not pop further pages
        /// off the navigation stack.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Condition choices keyed by the mode constants; it holds only keys 0, 1 and 2, so
        /// `Con_one_year` has no entry and never appears in the popup list.
        /// </summary>
        private ConcurrentDictionary<int, ConditionName> m_modelDict = new ConcurrentDictionary<int, ConditionName>();
        /// <summary>
        /// Mode ids; `m_selectIndex` is compared against these. The popup lists entries in key
        /// order, so a row's index equals its constant.
        /// </summary>
        public const int Con_one_year = 3;
        public const int Con_two_month = 2;
        public const int Con_three_day = 1;
        public const int Con_four_datespan = 0;
        /// <summary>
        /// Reused backing lists: month and date-span results go to `m_dayValueList`, day results to
        /// `m_timeValueList`; each query clears its list before filling it.
        /// </summary>
        private List<DayValue> m_dayValueList = new List<DayValue>();
        private List<TimeValue> m_timeValueList = new List<TimeValue>();
        private Api.Models.Statistics m_statistics;
        /// <summary>
        /// Defaults to 0, which is `Con_four_datespan`, so the page starts in date-span mode.
        /// </summary>
        private int m_selectIndex;

        public DataStatisticDetailPage(Api.Models.Statistics model)
        {
            InitializeComponent();
            m_statistics = model;
            // Only these three modes are offered; `TryAdd` cannot fail here because each key is
            // distinct.
            m_modelDict.TryAdd(Con_four_datespan, new ConditionName { Id = Con_four_datespan, Name = "时间段统计" });
            m_modelDict.TryAdd(Con_two_month, new ConditionName { Id = Con_two_month, Name = "月统计" });
            m_modelDict.TryAdd(Con_three_day, new ConditionName { Id = Con_three_day, Name = "日统计" });
            BindingContext = model;
            // Date-span mode starts as the last three days up to now, matching the default
            // `m_selectIndex` of 0, so the first `InitData` queries that range.
            start_day.Date = DateTime.Now.AddDays(-3);
            end_day.Date = DateTime.Now;

            // Runs without awaiting; it issues the initial query for the default mode while
            // construction finishes.
            InitData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resets the day picker to today every time the page appears.
            picker_day.Date = DateTime.Now;
            // Passing `false` keeps any rows already loaded, so returning from a sub-page does not
            // blank the list.
            UpdateSelectModel(m_selectIndex, false);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The flag check and the pop happen together under the lock, so only the first back
            // tap pops the page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Shows the input grid and list view for a mode and hides the rest. When `clearList` is
        /// true it drops the bound rows so old results from another mode do not show. The year case
        /// leaves the header visibility as it was.
        /// </summary>
        private void UpdateSelectModel(int typeIndex, bool clearList)
        {
            switch (typeIndex)
            {
                case Con_one_year:// year
                    grid_year.IsVisible = true;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = false;
                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = false;
                    break;
                case Con_two_month:// month
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = true;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = false;
                    month_timespan_header.IsVisible = true;
                    day_header.IsVisible = false;
                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = true;
                    if (clearList)
                    {
                        listview_month_span.ItemsSource = null;
                    }
                    break;
                case Con_three_day:
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = true;
                    grid_times.IsVisible = false;
                    month_timespan_header.IsVisible = false;
                    day_header.IsVisible = true;
                    listview_day.IsVisible = true;
                    if (clearList)
                    {
                        listview_day.ItemsSource = null;
                    }
                    listview_month_span.IsVisible = false;
                    break;
                case Con_four_datespan://date timespan
                    grid_year.IsVisible = false;
                    grid_month.IsVisible = false;
                    grid_day.IsVisible = false;
                    grid_times.IsVisible = true;
                    month_timespan_header.IsVisible = true;
                    day_header.IsVisible = false;
                    listview_day.IsVisible = false;
                    listview_month_span.IsVisible = true;
                    if (clearList)
                    {
                        listview_month_span.ItemsSource = null;
                    }
                    break;
            }
            // Every mode change hides the no-data label and blanks the total until a new query
            // fills them.
            lbl_nodata.IsVisible = false;
            lbl_acount.Text = "";

            // Puts the chosen condition's name in the selector entry. For 3 (year) there is no
            // dictionary entry, so `value` is null and the text stays unchanged.
            if (typeIndex >= 0)
            {
                ConditionName value;
                m_modelDict.TryGetValue(typeIndex, out value);
                if (value != null)
                {
                    one_entry_ld2.Text = value.Name;
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionDataView(false);
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await InitData();
        }

        /// <summary>
        /// Clears both result lists, then queries by the current mode. Any exception is swallowed
        /// here; the query methods report their own errors.
        /// </summary>
        private async Task InitData()
        {
            try
            {
                m_timeValueList.Clear();
                m_dayValueList.Clear();

                switch (m_selectIndex)
                {
                    case Con_two_month:
                        DateTime m1 = picker_month.Date;
                        await GetStatisticDataMonth(m_statistics.Id, m1.Year, m1.Month);
                        break;
                    case Con_three_day:
                        DateTime d1 = picker_day.Date;
                        // The day is sent as a formatted date string, while month mode sends the
                        // year and month as integers.
                        await GetStatisticDataDay(m_statistics.Id, d1.ToString("yyyy-MM-dd "));
                        break;
                    case Con_four_datespan:
                        DateTime start = start_day.Date;
                        DateTime end = end_day.Date;
                        // A start date after the end date shows a short alert and returns before
                        // any request, leaving the lists empty. Equal dates are allowed and query
                        // a single day.
                        if (start.CompareTo(end) > 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                            return;
                        }
                        await GetStatisticDataDateSpan(m_statistics.Id, start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
                        break;
                    // Year mode reads the entry text but issues no request.
                    case Con_one_year:
                        string y = entry_year.Text;
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fetches one day's time values. On `Status` 0 with rows, it stamps the item's unit on
        /// each row and sums them. For example, values 1.5 and 2.5 give a total label of "4"
        /// followed by the unit. On `Status` -2 it shows a login-timeout alert, clears `Islogin`
        /// and pops to the root page. Other statuses show the server's `Msg`, and an exception
        /// shows a network-problem alert.
        /// </summary>
        public async Task GetStatisticDataDay(string id, string day)
        {
            try
            {
                m_timeValueList.Clear();
                ArrayResult<TimeValue> r = await ApiClient.GetInstance().GetStatisticsDay(id, day);
                if (r.Status == 0)
                {
                    TimeValue[] list = r.Result;
                    if (list != null && list.Length > 0)
                    {
                        double subValue = 0;
                        for (int i = 0; i <= list.Length - 1; i++)
                        {
                            TimeValue v = list[i];
                            v.Unit = m_statistics.Unit;
                            m_timeValueList.Add(v);
                            subValue += v.Value;
                        }
                        // UI updates are marshalled to the main thread because this may resume on
                        // another thread after the await.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_day.IsVisible = true;
                            // Setting null first forces the list view to rebind, because the same
                            // `m_timeValueList` instance is assigned again each time.
                            listview_day.ItemsSource = null;
                            listview_day.ItemsSource = m_timeValueList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_day.IsVisible = false;
                    }
                }
                else if (r.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(r.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Same flow as the day query, but it calls the month endpoint with the integer year and
        /// month and fills `m_dayValueList`, which is shown in `listview_month_span`.
        /// </summary>
        public async Task GetStatisticDataMonth(string id, int year, int month)
        {
            try
            {
                m_dayValueList.Clear();
                ArrayResult<DayValue> r = await ApiClient.GetInstance().GetStatisticsMonth(id, year, month);
                if (r.Status == 0)
                {
                    DayValue[] list = r.Result;
                    if (list != null && list.Length > 0)
                    {
                        double subValue = 0;
                        for (int i = 0;i<=list.Length-1;i++)
                        {
                            DayValue v = list[i];
                            v.Unit = m_statistics.Unit;
                            m_dayValueList.Add(v);
                            subValue += v.Value;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_month_span.IsVisible = true;
                            // Null-then-reassign makes the reused `m_dayValueList` instance
                            // rebind.
                            listview_month_span.ItemsSource = null;
                            listview_month_span.ItemsSource = m_dayValueList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible =true;
                        listview_month_span.IsVisible = false;
                    }
                }
                else if (r.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(r.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Same flow as the month query for an inclusive start and end day given as yyyy-MM-dd
        /// strings. It shares `m_dayValueList` and `listview_month_span` with month mode.
        /// </summary>
        public async Task GetStatisticDataDateSpan(string id, string startDay, string endDay)
        {
            try
            {
                m_dayValueList.Clear();
                ArrayResult<DayValue> r = await ApiClient.GetInstance().GetStatisticsDateSpan(id, startDay, endDay);
                if (r.Status == 0)
                {
                    DayValue[] list = r.Result;
                    if (list != null && list.Length > 0)
                    {
                        double subValue = 0;
                        for (int i = 0; i <= list.Length - 1; i++)
                        {
                            DayValue v = list[i];
                            v.Unit = m_statistics.Unit;
                            m_dayValueList.Add(v);
                            subValue += v.Value;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_acount.Text = subValue.ToString() + m_statistics.Unit;
                            listview_month_span.IsVisible = true;
                            listview_month_span.ItemsSource = null;
                            listview_month_span.ItemsSource = m_dayValueList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_month_span.IsVisible = false;
                    }
                }
                else if (r.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(r.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Always hides the soft keyboard first. Hiding the popup also unfocuses the selector
        /// entry, so focusing it again later re-raises `Focused` and reopens the list.
        /// </summary>
        private void ShowConditionDataView(bool show)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                one_entry_ld2.Unfocus();
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void one_entry_ld2_Focused(object sender, FocusEventArgs e)
        {
            // Builds the popup rows sorted by key (0, 1, 2), so row index matches the mode
            // constant that `condition_listview_ItemTapped` reads back.
            condition_listview.ItemsSource = m_modelDict.OrderBy(o => o.Key).ToDictionary(p => p.Key, p => p.Value).Select(p => p.Value).ToList();
            ShowConditionDataView(true);
        }

        /// <summary>
        /// Opens the detail page for the tapped day's date. Clearing the selection afterwards lets
        /// the same row be tapped again.
        /// </summary>
        private void listview_month_span_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            DayValue model = e.Item as DayValue;
            if (model != null)
            {
                Navigation.PushAsync(new StatisticSubDetailPage(m_statistics, model.Day));
            }
            listview_month_span.SelectedItem = null;
        }

        private void condition_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ShowConditionDataView(false);
            // The row index is used directly as the mode id, which relies on the key-ordered list
            // built in `one_entry_ld2_Focused`. Choosing a mode only switches the view; the data
            // loads when save is pressed.
            m_selectIndex = e.ItemIndex;
            UpdateSelectModel(m_selectIndex, true);
        }
    }
}
