/*
 * Code-behind for a page that shows one LED device and lets the user change its name and content
 * colours, power state and brightness, or delete it. OnAppearing loads the device through
 * RequestData and keeps the result in m_valueInfo, which later handlers need before they will act.
 * Each change handler first checks ApiClient's Level, then sends one API call and reports the
 * outcome with an alert or toast. The name, switch-time and region pages are pushed with this page
 * as an argument; setting IsDataReUpdate makes the next appearance reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Home.LED;
using IOTPlatform.Pages.Home.LED.Setting;
using IOTPlatform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDInfoPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set by the first back click so that later clicks do not pop the navigation stack again.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// When true, the next OnAppearing reloads the device even after the first load, and the
        /// flag is then cleared.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        private readonly int m_devId;
        private readonly String m_devName;
        /// <summary>
        /// Null until RequestData succeeds; the tap and change handlers that read it return early
        /// while it is null.
        /// </summary>
        private LEDValue m_valueInfo;
        /// <summary>
        /// 0 until the first load attempt finishes, then 1; it is read and written through
        /// Thread.Volatile calls.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// Picker items, so a picker's SelectedIndex is a position in this list; RequestData sets
        /// that index straight from the colour values the API returns.
        /// </summary>
        private readonly List<String> m_ledColor = new List<string>
        {
            "",
            "红色",
            "绿色",
            "黄色",
            "蓝色",
            "紫色",
            "青色",
            "白色",
        };
        public LEDInfoPage(int id, String devName)
        {
            InitializeComponent();
            m_devId = id;
            m_devName = devName;
            // Each picker gets its own copy of the list rather than sharing one instance.
            SexFontValue.ItemsSource = (from x in m_ledColor select x).ToList();
            SexNameValue.ItemsSource = (from x in m_ledColor select x).ToList();
        }


        /// <summary>
        /// 进入页面默认初始化数据
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The load runs on the first appearance or when a reload is requested. m_dataLoad is
            // set to 1 even if RequestData failed, because RequestData catches its own errors.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || this.IsDataReUpdate)
            {
                await RequestData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
                this.IsDataReUpdate = false;
            }

            // The delete button is shown only for Level 1; any other level hides it.
            if (ApiClient.GetInstance().Level == 1)
            {
                del_btn.IsVisible = true;
            }
            else
            {
                del_btn.IsVisible = false;
            }
        }



        private async Task RequestData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetLEDEntityAsync(this.m_devId);
                if (result.Status == 0)
                {
                    m_valueInfo = result.Result;
                    // Model holds a code that is looked up in ComConstants.LED_Model. If there is
                    // no entry, or the entry is empty, the raw code stays in place.
                    ComConstants.LED_Model.TryGetValue(m_valueInfo.Model, out String model);
                    if (!string.IsNullOrEmpty(model))
                    {
                        m_valueInfo.Model = model;
                    }
                    // Binding is done only after Model has been replaced, so the bound content
                    // shows the mapped text.
                    stack_content.BindingContext = m_valueInfo;
                    SexNameValue.SelectedIndex = m_valueInfo.NameColor;
                    SexFontValue.SelectedIndex = m_valueInfo.FontColor;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (System.Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }

        /// <summary>
        /// 更改name颜色
        /// </summary>
        private async void PicNameColor_Toggled(object sender, EventArgs e)
        {
            // Levels above 3 are refused here and in every other change handler.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The picker index goes through ColorValue before it is sent to the API.
            var value = ColorValue(SexNameValue.SelectedIndex);

            try
            {
                var result = await ApiClient.GetInstance().ModifyLEDNameColorAsync(m_devId, value);
                if (result.Status != 0)
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                }
            }
            catch (System.Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }
        /// <summary>
        /// 删除LED设备
        /// </summary>
        private async void RemoveLED_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // The delete request is sent only after the user confirms. If the server returns a
                // non-zero status, nothing is shown.
                var result = await DisplayAlert(string.Empty, "是否删除LED?", "是", "否");
                if (result)
                {
                    var res = await ApiClient.GetInstance().DeleteLEDAsync(m_devId);
                    if (res.Status == 0)
                    {
                        // The page is popped before the success toast is shown.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                }
            }
            catch (System.Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }
        /// <summary>
        /// 返回视图
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag allow only one PopAsync from this button. After that, the flag
            // stays true and further clicks are ignored.
            lock (this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// 进入设备名称修改页面
        /// </summary>
        private void DeviceName_Tapped(object sender, EventArgs e)
        {
            if (this.m_valueInfo == null) { return; }

            // This page is passed along so the child page can refer back to it.
            Navigation.PushAsync(new LEDNameModifyPage(m_devId, this.m_valueInfo.Name, this));
        }
        /// <summary>
        /// 进入设异切换时间修改页面
        /// </summary>
        private void Time_Tapped(object sender, EventArgs e)
        {
            if (this.m_valueInfo == null) { return; }

            Navigation.PushAsync(new LEDTimeModifyPage(m_devId, this.m_valueInfo.SwitchTime, this));
        }

        /// <summary>
        /// 更改内容颜色
        /// </summary>
        private async void PicMode_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var value = ColorValue(SexFontValue.SelectedIndex);

            try
            {
                var result = await ApiClient.GetInstance().ModifyLEDFontColorAsync(m_devId, value);
                if (result.Status != 0)
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                }
            }
            catch (System.Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }


        /// <summary>
        /// 颜色转值（1=红色&2=绿色&3=黄色&4=蓝色&5=紫色&6=青色&7=白色）
        /// </summary>
        private int ColorValue(int Color)
        {
            // Each LedColorEnum case maps to a code from 1 to 7. An index that matches no case is
            // returned unchanged.
            switch (Color)
            {
                case (int)LedColorEnum.Red:
                    Color = 1;
                    break;
                case (int)LedColorEnum.Greed:
                    Color = 2;
                    break;
                case (int)LedColorEnum.Yellow:
                    Color = 3;
                    break;
                case (int)LedColorEnum.Blue:
                    Color = 4;
                    break;
                case (int)LedColorEnum.Purple:
                    Color = 5;
                    break;
                case (int)LedColorEnum.Cyan:
                    Color = 6;
                    break;
                case (int)LedColorEnum.White:
                    Color = 7;
                    break;
            }
            return Color;
        }

        /// <summary>
        /// 开关触发事件
        /// </summary>
        private async void OnSwitch_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (this.m_valueInfo == null) { return; }

                // The current switch state decides the call: off sends power-up and on sends
                // power-off. The switch is flipped only when the status is 0, so after a failure
                // it keeps its old state and no message is shown.
                if (!swOnwork.IsToggled)
                {
                    //开机
                    var result = await ApiClient.GetInstance().ModifyLEDPowerUpAsync(m_devId);
                    if (result.Status == 0)
                    {
                        swOnwork.IsToggled = !swOnwork.IsToggled; DependencyService.Get<IMessage>().ShortAlert("开机成功");
                    }
                }
                else if (swOnwork.IsToggled)
                {
                    //关机
                    var result = await ApiClient.GetInstance().ModifyLEDPowerOffAsync(m_devId);
                    if (result.Status == 0)
                    {
                        swOnwork.IsToggled = !swOnwork.IsToggled; DependencyService.Get<IMessage>().ShortAlert("关机成功");
                    }
                }
            }
            catch (Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }
        /// <summary>
        /// LEDDevice分区页面
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (m_valueInfo == null) { return; }
            // Passes the stored name and the RegionCount from the last load, so a region count
            // changed elsewhere shows up only after a reload.
            Navigation.PushAsync(new LEDDevicePage(m_devId, this.m_devName, this.m_valueInfo.RegionCount, this));
        }

        /// <summary>
        /// 亮度调整
        /// </summary>
        private async void Slider_DragCompleted(object sender, EventArgs e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                // Convert.ToInt32 rounds a double to the nearest integer, and halves go to the
                // even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                var value = Convert.ToInt32(slider.Value);
                await ModifyBrightnessAsync(value);
            }
        }
        /// <summary>
        /// LED亮度修改
        /// </summary>
        private async Task ModifyBrightnessAsync(int bright)
        {
            // The level check runs before the null check on m_valueInfo, so a denied user sees the
            // alert even when nothing has loaded.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (this.m_valueInfo == null) { return; }

                // Unlike the other calls, which send m_devId, this call sends the Id from the
                // loaded entity.
                var result = await ApiClient.GetInstance().ModifyLEDBrightnessAsync(this.m_valueInfo.Id, bright);
                if (result.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("亮度修改成功！");
                }
                else
                {
                    // A failure shows the server's message in a dialog rather than a toast.
                    await DisplayAlert(string.Empty, result.Msg, "确定");
                }
            }
            catch (Exception) { DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); }
        }
    }
}
