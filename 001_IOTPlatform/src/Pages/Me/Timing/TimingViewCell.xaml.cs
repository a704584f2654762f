/*
 * Shows a timing plan's enabled state as a checkbox and label in a list, and sends checkbox
 * changes to the server; when the cell appears it paints from the bound TimingPlanList and only
 * then sets the load flag, so setup changes make no API call.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Timing.Models;
using Iiot.Api;

namespace IOTPlatform.Pages.Me.Timing
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimingViewCell : ViewCell
	{
        /// <summary>
        /// Stays false until the first OnAppearing finishes, so the checkbox set there triggers no
        /// request.
        /// </summary>
        bool b_load = false;

        public TimingViewCell()
		{
			InitializeComponent();
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

			var model = this.BindingContext as TimingPlanList;
            if(model != null)
            {
                UpdateOpenView(model.IsEnabled);
            }

            b_load = true;
        }

        void UpdateOpenView(bool bOpen)
        {
            var model = this.BindingContext as TimingPlanList;
            // The label text follows the model, but the colours follow the argument.
            lbl_open.Text = model.IsEnabled ? "开启" : "关闭";

			if (bOpen)
			{
                check_box.IsChecked = true;
                check_box.Color = Color.Green;

                lbl_open.TextColor = Color.Green;
            }
            else
            {
                check_box.Color = Color.Black;

                lbl_open.TextColor = Color.Black;
            }
        }

        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!b_load)
                return;

            var cell = this.BindingContext;
            var itemModel = cell as TimingPlanList;
            if (itemModel != null)
            {
                //修改定时计划，是否开启
                try
                {
                    // The model changes only after Status 0, so a failure leaves the old value.
                    Result result = await ApiClient.GetInstance().ModifyTimingIsenabledPathAsync(itemModel.Id, e.Value);
                    if(result.Status == 0)
                    {
                        itemModel.IsEnabled = e.Value;

                        UpdateOpenView(e.Value);

                        DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        // Status -2 shows no alert.
                        if (result.Status != -2)
                            DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert(result.Msg);
                    }
                }
                catch (Exception)
                {
                    // Any exception gets this one message, and the checkbox keeps the user's new
                    // state.
                    DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }
	}
}
