/*
 * Lets the user add a named group with a start time to the round plan whose id the page was given.
 * Tapping add first fetches the plan's existing groups and posts the new group only when fewer
 * than 24 exist, then pops the page on success. The start-layout tap, the confirm button and the
 * background tap share m_bStartClick and m_startTime: the tap opens the custom time picker and
 * marks the start time as being edited, and confirm stores the picked value. Network exceptions
 * are shown as a short alert instead of propagating.
 */
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Api;
using IOTPlatform.Api.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    using Device = Xamarin.Forms.Device;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGroupsPage : ContentPage
    {
        /// <summary>
        /// Plan id sent with both the group query and the post; it stays zero when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly long m_id;
        /// <summary>
        /// Set once the page has been popped, so a later back tap or save cannot pop a second page.
        /// </summary>
        private bool m_disposed;
        private bool m_bStartClick;
        /// <summary>
        /// Zero until a start time is confirmed, and posted in that form if none is picked.
        /// </summary>
        TimeSpan m_startTime;
        public AddGroupsPage(long id)
        {
            InitializeComponent();
            m_id = id;
        }
        public AddGroupsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            lblname.Focus();
        }

        private async void AddTiming_Tapped(object sender, EventArgs e)
        {
            await RequestRoundGroups();
        }

        private async Task RequestRoundGroups()
        {
            try
            {
                ArrayResult<RoundGroups> roundGroups;
                roundGroups = await ApiClient.GetInstance().GetRoundGroups(m_id);
                
                // When the status is an error or the result is null, the tap ends with no alert.
                if (roundGroups.Status == ResultStatus.NoError && roundGroups.Result != null)
                {
                    RoundGroups[] tmpGroups = roundGroups.Result;
                    // The limit is checked on the client, so 23 existing groups allows the post
                    // and 24 shows an alert with the current count.
                    if (tmpGroups != null && tmpGroups.Length < 24)
                    {
                        await RequestAddPlansGroups();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("最大分组个数24(目前分组个数" + tmpGroups.Length.ToString() + ")");
                    }
                }
                
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestAddPlansGroups()
        {
            // Levels above 3 get a permission dialog and no request is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                // The start time is sent through TimeSpan.ToString, so 8:30 is posted as
                // "08:30:00".
                Result result = await ApiClient.GetInstance().PostPlansGroups(m_id, lblname.Text,m_startTime.ToString());
                
                if (result.Status == ResultStatus.NoError)
                {
                    PopLastPage();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void PopLastPage()
        {
            // The lock together with the flag lets the page pop at most once, even if back and a
            // successful save race.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            PopLastPage();
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(true);
            // A sender that is not a StackLayout clears the flag, while a StackLayout other than
            // start_layout leaves it unchanged.
            var tmpSender = sender as StackLayout;

            if (tmpSender != null)
            {
                if (tmpSender == start_layout)
                {
                    m_bStartClick = true;
                }
            }
            else
            {
                m_bStartClick = false;
            }
        }
        /// <summary>
        /// 显示或者隐藏自定义时间选择控件
        /// </summary>
        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                OperationStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
            }
            else
            {
                OperationStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan time = new_timepicker.ReciveTime;
            // A zero duration is rejected after the picker is already hidden; the return inside
            // the lambda only leaves the lambda.
            if(time.Ticks == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效时长");
                    return;
                });
                return;
            }
            if (m_bStartClick)
            {
                m_startTime = time;
                // The label shows only hours and minutes, for example 08:30.
                start_label.Text = time.ToString(@"hh\:mm");
            }
            // Reset so the next confirm does not overwrite the start time unless the start layout
            // is tapped again.
            m_bStartClick = false;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Hides the picker without storing any time.
            ShowTimePicker(false);
        }

    }
}
