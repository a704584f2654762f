/*
 * A Xamarin.Forms page that collects the settings for a new LED device and sends them through
 * ApiClient's LEDAddAsync. The constructor fills three pickers and turns both display switches on.
 * Two pickers share a fixed list of seven color names, and the third holds the
 * ComConstants.LED_Model values. On save, the user's level, the name and an 11-character code are
 * checked, and picker positions become 1-based numbers. Counts that are not positive fall back to
 * defaults. On success the parent is flagged through IDataUpdatable so it reloads, and the page
 * pops itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Common;
using IOTPlatform.Services;

namespace IOTPlatform.Pages.Home.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostLEDPage : ContentPage
    {
        /// <summary>
        /// Set once back navigation starts, so later back taps do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// List order matters because a picker's position, not its text, is what gets sent.
        /// </summary>
        private readonly List<string> m_ColorMode = new List<string> { "红色", "绿色", "黄色", "蓝色", "紫色", "青色", "白色" };
        private readonly IDataUpdatable m_parentReload;

        public PostLEDPage(IDataUpdatable updatable)
        {

            InitializeComponent();
            lbl_LEDName.TextChanged += EdtValue_TextChanged;
            /******** LED Picker*******/
            SexValue.ItemsSource = m_ColorMode;
            SexValue.SelectedItem = m_ColorMode[0];

            FontColor.ItemsSource = m_ColorMode;
            FontColor.SelectedItem = m_ColorMode[0];

            // Sorting by key and keeping only the values makes each picker position follow key
            // order. items[0] throws if LED_Model is empty.
            var items = ComConstants.LED_Model.OrderBy(o => o.Key)
                .ToDictionary(o => o.Key, p => p.Value).Select(p => p.Value).ToList();
            Xinghao_Value.ItemsSource = items;
            Xinghao_Value.SelectedItem = items[0];
            swShowName.IsToggled = true;
            swShowTime.IsToggled = true;
            m_parentReload = updatable;
        }
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit of the name enables and whitens the save button; later edits
            // skip this block.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag let only the first click pop the page; PopAsync is started
            // without being awaited.
            lock (this)
            {
                if (m_disposed) return;

                _ = Navigation.PopAsync();

                m_disposed = true;


            }
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Users with a level above 3 are refused before any input is read.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // TryParse leaves 0 when the text is empty or not a number, and the checks below
                // replace 0 with a default.
                int.TryParse(lbl_screenCount.Text, out var startScreenCount);
                int.TryParse(lbl_regionCount.Text, out var startRegionCount);
                lbl_protocol.Text = "Led";
                int HeadText_Color = 0;
                int HeadFont_Index = 0;
                int Model_Index = 0;


                // Both branches give SelectedIndex + 1. For example, index 0 gives 1 and index 2
                // gives 3, while no selection (-1) gives 0.
                if (SexValue.SelectedIndex == 0)
                {
                    HeadText_Color = 1;
                }
                else
                {
                    HeadText_Color = (SexValue.SelectedIndex + 1);
                }
                if (FontColor.SelectedIndex == 0)
                {
                    HeadFont_Index = 1;
                }
                else
                {
                    HeadFont_Index = (FontColor.SelectedIndex + 1);
                }
                if (Xinghao_Value.SelectedIndex == 0)
                {
                    Model_Index = 1;
                }
                else
                {
                    Model_Index = (Xinghao_Value.SelectedIndex + 1);
                }

                // Zero or negative counts become the defaults, for example "abc" parses to 0 and
                // becomes 2 screens; regions default to 4.
                if (startScreenCount == 0 || startScreenCount < 0)
                {
                    startScreenCount = 2;
                }
                if (startRegionCount == 0 || startRegionCount < 0)
                {
                    startRegionCount = 4;
                }
                var name = lbl_LEDName.Text;
                if (string.IsNullOrEmpty(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败,名称不能为空");
                    return;
                }
                var code = lbl_comCode.Text;
                if (string.IsNullOrEmpty(code))
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败,编码不能为空");
                    return;
                }
                // Runs after the empty check, so the code must be exactly 11 characters.
                if (lbl_comCode.Text.Length != 11)
                {
                    DependencyService.Get<IMessage>().ShortAlert("DTU编码长度为11位");
                    return;
                }
                // The model number is turned into a mode string, for example model index 1 becomes
                // "Color2".
                var Color_Mode = "Color" + Model_Index;

                var result = await ApiClient.GetInstance().LEDAddAsync(name, code, 2, lbl_protocol.Text, startScreenCount, startRegionCount, HeadText_Color, HeadFont_Index,
                    swShowName.IsToggled, swShowTime.IsToggled, Color_Mode);
                if (result.Status == 0)
                {
                    // The flag is set before popping so the parent sees it when it shows again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                // Every exception, from the API call or elsewhere in the try block, is shown as a
                // network error.
                DependencyService.Get<IMessage>().ShortAlert("网络错误");
            }
        }



        private void PicMode_Toggled(object sender, EventArgs e)
        {
            var _selectStr = string.Empty;
            var _selectPushIndex = SexValue.SelectedIndex;

        }

        /// <summary>
        /// Tapping a row's Grid flips its matching switch; a sender that is not a Grid, or another
        /// Grid, changes nothing.
        /// </summary>
        private void Switch_Tapped(object sender, EventArgs e)
        {
            if (!(sender is Grid view))
            {
                return;
            }

            if (view == layout_time)
            {
                swShowTime.IsToggled = !swShowTime.IsToggled;
            }

            else if (view == layout_name)
            {
                swShowName.IsToggled = !swShowName.IsToggled;
            }
        }
    }
}
