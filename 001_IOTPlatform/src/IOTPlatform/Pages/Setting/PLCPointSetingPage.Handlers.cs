/*
 * Reads and writes a water-fertilizer device's equipment config. Each appearance loads the config
 * and copies its flags and text into the page's checkboxes and entries. Save builds a new config
 * from those controls, puts it back, and on success pops the page and shows a toast. Focusing the
 * tank volume entry opens a pop-up list; picking an item fills the entry and closes the list.
 */
using System;
using Iiot.Api;
using IOTPlatform.Api.Models;
using zaldeVia.Services;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Setting
{
    public partial class PLCPointSetingPage
    {
        /// <summary>
        /// Device whose config is loaded and saved; set only by the constructor.
        /// </summary>
        private int m_deviceId; // 设备id

        public PLCPointSetingPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
        }

        /// <summary>
        /// Runs on every appearance, so the controls are reset to the server's copy whenever the
        /// page comes back into view.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var dt = await ApiClient.GetInstance().GetWaterFertilizerWFMConfigDataAsync(m_deviceId);
                // Success requires status 0 and a non-null result; anything else shows the
                // server's message and leaves the controls as they were.
                if (dt.Status == 0 && dt.Result != null)
                {
                    WfmConfig config = dt.Result;
                    liul_box.IsChecked = config.FlowMeter;
                    guolv_box.IsChecked = config.Filter;
                    yali_cbox.IsChecked = config.PressureGauge;
                    ph1_cbox.IsChecked = config.PH1;
                    ph2_cbox.IsChecked = config.PH2;
                    ec1_cbox.IsChecked = config.EC1;
                    ec2_cbox.IsChecked = config.EC2;
                    // Pump delay and tank volume are text, shown and later sent as raw strings.
                    entry_time.Text = config.PumpDelay;
                    entry_volume.Text = config.TankVolume;
                    a_cbox.IsChecked = config.AChannel;
                    b_cbox.IsChecked = config.BChannel;
                    c_cbox.IsChecked = config.CChannel;
                    d_cbox.IsChecked = config.DChannel;
                    e_cbox.IsChecked = config.EChannel;
                    f_cbox.IsChecked = config.FChannel;
                    g_cbox.IsChecked = config.GChannel;
                    h_cbox.IsChecked = config.HChannel;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(dt.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Save_Tapped(object sender, EventArgs e)
        {
            // Every field is read from the controls at save time; nothing from the last load is
            // reused.
            WfmConfig config = new WfmConfig
            {
                FlowMeter = liul_box.IsChecked,
                Filter = guolv_box.IsChecked,
                PressureGauge = yali_cbox.IsChecked,
                PH1 = ph1_cbox.IsChecked,
                PH2 = ph2_cbox.IsChecked,
                EC1 = ec1_cbox.IsChecked,
                EC2 = ec2_cbox.IsChecked,
                PumpDelay = entry_time.Text,
                TankVolume = entry_volume.Text,
                AcidChannel = suan_cbox.IsChecked,      //酸通道固定开启
                AChannel = a_cbox.IsChecked,
                BChannel = b_cbox.IsChecked,
                CChannel = c_cbox.IsChecked,
                DChannel = d_cbox.IsChecked,
                EChannel = e_cbox.IsChecked,
                FChannel = f_cbox.IsChecked,
                GChannel = g_cbox.IsChecked,
                HChannel = h_cbox.IsChecked
            };
            try
            {
                Result dt = await ApiClient.GetInstance().PutWaterFertilizerWFMConfigDataAsync(m_deviceId, config);
                if (dt.Status == 0)
                {
                    // The pop is awaited first, so the success toast appears over the previous
                    // page.
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(dt.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception during the save shows this generic notice and keeps the page open
                // with its edits.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The background, group view and list are always shown and hidden together.
        /// </summary>
        private void ShowPopView(bool show)
        {
            bgStack.IsVisible = show;
            groupView.IsVisible = show;
            pop_listview.IsVisible = show;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopView(false);
        }

        /// <summary>
        /// Focusing the volume entry is what opens the pop-up list.
        /// </summary>
        private void Volume_Focused(object sender, FocusEventArgs e)
        {
            ShowPopView(true);
        }

        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // A null selection only closes the list and leaves the entry unchanged.
            if (e.SelectedItem != null)
            {
                // The item's ToString is used as the volume, so an item 500 gives "500".
                entry_volume.Text = e.SelectedItem.ToString();
            }
            ShowPopView(false);
        }

        private object LoadPeifangTemplate()
        {
            var name = new Label { FontSize = 15, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };
            // Path "." binds the label to the whole item, so each row shows the item itself.
            name.SetBinding(Label.TextProperty, ".");
            return new ViewCell { View = name };
        }
    }
}
