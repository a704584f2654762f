/*
 * Shows a list of two-channel devices of one model type. The list is built by fetching that type's
 * points once, on first appearance, and folding each run of eight points into one row item stored
 * in m_dictionary. Two toggle handlers send a set-value request for the first or second controlled
 * point of a row, count it in m_switchCount, and arm a 25-second CancellationTokenSource per point
 * id whose callback releases the row. MessagingCenter "Digital" and "Analog" pushes update rows by
 * device id on the main thread, and a Digital push for a pending point cancels its token early.
 * Back navigation is refused while any switch is pending; otherwise it unsubscribes and sets
 * m_disposed so that later pushes are ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Iiot.Api;
using Iiot.Api.Models;
using IOTPlatform.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
	using Device = Xamarin.Forms.Device;
	/// <summary>
	/// 2路DDF反控设备页面
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TwoControlFanKuiDDFDevicePage : ContentPage
	{
		#region Fields
		/// <summary>
		/// Set when the page leaves through back navigation; push handlers check it under
		/// lock(this) and drop their updates once it is true.
		/// </summary>
		private bool m_disposed;
		private readonly int m_typeId;
		/// <summary>
		/// 0 until the first load and subscription finish in OnAppearing, then 1, so later
		/// appearances skip reloading.
		/// </summary>
		private int m_dataLoad;
		/// <summary>
		/// Number of switch requests accepted by the server and still waiting for a push or the
		/// timeout; incremented in the toggle handlers and decremented in the token callbacks.
		/// </summary>
		private int m_switchCount;
		/// <summary>
		/// Row items keyed by the Id of the first point in each group of eight; push messages look
		/// rows up by their DeviceId against this key.
		/// </summary>
		private readonly ConcurrentDictionary<long, ShuangLuFanKuiDDFType> m_dictionary = new ConcurrentDictionary<long, ShuangLuFanKuiDDFType>();
		/// <summary>
		/// Pending-switch tokens keyed by the controlled point id, so a Digital push for that point
		/// can cancel the wait.
		/// </summary>
		private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
		#endregion
		#region Constructors (1)
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="typeId">型号Id</param>
		public TwoControlFanKuiDDFDevicePage(string name, int typeId)
		{
			InitializeComponent();

			this.lblTitle.Text = name;
			m_typeId = typeId;
		}
		#endregion
		#region Overrides

		/// <summary>
		/// 页面显示事件
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// CompareExchange with equal values reads the flag atomically without changing it.
			if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
			{
				await RequestDeviceTypeData(m_typeId);

				// Subscribing after the load means pushes find the rows already present in
				// m_dictionary.
				AddNotify();

				Interlocked.CompareExchange(ref m_dataLoad, 1, 0);
			}
		}
		#endregion
		#region Methods (6)

		// Private Methods (6) 

		/// <summary>
		/// 添加推送消息
		/// </summary>
		private void AddNotify()
		{
			// Digital 消息推送
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) =>
			{
				// Pushes may arrive off the UI thread; marshalling keeps changes to bound
				// properties on the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					lock (this)
					{
						if (!this.m_disposed)
						{
							try
							{
								if (m_dictionary.TryGetValue(model.DeviceId, out ShuangLuFanKuiDDFType item))
								{
									// A digital point is either the first switch (PointId) or the
									// second (PointId3); clearing Switching or Switching3 marks
									// that command as confirmed.
									if (item.PointId == model.PointId)
									{
										item.Value = model.Value.ToString();
										item.UpdateTime = model.Time;
										item.Switching = false;
									}
									else if (item.PointId3 == model.PointId)
									{
										item.Value3 = model.Value.ToString();
										item.UpdateTime3 = model.Time;
										item.Switching3 = false;
									}

									// Cancelling runs the callback registered in the toggle
									// handler, which removes the token, decrements m_switchCount
									// and re-enables the switch before the 25-second timeout.
									if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource s))
									{
										s.Cancel();
									}
								}
							}
							catch
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					}
				});
			});

			// Analog 消息推送
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					lock (this)
					{
						if (!this.m_disposed)
						{
							try
							{

								if (m_dictionary.TryGetValue(model.DeviceId, out ShuangLuFanKuiDDFType item))
								{
									// Analog pushes carry the readings: PointId2 pairs with the
									// first switch and PointId4 with the second.
									if (item.PointId2 == model.PointId)
									{
										item.Value2 = model.Value.ToString();
										item.UpdateTime = model.Time;
									}
									else if (item.PointId4 == model.PointId)
									{
										item.Value4 = model.Value.ToString();
										item.UpdateTime3 = model.Time;
									}
								}
							}
							catch
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					}
				});
			});
		}

		/// <summary>
		/// 初始化设备类型列表
		/// </summary>
		/// <param name="typeId">型号Id</param>
		/// <returns>异步</returns>
		private async Task RequestDeviceTypeData(int typeId)
		{
			try
			{
				// Clearing first means a failed request leaves an empty dictionary rather than
				// stale rows.
				m_dictionary.Clear();

				var result = await ApiClient.GetInstance().GetDevicePoints(typeId);

				if (result.Status == 0 && result.Result != null)
				{
					DevicePoint[] devicePoints = result.Result;

					ShuangLuFanKuiDDFType item;
					DevicePoint point;

					int orderNo = 0;
					// Each device spans eight consecutive points; offsets 0, 2, 3, 6 and 7 are
					// read and the rest ignored. For 16 points, rows start at 0 and 8, and the
					// second row takes its control points from 10 and 14 and its readings from 11
					// and 15.
					for (int i = 0; i < devicePoints.Length; i += 8)
					{
						point = devicePoints[i];

						item = new ShuangLuFanKuiDDFType
						{
							Id = point.Id,
							Name = point.Name,
							Code = point.ComCode,
							SignalType = point.SignalType,
							DeviceTypeId = m_typeId,
							DevImage = "dt" + m_typeId + ".png",
							Power = point.Power,
							Signal = point.Signal,
							Value = point.Value,
							Unit = point.Unit,
							PointId = point.PointId,
							PointName = point.PointName,
							UpdateTime = point.UpdateTime,
							OffAlm = point.OffAlm,
							VideoId = point.VideoId,
							IsSwitch = true,
						};

						// Offset 2 overrides the point fields copied from offset 0. Each offset is
						// bounds-checked, so a short final group keeps only its offset-0 values:
						// with 10 points, the second row starts at 8 and index 10 fails the check.
						if (i + 2 < devicePoints.Length)
						{
							point = devicePoints[i + 2];
							item.PointId = point.PointId;
							item.PointName = point.PointName;
							item.UpdateTime = point.UpdateTime;
							item.Value = point.Value;
							item.IsSwitch = true;
						}

						if (i + 3 < devicePoints.Length)
						{
							point = devicePoints[i + 3];
							item.PointId2 = point.PointId;
							item.PointName2 = point.PointName;
							item.UpdateTime2 = point.UpdateTime;
							item.Value2 = point.Value;
							item.Unit2 = point.Unit;
						}

						if (i + 6 < devicePoints.Length)
						{
							point = devicePoints[i + 6];
							item.PointId3 = point.PointId;
							item.PointName3 = point.PointName;
							item.UpdateTime3 = point.UpdateTime;
							item.Value3 = point.Value;
							item.IsSwitch3 = true;
						}

						if (i + 7 < devicePoints.Length)
						{
							point = devicePoints[i + 7];
							item.PointId4 = point.PointId;
							item.PointName4 = point.PointName;
							item.UpdateTime4 = point.UpdateTime;
							item.Value4 = point.Value;
							item.Unit4 = point.Unit;
						}

						item.OrderNo = orderNo++;

						// TryAdd ignores a duplicate Id, so a later group with the same
						// first-point Id is dropped.
						m_dictionary.TryAdd(item.Id, item);
					}

					// ConcurrentDictionary keeps no order, so rows are sorted back into fetch
					// order by OrderNo.
					this.lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
				}
			}
			catch (Exception)
			{
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}
		/// <summary>
		/// IbtnBack_Click
		/// </summary>
		/// <param name="sender">事件参数</param>
		/// <param name="e">事件参数</param>
		private void IbtnBack_Click(object sender, EventArgs e)
		{
			lock (this)
			{
				// Navigation is refused while any switch still waits for confirmation.
				if (m_switchCount > 0)
				{
					DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");
					return;
				}
				else if (!this.m_disposed)
				{
					// Digital 消息推送
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
					// Analog 消息推送
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");

					this.Navigation.PopAsync();

					// Set after popping so that handlers already queued on the main thread skip
					// their update.
					this.m_disposed = true;
				}
			}
		}

		/// <summary>
		/// 设备列表选中事件处理
		/// </summary>
		/// <param name="sender">事件参数</param>
		/// <param name="e">事件参数</param>
		private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem is ShuangLuFanKuiDDFType item)
			{
				DataLogic.CommonCache.GetInstance().DeviceName = item.Name;
				DataLogic.CommonCache.GetInstance().DeviceId = item.Id;
				DataLogic.CommonCache.GetInstance().DeviceCode = item.Code;
				DataLogic.CommonCache.GetInstance().VideoId = item.VideoId;
				DataLogic.CommonCache.GetInstance().Offline = !item.IsOnline;

				this.Navigation.PushAsync(new Pages.Device.DevicePage(item.DeviceTypeId));

				// Clearing the selection lets the same row be tapped again; the resulting null
				// selection fails the type check and does nothing.
				this.lvwPoints.SelectedItem = null;
			}
		}

		/// <summary>
		/// Switch_Toggled
		/// </summary>
		/// <param name="sender">事件参数</param>
		/// <param name="e">事件参数</param>
		private async void Switch_Toggled(object sender, EventArgs e)
		{
			var level = ApiClient.GetInstance().Level;

			// Users whose API level is above 3 may not switch devices.
			if (level > 3)
			{
				await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

				return;
			}

			// New toggles are refused once four switches are pending across all rows.
			if (m_switchCount < 4)
			{
				// Anything other than a StackLayout bound to a row item is ignored.
				if (sender is StackLayout stack && stack.BindingContext is ShuangLuFanKuiDDFType point)
				{
					if (point.IsSwitch)
					{
						if (point.IsOnline)
						{
							if (point.Switching)
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");

								return;
							}

							// The inverse of the current state is sent: BooleanValue true sends
							// "0", and false sends "1".
							var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");

							if (result.Status == 0)
							{
								Interlocked.Increment(ref m_switchCount);

								point.IsSwitch = false;
								point.Switching = true;

								// The token cancels itself after 25000 ms if no Digital push
								// confirms the point first; either way, the registered callback
								// restores the row.
								var token = new CancellationTokenSource(25000);

								m_tokenSources.TryAdd(point.PointId, token);

								token.Token.Register(() =>
								{
									m_tokenSources.TryRemove(point.PointId, out CancellationTokenSource s);

									Interlocked.Decrement(ref m_switchCount);

									point.IsSwitch = true;
									point.Switching = false;
								});
							}
							else
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
							}
						}
						else
						{
							await this.DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
						}
					}
					else
					{
						DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");

						return;
					}
				}
			}
			else
			{
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
			}
		}

		/// <summary>
		/// SwitchTwo_Toggled
		/// </summary>
		/// <param name="sender">事件参数</param>
		/// <param name="e">事件参数</param>
		private async void SwitchTwo_Toggled(object sender, EventArgs e)
		{
			var level = ApiClient.GetInstance().Level;

			if (level > 3)
			{
				await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");

				return;
			}

			if (m_switchCount < 4)
			{
				if (sender is StackLayout stack && stack.BindingContext is ShuangLuFanKuiDDFType point)
				{
					if (point.IsSwitch3)
					{
						if (point.IsOnline)
						{
							if (point.Switching3)
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备正在操作");

								return;
							}

							// Same flow as Switch_Toggled, applied to the second controlled point
							// (PointId3) and its IsSwitch3 and Switching3 flags.
							var result = await ApiClient.GetInstance().SetPointValueAsync(point.PointId3, point.BooleanValue3 ? "0" : "1");

							if (result.Status == 0)
							{
								Interlocked.Increment(ref m_switchCount);

								point.IsSwitch3 = false;
								point.Switching3 = true;

								var token = new CancellationTokenSource(25000);

								m_tokenSources.TryAdd(point.PointId3, token);

								token.Token.Register(() =>
								{
									m_tokenSources.TryRemove(point.PointId3, out CancellationTokenSource s);

									Interlocked.Decrement(ref m_switchCount);

									point.IsSwitch3 = true;
									point.Switching3 = false;
								});
							}
							else
							{
								DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("网络错误");
							}
						}
						else
						{
							await this.DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
						}
					}
					else
					{
						DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备(" + point.Name + ")正在操作");

						return;
					}
				}
			}
			else
			{
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("设备操作超过最大数");
			}
		}
		/// <summary>
		/// 返回导航的监听
		/// </summary>
		/// <returns>返回</returns>
		protected override bool OnBackButtonPressed()
		{
			lock (this)
			{
				// Returning true consumes the back press, keeping the page open while switches are
				// pending.
				if (m_switchCount > 0)
				{
					DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("任务正在执行");

					return true;
				}
				else if (!this.m_disposed)
				{
					// Digital 消息推送
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
					// Analog 消息推送
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");

					this.m_disposed = true;
				}
				else
				{
					// A later press after m_disposed is set is consumed, so the teardown runs only
					// once.
					return true;
				}
			}

			// The base behaviour lets the platform pop the page after unsubscribing.
			return base.OnBackButtonPressed();
		}
		#endregion
	}
}
