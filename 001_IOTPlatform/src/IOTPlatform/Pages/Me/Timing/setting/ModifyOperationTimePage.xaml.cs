/*
 * Edits a pair of start and end times for the record `m_id`, which are shown in two labels.
 * Tapping either label's layout opens a shared time picker overlay, and `m_bStartClick` remembers
 * which label is being edited. Confirming the picker writes the chosen time into that label and
 * enables saving. Saving sends both times to the API; on status 0 it copies them into the shared
 * `OperationlistData` instance and returns to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Iiot.Timing.Models;
using IOTPlatform.Pages;

namespace IOTPlatform.Pages.Me.Timing
{
	/// <summary>
	/// 布防工作时间修改
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ModifyOperationTimePage : ContentPage
	{
		readonly long m_id;
		/// <summary>
		/// True only while the picker was opened from the start label; confirming or tapping the
		/// background resets it.
		/// </summary>
		bool m_bStartClick;

		TimeSpan dpStartTime;
		TimeSpan dpEndTime;

		public ModifyOperationTimePage(long id, string startTime, string endTime)
		{
			InitializeComponent();
			m_id = id;
			start_label.Text = startTime;
			end_label.Text = endTime;
		}

		void IbtnBack_Click(object sender, EventArgs e)
		{
			this.Navigation.PopAsync();
		}

		void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
		{
			// The check makes the colour change and enabling happen once, not on every keystroke.
			if(!btnSave.IsEnabled)
			{
				btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
				btnSave.IsEnabled = true;
			}
		}

		async void BtnSave_Click(object sender, EventArgs e)
		{
			try
			{
				// Parsing both labels first sends malformed text to the catch block before any
				// request is made.
				TimeSpan span1 = TimeSpan.Parse(start_label.Text);
				TimeSpan span2 = TimeSpan.Parse(end_label.Text);
				TimeSpan time = span2;

				// The end time goes out normalised by `TimeSpan.ToString`, so "8:5" becomes
				// "08:05:00", while the start is sent as raw label text.
				Iiot.Api.Result r = await Iiot.Api.ApiClient.GetInstance().ModifyOperationsTimePathAsync(m_id, start_label.Text, time.ToString());
				if(r.Status == 0)
				{
					OperationlistData.GetInstance().StartTime = start_label.Text;
					OperationlistData.GetInstance().EndTime = end_label.Text;
					// The page is popped before the toast is shown.
					await this.Navigation.PopAsync();
					DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("修改成功");
				}
				else
				{
					await this.DisplayAlert(string.Empty, r.Msg, "确定");
				}
			}
			catch(Exception exp)
			{
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		void TapOpenTime_Tapped(object sender, EventArgs e)
		{
			if (sender is StackLayout btnSender)
			{
				if (btnSender == start_layout)
				{
					ShowTimePicker(true, start_label.Text);
					m_bStartClick = true;
				}
				else
				{
					ShowTimePicker(true, end_label.Text);
					m_bStartClick = false;
				}
			}
			
		}

		void ShowTimePicker(bool bshow, string time)
		{
			if(bshow)
			{
				OperationStack.IsVisible = true;

				customView.IsVisible = true;
				new_timepicker.IsShowTimePicker = true;
				// This parse is not guarded, so label text that is not a time throws here.
				new_timepicker.InitTime = TimeSpan.Parse(time);
				new_timepicker.IsInitTimePicker = true;

			}
			else
			{
				OperationStack.IsVisible = false;
				customView.IsVisible = false;
				new_timepicker.IsShowTimePicker = false;
			}
		}

		void SlBackground_Tapped(object sender, EventArgs e)
		{
			// Passing null is harmless because the hide branch never parses the time.
			ShowTimePicker(false, null);
			m_bStartClick = false;
		}

		void ConfirmButton_Clicked(object sender, EventArgs e)
		{
			ShowTimePicker(false, null);

			var spanTime = new_timepicker.ReciveTime;
			// A false flag means the end label was tapped.
			if(m_bStartClick)
			{
				dpStartTime = spanTime;
				// `ToString` yields "hh:mm:ss", for example "07:30:00".
				start_label.Text = spanTime.ToString();
			}
			else
			{
				dpEndTime = spanTime;
				end_label.Text = spanTime.ToString();
			}

			if(!btnSave.IsEnabled)
			{
				btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
				btnSave.IsEnabled = true;
			}

			m_bStartClick = false;
		}
	}
}
