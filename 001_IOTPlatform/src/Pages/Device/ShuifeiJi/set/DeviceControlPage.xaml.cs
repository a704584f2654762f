/*
 * Drives the device-control page's switches: each toggle handler asks the server, through the
 * shared ApiClient, to flip one control point, then holds that switch locked until a fixed wait
 * ends. A handler checks, in order, the user's level, the page-wide count of running operations,
 * whether the device is offline and whether that switch or device is already busy. On success it
 * raises the page count and the item's busy flags and keeps a cancellation source for the point id
 * in a shared map so the wait can end early. It then clears the flags and lowers the count on the
 * main thread. The back handler reads the same count and the m_disposed flag, so leaving the page
 * is refused while any switch is still waiting.
 */
using zaldeVia.Services;
using Iiot.Api;
using IOTPlatform.Model;
using IOTPlatform.Pages.Setting;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Returning true here keeps the user on the page; only the middle branch falls through to
        /// the base handler and lets navigation proceed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The lock serialises repeated back presses, so the check of m_disposed and the
            // unsubscribe below run as one step.
            lock (this)
            {
                // m_switchCount is raised by every toggle handler after a successful send and
                // lowered when its wait ends, so any pending switch operation blocks leaving.
                if (m_switchCount > 0)
                {
                    //提示用户开关正忙不能关闭页
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    // true tells Xamarin.Forms the back press was handled, so the page stays open.
                    return true;
                }
                else if (!m_disposed)//防止跳出菜单又回来时触发多次离开触发
                {
                    // Both subscriptions use this page as subscriber; removing them stops pushed
                    // analog and digital values from reaching a page that is being left.
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Analog");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModel>(this, "Digital");
                    // Marks the page as left; the 90-second handlers read this flag after their
                    // wait to decide whether to restore their item's state.
                    m_disposed = true;
                }
                else
                {
                    // A back press after the page was already marked left is swallowed rather than
                    // passed on a second time.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        //水飞机开关
        private async void DCFSwitch_Toggled(object sender, EventArgs e)
        {
            // Levels 0 to 3 may operate switches; for example level 4 gets the no-permission alert
            // and nothing is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Refuses a new operation once four are counted. The count is only raised after the
            // server answers, so this check and the increment below are separate steps.
            if (m_switchCount < 4)
            {
                // A sender that is not an AbsoluteLayout bound to a DeviceTypeList makes the
                // handler do nothing, with no message.
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is DeviceTypeList point)
                {
                    // OffAlm set means the device is treated as offline and no command is sent.
                    if (!point.OffAlm)
                    {
                        if (point.Switching1)//防止点击过于频繁
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Sends the inverse of the current state: BooleanValue true sends "0",
                        // false sends "1".
                        var response = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        // Status 0 is the only result treated as success; any other status only
                        // shows a network-error toast and leaves the flags untouched.
                        if (response.Status == 0)
                        {
                            // Count and busy flag are raised only after the server accepted the
                            // command, so a failed send never locks the switch.
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            // A fresh source per operation, so cancelling one switch's wait does
                            // not affect another's.
                            var cts = new CancellationTokenSource();
                            // Keyed by point id. TryAdd keeps an existing entry for the same id,
                            // and in that case this wait cannot be cut short through the map.
                            m_tokenSources.TryAdd(point.PointId, cts);
                            try//DelayTask可能会被提前取消
                            {
                                // Holds the switch busy for 25 seconds. Cancelling the source
                                // stored in the map ends the wait early, and the empty catch turns
                                // that cancellation into a normal continuation.
                                await Task.Delay(25000, cts.Token);
                            }
                            catch { }
                            // The entry is dropped whether the wait finished or was cancelled.
                            m_tokenSources.TryRemove(point.PointId, out var _);
                            //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                // The count is lowered inside the posted action, so it stays
                                // raised and keeps the back button blocked until the UI flag is
                                // cleared as well.
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching1 = false;
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //电动阀和风口开关
        private async void DampyaliFankuiSwitch_Toggled(object sender, EventArgs e)
        {
            // Same sequence as the water-fly switch, but for items bound to ControlDeviceTypeList.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is ControlDeviceTypeList point)
                {
                    if (!point.OffAlm)
                    {
                        if (point.Switching1)//防止点击过于频繁
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // The command uses PointId and BooleanValue of the bound
                        // ControlDeviceTypeList.
                        var response = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        // A non-zero status here leaves the switch unchanged and shows no message.
                        if (response.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            var cts = new CancellationTokenSource();
                            m_tokenSources.TryAdd(point.PointId, cts);
                            try//DelayTask可能会被提前取消
                            {
                                await Task.Delay(25000, cts.Token);
                            }
                            catch { }
                            m_tokenSources.TryRemove(point.PointId, out var _);
                            //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching1 = false;
                            });
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }


        //无线电动风口水飞机开关
        private async void WuXianDDFSwitchThree_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is ThreeDeviceTypeList point)
                {
                    // IsSwitch acts as a device-wide lock: while false, no switch of this item may
                    // start, even one whose own Switching flag is clear.
                    if (point.IsSwitch)
                    {
                        if (!point.OffAlm)
                        {
                            // Switching3 is the busy flag for the third control point, addressed
                            // by ThreePointId.
                            if (point.Switching3)//防止点击过于频繁
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            // Inverts BooleanValueThree: true sends "0", false sends "1".
                            var response = await ApiClient.GetInstance().SetPointValueAsync(point.ThreePointId, point.BooleanValueThree ? "0" : "1");
                            if (response.Status == 0)
                            {
                                // Clearing IsSwitch blocks the item's other switches for the whole
                                // wait, not just this one.
                                point.IsSwitch = false;
                                point.Switching3 = true;
                                Interlocked.Increment(ref m_switchCount);
                                var cts = new CancellationTokenSource();
                                m_tokenSources.TryAdd(point.ThreePointId, cts);
                                try//DelayTask可能会被提前取消
                                {
                                    // This point is held for 90 seconds instead of the 25 used by
                                    // the single-point switches.
                                    await Task.Delay(90000, cts.Token);
                                }
                                catch { }
                                m_tokenSources.TryRemove(point.ThreePointId, out var _);
                                // After the page was left, the flags and count are not restored,
                                // and the item stays locked.
                                if (!m_disposed)//离开页面后，回调将不执行
                                {
                                    //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        point.IsSwitch = true;
                                        point.Switching3 = false;
                                        // Here the count is lowered after the flags are restored,
                                        // the reverse of the order used by the 25-second handlers.
                                        Interlocked.Decrement(ref m_switchCount);
                                    });
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("网络异常");
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //双控水飞机开关
        private async void ShuangkongDCFSwitch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is TwoKZDeviceTypeList point)
                {
                    // The two switches of a TwoKZDeviceTypeList share IsSwitch, so operating
                    // either one blocks the other until its wait ends.
                    if (point.IsSwitch)
                    {
                        if (!point.OffAlm)
                        {
                            if (point.Switching1)//防止点击过于频繁
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            // First point of the dual-control device: PointId with BooleanValue.
                            var response = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                            if (response.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                // Both the device-wide lock and this switch's own flag are set
                                // together and released together in the posted action.
                                point.IsSwitch = false;
                                point.Switching1 = true;
                                var cts = new CancellationTokenSource();
                                m_tokenSources.TryAdd(point.PointId, cts);
                                try//DelayTask可能会被提前取消
                                {
                                    await Task.Delay(25000, cts.Token);
                                }
                                catch { }
                                m_tokenSources.TryRemove(point.PointId, out var _);
                                //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);
                                    point.Switching1 = false;
                                    // Restoring IsSwitch last re-opens both switches of the item
                                    // at once.
                                    point.IsSwitch = true;
                                });
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("网络错误");
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //双控水飞机2开关
        private async void ShuangkongDCFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is TwoKZDeviceTypeList point)
                {
                    if (point.IsSwitch)
                    {
                        if (!point.OffAlm)
                        {
                            // Switching2 guards the second point independently of Switching1.
                            if (point.Switching2)//防止点击过于频繁
                            {
                                DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                                return;
                            }
                            // Second point of the dual-control device: PointIdTwo with
                            // BooleanValueTwo.
                            var response = await ApiClient.GetInstance().SetPointValueAsync(point.PointIdTwo, point.BooleanValueTwo ? "0" : "1");
                            if (response.Status == 0)
                            {
                                Interlocked.Increment(ref m_switchCount);
                                point.IsSwitch = false;
                                point.Switching2 = true;
                                var cts = new CancellationTokenSource();
                                // Registered under PointIdTwo, so the two points of one item keep
                                // separate cancellation entries.
                                m_tokenSources.TryAdd(point.PointIdTwo, cts);
                                try//DelayTask可能会被提前取消
                                {
                                    await Task.Delay(25000, cts.Token);
                                }
                                catch { }
                                m_tokenSources.TryRemove(point.PointIdTwo, out var _);
                                //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Interlocked.Decrement(ref m_switchCount);
                                    point.Switching2 = false;
                                    point.IsSwitch = true;
                                });
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("网络错误");
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //双阀风机开关
        private async void ShuangkongDDFSwitch_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                // This handler checks neither IsSwitch nor sets it, so the first valve can be
                // switched while the item's other points are locked.
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is ThreeDeviceTypeList point)
                {
                    if (!point.OffAlm)
                    {
                        if (point.Switching1)//防止点击过于频繁
                        {
                            DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                            return;
                        }

                        // Uses PointId and BooleanValue of the ThreeDeviceTypeList, the same
                        // fields as the first point of the other item types.
                        var response = await ApiClient.GetInstance().SetPointValueAsync(point.PointId, point.BooleanValue ? "0" : "1");
                        if (response.Status == 0)
                        {
                            Interlocked.Increment(ref m_switchCount);
                            point.Switching1 = true;
                            var cts = new CancellationTokenSource();
                            m_tokenSources.TryAdd(point.PointId, cts);
                            try//DelayTask可能会被提前取消
                            {
                                await Task.Delay(25000, cts.Token);
                            }
                            catch { }
                            m_tokenSources.TryRemove(point.PointId, out var _);
                            //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Interlocked.Decrement(ref m_switchCount);
                                point.Switching1 = false;
                            });
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("网络错误");
                        }
                    }
                    else
                    {
                        await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //双阀风机开关2
        private async void ShuangkongDDFSwitchTwo_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (m_switchCount < 4)
            {
                // The second valve goes through the device-wide IsSwitch lock, unlike the first
                // valve of the same item type.
                if (sender is AbsoluteLayout absoluteLayout && absoluteLayout.BindingContext is ThreeDeviceTypeList point)
                {
                    if (point.IsSwitch)
                    {
                        if (!point.OffAlm)
                        {
                            if (point.Switching2)//防止点击过于频繁
                            {
                                // The busy message names the device here, unlike the other
                                // per-switch busy checks.
                                DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                                return;
                            }
                            // Second valve point: TwoPointId with inverted BooleanValueTwo.
                            var response = await ApiClient.GetInstance().SetPointValueAsync(point.TwoPointId, point.BooleanValueTwo ? "0" : "1");
                            if (response.Status == 0)
                            {
                                point.IsSwitch = false;
                                point.Switching2 = true;
                                Interlocked.Increment(ref m_switchCount);
                                var cts = new CancellationTokenSource();
                                m_tokenSources.TryAdd(point.TwoPointId, cts);
                                try//DelayTask可能会被提前取消
                                {
                                    // Like the third-point handler, the second valve is held for
                                    // 90 seconds.
                                    await Task.Delay(90000, cts.Token);
                                }
                                catch { }
                                // The map entry is removed only inside this branch, so after the
                                // page was left the source for TwoPointId stays in the map.
                                if (!m_disposed)//离开页面后，回调将不执行
                                {
                                    m_tokenSources.TryRemove(point.TwoPointId, out var _);
                                    //此处用 BeginInvokeOnMainThread 为了加快触发开关，当拖动时马上任务开关已执行
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        point.IsSwitch = true;
                                        point.Switching2 = false;
                                        Interlocked.Decrement(ref m_switchCount);
                                    });
                                }
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("网络异常");
                            }
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, "设备离线，禁止操作", "确定");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert($"设备({point.Name})正在操作");
                        return;
                    }
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("设备操作超过最大数");
            }
        }

        //设备详情
        private void Swichground_Tapped(object sender, EventArgs e)
        {
            // Taps on anything other than a StackLayout bound to a DeviceTypeList are ignored.
            if (sender is StackLayout stackLayout && stackLayout.BindingContext is DeviceTypeList list)
            {
                // Opens the device detail page with the item's type id, id and name. The push is
                // not awaited, so the handler returns before navigation completes.
                Navigation.PushAsync(new DevicePage(list.DeviceTypeId, list.Id, list.Name));
            }
        }
    }
}
