/*
 * Searches a list of lands by name or crop and opens a detail page for the chosen one. The
 * constructor takes the list, group and parent reload flag, and every query filters that shared
 * list. When the page appears and the parent reports data needs updating, the list is refetched
 * for the group and the current search is reapplied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Pages.Map;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapLandSearchPage : ContentPage
    {
        private bool m_disposed;
        /// <summary>
        /// Replaced in the constructor by the caller's list itself, so clearing and refilling it
        /// here also changes the caller's list.
        /// </summary>
        private List<Land> m_devices = new List<Land>();
        private DevGroup m_currentGroup;
        private IDataUpdatable m_parentReload;

        public MapLandSearchPage(List<Land> list, DevGroup group, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_devices = list;
            m_currentGroup = group;
            m_parentReload = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lvwDevices.SelectedItem = null;
            entContent.Focus();
            // LandsInfoPage receives the same parent object, so a change made there can trigger a
            // reload when this page reappears.
            if (m_parentReload.IsDataReUpdate)
            {
                await InitLandsMapAsync(m_currentGroup);
            }
        }


        private async Task InitLandsMapAsync(DevGroup group)
        {
            // Cleared before the request, so a failed call or non-zero status leaves the search
            // list empty.
            m_devices.Clear();
            try
            {
                ArrayResult<Land> status = await ApiClient.GetInstance().GetlandInfoAsync(group.Id);
                if (status.Status == 0 && status.Result != null)
                {
                    foreach (var item in status.Result)
                    {
                        // Lands whose GroupId is 1 are left out of the search results.
                        if (item.GroupId != 1)
                        {
                            m_devices.Add(item);
                        }
                    }

                    // Results stay empty until the search box holds text, matching what
                    // Enty_TextChanged does.
                    lvwDevices.ItemsSource = null;
                    if (!string.IsNullOrEmpty(entContent.Text))
                    {
                        lvwDevices.ItemsSource = Query(entContent.Text.Trim()).ToList();
                    }
                }
            }
            catch (System.Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号或网络异常");
            }
        }

        void IbtnBack_Click(object sender, System.EventArgs e)
        {
            lock (this)
            {
                // The flag is set once and never reset, so later taps on back do nothing after the
                // first pop.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(entContent.Text))
            {
                lvwDevices.ItemsSource = null;
                return;
            }

            // The list is cleared before the new results are assigned, so it rebuilds even if the
            // results look unchanged.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = Query(entContent.Text.Trim()).ToList();
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Land;

            if (item != null)
            {
                Navigation.PushAsync(
                    new LandsInfoPage(item, m_parentReload));
            }

            // Clearing the selection lets the same land be tapped again to reopen its page.
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// Matches are case-sensitive substring checks, so "corn" matches a crop of "sweetcorn" but
        /// not "Corn".
        /// </summary>
        private IEnumerable<Land> Query(string text)
        {
            // 按条件进行筛选，目前只处理地块名称，地块作物
            return m_devices.Where(item => item.Name.Contains(text) || item.Crop.Contains(text));
        }
    }
}
