/*
 * Shows one device's flow statistics over a date range, in valve or program mode chosen from a
 * two-row popup list. The mode index m_selectIndex goes to RequestStatistics, which calls one of
 * two fetch methods. Each fetch checks the date order, queries the API with yyyy-MM-dd dates, sums
 * Flow, and binds the rows and total on the main thread. m_dataLoad gates when date changes may
 * refetch: OnAppearing sets it once loading finishes, and OnDisappearing clears it. An API status
 * of -2 clears the login flag and returns to the root page.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.set
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SFJDataStatisticPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Holds valve rows and is replaced on each successful valve fetch; program rows are bound
        /// directly and never stored here.
        /// </summary>
        private List<SFJValveStatistic> m_modelDataList = new List<SFJValveStatistic>();
        private readonly int m_deviceId;

        /// <summary>
        /// Holds 0 or 1 and is only touched through Thread.VolatileRead/VolatileWrite; 1 means this
        /// appearance has finished its first load.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Guards the back button so that repeated taps issue only one PopAsync.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Key into m_modelDict and case in RequestStatistics, where 0 is valve and 1 is program;
        /// it starts at 0, so the first load shows valve statistics.
        /// </summary>
        private int m_selectIndex;

        /// <summary>
        /// Keys match the switch in RequestStatistics, and entry_Focused lists the entries in key
        /// order, so a tapped row's index is its key.
        /// </summary>
        private readonly ConcurrentDictionary<int, Me.ConditionName> m_modelDict = new ConcurrentDictionary<int, Me.ConditionName>();

        public SFJDataStatisticPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;

            m_modelDict.TryAdd(0, new Me.ConditionName() { Id = 0, Name = "阀门统计" });
            m_modelDict.TryAdd(1, new Me.ConditionName() { Id = 1, Name = "程序统计" });

            // These assignments run before OnAppearing, while m_dataLoad is 0, so
            // date_DateSelected ignores them.
            start_day.Date = DateTime.Now.AddDays(-3);
            end_day.Date = DateTime.Now;
        }

        public bool IsDataReUpdate { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing clears m_dataLoad, so this branch runs on every appearance, not only
            // the first.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                UpdateSelectModel(m_selectIndex);
                await RequestStatistics(m_selectIndex);

                // Set only after the request completes, so date changes made during the initial
                // load do not start a second request.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private async void date_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Skips refetching until the page has loaded once in this appearance.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
                return;

            await RequestStatistics(m_selectIndex);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together make sure PopAsync is called once, even with quick
            // repeated taps.
            lock (this)
            {
                if (!m_disposed)
                {
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        public async Task GetValveStatistics()
        {
            try
            {
                var startTime = start_day.Date;
                var endTime = end_day.Date;

                // The check fails only when the start date is later, so equal dates query a single
                // day.
                if (startTime.CompareTo(endTime) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }

                m_modelDataList.Clear();
                var m_modelData = await ApiClient.GetInstance()
                    .GetWaterFertilizerStatisticValveAsync(m_deviceId, startTime.ToString("yyyy-MM-dd"), endTime.ToString("yyyy-MM-dd"));
                // Status 0 means success; a null Result leaves the previous rows and total on
                // screen.
                if (m_modelData.Status == 0)
                {
                    if (m_modelData.Result != null)
                    {
                        m_modelDataList = m_modelData.Result.ToList();
                        // For example, flows of 1.2 and 2.3 sum to 3.5 and display as "3.5" with
                        // the F1 format.
                        double sum = 0;
                        foreach (var pRecord in m_modelDataList)
                        {
                            sum += pRecord.Flow;
                        }


                        // UI changes go through the main thread; ItemsSource is set to null first
                        // so the list rebinds even when given the same list instance.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Sum.Text = string.Format("{0:F1}", sum);
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else
                {
                    // Status -2 is handled as a login timeout: alert the user, mark them logged
                    // out, then return to the root page.
                    if (m_modelData.Status == -2)
                    {
                        await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        CommonCache.GetInstance().Islogin = false;
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(m_modelData.Msg);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including one from the API call, is swallowed and shown as a
                // network-error toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task GetProgramStatistics()
        {
            try
            {
                var startTime = start_day.Date;
                var endTime = end_day.Date;

                if (startTime.CompareTo(endTime) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }

                m_modelDataList.Clear();
                var m_modelData = await ApiClient.GetInstance()
                    .GetWaterFertilizerStatisticProgramAsync(m_deviceId, startTime.ToString("yyyy-MM-dd"), endTime.ToString("yyyy-MM-dd"));
                if (m_modelData.Status == 0)
                {
                    // Program rows are bound as returned, without being copied into
                    // m_modelDataList.
                    var values = m_modelData.Result;
                    if (values != null)
                    {
                        double sum = 0;
                        foreach (var pRecord in values)
                        {
                            sum += pRecord.Flow;
                        }


                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Sum.Text = string.Format("{0:F1}", sum);
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = values;
                        });
                    }
                }
                else
                {
                    if (m_modelData.Status == -2)
                    {
                        await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        CommonCache.GetInstance().Islogin = false;
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(m_modelData.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // In valve mode the rows are SFJValveStatistic, so the cast yields null and a tap only
            // clears the selection.
            var item = e.SelectedItem as SFJProgramStatistic;
            if (item != null)
                _ = Navigation.PushAsync(new SFJProgramRecordPage(m_deviceId, item.Id));

            // Clearing the selection lets the same row be tapped again; it also raises this
            // handler with null, which the null check ignores.
            lv_statistic.SelectedItem = null;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowConditionDataView(false);
        }

        private void entry_Focused(object sender, FocusEventArgs e)
        {
            // Entries are sorted by key so that row positions line up with the dictionary keys
            // used in type_listview_ItemTapped.
            var conditionList = m_modelDict.OrderBy(o => o.Key)
                .ToDictionary(p => p.Key, p => p.Value)
                .Values.ToList();

            type_listview.ItemsSource = conditionList;

            ShowConditionDataView(true);
        }

        private void ShowConditionDataView(bool show)
        {
            // The keyboard is hidden whether the popup opens or closes, since opening starts from
            // focusing the entry.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (show)
            {
                bgStack.IsVisible = true;
                typeStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                typeStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void type_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ShowConditionDataView(false);
            // The row index is used directly as the mode key; this handler relabels and clears the
            // list but does not fetch, and BtnSave_Clicked starts the fetch.
            m_selectIndex = e.ItemIndex;
            UpdateSelectModel(m_selectIndex);
        }

        private void UpdateSelectModel(int typeIndex)
        {
            // A negative index changes nothing; an unknown key keeps the old label but still
            // clears the list.
            if (typeIndex >= 0)
            {
                m_modelDict.TryGetValue(typeIndex, out var conditionName);
                if (conditionName != null)
                {
                    type_entry.Text = conditionName.Name;
                }

                lv_statistic.ItemsSource = null;
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await RequestStatistics(m_selectIndex);
        }

        private async Task RequestStatistics(int typeIndex)
        {
            // Indexes other than 0 and 1 do nothing, leaving the list as UpdateSelectModel left
            // it.
            switch (typeIndex)
            {
                case 0:
                    await GetValveStatistics();
                    break;
                case 1:
                    await GetProgramStatistics();
                    break;
                default:
                    break;
            }
        }
    }
}
