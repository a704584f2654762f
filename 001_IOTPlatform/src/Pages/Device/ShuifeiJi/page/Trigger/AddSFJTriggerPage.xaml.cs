/*
 * Builds one trigger for a device and submits it through ApiClient. On appearing, the page loads
 * the device's control and sensor points. The user then picks a condition, a point from the list
 * that condition selects, optional A/B thresholds and an alarm level, and AddTrigger checks these
 * and posts them. The device, point and condition panels share one overlay (bgStack, groupView),
 * and the Update*DataView helpers show one panel and hide the rest. A condition must be chosen
 * before a device, because the device list depends on it.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using IOTPlatform.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddSFJTriggerPage : ContentPage
	{
		private int m_deviceId;
		private bool m_disposed = false;
		/// <summary>
		/// -1 means no condition has been chosen yet. A condition selection sets this to the row
		/// index, which also indexes m_conditionNames.
		/// </summary>
		private int m_condition_index = -1;
		private List<LinkPoint> m_linkPoints = new List<LinkPoint>();
		/// <summary>
		/// Sorted by Id so that row positions in condition_listview match the indexes used by
		/// UpdateParam12 and AddTrigger.
		/// </summary>
		private readonly List<ConditionName> m_conditionNames;
		private readonly List<ConditionName> m_alarmLevels;
		/// <summary>
		/// The single point the trigger is built from. It is reset to null whenever the condition
		/// changes.
		/// </summary>
		private SFJDevicePoint m_firstDevice;
		private List<SFJDevicePoint> m_sensorDevicePoint = new List<SFJDevicePoint>();
		private List<SFJDevicePoint> m_controlDevicePoint = new List<SFJDevicePoint>();
		/// <summary>
		/// Points for the current condition, refilled by Device_Focused. It feeds dev_listview and
		/// Query.
		/// </summary>
		private List<SFJDevicePoint> m_orgPointList = new List<SFJDevicePoint>();
		/// <summary>
		/// Points checked in the multi-point list but not yet confirmed.
		/// </summary>
		private List<SFJDevicePoint> m_selectPoints = new List<SFJDevicePoint>();
		/// <summary>
		/// Confirmed points, which Query leaves out of later lists.
		/// </summary>
		private List<SFJDevicePoint> m_finalSelectPoints = new List<SFJDevicePoint>();
		private ConditionName m_selLevel = null;
		private IDataUpdatable m_parentReload = null;
		/// <summary>
		/// True when condition_listview holds condition names and false when it holds alarm levels.
		/// This decides which field a selection fills.
		/// </summary>
		private bool m_clickedCondition = false;
		public AddSFJTriggerPage(int devId, IDataUpdatable dataReload)
		{
			InitializeComponent();
			m_deviceId = devId;
			m_conditionNames = ComConstants.SFJ_Alarm_dictValues.Values.OrderBy(item => item.Id).ToList();
			m_alarmLevels = ComConstants.SFJ_Alarm_Levels.Values.OrderBy(item => item.Id).ToList();
			lbl_entryName.TextChanged += EdtValue_TextChanged;
			m_parentReload = dataReload;
		}

		/// <summary>
		/// Runs on every appearing, so both point lists are fetched again each time the page shows.
		/// The two requests are awaited one after the other.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			await RequestControlPointData();
			await RequestSensorPointData();
		}

		/// <summary>
		/// Only the first change does any work, because later changes find the button already
		/// enabled.
		/// </summary>
		private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (btnSave.IsEnabled == false)
			{
				btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
				btnSave.IsEnabled = true;
			}
		}

		private void IbtnBack_Click(object sender, EventArgs e)
		{
			// The m_disposed flag makes repeated back taps pop the page only once.
			lock (this)
			{
				if (!m_disposed)
				{
					Navigation.PopAsync(true);
					m_disposed = true;
				}
			}
		}

		private async void BtnSave_Clicked(object sender, EventArgs e)
		{
			await AddTrigger();
		}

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
		/// Shows the point panel without the multi-select list and its buttons.
		/// UpdateMorePointDataView shows them.
		/// </summary>
		private void UpdatePointDataView(bool show)
		{
			if (show)
			{
				bgStack.IsVisible = true;
				pointStack.IsVisible = true;
				stack_btn.IsVisible = false;
				more_point_listview.IsVisible = false;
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

		private void UpdateMorePointDataView(bool show)
		{
			if (show)
			{
				bgStack.IsVisible = true;
				pointStack.IsVisible = true;
				stack_btn.IsVisible = true;
				more_point_listview.IsVisible = true;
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
		/// Hides every panel without changing any selection.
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
		/// A device cannot be picked until a condition sets m_condition_index.
		/// </summary>
		private void Device_Focused(object sender, FocusEventArgs e)
		{
			if (m_condition_index < 0)
			{
				DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
				return;
			}

			UpdateDevDataView(true);
			m_orgPointList.Clear();
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();
			dev_listview.ItemsSource = null;

			// Indexes 0 and 1 list control points and indexes 2 to 6 list sensor points. Any other
			// index leaves the list empty.
			if (m_condition_index == 0 || m_condition_index == 1)
			{
				m_orgPointList.AddRange(m_controlDevicePoint);
			}
			else if (m_condition_index >= 2 && m_condition_index <= 6)
			{
				m_orgPointList.AddRange(m_sensorDevicePoint);
			}

			// ToList gives the ListView its own copy of m_orgPointList.
			dev_listview.ItemsSource = m_orgPointList.ToList();
		}

		private void Level_Focused(object sender, FocusEventArgs e)
		{
			DependencyService.Get<IKeyboardHelper>().HideKeyboard();
			// Clearing the flag makes the next condition_listview selection fill the alarm level
			// instead of the condition.
			m_clickedCondition = false;
			UpdateConditionDataView(true);
			dev_listview.ItemsSource = null;
			condition_listview.ItemsSource = m_alarmLevels;
		}

		private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			UpdateDevDataView(false);
			SFJDevicePoint device = e.SelectedItem as SFJDevicePoint;

			if (device != null)
			{
				m_firstDevice = device;
				device_entry_ld1.Text = m_firstDevice.DeviceName + "[" + m_firstDevice.DeviceCode + "] -" + m_firstDevice.Name;
			}

			// Resetting SelectedItem lets the same row be picked again. The event it raises
			// carries a null item, which the check above skips.
			dev_listview.SelectedItem = null;
		}

		/// <summary>
		/// Shows each threshold entry only if the condition name has that letter. A name with both
		/// 'A' and 'B' shows both entries, and a name with neither hides both.
		/// </summary>
		private void UpdateParam12(int index)
		{
			if (m_conditionNames == null)
			{
				entry_a.IsVisible = false;
				entry_b.IsVisible = false;
				return;
			}

			ConditionName item_data = m_conditionNames[index];

			if (item_data != null)
			{
				if (item_data.Name.Contains('A'))
					entry_a.IsVisible = true;
				else
					entry_a.IsVisible = false;

				if (item_data.Name.Contains('B'))
					entry_b.IsVisible = true;
				else
					entry_b.IsVisible = false;
			}
		}

		private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			m_clickedCondition = true;
			condition_listview.ItemsSource = m_conditionNames;
			// Sizes the list to fit every row. For example, 7 names with a 40 row height give 280.
			condition_listview.HeightRequest = condition_listview.RowHeight * m_conditionNames.Count;
			UpdateConditionDataView(true);
		}

		private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			UpdateConditionDataView(false);
			ConditionName name = e.SelectedItem as ConditionName;

			if (name != null)
			{
				// A new condition clears the chosen device, because the device list depends on the
				// condition.
				if (m_clickedCondition)
				{
					m_firstDevice = null;
					device_entry_ld1.Text = "";
					m_condition_index = e.SelectedItemIndex;
					UpdateParam12(m_condition_index);
					lbl_condition.Text = name.Name;
					m_clickedCondition = false;
				}
				else
				{
					m_selLevel = name;
					alarm_entry_level.Text = m_selLevel.Name;
				}
			}
		}

		/// <summary>
		/// The checks run in order and stop at the first failure with an alert. Users whose Level
		/// is above 3 get a dialog instead.
		/// </summary>
		private async Task AddTrigger()
		{
			if (ApiClient.GetInstance().Level > 3)
			{
				await base.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}

			string trigger_name = lbl_entryName.Text;
			if (string.IsNullOrEmpty(trigger_name))
			{
				DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
				return;
			}

			if (m_firstDevice == null)
			{
				DependencyService.Get<IMessage>().ShortAlert("请选择设备");
				return;
			}

			if (string.IsNullOrEmpty(lbl_condition.Text))
			{
				DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
				return;
			}

			// m_firstDevice can only be set after a condition is chosen, so the index is not -1
			// here.
			int condition_type = m_conditionNames[m_condition_index].Id;
			double parama = 0, paramb = 0;
			string start = entry_a.Text;
			// Blank or non-numeric text leaves the parameter at 0. For example, A "abc" and B "20"
			// give ParamA 0 and ParamB 20.
			if (start != null && BitUtils.IsNumeric(start))
			{
				parama = Convert.ToDouble(start);
			}

			string end = entry_b.Text;
			if (end != null && BitUtils.IsNumeric(end))
			{
				paramb = Convert.ToDouble(end);
			}

			// Only condition index 1 requires A ≤ B. A=10 with B=5 is rejected, and A=5 with B=10
			// passes.
			if (m_condition_index == 1 && parama > paramb)
			{
				DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
				return;
			}

			if (m_selLevel == null)
			{
				DependencyService.Get<IMessage>().ShortAlert("请选择报警级别");
				return;
			}

			try
			{
				SFJTrigger sFJTrigger = new SFJTrigger
				{
					Name = trigger_name.Trim(),
					DeviceCode = m_firstDevice.DeviceCode,
					DeviceName = m_firstDevice.DeviceName,
					PointRegister = m_firstDevice.Register,
					PointName = m_firstDevice.Name,
					Cdtn = condition_type,
					ParamA = parama,
					ParamB = paramb,
					Status = 1,
					AlarmLevel = m_selLevel.Id
				};

				// Status 0 means success. The parent is flagged to reload its data and this page
				// is popped. Any other status shows the server's Msg, and an exception shows a
				// network alert.
				Result result = await ApiClient.GetInstance().AddWaterFertilizerTriggerAsync(m_deviceId, sFJTrigger);
				if (result.Status == 0)
				{
					m_parentReload.IsDataReUpdate = true;
					await Navigation.PopAsync(true);
					DependencyService.Get<IMessage>().ShortAlert("添加成功");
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

		/// <summary>
		/// Drops unconfirmed checks and rebinds the list so that already confirmed points are
		/// hidden.
		/// </summary>
		private void AddPoint_Click(object sender, EventArgs e)
		{
			m_selectPoints.Clear();
			more_point_listview.ItemsSource = null;
			more_point_listview.ItemsSource = Query();
			UpdateMorePointDataView(true);
		}

		/// <summary>
		/// For example, m_orgPointList {p1,p2,p3} with m_finalSelectPoints {p2} returns {p1,p3}.
		/// Matching uses SFJDevicePoint equality.
		/// </summary>
		private IEnumerable<SFJDevicePoint> Query()
		{
			if (m_finalSelectPoints.Count > 0)
			{
				return m_orgPointList.Where(item => !m_finalSelectPoints.Contains(item)).ToList();
			}

			return m_orgPointList;
		}

		/// <summary>
		/// Moves pending checks into the confirmed list. Cancel discards them instead.
		/// </summary>
		private void Entry_Confirm_Clicked(object sender, EventArgs e)
		{
			if (m_selectPoints.Count > 0)
				m_finalSelectPoints.AddRange(m_selectPoints);
			
			m_selectPoints.Clear();
			UpdateMorePointDataView(false);
		}

		private void Entry_Cancel_Clicked(object sender, EventArgs e)
		{
			m_selectPoints.Clear();
			UpdateMorePointDataView(false);
		}

		private async Task RequestControlPointData()
		{
			try
			{
				// The list is cleared first, so a failed status or an exception leaves it empty
				// rather than stale.
				m_controlDevicePoint.Clear();
				ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(m_deviceId);

				if (result.Status == 0)
				{
					if (result.Result != null)
						m_controlDevicePoint = result.Result.ToList();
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

		public async Task RequestSensorPointData()
		{
			try
			{
				// Same flow as RequestControlPointData, filling the sensor list that conditions 2
				// to 6 use.
				m_sensorDevicePoint.Clear();
				ArrayResult<SFJDevicePoint> result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(m_deviceId);

				if (result.Status == 0)
				{
					if (result.Result != null)
						m_sensorDevicePoint = result.Result.ToList();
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

		private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			CheckBox chekBox = sender as CheckBox;
			// The checkbox's BindingContext is the row's point, which is added to or removed from
			// the pending selection as it is checked or unchecked.
			SFJDevicePoint deviceData = chekBox.BindingContext as SFJDevicePoint;

			if (deviceData != null)
			{
				if (chekBox.IsChecked)
					m_selectPoints.Add(deviceData);
				else
					m_selectPoints.Remove(deviceData);
			}
		}
	}
}
