/*
 * Shows one timing operation. The constructor puts the operation's open and close times into the
 * shared OperationlistData instance and shows its name. Each time the page appears, it displays
 * that instance's MergeTime. A tap on the time opens ModifyOperationTimePage with the operation id
 * and the instance's current times.
 */
using System;
using Iiot.Timing.Models;
using IOTPlatform.Pages.Me.Timing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.TimingPlan {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationInitPage : ContentPage {
        bool m_disposed;
        private readonly long m_id;

        public OperationInitPage(Iiot.Timing.Models.Operation point) {
            this.InitializeComponent();
            // The times go into the shared instance rather than page fields, so OnAppearing and
            // the time tap later read whatever that instance holds then.
            OperationlistData.GetInstance().StartTime = point.OpenTime;
            OperationlistData.GetInstance().EndTime = point.CloseTime;
            lblName.Text = point.Name;
            m_id = point.Id;
        }
        protected override void OnAppearing() {
            // This runs on every appearance, including the return from ModifyOperationTimePage, so
            // the label follows the instance's current MergeTime.
            lblcomCode.Text = OperationlistData.GetInstance().MergeTime;
        }
        private async void RemoveTiming_Tapped(object sender, EventArgs e) {
            bool res = await DisplayAlert(string.Empty, "是否要删除计划?", "是", "否");

            if (res == true) {

                await Navigation.PopAsync();
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e) {
            // m_disposed is set after the first pop, so repeated back taps pop only one page.
            lock (this) {
                if (m_disposed) {
                } else {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Name_Tapped(object sender, EventArgs e) {
           
           
        }

        private void OperationTime_Tapped(object sender, EventArgs e) {
            Navigation.PushAsync(new ModifyOperationTimePage(m_id,OperationlistData.GetInstance().StartTime, OperationlistData.GetInstance().EndTime));

        }
    }
}
