/*
 * Lets a user enter a video device's name, code, app key, app secret, channel number, playback
 * address and type, then posts it through the shared ApiClient and returns to the previous page on
 * success. The save handler first checks the client's level, then checks each field in a fixed
 * order, and stops at the first empty or rejected one with a short alert. The device type comes
 * from TypeName, which only the picker's toggle handler sets. A separate overlay of background,
 * group stack and list view appears on a tap and hides on a background tap or a list selection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using zaldeVia.Services;
using Environment = System.Environment;
using ZXing.Mobile;
using Xamarin.Essentials;
using Iiot.Api;
using IOTPlatform.Utils;

namespace IOTPlatform.Pages.Me
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoAddPage : ContentPage
    {
        /// <summary>
        /// Set once the back handler pops the page, so repeated back taps don't pop again.
        /// </summary>
        bool m_disposed;

        /// <summary>
        /// Stays empty until PicMode_Toggled runs, and save refuses to post while it is empty, even
        /// though the picker shows its first item from construction.
        /// </summary>
        private string TypeName = string.Empty;

        /// <summary>
        /// Items bound to the overlay list; only InitVideoType fills it.
        /// </summary>
        private readonly List<ShowName> m_typeList = new List<ShowName>();
        private readonly List<string> m_TypeMode = new List<string>() { "球机", "枪机" };
        public VideoAddPage()
        {
            InitializeComponent();
            entry_name.TextChanged += EdtValue_TextChanged;

            SexValue.ItemsSource = m_TypeMode;
            SexValue.SelectedItem = m_TypeMode[0];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            entry_name.Focus();
        }

        /// <summary>
        /// Enables save on the first change of the name text; after that the check is skipped, so
        /// later edits change nothing here.
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void InitVideoType()
        {
            m_typeList.Add(new ShowName { Name = "球机" });
            m_typeList.Add(new ShowName { Name = "枪机" });
        }

        private void IbtnBack_Click(Object sender, EventArgs e)
        {
            // The lock plus the flag make the pop happen once, even if the handler fires twice in
            // quick succession.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnSave_Click(Object sender, EventArgs e)
        {
            // A level above 3 blocks saving; for example, Level 4 gets the no-permission alert and
            // Level 3 continues to validation.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                string name = entry_name.Text;
                if (string.IsNullOrEmpty(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备名称");
                    return;
                }

                string code = entry_code.Text;
                if (string.IsNullOrEmpty(code))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备编码");
                    return;
                }

                string appKey = entry_key.Text;
                if(string.IsNullOrEmpty(appKey))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备APPKEY");
                    return;
                }

                string appSecret = entry_secret.Text;
                if(string.IsNullOrEmpty(appSecret))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备APPSECRET");
                    return;
                }

                string numberString = entry_TDH.Text;
                if(string.IsNullOrEmpty(numberString))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备通道号");
                    return;
                }
                else
                {
                    // The channel text must pass BitUtils.IsVoildInt, and the alert describes it
                    // as a positive integer. The string itself, not a parsed number, is what gets
                    // posted.
                    if (!BitUtils.IsVoildInt(numberString))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("通道号为正整数");
                        return;
                    }

                    Convert.ToInt32(numberString);
                }

                string address = entry_addr.Text;
                if (string.IsNullOrEmpty(address))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入播放地址");
                    return;
                }

                if (string.IsNullOrEmpty(TypeName))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择设备类型");
                    return;
                }

                // Status 0 means success; any other status shows the server's Msg and keeps the
                // page open. Any exception thrown in this try block ends in the network-error
                // alert instead.
                var ret = await ApiClient.GetInstance().PostVideoAsync(name, code, TypeName, appKey, appSecret, numberString, address);
                if (ret.Status == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("设备添加成功");

                        return;
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            UpdateGroupList(false);
        }

        private void group_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateGroupList(false);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            UpdateGroupList(true);

            // Clearing ItemsSource first makes the list rebuild from m_typeList, because assigning
            // the same list instance again would not count as a change.
            group_listview.ItemsSource = null;
            group_listview.ItemsSource = m_typeList;
        }

        /// <summary>
        /// Shows or hides the background, group stack and list view together, so the overlay is
        /// never partly visible.
        /// </summary>
        private void UpdateGroupList(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                group_listview.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                group_listview.IsVisible = false;
            }
        }

        private void PicMode_Toggled(object sender, EventArgs e)
        {
            // Index 0 maps to the first type name. Any other index, including -1 when nothing is
            // selected, maps to the second.
            TypeName = SexValue.SelectedIndex == 0 ? "球机" : "枪机";
        }
    }
}
