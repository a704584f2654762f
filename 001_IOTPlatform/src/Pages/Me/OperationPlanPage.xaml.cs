/*
 * A Xamarin.Forms page for building one operation time span from two values picked in an overlay
 * time picker: a start time and a second value. Tapping a layout opens the picker and records
 * which value is being edited; confirming copies the picked time into the matching field and
 * label. On add, a page opened without an id stores the span in the shared OperationList and
 * returns, while a page with an id sends it to the API. The page closes through PopLastPage.
 */
using Iiot.Api;
using Iiot.Timing.Models;
using IOTPlatform.Services;
using IOTPlatform.Views;
using zaldeVia.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationPlanPage : ContentPage
    {
        private bool m_disposed;
        /// <summary>
        /// Stays 0 when the parameterless constructor is used, which selects the local-list path in
        /// OperationAdd_Click.
        /// </summary>
        private readonly long m_id;
        /// <summary>
        /// True only while the start field is being edited; ConfirmButton_Clicked uses it to choose
        /// the target field, then resets it.
        /// </summary>
        private bool m_bStartClick = false;
        private TimeSpan dpStartDate = new TimeSpan();
        /// <summary>
        /// Holds the second picked value: the close time on the local path, and a duration added to
        /// the start on the API path.
        /// </summary>
        private TimeSpan dpEndDate = new TimeSpan();
        private readonly List<OperationSpan> m_currentOperList = new List<OperationSpan>();
        public OperationPlanPage(long id)
        {
            InitializeComponent();
            m_id = id;
        }

        public OperationPlanPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void TimePickerDataReceived(object sender, TimePickerDataReceivedEventArgs e)
        {
            Console.WriteLine(e);
        }

        private async void OperationAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // The local path stores dpEndDate unchanged as CloseTime and skips the
                // zero-duration check.
                if (m_id == 0)
                {
                    var spanItem = new OperationSpan
                    {
                        OpenTime = dpStartDate.ToString(),
                        CloseTime = dpEndDate.ToString()
                    };

                    if (!OperationList.GetInstance().AllAddOperation.Contains(spanItem))
                    {
                        OperationList.GetInstance().AllAddOperation.Add(spanItem);
                    }
                    await Navigation.PopAsync();

                    return;
                }

                // A TotalSeconds of zero means nothing was confirmed for the second field, since
                // it starts as an empty TimeSpan.
                if (dpEndDate.TotalSeconds == 0)
                {
                    await DisplayAlert(string.Empty, "请选择开启时长", "确定");
                    return;
                }

                await RequestAddOperations();
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        private async Task RequestAddOperations()
        {
            // Only access levels of 3 or below may add operations.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                // 构建数据
                var spansItem = new OperationSpan
                {
                    OpenTime = dpStartDate.ToString(),
                    CloseTime = dpStartDate.Add(dpEndDate).ToString()
                };
                // The list is cleared first, so each request sends exactly this one span.
                m_currentOperList.Clear();
                m_currentOperList.Add(spansItem);

                var ret = await ApiClient.GetInstance().AddOperationsAsync(m_id, m_currentOperList.ToArray());
                // A status of 0 closes the page; any other status shows the server's message and
                // leaves the page open.
                if (ret.Status == 0)
                {
                    PopLastPage();
                }
                else
                {
                    await DisplayAlert(string.Empty, ret.Msg, "确定");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The m_disposed flag, checked and set under a lock, makes this pop navigation at most
        /// once, even if the back button and a successful request both call it.
        /// </summary>
        private void PopLastPage()
        {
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

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(false);
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // The picker always opens at the start label's time, including when the second
                // field is being edited.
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

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ShowTimePicker(true);
            StackLayout st = sender as StackLayout;
            if (st != null)
            {
                // Any other sender, including one that is not a StackLayout, means the second
                // field is being edited.
                m_bStartClick = st == start_layout;
            }
            else
            {
                m_bStartClick = false;
            }
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan recivetime = new_timepicker.ReciveTime;
            if (this.m_bStartClick)
            {
                dpStartDate = recivetime;
                start_label.Text = recivetime.ToString();
            }
            else
            {
                dpEndDate = recivetime;
                end_label.Text = recivetime.ToString();
            }

            m_bStartClick = false;
        }
    }
}
