/*
 * Shows a device's points, forwards its switch commands and keeps the values current from pushed
 * messages. On first appearance it subscribes to "Analog" and "Digital" messages, loads the device
 * points from ApiClient and binds them as a BengFangBingModel. Points are sorted by name into
 * rows, phase groups and start/stop points for two motors, and are also stored by id so pushed
 * updates can find them. Tapping a switch grid writes the tapped point and then its opposite
 * point. After each write succeeds, the page waits up to 25 seconds or until a "Digital" push for
 * that point arrives, and m_switchCount blocks leaving the page while a wait runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Iiot.Api;
using Iiot.Api.Models;

using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;

using zaldeVia.Services;
using IOTPlatform.Model;
using IOTPlatform.Pages;

namespace IOTPlatform.Pages.Home {
	public partial class BengFangKZPage : ContentPage {
		/// <summary>
		/// 弹窗显示数据处理标志 1 忙 0 非忙
		/// </summary>
		private int m_switchCount;
		/// <summary>
		/// 数据加载完标志
		/// </summary>
		private int m_dataLoad;
		/// <summary>
		/// Passed to the point load, the alarm page and the basic info page.
		/// </summary>
		private int m_deviceId;
		private string m_deviceName;
		/// <summary>
		/// Set when the page is left; the push handlers check it under the same lock and skip their
		/// update once it is set.
		/// </summary>
		private bool m_disposed;

		/// <summary>
		/// Filled by PointInitAsync from point names; Switch_Toggled writes these as the opposite
		/// of the point that was tapped.
		/// </summary>
		private PointDataModel OneModelClose;
		private PointDataModel TwoModelClose;

		private PointDataModel OneModelOpen;
		private PointDataModel TwoModelOpen;

		/// <summary>
		/// 项目ID 值
		/// </summary>
		private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();
		/// <summary>
		/// One source per point id with a write wait in progress; a "Digital" push cancels it so
		/// the wait ends before the 25 seconds.
		/// </summary>
		private readonly ConcurrentDictionary<int, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<int, CancellationTokenSource>();

		public BengFangKZPage(string name, int id){
			InitializeComponent();
			this.lblTitle.Text = name;
			m_deviceName = name;
			m_deviceId = id;
		}

		/// <summary>
		/// OnAppearing also runs when returning from pages pushed from here, so m_dataLoad limits
		/// subscribing and loading to once. The flag is set only after the load finishes, so
		/// Switch_Toggled ignores taps until then.
		/// </summary>
		protected override async void OnAppearing() {
			base.OnAppearing();
			if (Thread.VolatileRead(ref m_dataLoad) == 0) {
				AddNotify();
				await PointInitAsync(m_deviceId);
				Thread.VolatileWrite(ref m_dataLoad, 1);
			}
		}

		#region Private method
		private void AddNotify() {
			// The handler runs the update on the main thread; ids not in m_dictionary are ignored,
			// and the run-mode lock is rechecked after each value change.
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) => {
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
					lock (this) {
						if (!m_disposed) {
							try {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point)) {
                                    point.Value = model.Value;
                                    point.UpdateTime = model.Time;
                                    UpdateHandleOrAuto(point);
                                }
							}
							catch (Exception) {
								DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					}
				});
			});
			// Besides the new value, this clears Switching1 and cancels the matching wait, so the
			// RequestOpenClose call for that point can finish.
			MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) => {
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
					lock (this) {
						if (!m_disposed) {
							try {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel point))
                                {
                                    point.Value = model.Value;
									point.UpdateTime = model.Time;
									point.Switching1 = false;
									if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource src)) {
										src.Cancel();
									}
								}
							} catch (Exception) {
								DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
							}
						}
					}
				});
			});
		}

		/// <summary>
		/// Returning true consumes the press, which keeps the page open while a switch wait is
		/// running and also after the page was already marked disposed.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			lock (this) {
				if (m_switchCount > 0) {
					DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
					return true;
				}
				if (!m_disposed) {
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
					m_disposed = true;
				}
				else {
					return true;
				}
			}
			return base.OnBackButtonPressed();
		}
		#endregion

		#region UI事件
		private void Alarms_Tapped(object sender, EventArgs e) {
			this.Navigation.PushAsync(new Device.AlarmPage(this.m_deviceId, this.m_deviceName));
		}

		/// <summary>
		/// Same rule as the hardware back button, but the page pops itself.
		/// </summary>
		private void IbtnBack_Click(object sender, EventArgs e) {
			lock (this) {
				if (m_switchCount > 0) {
					DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
					return;
				}
				if (!m_disposed) {
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
					MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
					this.Navigation.PopAsync();
					m_disposed = true;
				}
			}
		}

		/// <summary>
		/// Opens the history of the tapped point; nothing happens if the sender is not a Grid bound
		/// to a PointDataModel.
		/// </summary>
		private void text_Click(object sender, EventArgs e) {
			Grid grid = sender as Grid;
			if (grid != null) {
				PointDataModel model = grid.BindingContext as PointDataModel;
				if (model != null) {
					this.Navigation.PushAsync(new Device.HistoricalDataPage(model.Id, model.Name, model.Unit));
				}
			}
		}

		private void IbtnMore_Click(object sender, EventArgs e) {
			this.Navigation.PushAsync(new Device.BasicInfoPage(this.m_deviceId));
		}

		/// <summary>
		/// Acts only on the point named "运行模式": a true value disables stack_control and a false
		/// value enables it again.
		/// </summary>
		private void UpdateHandleOrAuto(PointDataModel model) {
			if (model.Name.Equals("运行模式")) {
				if (model.BooleanValue) {
					// 远程模式,进制操作
					stack_control.IsEnabled = false;
				}
				else {
					stack_control.IsEnabled = true;
				}
			}
		}
		#endregion

		/// <summary>
		/// Example: for sw_open_1 with an open point whose value is true, "0" is written to the
		/// open point and then "1" to OneModelClose. Otherwise "1" goes to the open point and "0"
		/// to the close point. The second write starts only after the first one's wait has ended.
		/// </summary>
		private async void Switch_Toggled(object sender, EventArgs e) {
			if (Thread.VolatileRead(ref m_dataLoad) == 0) {
				return;
			}
			Grid sw = sender as Grid;
			if (sw != null) {
				BengFangBingModel model = sw.BindingContext as BengFangBingModel;
				if (model != null) {
					PointDataModel pointModel = null;
					PointDataModel otherModel = null;
					if (sw == this.sw_open_1) {
						indicator_1.IsRunning = true;
						pointModel = model.OneElecOpenModel;
						otherModel = this.OneModelClose;
					} else if (sw == this.sw_close_1) {
						indicator_1.IsRunning = true;
						pointModel = model.OneElecCloseModel;
						otherModel = this.OneModelOpen;
					} else if (sw == this.sw_open_2) {
						indicator_2.IsRunning = true;
						pointModel = model.TwoElecOpenModel;
						otherModel = this.TwoModelClose;
					} else if (sw == this.sw_close_2) {
						indicator_2.IsRunning = true;
						pointModel = model.TwoElecCloseModel;
						otherModel = this.TwoModelOpen;
					}
					// If the sender is none of the four grids, nothing is sent and no indicator is
					// started.
					if (pointModel != null) {
						if (pointModel.BooleanValue) {
							await RequestOpenClose(pointModel, false);
							await RequestOpenClose(otherModel, true);
						} else {
							await RequestOpenClose(pointModel, true);
							await RequestOpenClose(otherModel, false);
						}
					}
				}
			}
		}

		#region Data Request
		/// <summary>
		/// The dictionary is cleared first, so pushed updates can only match points from this load.
		/// </summary>
		private async Task PointInitAsync(int id){
			BengFangBingModel model = new BengFangBingModel();
			try{
				m_dictionary.Clear();
				var ret = await ApiClient.GetInstance().GetDevicePointsAsync(id);
				if (ret.Status == 0){
					var points = ret.Result;
					if (points != null){
						PointDataModel AValueModel = null;
						PointDataModel BValueModel = null;
						PointDataModel CValueModel = null;
						PointDataModel AValueModelTwo = null;
						PointDataModel BValueModelTwo = null;
						PointDataModel CValueModelTwo = null;
						var list = new List<PointDataModel>();
						PointDataModel one;
						foreach (var point in points) {
							var value = new PointDataModel();
							value.Id = point.Id;
							value.Name = point.Name;
							value.SignalType = point.SignalType;
							value.DataType = point.DataType;
							value.RwMode = point.RwMode;
							value.Value = point.Value;
							value.Unit = point.Unit;
							// An update time that Convert.ToDateTime cannot parse throws, which
							// skips the rest of the load and the binding.
							value.UpdateTime = Convert.ToDateTime(point.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss");

							// Checks run in order, so a motor point whose name contains a phase is
							// grouped as that phase even if it also contains a start or stop word.
							// A motor point that matches nothing and is not exactly the motor name
							// joins no row, but it is still stored by id.
							if (point.Name.Contains("1号电机")) {
								if (point.Name.Contains("A相")) {
									AValueModel = value;
								} else if (point.Name.Contains("B相")) {
									BValueModel = value;
								} else if (point.Name.Contains("C相")) {
									CValueModel = value;
								} else if (point.Name.Contains("启动")) {
									OneModelOpen = value;
								} else if (point.Name.Contains("停止")) {
									OneModelClose = value;
								} else if (point.Name.Equals("1号电机")) {
									list.Add(value);
								}
							} else if (point.Name.Contains("2号电机")) {
								if (point.Name.Contains("A相")) {
									AValueModelTwo = value;
								} else if (point.Name.Contains("B相")) {
									BValueModelTwo = value;
								} else if (point.Name.Contains("C相")) {
									CValueModelTwo = value;
								} else if (point.Name.Contains("启动")) {
									TwoModelOpen = value;
								} else if (point.Name.Contains("停止")) {
									TwoModelClose = value;
								} else if (point.Name.Equals("2号电机")) {
									list.Add(value);
								}
							} else if (point.Name.Equals("运行模式")) {
								UpdateHandleOrAuto(value);
								list.Add(value);
							}
							else {
								list.Add(value);
							}
							// TryAdd keeps the first point for a duplicate id, so later points
							// with that id get no pushed updates.
							m_dictionary.TryAdd(value.Id, value);
						}
						// These combined rows have no id of their own and are not stored; their
						// phase points are updated through their own dictionary entries. A
						// combined row is added even when its phases were not found.
						one = new PointDataModel();
						one.Name = "1号电机电流";
						one.PointA = AValueModel;
						one.PointB = BValueModel;
						one.PointC = CValueModel;
						list.Add(one);
						one = new PointDataModel();
						one.Name = "2号电机电流";
						one.PointA = AValueModelTwo;
						one.PointB = BValueModelTwo;
						one.PointC = CValueModelTwo;
						list.Add(one);

						model.NormalModel = list;
						model.OneElecOpenModel = this.OneModelOpen;
						model.OneElecCloseModel = this.OneModelClose;
						model.TwoElecOpenModel = this.TwoModelOpen;
						model.TwoElecCloseModel = this.TwoModelClose;
					}
				}
                // The model is bound even when the status is non-zero; it then has no rows and no
                // switch points.
                this.BindingContext = model;
            }
			catch (Exception) {
				DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// Users whose level is above 3 only get a dialog, and nothing is written. Otherwise the
		/// bool is sent as "1" for true and "0" for false.
		/// </summary>
		private async Task RequestOpenClose(PointDataModel point,bool bValue) {
			if (ApiClient.GetInstance().Level > 3) {
				await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
				return;
			}
			try {
				string str = "0";
				if (bValue) {
					str = "1";
				}
                var ret = await ApiClient.GetInstance().SetPointValueAsync(point.Id, str);
                if (ret.Status == 0)
                {
                    // Both indicators stop on any result, because a single call does not know
                    // which motor started its indicator.
                    indicator_1.IsRunning = false;
                    indicator_2.IsRunning = false;
                    point.Switching1 = true;
                    Interlocked.Increment(ref m_switchCount);
                    CancellationTokenSource cts = new CancellationTokenSource();
                    m_tokenSources.TryAdd(point.Id, cts);
                    try
                    {
                        // 25000 ms is 25 seconds. Cancelling throws, and the empty catch swallows
                        // it, so a timeout and an early push both go on to the cleanup.
                        await Task.Delay(25000, cts.Token);
                    }
                    catch
                    {

                    }
                    m_tokenSources.TryRemove(point.Id, out CancellationTokenSource src);
                    // The reset runs on the main thread, where the push handlers also change
                    // Switching1.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        point.Switching1 = false;
                        Interlocked.Decrement(ref m_switchCount);
                    });
                }
                else
                {
                    indicator_1.IsRunning = false;
                    indicator_2.IsRunning = false;
                    // On a non-zero status the server message is shown, and no wait or counter
                    // change happens.
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            } catch (Exception) {
                // Exceptions end here, so the caller in Switch_Toggled still goes on to send the
                // second write.
                indicator_1.IsRunning = false;
                indicator_2.IsRunning = false;
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
		}
		#endregion
	}
}
