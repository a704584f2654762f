/*
 * Settings menu for a water-fertilizer device. It shows the given name as the title and keeps the
 * device id. Each tap handler opens one settings page (trigger, gateway or PLC point) and passes
 * it that id.
 */
using IOTPlatform.Pages.Device.ShuifeiJi.set;
using IOTPlatform.Pages.Setting;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.page
{
    /// <summary>
    /// 水肥机系统设置
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuifeiJiSettingPage : ContentPage
    {
        /// <summary>
        /// Set only in the constructor; every settings page opened from here receives this same id.
        /// </summary>
        private int m_deviceId; // 设备id

        public ShuifeiJiSettingPage(int devId, string name)
        {
            InitializeComponent();
            // The title shows the name the caller passed in, not one fetched by this page.
            lbl_title.Text = name;
            m_deviceId = devId;
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 触发器设置
        /// </summary>
        private void Trigger_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SFJTriggerPage(m_deviceId));
        }

        /// <summary>
        /// 网关设置
        /// </summary>
        private void Gateway_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new GatewaySetingPage(m_deviceId));
        }

        /// <summary>
        /// PLC点位设置
        /// </summary>
        private void PLCPoint_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PLCPointSetingPage(m_deviceId));
        }
    }
}
