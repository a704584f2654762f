/*
 * Fetches the lands of one water-fertilizer device from the API, sorts each land into one of four
 * status buckets, and shows one bucket at a time in a list under four tappable header labels.
 * OnAppearing loads the data on the first showing, or again when IsDataReUpdate is true, and then
 * redraws the current tab. Header taps change m_currentStatus and redraw from the cached
 * m_landDatas without a new request. Selecting a land opens its detail page, and a button opens
 * the add-land page.
 */
using IOTPlatform.Api.Models;
using IOTPlatform.Pages.Device.ShuifeiJi.@set;
using IOTPlatform.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace IOTPlatform.Pages.Setting
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandSetingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// The values are the single bit values that RequestSFJLandData tests in a land's status:
        /// bit 0 is 1, bit 1 is 2 and bit 2 is 4. Here they serve only as dictionary keys and tab
        /// identifiers and are never combined.
        /// </summary>
        public enum SFJLandStatus
        {
            Normal = 0,
            LowHumi = 1, //湿度过低
            HighHumi = 2, //湿度过高
            Irrigating = 4, //正在灌溉
        }
        /// <summary>
        /// Stays 0 until the first load attempt finishes, then becomes 1 whether or not that
        /// request succeeded, so a failed first load is not retried unless IsDataReUpdate is set.
        /// </summary>
        private int m_dataLoad;
        int m_deviceId;
        public bool IsDataReUpdate { get; set; }
        /// <summary>
        /// Maps each status to its sorted lands. It is empty after a failed or error response,
        /// because RequestSFJLandData clears it first.
        /// </summary>
        Dictionary<SFJLandStatus, List<SFJLand>> m_landDatas = new Dictionary<SFJLandStatus, List<SFJLand>>();
        SFJLandStatus m_currentStatus;
        public LandSetingPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
            // The watering tab is selected first.
            m_currentStatus = SFJLandStatus.Irrigating;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // For example, the first appearance always loads. Coming back from a pushed page
            // reloads only if IsDataReUpdate has been set to true in the meantime.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestSFJLandData();
                UpdateSelectViews(m_currentStatus);
                // Resetting the flag lets later appearances reuse the cached buckets.
                IsDataReUpdate = false;
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        public async System.Threading.Tasks.Task RequestSFJLandData()
        {
            try
            {
                // Clearing before the request means a failure leaves no stale buckets, and the
                // list view then shows nothing.
                m_landDatas.Clear();
                var r = await Iiot.Api.ApiClient.GetInstance().GetWaterFertilizerLandsAsync(m_deviceId);
                if (r.Status == 0)
                {
                    var lands = r.Result;
                    if (lands != null)
                    {
                        var normals = new List<SFJLand>();
                        var humiLows = new List<SFJLand>();
                        var humiHighs = new List<SFJLand>();
                        var watterings = new List<SFJLand>();
                        foreach (var land in lands)
                        {
                            var status = land.Status;
                            // Decodes three independent bits, which can be set together. For
                            // example, a status of 5 (binary 101) sets both low humidity and
                            // watering, and a status of 3 sets both low and high humidity.
                            bool isHumiLow = (status & 0x01) == 0x01;
                            bool isHumiHigh = ((status >> 1) & 0x01) == 0x01;
                            bool isWattering = ((status >> 2) & 0x01) == 0x01;
                            // The if chain gives priority to watering, then high humidity, then
                            // low humidity, so each land goes into exactly one bucket. A status of
                            // 5 lands in watterings and a status of 3 in humiHighs.
                            if (isWattering)
                            {
                                watterings.Add(land);
                            }
                            else if (isHumiHigh)
                            {
                                humiHighs.Add(land);
                            }
                            else if (isHumiLow)
                            {
                                humiLows.Add(land);
                            }
                            else
                            {
                                normals.Add(land);
                            }
                        }
                        // Each bucket is sorted by ascending OrderNo. List.Sort is not stable, so
                        // lands with equal OrderNo may appear in any relative order.
                        normals.Sort((X, Y) =>
                        {
                            return X.OrderNo.CompareTo(Y.OrderNo);
                        });
                        watterings.Sort((X, Y) =>
                        {
                            return X.OrderNo.CompareTo(Y.OrderNo);
                        });
                        humiLows.Sort((X, Y) =>
                        {
                            return X.OrderNo.CompareTo(Y.OrderNo);
                        });
                        humiHighs.Sort((X, Y) =>
                        {
                            return X.OrderNo.CompareTo(Y.OrderNo);
                        });
                        // The dictionary was cleared at the start of this call, so each key is
                        // added once here.
                        m_landDatas.TryAdd(SFJLandStatus.Normal, normals);
                        m_landDatas.TryAdd(SFJLandStatus.Irrigating, watterings);
                        m_landDatas.TryAdd(SFJLandStatus.LowHumi, humiLows);
                        m_landDatas.TryAdd(SFJLandStatus.HighHumi, humiHighs);
                    }
                }
                else
                {
                    // A non-zero Status is treated as a server-side failure, and the server's
                    // message is shown.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(r.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed network call, is reported with the same fixed
                // weak-network message.
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }
        private void AddLand_Tapped(object sender, EventArgs e)
        {
            // When AddLandPage is popped, OnAppearing runs again, and the list refreshes only if
            // IsDataReUpdate is true by then.
            this.Navigation.PushAsync(new AddLandPage(m_deviceId, this));
        }
        /// <summary>
        /// The chosen header turns blue and underlined while the other three turn grey. The default
        /// branch covers Normal.
        /// </summary>
        private void UpdateSelectViews(SFJLandStatus status)
        {
            switch (status)
            {
                case SFJLandStatus.Irrigating:
                    lbl_water.TextColor = Color.FromHex("#057BF7");
                    lbl_water.TextDecorations = TextDecorations.Underline;
                    lbl_lowTemp.TextColor = Color.Gray;
                    lbl_lowTemp.TextDecorations = TextDecorations.None;
                    lbl_highTemp.TextColor = Color.Gray;
                    lbl_highTemp.TextDecorations = TextDecorations.None;
                    lbl_normalTemp.TextColor = Color.Gray;
                    lbl_normalTemp.TextDecorations = TextDecorations.None;
                    break;
                case SFJLandStatus.LowHumi:
                    lbl_water.TextColor = Color.Gray;
                    lbl_water.TextDecorations = TextDecorations.None;
                    lbl_lowTemp.TextColor = Color.FromHex("#057BF7");
                    lbl_lowTemp.TextDecorations = TextDecorations.Underline;
                    lbl_highTemp.TextColor = Color.Gray;
                    lbl_highTemp.TextDecorations = TextDecorations.None;
                    lbl_normalTemp.TextColor = Color.Gray;
                    lbl_normalTemp.TextDecorations = TextDecorations.None;
                    break;
                case SFJLandStatus.HighHumi:
                    lbl_water.TextColor = Color.Gray;
                    lbl_water.TextDecorations = TextDecorations.None;
                    lbl_lowTemp.TextColor = Color.Gray;
                    lbl_lowTemp.TextDecorations = TextDecorations.None;
                    lbl_highTemp.TextColor = Color.FromHex("#057BF7");
                    lbl_highTemp.TextDecorations = TextDecorations.Underline;
                    lbl_normalTemp.TextColor = Color.Gray;
                    lbl_normalTemp.TextDecorations = TextDecorations.None;
                    break;
                default:
                    lbl_water.TextColor = Color.Gray;
                    lbl_water.TextDecorations = TextDecorations.None;
                    lbl_lowTemp.TextColor = Color.Gray;
                    lbl_lowTemp.TextDecorations = TextDecorations.None;
                    lbl_highTemp.TextColor = Color.Gray;
                    lbl_highTemp.TextDecorations = TextDecorations.None;
                    lbl_normalTemp.TextColor = Color.FromHex("#057BF7");
                    lbl_normalTemp.TextDecorations = TextDecorations.Underline;
                    break;
            }
            // ItemsSource is set to null first so the list rebinds even if the same list instance
            // is assigned. If the bucket is missing, for example after a failed load, the list
            // stays empty.
            Device.BeginInvokeOnMainThread(() =>
            {
                lvw_land.ItemsSource = null;
                List<SFJLand> datas;
                m_landDatas.TryGetValue(status, out datas);
                if (datas != null)
                {
                    lvw_land.ItemsSource = datas;
                }
            });
        }
        /// <summary>
        /// A Label that matches none of the four headers leaves m_currentStatus unchanged, but the
        /// views are still redrawn.
        /// </summary>
        private void Header_Tapped(object sender, EventArgs e)
        {
            Label lbl = sender as Label;
            if (lbl != null)
            {
                if (lbl == lbl_water)
                {
                    m_currentStatus = SFJLandStatus.Irrigating;
                }
                else if (lbl == lbl_lowTemp)
                {
                    m_currentStatus = SFJLandStatus.LowHumi;
                }
                else if (lbl == lbl_highTemp)
                {
                    m_currentStatus = SFJLandStatus.HighHumi;
                }
                else if (lbl == lbl_normalTemp)
                {
                    m_currentStatus = SFJLandStatus.Normal;
                }
                UpdateSelectViews(m_currentStatus);
            }
        }
        private void lvw_land_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var land = e.SelectedItem as SFJLand;
            if(land != null)
            {
                this.Navigation.PushAsync(new LandDetailPage(m_deviceId, land, this));
            }
            // Clearing the selection lets the same land be tapped again. This raises ItemSelected
            // once more with a null item, which the null check above ignores.
            lvw_land.SelectedItem = null;
        }
    }
}
