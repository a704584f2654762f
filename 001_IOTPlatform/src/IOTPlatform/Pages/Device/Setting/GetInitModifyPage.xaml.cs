/*
 * Shows a read-only status view for one device or gateway, taking values from the object returned
 * by TzSetting.GetInstance(). The constructor shows the given name, picks which section is visible
 * and fills all labels once.
 */
using Iiot.Api.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetInitModifyPage : ContentPage
    {
        /// <summary>
        /// When isShowGateway is true, GatewayEx is shown and DeviceEx hidden; when false, the
        /// reverse, so only one section is visible.
        /// </summary>
        public GetInitModifyPage(string Name,bool isShowGateway)
        {
            // This must run first, because it creates the named labels used below.
            InitializeComponent();
            this.LblDeviceName.Text = Name;
            if (isShowGateway)
            {
                this.GatewayEx.IsVisible = true;
                this.DeviceEx.IsVisible = false;
            }
            else
            {
                this.DeviceEx.IsVisible = true;
                this.GatewayEx.IsVisible = false;
            }
            // Labels are filled only here, so later setting changes appear only on a newly created
            // page.
            ReloadDatas();
        }
        private void ReloadDatas()
        {
            this.lblIsOnline.Text = TzSetting.GetInstance().IsOnline.ToString();
            this.lblMac.Text = TzSetting.GetInstance().GatewayMac;
            this.lblFrePoint.Text = TzSetting.GetInstance().FrePoint.ToString();
            // The unit is appended to the number, so a Signal of -70 shows "-70 dBm".
            this.lblSignal.Text = TzSetting.GetInstance().Signal.ToString()+" dBm";
            this.lblChannel.Text = TzSetting.GetInstance().Channel.ToString();
            // Only Power values 0, 1 and 2 set the text; any other value leaves lblPower with its
            // earlier text.
            switch (TzSetting.GetInstance().Power)
            {
                case 0:
                    this.lblPower.Text = "低";
                    break;
                case 1:
                    this.lblPower.Text = "正常";
                    break;
                case 2:
                    this.lblPower.Text = "充足";
                    break;
            }
            this.lblVersion.Text = TzSetting.GetInstance().Version;
            // A Temperature of 25 shows as "25℃".
            this.lblTemperature.Text = TzSetting.GetInstance().Temperature.ToString()+"℃";
            this.lblFrePoint1.Text = TzSetting.GetInstance().FrePoint1.ToString();
            this.lblFrePoint2.Text = TzSetting.GetInstance().FrePoint2.ToString();
            this.lblFrePoint3.Text = TzSetting.GetInstance().FrePoint3.ToString();
            this.lblFrePoint4.Text = TzSetting.GetInstance().FrePoint4.ToString();
            this.lblNetCard.Text = TzSetting.GetInstance().NetCard;
        }
        // 返回上一页
        void IbtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
