/*
 * Shows the details of one trigger, passed in with a settings model, and lets the user delete it.
 * Each time the page appears, its labels and switches are filled from the trigger. The save button
 * checks the user's level and then opens a reused AlertViewPage. That dialog's confirm callback
 * deletes the trigger through the API client and leaves the page on success. The back button pops
 * the page once.
 */
using System;
using Iiot.Api.Models;
using zaldeVia.Services;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    using Device = Xamarin.Forms.Device;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriggerDetailPage : ContentPage
    {
        /// <summary>
        /// Set after the first back tap pops the page, so later taps do nothing.
        /// </summary>
        private bool m_disposed;
        private Trigger m_selectTrigger;
        private SetItemListModel m_setModel;
        private AlertViewPage m_alertView;
        /// <summary>
        /// Only stores its arguments; the labels are filled in OnAppearing.
        /// </summary>
        public TriggerDetailPage(Trigger trigger, SetItemListModel model)
        {
            InitializeComponent();
            this.m_selectTrigger = trigger;
           
            this.m_setModel = model;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refills the view on every appearance, not only the first.
            UpdateViewContents();
        }

        private void UpdateViewContents()
        {
            // If either argument is null, the controls keep their XAML defaults.
            if (m_selectTrigger == null || m_setModel == null) return;
           
            lbl_entryName.Text = m_selectTrigger.Name;
            lbl_deviceName.Text = m_selectTrigger.DeviceName;
            lbl_point.Text = m_selectTrigger.PointName;
            // The "F" format uses the current culture's default number of decimals; where that is
            // 2, 12.5 becomes "12.50".
            string strParam1 = string.Format("{0:F}",m_selectTrigger.Param1);
            string strParam2 = string.Format("{0:F}", m_selectTrigger.Param2);
            // Codes 0 to 7 map to condition text. Only codes 4 and 5 use Param2, as a second
            // bound. Any other code shows "NULL".
            string StrCondition = m_selectTrigger.Cdtn switch
            {
                0 => "开关OFF",
                1 => "开关ON",
                2 => "数值小于" + strParam1,
                3 => "数值大于" + strParam1,
                4 => "数值大于" + strParam1 + "且小于" + strParam2,
                5 => "数值小于" + strParam1 + "或大于" + strParam2,
                6 => "数值等于" + strParam1,
                7 => "累积值到" + strParam1,
                _ => "NULL",
            };
           
            lbl_condition.Text = StrCondition;
            // The alert value comes from the model, not from the trigger.
            lbl_alertvalue.Text = m_setModel.StrAlmModel;
            lbl_alm_push.Text = m_selectTrigger.AlmCtt;
            sw_liandong.IsToggled = m_selectTrigger.Link;
           
            if (m_selectTrigger.Link)
            {
                // Zero shows "关" and clears the switch. Any nonzero value, for example 2, shows
                // "开" and sets the switch, because Convert.ToBoolean returns true for nonzero.
                int linkvalue = Convert.ToInt32(m_selectTrigger.LinkValue);
                if (linkvalue == 0)
                {
                    lbl_liandong_kz.Text = "关";
                }
                else
                {
                    lbl_liandong_kz.Text = "开";
                }
                sw_liandong_value.IsToggled = Convert.ToBoolean(linkvalue);

                // A LinkPointId of -1 shows one label for all devices and blanks the point label.
                if (m_selectTrigger.LinkPointId == -1)
                {
                    lbl_ld1.Text = "全部设备";
                    lbl_ld2.Text = "";
                }
                else
                {
                    lbl_ld1.Text = m_selectTrigger.LinkDeviceName;
                    lbl_ld2.Text = m_selectTrigger.LinkPointName;
                }
            }
            else
            {
                // Without linkage, the linkage rows are hidden.
                stack_type.IsVisible = false;
                stack_param.IsVisible = false;
                ldparam_line.IsVisible = false;
                dparam_linetwo.IsVisible = false;
            }
        }
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // Levels above 3 are refused before the dialog opens; level 3 or lower goes on.
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_selectTrigger == null) return;
            ShowAlertDialog();
        }

        private void ShowAlertDialog()
        {
            // The dialog is built once and its callbacks are attached then; later taps reuse it.
            if (m_alertView == null)
            {
                m_alertView = new AlertViewPage()
                {
                    DelegateConfirm = CallbackConfirm,
                    DelegateCancel = CallbackCancel
                };
            }
            // Skips the push while the dialog is already showing, so it is not stacked twice.
            if (!m_alertView.IsViewShow)
            {

                m_alertView.PushBlueLoginView(true, "");
            }
        }

        /// <summary>
        /// Cancelling leaves the trigger untouched.
        /// </summary>
        private void CallbackCancel()
        {

        }

        /// <summary>
        /// The dialog input is ignored. The level is checked again before the delete call.
        /// </summary>
        private async void CallbackConfirm(string input)
        {
            if (Iiot.Api.ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (m_selectTrigger == null) return;
                Iiot.Api.Result ret = await Iiot.Api.ApiClient.GetInstance().DelTriggerAsync(m_selectTrigger.Id);
                // Status 0 pops the page and shows a success toast on the main thread. Any other
                // status shows the server's Msg. Any exception shows a network-problem toast.
                if (ret.Status == 0)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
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
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag let only the first back tap pop the page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
