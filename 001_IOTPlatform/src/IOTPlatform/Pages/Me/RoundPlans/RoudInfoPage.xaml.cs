/*
 * Shows one irrigation round plan, identified by the id passed to the constructor. On appearing it
 * loads the plan's device groups, then the plan itself, and the UI is redrawn from m_currentRound.
 * A push message subscription keeps the round and group progress and the countdown label current.
 * Taps change the start date, start time, interval, cycle count or maximum valve count, and move
 * the plan's status through 0/4 → 1 → 3 → 2, each through an ApiClient call. Most actions need
 * ApiClient Level of 3 or lower. Both back paths unsubscribe exactly once, guarded by m_disposed
 * under a lock on the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Model;
using IOTPlatform.Pages.Me.RoundPlans.setting;
using IOTPlatform.TimeCount;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    using Device = Xamarin.Forms.Device;
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoundInfoPage : ContentPage
	{
		/// <summary>
		/// Set once by either back path, after the message subscription and date handler are
		/// removed; the push callback checks it so a closed page is not updated.
		/// </summary>
		private bool m_disposed;
		private readonly int   m_id;
        /// <summary>
        /// Chooses what ConfirmButton_Clicked writes: true means the start time, false means the
        /// interval.
        /// </summary>
        private bool   m_bStartClick;
        /// <summary>
        /// While true, DpStartDate_Click ignores DateSelected, so that UpdateView can set the date
        /// picker without sending the date back to the server.
        /// </summary>
        private bool   m_bFirst = true;
		private int    m_interval;
        /// <summary>
        /// Total open time of all device groups in minutes, rebuilt by IninRoudGroups; ChangeStatus
        /// uses it as the length of one cycle.
        /// </summary>
        private int    m_timespan;
        /// <summary>
        /// Holds 0 or 1 and makes AddNotify run only once per appearance; OnDisappearing sets it
        /// back to 0.
        /// </summary>
        private int    m_dataLoad;
		private Round  m_currentRound;
		private readonly List<RoundGroups> m_groupList = new List<RoundGroups>();
        private readonly CountDownViewModel m_countDownModel = new CountDownViewModel();

        public RoundInfoPage(int id)
		{
			InitializeComponent();
			
			m_id = id;

            // The countdown label binds to the shared view model; UpdateView and ChangeStatus push
            // new times or texts into it.
            lbl_timecount.BindingContext = m_countDownModel;

            lbl_startDate.DateSelected += DpStartDate_Click;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

            // Subscribes only when the flag is 0, so repeated OnAppearing calls without a
            // disappearance in between do not add subscriptions.
            if(Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                AddNotify();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            // Groups load before the round because UpdateView, called from RequestRoundInfoData,
            // looks up group names in m_groupList by index.
            await IninRoudGroups(m_id);
			await RequestRoundInfoData();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

            // Ends the countdown while the page is hidden; the next OnAppearing restarts it
            // through RequestRoundInfoData.
            m_countDownModel?.OnCountdownCompleted();
            Interlocked.Exchange(ref m_dataLoad, 0);
        }

		#region NotifyMessage
		private void AddNotify()
		{
			MessagingCenter.Subscribe<LoginPage, MessagePushTimeDown>(this, ComConstants.MsgCenter_timeDownPage, (sender, model) =>
			{
                // Messages may arrive off the UI thread, so the label update is marshalled to the
                // main thread; the lock and m_disposed check keep it from running after a back
                // action.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if(!m_disposed)
                        {
                            try
                            {
                                // Messages for other plans share the same channel, so only those
                                // whose Id matches this page's plan are applied.
                                if (model.Id == m_id)
                                    UpdateView(model.GroupIndex, model.RoundIndex, model.ActTime);
                            }
                            catch (Exception ex)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
				
			});
		}
		#endregion


		#region  Normal operation
		private async Task IninRoudGroups(int id)
		{

            try
            {
                // The sum and list are reset before the request so that reloading on each
                // appearance does not count groups twice.
                m_timespan = 0;
                m_groupList.Clear();

                var groups = await ApiClient.GetInstance().GetRoundGroups(id);
                if (groups.Status == 0 && groups.Result != null)
                {
                    foreach (var item in groups.Result)
                    {
                        // OpenSpan comes back as "HH:mm:ss" and is reduced to "HH:mm" for display;
                        // for example "01:30:00" becomes "01:30" and adds 1*60+30 = 90 minutes to
                        // m_timespan.
                        var timeSpan = GetTimespan(item.OpenSpan);
                        item.OpenSpan = timeSpan.ToString("HH:mm");
                        m_timespan += timeSpan.Hour * 60 + timeSpan.Minute;
                        m_groupList.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            // The same List instance is reassigned, so ItemsSource is cleared first to make the
            // list view pick up the new contents.
            lvwDevices.ItemsSource = null;
            lvwDevices.ItemsSource = m_groupList;

            // Sized at 50 units per row, so the list shows every group without scrolling inside
            // the page.
            lvwDevices.HeightRequest = m_groupList.Count * 50;
        }

		private void UpdateRoundInfos()
		{
			// Maps status to the action the status button offers next: 0 and 4 offer sending, 1
			// and 2 offer pausing, and 3 offers resuming.
			switch (m_currentRound.Status)
			{
				case 0:
				case 4:
					lblStatus.Text = "下发任务";
					break;
				case 1:
				case 2:
					lblStatus.Text = "暂停任务";
					break;
				case 3:
					lblStatus.Text = "恢复任务";
					break;
			}

			if (m_currentRound != null)
				lblName.Text = m_currentRound.Name;
			
			// Only statuses 0 and 4 allow editing the date, start time, max valve count and
			// interval, and only then is the add-group button shown.
			if (m_currentRound != null && (m_currentRound.Status == 0 || m_currentRound.Status == 4))
			{
                lbl_startDate.IsEnabled = true;
                start_layout.IsEnabled = true;
                layout_maxV.IsEnabled = true;
                layout_inteval.IsEnabled = true;
                btn_devAdd.IsVisible = true;
            }
			else
			{
                lbl_startDate.IsEnabled = false;
                start_layout.IsEnabled = false;
                layout_maxV.IsEnabled = false;
                layout_inteval.IsEnabled = false;
                btn_devAdd.IsVisible = false;
            }
		}

		private void ResetValue()
		{
			// After a reset the progress shows zero of the configured cycles, e.g. "0/3", and the
			// current group name is cleared.
			if (m_currentRound != null && (m_currentRound.Status == 0 || m_currentRound.Status == 4))
			{
				lblCycleTimes.Text = "0/" + m_currentRound.CycleTimes;
                lbl_roundIndex.Text = "";
			}

		}
		//更新UI
		private void UpdateView(int groupIndex,int roundIndex, string actTime)
		{
			if (m_currentRound == null)
				return;

			lblMaxVCount.Text  = m_currentRound.MaxVCount.ToString();
            lbl_starTime.Text  = GetTimespan(m_currentRound.StartTime).ToString("HH:mm");
             
            // m_bFirst is raised around the assignment so that the DateSelected event this raises
            // is ignored by DpStartDate_Click.
            DateTime dt        = Convert.ToDateTime(m_currentRound.StartDate);
            m_bFirst           = true;
            lbl_startDate.Date = dt;
            m_bFirst           = false;

            interval_label.Text = m_currentRound.Interval.ToString() + " 分钟";

			// Progress comes as groupIndex and roundIndex, where 255 is a marker value: roundIndex
			// 255 ends the run, and groupIndex 255 updates only the cycle count.
			try
			{
				//结束
				if (roundIndex == 255)
				{
					lbl_roundIndex.Text = "";
					m_countDownModel.UpdateDate(DateTime.Now, "程序结束");

                    // A finished run shows all cycles done, e.g. "3/3", and moves the plan to
                    // status 4 so it can be sent again.
                    lblCycleTimes.Text = m_currentRound.CycleTimes.ToString() + "/" + m_currentRound.CycleTimes.ToString();

					m_currentRound.Status = 4;
					UpdateRoundInfos();
					
					return;
				}

				//设置轮数
				if (groupIndex == 255)
				{
					lbl_roundIndex.Text = "";
					lblCycleTimes.Text = roundIndex + "/" + m_currentRound.CycleTimes;
				}
				else
				{
					// The running group's name is shown only for statuses 1 and 2, and only if the
					// index is inside m_groupList.
					if (m_currentRound.Status == 2 || m_currentRound.Status == 1)
					{
						if (groupIndex < m_groupList.Count)
						{
							RoundGroups model = m_groupList[groupIndex];
							lbl_roundIndex.Text =  model.Name;
						}
					}

					lblCycleTimes.Text = roundIndex + "/" + m_currentRound.CycleTimes;
				}

				#region 时间更新
				// Statuses 0 and 4 show a zero clock, 1 and 3 show the plan's status text, and the
				// remaining case (2) counts from actTime; an empty actTime leaves the countdown
				// unchanged.
				if (m_currentRound.Status == 0 || m_currentRound.Status == 4)
				{
					m_countDownModel.UpdateDate(DateTime.Now, "00:00:00");
				}
				else if (m_currentRound.Status == 3 || m_currentRound.Status == 1)
				{
					m_countDownModel.UpdateDate(DateTime.Now, m_currentRound.StrStatus);
				}
				else
				{
					if (string.IsNullOrEmpty(actTime))
						return;

					var time = Convert.ToDateTime(actTime);
					m_countDownModel.UpdateDate(time, null);
                }
				#endregion
			}
			catch (Exception ex)
			{
			}
		}
		#endregion

		#region Gesture binding

		/// <summary>
		/// 添加设备组
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Addgroups_tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new AddGroupsPage(m_id));
		}

		/// <summary>
		/// 编辑设备组
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeviceGroup_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new RoundDeviceGroupPage(m_id));
		}

		private void AddOperation_Click(object sender, EventArgs e)
		{
			Navigation.PushAsync(new AddGroupsPage(m_id));
		}

		private async void LvwOperation_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var model = e.SelectedItem as RoundGroups;
			// Tapping a group opens its details; the flag passed is false while the plan has
			// status 1 or 2, true otherwise.
			if (model != null)
			{
				bool bes = true;
				if (m_currentRound == null)
					return;

				if (m_currentRound.Status == 2 || m_currentRound.Status == 1)
					bes = false;

				await Navigation.PushAsync(new RoundGroupsInfoPage(model, bes, m_currentRound.DeviceId));
			}
				
			// Clearing the selection lets the same row be tapped again, since ItemSelected fires
			// only when the selection changes.
			lvwDevices.SelectedItem = null;
		}

		/// <summary>
		/// 点击启动时间或间隔时间
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TapOpenTime_Tapped(object sender, EventArgs e)
		{
			ShowTimePicker(true);
			// Taps on start_layout set the flag for the start time; a StackLayout other than
			// start_layout leaves it unchanged, and any other sender clears it.
			if (sender is StackLayout bl)
			{
				if (bl == start_layout)
				{
					m_bStartClick = true;
				}
			}
			else
			{
				m_bStartClick = false;
			}
		}

		private async void DpStartDate_Click(object sender, DateChangedEventArgs e)
		{
            if (m_bFirst)
            {
                return;
            }

            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

			// The server takes the date as "yyyy-MM-dd"; the local round is only updated after the
			// server returns status 0.
			if (string.IsNullOrEmpty(lbl_startDate.Date.ToString()))
			{
				await DisplayAlert(string.Empty, "没有输入日期，请重新填写", "确定");
				return;
			}

			string strSelectDate = e.NewDate.ToString("yyyy-MM-dd");

			try
			{
				var result = await ApiClient.GetInstance().ModifyRoundStartDataPathAsync(m_id, strSelectDate);
				if (result.Status == 0)
				{
					m_currentRound.StartDate = strSelectDate;
					DependencyService.Get<IMessage>().ShortAlert("修改成功");
				}
				else
					await DisplayAlert(string.Empty, "修改失败", "确定");
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}


		/// <summary>
		/// 删除任务
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void RemoveTiming_Tapped(object sender, EventArgs e)
		{
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

			try
			{
				// The page is popped after the delete request whether or not the server reports
				// success; a failure shows the server's message.
				bool bes = await DisplayAlert(string.Empty, "是否要删除轮灌程序?", "是", "否");
				if(bes)
				{
					var result = await ApiClient.GetInstance().DeleteRoundPlansAsync(m_id);
					if (result.Status == 0)
					{
						await Navigation.PopAsync();
						DependencyService.Get<IMessage>().ShortAlert("删除成功");
					}
					else
					{
						await Navigation.PopAsync();
						DependencyService.Get<IMessage>().ShortAlert(result.Msg);
					}
				}
			}
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
		}

		/// <summary>
		/// 修改间隔时间
		/// </summary>
		private async void ModifyIntervalTime()
		{
			try
			{
				var result = await ApiClient.GetInstance().ModifyRoundIntervalPathAsync(m_id, m_interval);
			
				if (result.Status == 0)
				{
					// The interval is read back from the label: "90 分钟" has both characters
					// replaced with spaces, and Convert.ToInt32 accepts the surrounding
					// whitespace, yielding 90.
					var bes = interval_label.Text.Replace('分',' ').Replace('钟',' ');
					m_currentRound.Interval = Convert.ToInt32(bes);
					
					DependencyService.Get<IMessage>().ShortAlert("修改成功");
				}
				else
					await DisplayAlert(string.Empty, "修改失败", "确定");
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}


		/// <summary>
		/// 修改启动时间
		/// </summary>
		private async void ModifyStartTime()
		{
            if(ApiClient.GetInstance().Level > 3)
            { 
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

			try
			{
				var result = await ApiClient.GetInstance().ModifyRoundTimePathAsync(m_id, lbl_starTime.Text);
				if (result.Status == 0)
				{
                    // The label holds "HH:mm" (e.g. "07:05"); seconds are appended as "07:05:00"
                    // so that GetTimespan, which expects "HH:mm:ss", can parse it later.
                    string strTime = lbl_starTime.Text;
                    if (strTime.Length < 6)
                        strTime += ":00";
                    
					m_currentRound.StartTime = strTime;

					DependencyService.Get<IMessage>().ShortAlert("修改成功");
				}
				else
					await DisplayAlert(string.Empty, "修改失败", "确定");
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// 弹出框中确定按钮
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConfirmButton_Clicked(object sender, EventArgs e)
		{
			ShowTimePicker(false);
			TimeSpan time  = new_timepicker.ReciveTime;
			// A zero duration is refused, so neither a midnight start time nor an interval of 0
			// minutes can be set from the picker.
			if ((time.Ticks == 0))
			{
				DependencyService.Get<IMessage>().ShortAlert("请输入有效时间");
				return;
			}

			if (m_bStartClick)
			{
				// For the start time the picker value is shown as "hh:mm"; for the interval its
				// whole length becomes minutes, e.g. 1 hour 30 minutes gives "90 分钟" and
				// m_interval 90.
				lbl_starTime.Text = time.ToString(@"hh\:mm");
				ModifyStartTime();
			}
			else
			{
				interval_label.Text = time.TotalMinutes.ToString() + " 分钟";
				m_interval = int.Parse(time.TotalMinutes.ToString());
				ModifyIntervalTime();
			}

			// Cleared after every confirm, so the next picker use is for the interval unless
			// start_layout is tapped again.
			m_bStartClick = false;
		}

		/// <summary>
		/// 循环次数
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CycleTimes_Tapped(object sender, EventArgs e)
		{
			if (m_currentRound == null)
				return;
			
			Navigation.PushAsync(new SetRoundCycleTimesPage(m_id, m_currentRound.CycleTimes));
		}
		

		/// <summary>
		/// 最大开栓数
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MaxVCount_Tapped(object sender, EventArgs e)
		{
			if (m_currentRound == null)
				return;

			Navigation.PushAsync(new SetRoundMaxVCountPage(m_id, m_currentRound.MaxVCount));
		}

		/// <summary>
		/// 状态
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Status_Tapped(object sender, EventArgs e)
		{
            ChangeStatus();
		}

		private async void ChangeStatus()
		{
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

			// The busy indicator stays up for the whole status change and is hidden at the end on
			// every path except the early permission return.
			UpdateRunning(true);
			try
			{
				switch (m_currentRound.Status)
				{
					case 0:
					case 4:
					{
                            // Sending requires the start to be more than one minute ahead; see
                            // ValidateTimeStart.
                            if (!ValidateTimeStart(m_currentRound.StartDate, m_currentRound.StartTime))
							{
								UpdateRunning(false);
								DependencyService.Get<IMessage>().ShortAlert("时间已过");
								return;
							}
						
							string strStartTime = m_currentRound.StartTime;
							if (strStartTime.Length < 6)
								strStartTime += ":00";

							DateTime startTime  = GetDateTimeFromString(m_currentRound.StartDate, strStartTime);

							// The run's end is the start plus all cycles of group time plus
							// intervals between them; with 3 cycles, m_timespan 90 and interval 10
							// that is 3*90 + 10*2 = 290 minutes.
							int delayTime = 0;
							if (m_currentRound.CycleTimes >= 1)
								delayTime = m_currentRound.Interval * (m_currentRound.CycleTimes - 1);

							int diffTime  = (m_currentRound.CycleTimes * m_timespan) + delayTime;
							DateTime endTime = startTime.AddMinutes(diffTime);
							
							//检查时间是否在定时任务中有重复
							var checkStartTime = await CheckValidRoundTime(startTime, endTime);
							var strTime = checkStartTime.Item1;
							var roundGroup = checkStartTime.Item2; 

							// A group without points blocks sending; break leaves the switch, and
							// the indicator is hidden at the end of the method.
							if (roundGroup != null)
							{
								DependencyService.Get<IMessage>().ShortAlert("设备组" + roundGroup.Name + "设备为空！");
								break;
							}

							// CheckValidRoundTime returns the given start unless another running
							// plan overlaps; a different time is the end of that plan, shown as
							// the earliest allowed start.
							if (strTime.CompareTo(startTime) != 0)
							{
								UpdateRunning(false);
								DependencyService.Get<IMessage>().ShortAlert("任务时间应大于" + strTime.ToString("yyyy-MM-dd HH:mm:ss"));
							}
							else
							{
								var result = await ApiClient.GetInstance().ModifyRoundSendStatusPathAsync(m_id);
								if (result.Status == 0)
								{
									// After a successful send the round is set to 1 locally, then
									// reloaded from the server to pick up the new progress and
									// action time.
									m_currentRound.Status = 1;
									UpdateRoundInfos();

									await RequestRoundInfoData();
								}
								else
								{
									DependencyService.Get<IMessage>().ShortAlert(result.Msg);
								}
							}
						}
						break;
					case 1:
					case 2:
						{
							var result = await ApiClient.GetInstance().ModifyRoundStopStatusPathAsync(m_id);
							if (result.Status == 0)
							{
								m_currentRound.Status = 3;
								m_countDownModel.UpdateDate(DateTime.Now, "程序暂停");
								UpdateRoundInfos();
							}
							else
							{
								DependencyService.Get<IMessage>().ShortAlert(result.Msg);
							}
						}
						break;
					case 3:
						{
							var result = await ApiClient.GetInstance().ModifyRoundStartStatusPathAsync(m_id);
							if (result.Status == 0)
							{
								// Resuming restarts the countdown from the stored action time and
								// sets status 2, which UpdateView treats as counting down.
								m_countDownModel.UpdateDate(Convert.ToDateTime(m_currentRound.ActTime), null);

								m_currentRound.Status = 2;
								UpdateRoundInfos();
							}
							else
							{
								DependencyService.Get<IMessage>().ShortAlert(result.Msg);
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

			UpdateRunning(false);
		}

		/// <summary>
		/// 重置
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void ResetTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
            if(ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
			{
				UpdateRunning(true);

				var result = await ApiClient.GetInstance().ResetRoundPlansAsync(m_id);
				if (result.Status == 0)
				{
					// A successful reset returns the plan to status 0, re-enables editing through
					// UpdateRoundInfos and zeroes the progress and countdown.
					m_currentRound.Status = 0;
					UpdateRoundInfos();

					ResetValue();
					m_countDownModel.UpdateDate(DateTime.Now, "00:00:00");
				}
				else
					DependencyService.Get<IMessage>().ShortAlert(result.Msg);
			}
			catch (Exception ex)
			{
				UpdateRunning(false);
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

            UpdateRunning(false);
		}

		private void UpdateRunning(bool bShow)
		{
			indicator.IsRunning = bShow;
			indicator.IsVisible = bShow;
		}

		/// <summary>
		/// 获取信息
		/// </summary>
		/// <returns></returns>
		private async Task RequestRoundInfoData()
		{
			try
			{
				var result = await ApiClient.GetInstance().GetRoundIntiAsync(m_id);

				if (result.Status == 0 && result.Result != null)
				{
					var model = result.Result;
					// Server dates and times are normalized to fixed formats; StartTime in
					// particular must be "HH:mm:ss" for GetTimespan and GetDateTimeFromString.
					model.StartDate    = Convert.ToDateTime(model.StartDate).ToString("yyyy-MM-dd");
					model.StartTime    = Convert.ToDateTime(model.StartTime).ToString("HH:mm:ss");
					model.CreatedTime  = Convert.ToDateTime(model.CreatedTime).ToString("yyyy-MM-dd HH:mm:ss");
					model.ActTime      = Convert.ToDateTime(model.ActTime).ToString("yyyy-MM-dd HH:mm:ss");
					
					m_currentRound = model;

					UpdateRoundInfos();
					// Fills every label from the fresh model, using the same path as a push
					// message.
					UpdateView(model.GroupIndex, model.RoundIndex,model.ActTime);
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// Returns a pair: the first item is startCheck unless a running plan (status 2) overlaps
		/// [startCheck, endCheck), in which case it is that plan's end; the second is a group of
		/// this plan with no points, or null.
		/// </summary>
		private async Task<(DateTime, RoundingRegionTS)> CheckValidRoundTime(DateTime   startCheck, DateTime endCheck)
		{
			RoundingRegionTS rEmpty = null;

			try
			{
				if (m_currentRound == null) return (startCheck, rEmpty);

				var result = await ApiClient.GetInstance().GetRoundPlansById(m_currentRound.DeviceId);

				if (result.Status == 0)
				{ 
					// Every plan on the same device is visited; the current plan is checked for
					// empty groups and every plan with status 2 for overlap, returning at the
					// first overlap found.
					foreach (var item in result.Result)
					{
						if (item.Id == m_currentRound.Id)
						{
							//新建 可以为空
							var groups = item.Groups;
							foreach(var roundGroup in groups)
							{
								var roundPoints = roundGroup.Points;
								if (roundPoints == null || roundPoints.Count == 0)
								{
									// When several groups are empty, the last one visited is
									// reported.
									rEmpty = roundGroup;
								}
							}
						}


						//启动
						if (item.Status == 2)
						{
							//启动的任务持续时间
							int sum = 0;
							RoundingRegionTS[] groups = item.Groups;
							if(groups != null && groups.Length > 0)
							{ 
								foreach (var temp in groups)
								{
									// The sum of OpenSpan values is that plan's length for one
									// cycle, in minutes.
									sum += Convert.ToInt32(temp.OpenSpan);
								}
							}
				
							//任务间隔时间
							int delayTime = 0;
							if (item.CycleTimes >= 1)
								delayTime = item.Interval * (item.CycleTimes - 1);

							//总的持续任务时间
							var roundingTime = (item.CycleTimes * sum) + delayTime;

							//启动时间A
							DateTime start = GetDateTimeFromString(item.StartDate, item.StartTime);
							
							//启动时间A+持续时间
							DateTime end = start.AddMinutes(roundingTime);

							//查询的启动时间
							if (endCheck > start && end > startCheck)
								return (end, rEmpty);
						}
					}
				}
			}
			catch (Exception ex)
			{
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}

			return (startCheck, rEmpty);
		}
		#endregion

		#region 时间界面显示隐藏
		private void SlBackground_Tapped(object sender, EventArgs e)
		{
			ShowTimePicker(false);
		}

		/// <summary>
		/// Shows or hides the time picker overlay together with its container and background.
		/// </summary>
		private void ShowTimePicker(bool bshow)
		{
			if (bshow)
			{
				OperationStack.IsVisible= true;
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
		#endregion


		#region 基础定义
		private void IbtnBack_Click(object sender, EventArgs e)
		{
            // The lock and flag make the unsubscribe and pop run only once, even if both back
            // paths or a push callback race.
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushTimeDown>(this, ComConstants.MsgCenter_timeDownPage);
                    lbl_startDate.DateSelected -= DpStartDate_Click;

                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
		}
		protected override bool OnBackButtonPressed()
		{
            lock (this)
            {
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushTimeDown>(this, ComConstants.MsgCenter_timeDownPage);
                    lbl_startDate.DateSelected -= DpStartDate_Click;
                    m_disposed = true;

                    return base.OnBackButtonPressed();
                }
            }

            // Once the page is disposed the back press is consumed, so a second press does not
            // navigate again.
            return true;
		}

        /// <summary>
        /// True only when the combined date and time parse and lie more than one minute after now;
        /// e.g. a start 30 seconds ahead gives false.
        /// </summary>
        public static bool ValidateTimeStart(string strDate, string strTime)
        {
            if (DateTime.TryParse(strDate + " " + strTime, out DateTime dtNow))
                return (dtNow - DateTime.Now).TotalMinutes > 1;

            return false;
        }

        private DateTime GetDateTimeFromString(string sDate, string sTime)
        {
            DateTime dt = Convert.ToDateTime(sDate);
            
            DateTime timeSpan = GetTimespan(sTime);
            // Takes the calendar day from sDate and the hour, minute and second from sTime; the
            // date that GetTimespan attaches is discarded.
            return new DateTime(dt.Year, dt.Month, dt.Day, timeSpan.Hour, timeSpan.Minute, timeSpan.Second);
        }

        private DateTime GetTimespan(string time)
        {
            // Accepts only exactly "HH:mm:ss" in 24-hour form; the result carries today's date,
            // and callers use only its time parts.
            return (DateTime.ParseExact(time, "HH:mm:ss", CultureInfo.InvariantCulture));
        }
		#endregion
	}
}
