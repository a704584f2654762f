/*
 * Builds and submits an alarm trigger. The user picks a source device and one of its data points,
 * one of eight fixed conditions with optional A/B thresholds, and notification channels. An
 * optional linked action can target a second device and point. Device lists, point lists and the
 * condition list share one overlay (bgStack/groupView), and one stack is visible at a time. The
 * b_linkDevPoint flag decides whether a list selection fills the source fields or the
 * linked-action fields. AddTrigger checks every choice and then sends them in one
 * ApiClient.AddTriggerAsync call.
 */
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.DataLogic;
using IOTPlatform.Model;
using IOTPlatform.Pages.Me;
using IOTPlatform.Utils;
using IOTPlatform.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zaldeVia.Services;
using IOTPlatform.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddTriggerPage : ContentPage
	{
		/// <summary>
		/// Set on the first back tap so that later taps do not call PopAsync again.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Source-device candidates filled by DealwithData when the page appears; shown when the
		/// first device entry gets focus.
		/// </summary>
		private readonly List<DeviceListItemModel> m_allDevices = new List<DeviceListItemModel>();
		/// <summary>
		/// Linked-action device candidates filled by RequestDataList. After a successful load,
		/// index 0 holds the extra entry with Id -1.
		/// </summary>
		private readonly List<DeviceListItemModel> m_linkDevList = new List<DeviceListItemModel>();
		/// <summary>
		/// Conditions ordered by Id. The keys run 0 to 7 without gaps, so a list position equals
		/// the condition's Id, and ConditionListview_ItemSelected can use SelectedItemIndex
		/// directly.
		/// </summary>
		private readonly List<ConditionName> m_conditionNames;

		/// <summary>
		/// Condition Id to display name. UpdateParam12 reads the letters 'A' and 'B' in these names
		/// to decide which threshold entries to show, so renaming an entry changes which inputs
		/// appear.
		/// </summary>
		private readonly Dictionary<int, ConditionName> m_dictValues = new Dictionary<int, ConditionName>
		{
			{ 0, new ConditionName(){Id = 0, Name = "开关OFF"}},
			{ 1, new ConditionName(){Id = 1, Name = "开关ON"}},
			{ 2, new ConditionName(){Id = 2, Name = "数值小于A"}},
			{ 3, new ConditionName(){Id = 3, Name = "数值大于A"}},
			{ 4, new ConditionName(){Id = 4, Name = "数值大于A且小于B"}},
			{ 5, new ConditionName(){Id = 5, Name = "数值小于A或大于B"}},
			{ 6, new ConditionName(){Id = 6, Name = "数值等于A"}},
			{ 7, new ConditionName(){Id = 7, Name = "累积值到A"}},
		};

		/// <summary>
		/// Position in m_conditionNames of the chosen condition; -1 until the user picks one.
		/// AddTrigger uses it after checking lbl_condition.Text.
		/// </summary>
		private int m_condition_index = -1;
		/// <summary>
		/// Trigger source device; its points fill the first point entry.
		/// </summary>
		private DeviceListItemModel m_firstDevice;
		/// <summary>
		/// Linked-action target device. Id -1 marks the extra entry at the top of m_linkDevList.
		/// </summary>
		private DeviceListItemModel m_secondDevice;

		private PointDataModel m_firstPoint;
		private PointDataModel m_secondPoint;

		/// <summary>
		/// True only while a list opened from a linked-action entry is pending. The two
		/// ItemSelected handlers read it to choose which fields to fill, and then reset it.
		/// </summary>
		private bool b_linkDevPoint;

		public AddTriggerPage()
		{
			InitializeComponent();

			// Ordering by Id keeps list positions aligned with condition Ids.
			m_conditionNames = m_dictValues.Values.OrderBy(item => item.Id).ToList();

			// Any edit to the name re-enables the save button.
			lbl_entryName.TextChanged += EdtValue_TextChanged;
		}

		private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Runs only while the button is disabled, so later keystrokes change nothing.
			if (!btnSave.IsEnabled)
			{
				btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
				btnSave.IsEnabled = true;
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
            // Starts with the linked-action section hidden and its switch off, then loads only
            // devices that match the filter "TypeId > 0".
            UpdateLDView(false);
            await this.DealwithData("TypeId > 0");
		}

		private void IbtnBack_Click(object sender, EventArgs e)
		{
			// The lock and flag together keep concurrent or repeated taps from popping the page
			// twice.
			lock (this)
			{
				if (!m_disposed)
				{
					Navigation.PopAsync();
					m_disposed = true;
				}
			}
		}

		private void Swdiandong_Toggled(object sender, ToggledEventArgs e)
		{
            UpdateLDView(e.Value);
		}

		private void Sw_liandong_KZ(object sender, ToggledEventArgs e)
		{
			// Mirrors the switch state in the label next to it.
			if (e.Value)
			{
				this.lbl_liandong_kz.Text = "开";
			}
			else
			{
				this.lbl_liandong_kz.Text = "关";
			}
		}

        /// <summary>
        /// Sets the linked-action switch to the given state and shows or hides the type row,
        /// parameter row and separator with it.
        /// </summary>
        private void UpdateLDView(bool bShow)
        {
            if (bShow)
            {
                sw_liandong.IsToggled = true;

                stack_type.IsVisible = true;
                stack_param.IsVisible = true;
                ldparam_line.IsVisible = true;
            }
            else
            {
                sw_liandong.IsToggled = false;

                stack_type.IsVisible = false;
                stack_param.IsVisible = false;
                ldparam_line.IsVisible = false;
            }
        }

		private async void BtnSave_Clicked(object sender, EventArgs e)
		{
			await AddTrigger();
		}

		/// <summary>
		/// Shows or hides the overlay with the device list. The point and condition stacks are
		/// always hidden, so at most one list is visible.
		/// </summary>
		private void UpdateDevDataView(bool show)
		{
			if (show)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
				groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// Same pattern for the point list; the device and condition stacks are always hidden.
        /// </summary>
        private void UpdatePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// Same pattern for the condition list; the device and point stacks are always hidden.
        /// </summary>
        private void UpdateConditionDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            pointStack.IsVisible = false;
        }

        /// <summary>
        /// Tapping outside the lists closes the whole overlay without making a selection.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
			groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// Handles both linked-action entries; they act as pickers, so the soft keyboard is hidden.
        /// The device entry loads group 2 the first time and then reuses the cached list. The point
        /// entry reacts only after a linked device has been chosen.
        /// </summary>
        private async void EntryLd1_Focused(object sender, FocusEventArgs e)
        {
            b_linkDevPoint = true;

            DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance).HideKeyboard();

            PlaceholderEntry entry = sender as PlaceholderEntry;

            if (entry != null)
            {
                if (entry == entry_ld1)
                {
                    if (this.m_linkDevList.Count == 0)
                    {
                        // RequestDataList shows the device overlay itself once loading succeeds.
                        await RequestDataList(2);
                    }
                    else
                    {
                        UpdateDevDataView(true);
                        dev_listview.ItemsSource = m_linkDevList;
                    }
                }
                else if (entry == entry_ld2)
                {
                    if (m_secondDevice != null)
                    {
                        // The overlay opens before the request; RequestDevicePointsData fills
                        // point_listview when the points arrive.
                        UpdatePointDataView(true);
                        await RequestDevicePointsData(m_secondDevice.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Source-device entry: clears the link flag so the selection goes to m_firstDevice, then
        /// shows every loaded device.
        /// </summary>
        private void OneEntry_Focused(object sender, FocusEventArgs e)
        {
            b_linkDevPoint = false;
            DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance).HideKeyboard();
            UpdateDevDataView(true);

            dev_listview.ItemsSource = m_allDevices;
        }

        /// <summary>
        /// Source-point entry: needs a source device first, otherwise shows a hint and returns.
        /// </summary>
        private async void OneEntry2_Focused(object sender, FocusEventArgs e)
        {
            b_linkDevPoint = false;
            DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.GlobalInstance).HideKeyboard();

            if (m_firstDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            await RequestDevicePointsData(m_firstDevice.Id);
            UpdatePointDataView(true);
        }

        /// <summary>
        /// Fills the fields chosen by b_linkDevPoint. Picking a new device clears the previous
        /// point, because that point belonged to the old device.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateDevDataView(false);
			if (b_linkDevPoint)
            {
                b_linkDevPoint = false;

                this.m_secondDevice = e.SelectedItem as DeviceListItemModel;
                if (m_secondDevice != null)
                {
                    entry_ld1.Text = m_secondDevice.Name;
                    m_secondPoint = null;
                    entry_ld2.Text = "";

                    // The Id -1 entry is not a single device, so there are no points to pick and
                    // the point entry is disabled.
                    if (m_secondDevice.Id == -1)
                    {
                        entry_ld2.IsEnabled = false;
                    }
					else
                    {
						entry_ld2.IsEnabled = true;
					}
                }
			}
            else
            {
                m_firstDevice = e.SelectedItem as DeviceListItemModel;
				if (m_firstDevice != null)
                {
                    one_entry_ld1.Text = m_firstDevice.Name;
					m_firstPoint = null;
					one_entry_ld2.Text = "";
				}
            }
        }

        /// <summary>
        /// Shows entry_a when the condition name contains 'A' and entry_b when it contains 'B'.
        /// Example: Id 4 contains both letters and shows both entries, Id 7 shows only A, and Ids 0
        /// and 1 show neither.
        /// </summary>
        private void UpdateParam12(int index)
        {
            if (m_conditionNames == null)
            {
                entry_a.IsVisible = false;
                entry_b.IsVisible = false;
				return;
			}
            // index must lie from 0 to 7; it comes from SelectedItemIndex of the same list.
            ConditionName cn = m_conditionNames[index];
            if (cn != null)
            {
				if (cn.Name.Contains('A'))
                {
                    entry_a.IsVisible = true;
				}
				else
                {
					entry_a.IsVisible = false;
				}

				if (cn.Name.Contains('B'))
				{
					entry_b.IsVisible = true;
				}
                else
                {
					entry_b.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Closes the overlay and stores the chosen point in the linked or source fields, as
		/// b_linkDevPoint directs.
		/// </summary>
		private void PointListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdatePointDataView(false);

			PointDataModel model = e.SelectedItem as PointDataModel;
            if (model != null)
            {
                if (b_linkDevPoint)
                {
                    m_secondPoint = model;
                    entry_ld2.Text = m_secondPoint.Name;

                    b_linkDevPoint = false;
                }
                else
                {
                    m_firstPoint = model;
                    one_entry_ld2.Text = m_firstPoint.Name;
                }
            }
        }

        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            condition_listview.ItemsSource = m_conditionNames;
            // Sizes the list to fit every row, for example 8 conditions times RowHeight, so it
            // needs no scrolling.
            condition_listview.HeightRequest = condition_listview.RowHeight * m_conditionNames.Count;
            UpdateConditionDataView(true);
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateConditionDataView(false);

            ConditionName item = e.SelectedItem as ConditionName;
            if (item != null)
            {
                // Saved so UpdateParam12 and AddTrigger can look up the condition by position.
                m_condition_index = e.SelectedItemIndex;
                UpdateParam12(m_condition_index);
				lbl_condition.Text = item.Name;
			}
        }

        /// <summary>
        /// Checks the user's level and then the name, source device, source point and condition in
        /// that order, stopping with a hint at the first problem. It then validates A/B and the
        /// linked action and submits.
        /// </summary>
        private async Task AddTrigger()
		{
			// Users above level 3 are refused before anything is checked.
			if (ApiClient.GetInstance().Level > 3)
			{
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}

			string name = lbl_entryName.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
				return;
			}

            if (m_firstDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            if (m_firstPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择数据点");
                return;
            }

			if (string.IsNullOrEmpty(lbl_condition.Text))
			{
				DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
				return;
			}

            // Because positions match Ids, cond equals m_condition_index here.
            int cond = m_conditionNames[m_condition_index].Id;
            // GetAmlModel returns three binary digits in the order email, message, app, which are
            // parsed in base 2. Example: email and app checked gives "101", which is 5.
            int alm_model = Convert.ToInt32(GetAmlModel(), 2);

            // a and b are used only for the range check below. The raw entry texts valueA and
            // valueB are what gets sent, and text that is not numeric leaves them at 0.
            float a = 0.0f;
            float b = 0.0f;

            var valueA = this.entry_a.Text;
            if ((valueA != null) && BitUtils.IsNumeric(valueA))
            {
                a = Convert.ToSingle(valueA);
            }

            var valueB = this.entry_b.Text;
            if ((valueB != null) && BitUtils.IsNumeric(valueB))
            {
                b = Convert.ToSingle(valueB);
            }
            // Only condition 4, a value between A and B, needs A not above B. Example: A=10 and
            // B=5 is rejected, while A=B passes.
            if ((m_condition_index == 4) && (a > b))
            {
                DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                return;
            }

            bool app = this.check_open.IsChecked;
            bool alm = this.check_alert.IsChecked;
            bool liandong = this.sw_liandong.IsToggled;
            string val = "0";
			int liandong_id = 0;

            if (liandong)
            {
                // bool.ToString gives "True" or "False", so after lowercasing this yields "1" when
                // the value switch is on and "0" when it is off.
                val = this.sw_liandong_value.IsToggled.ToString().ToLower().Equals("true") ? "1" : "0";

                if (m_secondDevice == null)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择联动设备");
                    return;
                }

                // Choosing the Id -1 entry sends -1 as the link target and needs no point; any
                // other device needs a point, whose Id is sent.
                if (m_secondDevice.Id == -1)
                {
					liandong_id = -1;
				}
				else
                {
					if (m_secondPoint == null)
					{
						DependencyService.Get<IMessage>().ShortAlert("请选择联动数据点");
						return;
					}

					liandong_id = m_secondPoint.Id;
				}
            }

            //消息通知选项
            string triAlm = lbl_alert_content.Text ?? "报警";
            // The trigger text falls back to a default when the label is empty; the recovery text
            // is fixed.
            string resAlm = "正常";

            try
            {
                ResultTypr res = await ApiClient.GetInstance().AddTriggerAsync(name.Trim(), m_firstDevice.Id, m_firstPoint.Id, cond,
                                                                                        valueA, valueB, alm, alm_model, app, triAlm, resAlm, liandong, liandong_id, val);
                // Status 0 means success; the page closes before the confirmation toast. Any other
                // status shows the server's message and keeps the page open.
                if (res.Status == 0)
                {
                    await Navigation.PopAsync();

                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the call, not only network failures, ends up in this
                // network-error toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void CheckAlm_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
        }

        /// <summary>
        /// Builds a three-character string of '0' and '1'. Its order is email, message, app, which
        /// sets the bit weights 4, 2 and 1 that AddTrigger uses.
        /// </summary>
        private string GetAmlModel()
        {
            String model = "";
            if (check_email.IsChecked)
            {
                model += "1";
            }
            else
            {
                model += "0";
            }

            if (check_mesg.IsChecked)
            {
                model += "1";
            }
            else
            {
                model += "0";
            }

            if (check_app.IsChecked)
            {
                model += "1";
            }
            else
            {
                model += "0";
            }

            return model;
        }

        /// <summary>
        /// Fetches device summaries for the given filter and appends them to m_allDevices. Time is
        /// formatted to seconds, OffAlm is inverted into IsOnline, and a null image becomes empty.
        /// A non-zero status shows the server message.
        /// </summary>
        public async Task DealwithData(string where)
        {
            try
            {
                ArrayResult<DeviceBrif> aRes = await ApiClient.GetInstance().GetDevicesStatusAsync(where);

                if (aRes.Status == 0 && aRes.Result != null)
                {
                    DeviceBrif[] brifs = aRes.Result;
                    if (brifs.Length > 0)
                    {
                        foreach (DeviceBrif brif in brifs)
                        {
                            m_allDevices.Add(new DeviceListItemModel()
                            {
                                Id = brif.Id,
                                ComCode = brif.ComCode,
                                Name = brif.Name,
                                DeviceType = brif.DeviceType,
								LastDate = Convert.ToDateTime(brif.Time).ToString("yyyy-MM-dd HH:mm:ss"),
                                IsOnline = !brif.OffAlm,
                                VideoId = brif.VideoId,
                                DevImage = string.IsNullOrEmpty(brif.Image) ? string.Empty : brif.Image,
							});
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(aRes.Msg);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Loads the points of one device and shows them in the point overlay. Status -2 is treated
        /// as an expired login: it clears the cached login flag and returns to the root page. Other
        /// failing statuses show nothing.
        /// </summary>
        private async Task RequestDevicePointsData(int id)
        {
            try
            {
                ArrayResult<IotPoint> aRes = await ApiClient.GetInstance().GetDevicePointsAsync(id);

                if (aRes.Status == 0)
                {
                    List<PointDataModel> list = new List<PointDataModel>();
                    IotPoint[] points = aRes.Result;
                    // A null result leaves the overlay and the previous point list unchanged.
                    if (points != null)
                    {
                        foreach (IotPoint point in points)
                        {
                            list.Add(new PointDataModel
                            {
                                Id = point.Id,
                                Name = point.Name,
                                SignalType = point.SignalType,
                                DataType = point.DataType,
                                RwMode = point.RwMode,
                                Value = point.Value,
                                Unit = point.Unit,
                                UpdateTime = point.UpdateTime
                            });
                        }

                        UpdatePointDataView(true);
                        point_listview.ItemsSource = list;
                    }
                }
                else if (aRes.Status == -2)
                {
					await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
					CommonCache.GetInstance().Islogin = false;
					await Navigation.PopToRootAsync();
				}
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

		/// <summary>
		/// Loads the devices of the given group as linked-action candidates and opens the device
		/// overlay on them.
		/// </summary>
		public async Task RequestDataList(int group)
		{
			try
			{
                // Cleared first so a repeated request does not duplicate entries.
                m_linkDevList.Clear();

				ArrayResult<DeviceBrif> aRes = await ApiClient.GetInstance().GetDevicesGroupStatusAsync(group);

				if (aRes.Status == 0)
				{
                    DeviceBrif[] devices = aRes.Result;
					if (devices != null)
					{
						foreach (DeviceBrif device in devices)
						{
							m_linkDevList.Add(new DeviceListItemModel
							{
								Id = device.Id,
								ComCode = device.ComCode,
								Name = device.Name,
                                DeviceType = device.DeviceType,
                                LastDate = Convert.ToDateTime(device.Time).ToString("yyyy-MM-dd HH:mm:ss"),
                                IsOnline = !device.OffAlm,
								VideoId = device.VideoId,
								TypeId = device.TypeId,
								DevImage = string.IsNullOrEmpty(device.Image) ? string.Empty : device.Image,
                                Power = device.Power,
                                Signal = device.Signal,
							});
						}
					}

                    // Added at the top even when the group has no devices. ListView_ItemSelected
                    // disables the point entry for this Id -1 entry.
                    m_linkDevList.Insert(0, new DeviceListItemModel { Id = -1, Name = "全部设备" });

                    UpdateDevDataView(true);
                    dev_listview.ItemsSource = m_linkDevList;
				}
			}
			catch (Exception ex)
			{
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}
	}
}
