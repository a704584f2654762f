/*
 * Shows the measurement points of one LED device, grouped by region. Each time the page appears,
 * it fetches points for regions 1 through the region count one after another. Each non-null array
 * is stored by region id in a concurrent dictionary, and a RegionViewModel built from that
 * dictionary is bound to the list view. Deleting a point calls the API and then reloads everything
 * the same way. Tapping a point, or a group's add button, pushes a detail or add page that
 * receives the device id, the view model's grouped rows and the parent reload callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Home.LED;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDDevicePage : ContentPage
    {
        /// <summary>
        /// Keyed by region id, starting at 1. It is cleared before each reload so that deleted
        /// points, and regions that now fail to load, do not linger. TryAdd ignores a duplicate
        /// key.
        /// </summary>
        private readonly ConcurrentDictionary<int, LedRegionPoint[]> m_regionPointsDict = new ConcurrentDictionary<int, LedRegionPoint[]>();

        private bool m_disposed = false;
        private readonly int m_devId;
        private readonly string m_devName;
        private readonly int m_regionCount;

        /// <summary>
        /// Not called on this page; it is handed on to the detail and add pages.
        /// </summary>
        private IDataUpdatable m_parentReload;

        public LEDDevicePage(int ledId, string devName, int reginCount, IDataUpdatable dataReload)
        {
            InitializeComponent();
            m_devId = ledId;
            m_devName = devName;
            m_regionCount = reginCount;
            m_parentReload = dataReload;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            this.lblTitle.Text = m_devName;
            // Reloads on every appearance, so returning from a pushed page shows fresh data.
            await InitPageData();
        }

        /// <summary>
        /// 初始化页面数据
        /// </summary>
        /// <returns></returns>
        private async Task InitPageData()
        {
            this.m_regionPointsDict.Clear();
            // With a region count of 3, the loop requests regions 1, 2 and 3 in order, awaiting
            // each before the next. A count of zero or less makes no request and binds an empty
            // dictionary.
            int m_regionRowId = 0;
            for (int i = 0; i < m_regionCount; i++)
            {
                var regionId = ++m_regionRowId;
                await InitRegionPoints(regionId);
            }
            // Bound only after every request has finished, so the list shows nothing new until
            // then.
            this.region_listview.BindingContext = new RegionViewModel(m_regionPointsDict);
        }

        /// <summary>
        /// 初始化区域测点
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns></returns>
        private async Task InitRegionPoints(int regionId)
        {
            try
            {
                // Any exception here lands in the catch below. That region is then absent from the
                // dictionary, while the remaining regions still load.
                ArrayResult<LedRegionPoint> result = await ApiClient.GetInstance().GetLEDRegionPointsAsync(m_devId, regionId);
                if (result.Result != null)
                {
                    LedRegionPoint[] arr = result.Result;
                    if (arr != null)
                        this.m_regionPointsDict.TryAdd(regionId, arr);
                }
            }
            catch(Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The flag makes only the first click pop the page, so a double tap cannot pop two
            // pages.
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
        /// 删除测点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            // A user whose Level is above 3 is refused; lower levels may delete.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            ImageButton imagebutton = sender as ImageButton;
            if (imagebutton != null)
            {
                // The button sits in a list row, so its binding context is that row's point, which
                // supplies the region and id.
                LedRegionPoint bindingContext = imagebutton.BindingContext as LedRegionPoint;
                if (bindingContext == null) return;
                Result result = await ApiClient.GetInstance().DeleteLEDPointsAsync(m_devId, bindingContext.Region, bindingContext.Id);
                // Status 0 means success; the whole page is then refetched rather than one item
                // being removed.
                if (result.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    await InitPageData();
                }
                else
                {
                    // Falls back to a generic failure text when the server sends no message.
                    DependencyService.Get<IMessage>().ShortAlert(string.IsNullOrEmpty(result.Msg) ? "删除失败" : result.Msg);
                }
            }
        }

        private void region_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listview = sender as ListView;
            if (listview != null)
            {
                RegionViewModel viewModel = listview.BindingContext as RegionViewModel;
                if (viewModel != null)
                {
                    ObservableCollection<RegionsGroup> regionRowList = viewModel.RegionRowList;
                    // Only taps on point items navigate; other item types are ignored.
                    LedRegionPoint region = e.Item as LedRegionPoint;
                    if (region != null)
                        Navigation.PushAsync(new LEDPointRegionDetailPage(m_devId, region, regionRowList, m_parentReload));
                }
            }
        }

        private void Add_ImageButton_Clicked(object sender, EventArgs e)
        {
            ImageButton imageButton = sender as ImageButton;
            if (imageButton != null)
            {
                // The add button sits in a group header, so its binding context is the
                // RegionsGroup, not a point.
                RegionsGroup region = imageButton.BindingContext as RegionsGroup;
                if (region == null) return;
                RegionViewModel viewModel = region_listview.BindingContext as RegionViewModel;
                if (viewModel != null && viewModel != null)
                {
                    Navigation.PushAsync(new AddLEDPointRegionIdPage(m_devId, region, viewModel.RegionRowList, m_parentReload));
                }
            }
        }
    }
}
