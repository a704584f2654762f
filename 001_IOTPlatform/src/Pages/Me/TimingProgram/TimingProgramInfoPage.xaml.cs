/*
 * Shows one timing program, chosen by m_id, and lets the user toggle its weekday mask, add or
 * delete time items per channel, and send, stop or start the program. Inin loads the header
 * fields, the status that drives the send button, and the seven weekday tiles built from the
 * WeekMode bitmask. Selecting a channel loads that channel's items through TimingItem. Weekday
 * toggles add or remove one bit in m_timeValue and push the whole mask to the server. Successful
 * edits call ResetStart, which puts the button back to the send state so the changed program must
 * be sent again; server actions first refuse users whose ApiClient Level is above 3.
 */
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api.Models;
using IOTPlatform.Pages.Me.Setting;
using IOTPlatform.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Monkey = IOTPlatform.Api.Models.Monkey;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingProgramInfoPage : ContentPage
    {
        /// <summary>
        /// Program id given by the caller; the parameterless constructor leaves it 0, and every
        /// request then uses id 0.
        /// </summary>
        private readonly int m_id;
        /// <summary>
        /// Set after the first back navigation so that repeated taps pop the page only once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Weekday tiles keyed by day index, 0 for Sunday through 6 for Saturday, rebuilt on each
        /// load and used as the week list's item source.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, TimingLocal> m_weekDict = new System.Collections.Generic.Dictionary<int, TimingLocal>();

        /// <summary>
        /// Start time of a new item in minutes since midnight, taken from the time picker.
        /// </summary>
        private int m_intervalTime;
        /// <summary>
        /// Channel whose items are listed and to which new items are added; set when a channel is
        /// selected.
        /// </summary>
        private int m_channel;
        /// <summary>
        /// Program state that chooses the send button's action: 0 not sent, 1 running, 2 stopped.
        /// </summary>
        private int m_status;
        /// <summary>
        /// Weekday bitmask with bit i set when day i is enabled; it changes one bit at a time as
        /// tiles are toggled.
        /// </summary>
        private int m_timeValue;

        public TimingProgramInfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens a specific program; the id selects it for every server call on this page.
        /// </summary>
        public TimingProgramInfoPage(int id)
        {
            InitializeComponent();
            m_id = id;
        }

        /// <summary>
        /// Reloads each time the page appears, so coming back from the name editing page shows the
        /// new name.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = new TimingViewModel();
            await Inin();
        }

        private async Task Inin()
        {
            try
            {
                var api = await ApiClient.GetInstance().GetTimingGroupAsync(m_id);
                // Status 0 means success; any other status leaves the current display as it is and
                // shows no message.
                if (api.Status == 0 && api.Result != null)
                {
                    var info = api.Result;
                    //加载基本信息
                    lblname.Text = info.Name;
                    lblmac.Text = info.GatewayMac;
                    lbldescription.Text = info.Description;
                    //设置计划状态
                    if (info.Status == 1)
                    {
                        // Mirrors the server state on the button: running shows the stop label,
                        // stopped shows the start label and not sent shows the send label; an
                        // unknown status keeps the previous m_status.
                        btnSend.Text = "停止";
                        m_status = 1;
                    }
                    else if (info.Status == 2)
                    {
                        btnSend.Text = "启动";
                        m_status = 2;
                    }
                    else if (info.Status == 0)
                    {
                        btnSend.Text = "下发";
                        m_status = 0;
                    }
                    //处理星期
                    m_weekDict.Clear();
                    // Example: WeekMode 34 is binary 0100010, so bits 1 and 5 are set and only the
                    // Monday and Friday tiles are highlighted.
                    m_timeValue = info.WeekMode;
                    for (ushort i = 0; i < 7; i++)
                    {
                        TimingLocal local = new TimingLocal();
                        GetImgSource(i, out var nomalImg, out var hightImg);
                        if (BitUtils.GetBitValue(m_timeValue, i))
                        {
                            local.Source = hightImg;
                            local.BgColr = Color.White;
                            local.Value = 1;
                        }
                        else
                        {
                            local.Source = nomalImg;
                            // A fully transparent background marks an unselected day, and selected
                            // days get white.
                            local.BgColr = Color.FromHex("#00000000");
                            local.Value = 0;
                        }
                        local.Index = i;
                        m_weekDict.Add((int)i, local);
                    }
                    // Clearing first makes the view pick up the rebuilt collection even though the
                    // same dictionary's values are assigned again.
                    week_layout.ItemsSource = null;
                    week_layout.ItemsSource = m_weekDict.Values;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Fetches the items of one channel and rebinds the list. The list is rebound even after a
        /// failed status or an exception, so a failure clears the items that were shown.
        /// </summary>
        private async Task TimingItem(int Channel)
        {
            var lists = new System.Collections.Generic.List<TimingItem>();
            try
            {
                var api = await ApiClient.GetInstance().GetTimingItemGroupAsync(m_id, Channel);
                if (api.Status == 0)
                {
                    foreach (var item in api.Result)
                    {
                        lists.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = lists;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag keep a second tap from popping a page that is already leaving.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Deletes the whole program after confirmation and then leaves the page; a server error
        /// shows the server's message.
        /// </summary>
        private async void RemoveTiming_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var result = await DisplayAlert(string.Empty, "是否要删除计划?", "是", "否");
                if (result)
                {
                    var api = await ApiClient.GetInstance().DeleteTimingProgramAsync(m_id);
                    if (api.Status == 0)
                    {
                        await Navigation.PopAsync();
                    }
                    else DependencyService.Get<IMessage>().ShortAlert(api.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void Remove_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                // The delete button sits two levels below the list cell, and the cell's binding
                // context is the item to delete.
                var viewCell = (ViewCell)(sender as ImageButton).Parent.Parent;
                if (viewCell != null)
                {
                    var operation = viewCell.BindingContext as TimingItem;
                    var result = await DisplayAlert(string.Empty, "是否要删除计划?", "是", "否");
                    if (result)
                    {
                        var api = await ApiClient.GetInstance().DeleteTimingProgramItemsAsync(m_id, operation.Id);
                        if (api.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                            // Reloads the current channel's list and resets the button, since the
                            // program that was sent no longer matches.
                            await TimingItem(m_channel);
                            ResetStart();
                        }
                        else DependencyService.Get<IMessage>().ShortAlert(api.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Toggles the tapped weekday tile by flipping its Value between 0 and 1, then lets
        /// UpdateValue update the image, the mask and the server.
        /// </summary>
        private void BtnMonday_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var local = btn.BindingContext as TimingLocal;
            if (local != null)
            {
                local.Value = (short)(local.Value != 0 ? 0 : 1);
                local = UpdateValue(btn, local);
            }
            // TryAdd changes nothing when the index is already a key, which holds for the tiles
            // Inin builds for indices 0 to 6.
            m_weekDict.TryAdd(local.Index, local);
        }

        /// <summary>
        /// Applies the new Value to the button and the tile, then adds or removes that day's bit in
        /// m_timeValue and sends the whole mask. Example: with mask 34, turning Wednesday (index 3)
        /// on adds 8 and sends 42.
        /// </summary>
        private TimingLocal UpdateValue(Button btn, TimingLocal local)
        {
            GetImgSource(local.Index, out var nomalImg, out var hightImg);
            if (local.Value == 0)
            {
                btn.ImageSource = nomalImg;
                local.Source = nomalImg;
                local.BgColr = Color.FromHex("#00000000");
                local.Value = 0;

                var value = GetWeedValue(local.Index);
                // The subtraction relies on the bit being set, which holds while the tile values
                // match the mask.
                m_timeValue -= value;
                PutTimingProgramsWeekMode(m_timeValue);
            }
            else
            {
                btn.ImageSource = hightImg;
                local.Source = hightImg;
                local.BgColr = Color.White;
                local.Value = 1;

                var value = GetWeedValue(local.Index);
                m_timeValue += value;
                PutTimingProgramsWeekMode(m_timeValue);
            }
            return local;
        }

        /// <summary>
        /// Sends the new mask. If the user is refused or the server returns a failed status, it
        /// reloads through Inin so the tiles return to the server's mask; on success it resets the
        /// button to send.
        /// </summary>
        private async Task PutTimingProgramsWeekMode(int weedmode)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                // 未修改，恢复星期显示
                await Inin();
                return;
            }

            try
            {
                var api = await ApiClient.GetInstance().ModifyTimingProgramsWeekModeAsync(m_id, weedmode);
                if (api.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    ResetStart();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                    await Inin();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Marks the program as not sent after an edit, so the next button press sends it again.
        /// </summary>
        private void ResetStart()
        {
            m_status = 0;
            btnSend.Text = "下发";
        }

        /// <summary>
        /// Returns the bit weight of a day index, 1 shifted left by the index for 0 to 6, so 3
        /// gives 8; any other value gives 0 and leaves the mask unchanged.
        /// </summary>
        private int GetWeedValue(int Value)
        {
            var value = 0;
            switch (Value)
            {
                case 0: value = 1; break;
                case 1: value = 2; break;
                case 2: value = 4; break;
                case 3: value = 8; break;
                case 4: value = 16; break;
                case 5: value = 32; break;
                case 6: value = 64; break;
            }
            return value;
        }

        /// <summary>
        /// Sets the channel by parsing the selected item's Name as an integer, then loads that
        /// channel's items. With no selection Name is null and Convert.ToInt32 returns 0, which is
        /// turned into channel 1.
        /// </summary>
        private async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var monkey = e.CurrentSelection.FirstOrDefault() as Monkey;
            var name = monkey?.Name;
            m_channel = Convert.ToInt32(name);
            //新版默认通道改为1
            if (m_channel == 0)
            {
                m_channel = 1;
            }
            await TimingItem(m_channel);
        }

        /// <summary>
        /// Maps a day index to its normal and highlighted image names; indices outside 0 to 6 give
        /// empty strings.
        /// </summary>
        private void GetImgSource(int i, out string nomalImg, out string hightImg)
        {
            switch (i)
            {
                case 0: hightImg = "Sunday1.png"; nomalImg = "Sunday.png"; break;
                case 1: hightImg = "Monday1.png"; nomalImg = "Monday.png"; break;
                case 2: hightImg = "Tuesday1.png"; nomalImg = "Tuesday.png"; break;
                case 3: hightImg = "Wednesday1.png"; nomalImg = "Wednesday.png"; break;
                case 4: hightImg = "Thursday1.png"; nomalImg = "Thursday.png"; break;
                case 5: hightImg = "Friday1.png"; nomalImg = "Friday.png"; break;
                case 6: hightImg = "Saturday1.png"; nomalImg = "Saturday.png"; break;
                default:
                    hightImg = string.Empty;
                    nomalImg = string.Empty;
                    break;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(false);
        }

        /// <summary>
        /// Closes the picker and takes its time as the start of a new item; for 07:30 the label
        /// shows 07:30:00 and m_intervalTime becomes 450.
        /// </summary>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var time = new_timepicker.ReciveTime;
            start_label.Text = time.ToString();
            m_intervalTime = Convert.ToInt32(time.TotalMinutes);
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;

                new_timepicker.IsShowTimePicker = true;
                // Seeds the picker from the label, so the label must keep a form that
                // TimeSpan.Parse accepts, such as the 00:00 set after an item is added.
                new_timepicker.InitTime = TimeSpan.Parse(start_label.Text);
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }

        /// <summary>
        /// Adds an item to the current channel, using the picked start time and the value typed
        /// into lblopenSpan.
        /// </summary>
        private async void AddItem_Click(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var isValue = Convert.ToInt32(lblopenSpan.Text);
                // Accepts only values from 1 to 250 and requires a start time other than 00:00,
                // since a zero start leaves m_intervalTime at 0.
                if (isValue < 0 || isValue > 250 || isValue == 0 || m_intervalTime == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("不能有空选项");
                    return;
                }
                var api = await ApiClient.GetInstance().AddTimingProgramItemsAsync(m_id, m_intervalTime, isValue, m_channel, 0L);
                if (api.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                    await TimingItem(m_channel);
                    // Clears the inputs so the next item starts from 00:00 with an empty value.
                    start_label.Text = "00:00";
                    lblopenSpan.Text = string.Empty;
                    ResetStart();
                }
                else DependencyService.Get<IMessage>().ShortAlert(api.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(true);
        }

        /// <summary>
        /// Chooses send, stop or start from m_status, and keeps the button disabled until the
        /// awaited call finishes.
        /// </summary>
        private async void BtnSend_Click(object sender, EventArgs e)
        {
            btnSend.IsEnabled = false;//防止连点
            switch (m_status)
            {
                case 0:
                    await SendClick();
                    btnSend.IsEnabled = true;
                    break;

                case 1:
                    await StopClick();
                    btnSend.IsEnabled = true;
                    break;

                case 2:
                    await StartClick();
                    btnSend.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Sends the program; on success UpdateStatus moves the state from 0 to 1 and the button
        /// offers stop.
        /// </summary>
        private async Task SendClick()
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var resultInfo = await ApiClient.GetInstance().ModifyTimingProgramsSendAsync(m_id);
                if (resultInfo.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务下发成功");
                    UpdateStatus(m_status);
                }
                else DependencyService.Get<IMessage>().ShortAlert("任务下发失败");
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Stops a running program; on success the state moves from 1 to 2 and the button offers
        /// start.
        /// </summary>
        private async Task StopClick()
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var resultInfo = await ApiClient.GetInstance().ModifyTimingProgramsStopAsync(m_id);
                if (resultInfo.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务停止成功");
                    UpdateStatus(m_status);
                }
                else DependencyService.Get<IMessage>().ShortAlert("任务下发失败");
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Starts a stopped program; on success the state moves from 2 back to 1.
        /// </summary>
        private async Task StartClick()
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                var resultInfo = await ApiClient.GetInstance().ModifyTimingProgramsStartAsync(m_id);
                if (resultInfo.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务启动成功");
                    UpdateStatus(m_status);
                }
                else DependencyService.Get<IMessage>().ShortAlert("任务下发失败");
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Advances the state after a successful action: 0 and 2 both go to 1 and show the stop
        /// label, and 1 goes to 2 and shows the start label.
        /// </summary>
        private void UpdateStatus(int status)
        {
            //同步更新状态
            if (status == 0)
            {
                btnSend.Text = "停止";
                m_status = 1;
            }
            else if (status == 1)
            {
                btnSend.Text = "启动";
                m_status = 2;
            }
            else if (status == 2)
            {
                btnSend.Text = "停止";
                m_status = 1;
            }
        }

        /// <summary>
        /// Opens the name editor with the current name, and OnAppearing reloads the name when this
        /// page shows again.
        /// </summary>
        private void PutName_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TimingNameModifyPage(m_id, lblname.Text));
        }
    }
}
