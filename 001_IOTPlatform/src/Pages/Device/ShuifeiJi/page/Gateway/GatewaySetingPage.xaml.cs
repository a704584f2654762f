/*
 * Lists the gateways of one device and opens pages to add or edit them. When the page appears, the
 * gateways are fetched from the API once, and again whenever IsDataReUpdate has been set to true.
 * The add and edit pages receive this page along with the device id. Fetched items are copied into
 * SFJGatewayModel objects and bound to the list on the main thread. API errors and exceptions are
 * shown as short alerts instead.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Model;
using IOTPlatform.Services;
using zaldeVia.Services;

namespace IOTPlatform.Pages.Setting
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySetingPage : ContentPage, IDataUpdatable
    {
        int m_deviceId = 0;
        /// <summary>
        /// Load-once flag: 0 until the first fetch attempt finishes, then 1, even if that attempt
        /// failed.
        /// </summary>
        int m_dataLoad = 0;
        public GatewaySetingPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
        }

        public bool IsDataReUpdate { get; set; } = false;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // CompareExchange with 0 and 0 only reads the flag atomically. The fetch runs on the
            // first appearance or when a reload was requested.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0 || IsDataReUpdate)
            {
                await RequestGatewayData();
                // Both flags change only after the awaited fetch returns, so a request made during
                // the fetch is cleared too.
                IsDataReUpdate = false;
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        void IbtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        public async Task RequestGatewayData()
        {
            try
            {
                ArrayResult<SFJGateway> re = await ApiClient.GetInstance().GetWaterFertilizerGatewaysAsync(m_deviceId);
                // Status 0 is success. A null Result leaves the current list unchanged.
                if (re.Status == 0)
                {
                    var result = re.Result;
                    if (result != null)
                    {
                        var sources = new List<SFJGatewayModel>();
                        foreach (var item in result)
                        {
                            var gateway = new SFJGatewayModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                Mac = item.Mac,
                                LinkMode = item.LinkMode,
                                SerialPort = item.SerialPort,
                                OfflineLimit = item.OfflineLimit,
                                Category = item.Category,
                            };
                            sources.Add(gateway);
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lvw_gateway.ItemsSource = sources;
                        });
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(re.Msg);
                }
            }
            catch (Exception)
            {
                // Every exception, not only network failures, shows the same network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void AddGateway_Tapped(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AddGatewayPage(m_deviceId, this));
        }

        void lvw_gateway_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var gateway = e.Item as SFJGatewayModel;
            if (gateway != null)
            {
                // 转到网关编辑界面
                Navigation.PushAsync(new GatewayInfoPage(m_deviceId, gateway, this));
            }
            // Clears the selection so the row does not stay highlighted after tapping it.
            lvw_gateway.SelectedItem = null;
        }
    }
}
