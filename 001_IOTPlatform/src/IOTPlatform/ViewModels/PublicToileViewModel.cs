/*
 * Loads a device's measuring points into a list for display and keeps their values current from
 * pushed messages. The constructor starts the load and wraps it in NotifyTaskCompletion, then
 * subscribes to the "Digital" and "Analog" messages sent by LoginPage. Each push updates the point
 * with the matching id on the main thread; pushes that arrive before loading finishes, or that
 * name an unknown point id, are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Iiot.Api;
using IOTPlatform.Model;
using IOTPlatform.Pages;
using Xamarin.Forms;
using zaldeVia.Services;

namespace IOTPlatform.ViewModels
{
    /// <summary>
    /// 公厕测点
    /// </summary>
    public class PublicToileViewModel
    {
        public NotifyTaskCompletion<PublicToileModel> ModelResult { get; }

        public PublicToileViewModel(int deviceId)
        {
            ModelResult = new NotifyTaskCompletion<PublicToileModel>(LoadAsync(deviceId));
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Digital", (sender, model) => OnPush(model));
            MessagingCenter.Subscribe<LoginPage, MessagePushModel>(this, "Analog", (sender, model) => OnPush(model));
        }

        private void OnPush(MessagePushModel model)
        {
            // The point change is made on the main thread because bound views show these values;
            // Result is null until the load completes, so the null-conditional turns such early
            // pushes into no-ops.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var point = ModelResult.Result?.ToileListDatas.FirstOrDefault(item => item.Id == model.PointId);
                if (point != null)
                {
                    point.Value = model.Value;
                    point.UpdateTime = model.Time;
                }
            });
        }

        private static async Task<PublicToileModel> LoadAsync(int deviceId)
        {
            var model = new PublicToileModel();
            try
            {
                var ret = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                // Status 0 with a non-null result counts as success; otherwise the server's Msg is
                // shown as a short alert and the list stays empty.
                if (ret.Status == 0 && ret.Result != null)
                {
                    model.ToileListDatas = ret.Result.Select((point, i) => new PointDataModel
                    {
                        Id = point.Id,
                        Name = point.Name,
                        SignalType = point.SignalType,
                        DataType = point.DataType,
                        RwMode = point.RwMode,
                        Store = point.Store,
                        Value = point.Value,
                        Unit = point.Unit,
                        UpdateTime = point.UpdateTime,
                        BLineShow = i % 3 != 2
                    }).ToList();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, a network failure included, shows a weak-or-failed network alert;
                // the method still returns a model with an empty list instead of throwing.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            return model;
        }
    }

    public class PublicToileModel
    {
        /// <summary>
        /// Starts empty so the list is never null, even when loading fails.
        /// </summary>
        public List<PointDataModel> ToileListDatas { get; set; } = new List<PointDataModel>();
    }
}
