/*
 * Loads linkage control entries from the API, shows them in a ListView, and opens detail or add
 * pages when the user taps. OnAppearing calls GetLinkages when no load has finished since the page
 * last disappeared, or when IsDataReUpdate is set. GetLinkages rebuilds the display models and an
 * Id-keyed dictionary of raw records, then rebinds the list on the main thread. Status -2 logs the
 * user out and returns to the root page; other failures show a short toast. The detail and add
 * pages are given this page as their IDataUpdatable.
 */
using FFImageLoading.Forms;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Link
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreLinkPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set to 0 until a load completes during the current appearance, then 1. Because
        /// OnDisappearing sets it back to 0, the list reloads on every return to the page.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Keyed by record Id; TryAdd keeps the first record if an Id repeats.
        /// </summary>
        private Dictionary<int, LinkageBrif> m_triggerDataDict = new Dictionary<int, LinkageBrif>();
        private List<SetItemListModel> m_modelDataList = new List<SetItemListModel>();
        /// <summary>
        /// Stops the back button from popping twice; nothing shown resets it.
        /// </summary>
        private bool m_disposed;

        public OneMoreLinkPage()
        {
            InitializeComponent();
        }

        public bool IsDataReUpdate { get; set; }

        #region overrides method

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Example: on first show the flag is 0, so the list loads and the flag becomes 1.
            // Leaving sets it to 0, so the next appearance loads again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await GetLinkages();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A second tap, or a tap while the pop is still running, finds the flag set and
                // does nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        #endregion

        #region Public method

        /// <summary>
        /// 获取联动控制组件列表
        /// </summary>
        public async Task GetLinkages()
        {
            try
            {
                // Both collections are cleared before the request, so if it fails they stay empty.
                m_modelDataList.Clear();
                m_triggerDataDict.Clear();
                var result = await ApiClient.GetInstance().GetLinkPageAsync(1, 1000);
                if (result.Status == 0)
                {
                    if (result.Result.Length != 0)
                    {
                        foreach (var item in result.Result)
                        {
                            // "F" formats as fixed-point using the culture's default decimals. For
                            // example, a Param1 of 5 becomes "5.00" where that default is two.
                            string paramMin = string.Format("{0:F}", item.Param1);
                            string paramMax = string.Format("{0:F}", item.Param2);

                            // Condition 0 gets a fixed text, condition 1 embeds both thresholds,
                            // and any other value shows "NULL".
                            string criteri = item.Condition switch
                            {
                                0 => "下雨关阀",
                                1 => "低于" + paramMin + "开阀，高于" + paramMax + "关阀",
                                _ => "NULL",
                            };

                            SetItemListModel itemMode = new SetItemListModel
                            {
                                Id = item.Id,
                                Used = item.IsEnabled,
                                Name = item.Name,
                                AlmMode = item.AlarmMode,
                                DeviceName = $"{item.DeviceName}{"—"}{item.PointName}",
                                Criteria = criteri
                            };

                            m_modelDataList.Add(itemMode);
                            m_triggerDataDict.TryAdd(item.Id, item);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Setting null first makes the ListView rebuild, since the same List
                            // instance is assigned again. In the empty branch this shows an empty
                            // list.
                            lv_trigger.ItemsSource = null;
                            lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lv_trigger.ItemsSource = null;
                            lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #endregion

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SetItemListModel item)
            {
                // Passes this page so the detail page holds a reference back to it.
                Navigation.PushAsync(new OneMoreInfoPage(item.Id, this));
            }

            // Clearing the selection lets the same row be tapped again. The resulting ItemSelected
            // event has a null item, which the type check above skips.
            lv_trigger.SelectedItem = null;
        }

        /// <summary>
        /// 添加联动控制组件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddOneMorePage(this));
        }
    }
}
