// A stand-in for the IOTPlatform server (which commands the farm's machines): the "real" hub.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// What SetValue answers. The app counts 0 as done and shows any other number as a failure.
    /// </summary>
    public static class SetValueResult
    {
        public const int Done = 0;
        public const int NoSuchPoint = 1;
        public const int DeviceOffline = 2;
        public const int ReadOnly = 3;
        public const int BadValue = 4;
        public const int NoPermission = 5;
    }

    /// <summary>
    /// The hub at "/real". The app calls SetValue(id, value); the server pushes
    /// OnDigitalChanged / OnAnalogChanged / OnMessage / OnRoundActionChanged / OnLandWaterChanged,
    /// each with one argument: a JSON text.
    /// </summary>
    public sealed class RealHub : Hub
    {
        private readonly Store m_store;
        private readonly Push m_push;

        public RealHub(Store store, Push push)
        {
            m_store = store;
            m_push = push;
        }

        public int SetValue(long id, string value)
        {
            var user = m_store.Get(Store.Users, Tokens.UserId(Context.User));
            if (user == null || (user.Value<int?>("level") ?? 100) > 3)
            {
                return SetValueResult.NoPermission;
            }
            int result = Machines.SetPoint(m_store, id, value, out var point);
            if (result == SetValueResult.Done)
            {
                // The machine reports its new state a moment after it took the command.
                _ = m_push.PointChangedLaterAsync(point);
                _ = LinkApi.PointChangedAsync(m_store, m_push, point);
            }
            return result;
        }
    }

    /// <summary>Commands to the farm's machines, kept in the store.</summary>
    public static class Machines
    {
        /// <summary>Sets a point's value; the changed point comes back in <paramref name="point"/>.</summary>
        public static int SetPoint(Store store, long id, string value, out JObject point)
        {
            JObject changed = null;
            int result = store.Lock(() =>
            {
                var p = store.Get(Store.Points, id);
                if (p == null)
                {
                    return SetValueResult.NoSuchPoint;
                }
                var device = store.Get(Store.Devices, p.Value<long>("deviceId"));
                if (device == null)
                {
                    return SetValueResult.NoSuchPoint;
                }
                if (device.Value<bool>("offAlm"))
                {
                    return SetValueResult.DeviceOffline;
                }
                if ((p.Value<int?>("rwMode") ?? 0) == 0)
                {
                    return SetValueResult.ReadOnly;
                }
                var text = Normalize(p, value);
                if (text == null)
                {
                    return SetValueResult.BadValue;
                }
                var now = Json.Now();
                changed = store.Update(Store.Points, id, o =>
                {
                    o["value"] = text;
                    o["updateTime"] = now;
                });
                store.Update(Store.Devices, Store.Id(device), o => o["lastTime"] = now);
                DetailApi.RecordValue(store, changed);
                return SetValueResult.Done;
            });
            point = changed;
            return result;
        }

        public static bool IsDigital(JObject point) => (point.Value<int?>("signalType") ?? 0) == 0;

        /// <summary>"0"/"1" for a switch, a number for an analog point; null when the value doesn't fit.</summary>
        private static string Normalize(JObject point, string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (IsDigital(point))
            {
                switch (value.ToLowerInvariant())
                {
                    case "1":
                    case "true":
                        return "1";
                    case "0":
                    case "false":
                        return "0";
                    default:
                        return null;
                }
            }
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? value : null;
        }
    }

    /// <summary>Sends the hub's pushes to every connected client.</summary>
    public sealed class Push
    {
        private readonly IHubContext<RealHub> m_hub;

        public Push(IHubContext<RealHub> hub)
        {
            m_hub = hub;
        }

        /// <summary>How long a machine takes to report a command back.</summary>
        public TimeSpan ReportDelay { get; set; } = TimeSpan.FromMilliseconds(300);

        public Task SendAsync(string method, JToken message)
        {
            return m_hub.Clients.All.SendAsync(method, Json.Text(message));
        }

        /// <summary>
        /// OnDigitalChanged {"deviceId","pointId","value":true|false,"time"} for a switch,
        /// OnAnalogChanged {"deviceId","pointId","value":"25.1","time"} for the rest.
        /// </summary>
        public Task PointChangedAsync(JObject point)
        {
            bool digital = Machines.IsDigital(point);
            var value = point.Value<string>("value");
            var message = new JObject
            {
                ["deviceId"] = point["deviceId"],
                ["pointId"] = point["id"],
                ["value"] = digital ? new JValue(value == "1") : new JValue(value),
                ["time"] = point["updateTime"],
            };
            return SendAsync(digital ? "OnDigitalChanged" : "OnAnalogChanged", message);
        }

        public async Task PointChangedLaterAsync(JObject point)
        {
            try
            {
                await Task.Delay(ReportDelay);
                await PointChangedAsync(point);
            }
            catch (Exception)
            {
                // the server is stopping
            }
        }

        /// <summary>OnMessage: an alarm or notice ({"content": ...} and the rest of the record).</summary>
        public Task MessageAsync(JObject message) => SendAsync("OnMessage", message);

        /// <summary>OnRoundActionChanged: a round (rotation) plan's countdown.</summary>
        public Task RoundActionChangedAsync(JObject message) => SendAsync("OnRoundActionChanged", message);

        /// <summary>OnLandWaterChanged: a land's watering state.</summary>
        public Task LandWaterChangedAsync(JObject message) => SendAsync("OnLandWaterChanged", message);
    }
}
