/*
 * Loads a list of devices from the API, lets the user tick devices, and posts the ticked device
 * IDs for the two ids given to the constructor. OnAppearing reloads the list each time the page
 * shows. Each checkbox change toggles its device in a selection list shared through CommonCache.
 * The save button reads that list back and sends it, and the back button clears it and leaves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLEDRegionIdPage : ContentPage
    {
        /// <summary>
        /// Set once the back handler has run, so later taps do nothing.
        /// </summary>
        private bool m_disposed;
        private readonly int m_id;
        private readonly int m_regionId;

        /// <summary>
        /// Static, so it outlives one page; the checkbox handler replaces it with the list held by
        /// CommonCache and writes it back there.
        /// </summary>
        private static List<DeviceListItemModel> m_timingPoints = new List<DeviceListItemModel>();

        private readonly List<DeviceListItemModel> m_dataList = new List<DeviceListItemModel>();

        /// <param name="id">RegionID</param>
        /// <param name="regionId">AreaID</param>
        public AddLEDRegionIdPage(int id,int regionId)
        {
            InitializeComponent();

            // Cleared at construction so a new page does not start with a selection left in this
            // static list.
            m_timingPoints.Clear();
            m_id = id;
            m_regionId = regionId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await GetDeviceGroupData();
        }

        /// <summary>
        /// 名称获取设备组的设备数据
        /// </summary>
        public async Task GetDeviceGroupData()
        {
            try
            {
                var arrResult = await ApiClient.GetInstance().GetDevicesCategoriesAsync(3);

                // 判断用户是否超时
                if (arrResult.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                    return;
                }

                // Any status other than 0 or -2, or a null result, returns without touching the
                // list already shown.
                if (arrResult.Status != 0 || arrResult.Result == null) return;

                // Cleared before refilling because the page reloads on every appearance and would
                // otherwise duplicate rows.
                m_dataList.Clear();

                var data = arrResult.Result;

                foreach (var t in data)
                {
                    // An unparsable time falls back to a fixed placeholder, and a parsed one is
                    // reformatted, e.g. a parsed 5 March 2021 8:07 becomes "2021-03-05 08:07:00".
                    var time = DateTime.TryParse(t.Time, out var tempTime)
                         ? tempTime.ToString("yyyy-MM-dd HH:mm:ss")
                         : "1975-01-01 00:00:00";
                    var model = new DeviceListItemModel()
                    {
                        Id = t.Id,
                        ComCode = t.ComCode,
                        Name = t.Name,
                        DeviceType = t.DeviceType,
                        LastDate = time,
                        IsOnline = !t.OffAlm,
                        VideoId = t.VideoId,
                        IsVisible = true,
                        TypeId = t.TypeId,
                        DevImage = string.IsNullOrEmpty(t.Image) ? string.Empty : t.Image
                    };
                    m_dataList.Add(model);
                }
                // Resetting to null first makes the ListView rebind, since the same list instance
                // is assigned again.
                lvwDevices.ItemsSource = null;
                lvwDevices.ItemsSource = m_dataList;
            }
            catch (Exception)
            {
                // Any exception, including a failed request, only shows a short toast, and the
                // list stays as it was.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 选中状态改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The CheckBox must sit two levels below its ViewCell in the item template; any other
            // nesting yields null and the change is ignored.
            var selectedViewCell = (((sender as CheckBox)?.Parent)?.Parent) as ViewCell;
            if (selectedViewCell != null)
            {
                m_timingPoints = CommonCache.GetInstance().TimingPoints;
                var selectModel = selectedViewCell.BindingContext as DeviceListItemModel;
                // AddTimingInfo returns the same model object with PointId set to 0, so item and
                // selectModel are one instance and the Contains/Remove pair toggles it: removed
                // when present, added when absent.
                var item = AddTimingInfo(selectModel, 0);
                if (m_timingPoints.Count == 0)
                {
                    m_timingPoints.Add(item);
                }
                else if (!m_timingPoints.Contains(selectModel))
                {
                    m_timingPoints.Add(item);
                }
                else
                {
                    m_timingPoints.Remove(item);
                }


                CommonCache.GetInstance().TimingPoints = m_timingPoints;
            }
        }

        /// <summary>
        /// 保存选中的数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static DeviceListItemModel AddTimingInfo(DeviceListItemModel model, int point)
        {
            // Mutates and returns the passed model rather than a copy, which the toggle in
            // CheckBox_CheckedChanged depends on.
            model.PointId = point;
            return model;
        }

        private async void SaveTimeDevice_Clicked(object sender, EventArgs e)
        {
            //权限判断
            if (ApiClient.GetInstance().Level > 3)
            {
                // Accounts with Level above 3 are refused; Level 3 and below may save.
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
            }
            else
            {
                if (m_timingPoints != null)
                {
                    // Pushes this page's list into the cache and reads it back, so the emptiness
                    // check and the IDs both come from the cached list.
                    CommonCache.GetInstance().TimingPoints = m_timingPoints;
                    var currentPoints = CommonCache.GetInstance().TimingPoints;
                    if (currentPoints == null || currentPoints.Count == 0)
                    {
                        await DisplayAlert(string.Empty, "请选择定时设备", "确定");
                    }
                    else
                    {
                        // Only device Ids are sent, in selection order; ticking devices 12 then 7
                        // posts [12, 7].
                        var taskList = new List<int>();
                        for (int i = 0; i < currentPoints.Count; i++)
                        {
                            var model = currentPoints[i];
                            taskList.Add(model.Id);
                        }

                        try
                        {
                            Result result = await ApiClient.GetInstance().PostLEDRegionsGroups(m_id, m_regionId, taskList);
                            if (result.Status == 0)
                            {
                                await Navigation.PopAsync();
                                DependencyService.Get<IMessage>().ShortAlert("添加成功");
                                return;
                            }
                            // The page is popped on any response that does not throw; only the
                            // toast differs, showing the server's Msg when Status is not 0.
                            await Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                            return;
                        }
                        catch (Exception)
                        {
                            // On an exception the page stays open, so the user can try again.
                            DependencyService.Get<IMessage>().ShortAlert("网络信号差，请检查网络");
                        }
                    }
                }
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make the pop run once even if the button is tapped again.
            lock (this)
            {
                if (m_disposed) return;

                // Clears the shared selection so the next page opened starts with nothing ticked.
                CommonCache.GetInstance().TimingPoints.Clear();
                Navigation.PopAsync();
                m_disposed = true;
            }
        }
    }
}
