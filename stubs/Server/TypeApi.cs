// A stand-in for the IOTPlatform server (which commands the farm's machines): the device-type pages' paths.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class TypeApi
    {
        /// <summary>The auto-task fields, in the order a device's "autoTaskPoints" names the points they go to.</summary>
        private static readonly string[] s_taskFields = { "status", "param1", "param2", "param3" };

        public static void Map(IEndpointRouteBuilder app)
        {
            // ArrayResult<DevicePoint>: one row per point of every device of the type, the device's
            // fields repeated on each row, devices in their order and each device's points by id.
            app.MapGet("/api/v1/device-types/{typeId:int}/device-points", (int typeId, Store store) =>
            {
                var devices = DeviceApi.Views(store).Where(d => d.Value<int>("typeId") == typeId).ToList();
                var points = store.All(Store.Points).OrderBy(Store.Id).ToLookup(p => p.Value<long>("deviceId"));
                return Reply.Array(devices.SelectMany(d => points[Store.Id(d)].Select(p => Row(d, p))));
            });

            // EntityResult<string>: a point's current value.
            app.MapGet("/api/v1/points/{id:long}/value", (long id, Store store) =>
            {
                var point = store.Get(Store.Points, id);
                return point == null ? Reply.Missing("测点不存在") : Reply.Entity(point.Value<string>("value") ?? string.Empty);
            });

            // Result: the terminal's automatic task (a form: status, param1, param2, param3). The device
            // keeps it as "autoTask"; when it names "autoTaskPoints", the machine reports the task back
            // on those points (status, param1, param2, param3 in that order), pushed like SetValue.
            app.MapPut("/api/v1/devices/{id:long}/tz-device/auto-task", async (long id, HttpContext ctx, Store store) =>
            {
                var user = UserApi.Current(ctx, store);
                if (user == null || (user.Value<int?>("level") ?? 100) > 3)
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
                var task = new JObject();
                foreach (var field in s_taskFields)
                {
                    string text = ((string)form[field])?.Trim();
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    {
                        return Reply.BadRequest("参数无效: " + field);
                    }
                    task[field] = number;
                }
                task["time"] = Json.Now();
                var device = store.Update(Store.Devices, id, d => d["autoTask"] = task);
                if (device == null)
                {
                    return Reply.Missing("设备不存在");
                }
                var push = ctx.RequestServices.GetRequiredService<Push>();
                var targets = (device["autoTaskPoints"] as JArray)?.Select(t => t.Value<long>()).ToArray() ?? Array.Empty<long>();
                for (int i = 0; i < targets.Length && i < s_taskFields.Length; i++)
                {
                    var point = store.Update(Store.Points, targets[i], p =>
                    {
                        p["value"] = task.Value<double>(s_taskFields[i]).ToString(CultureInfo.InvariantCulture);
                        p["updateTime"] = task["time"];
                    });
                    if (point != null)
                    {
                        _ = push.PointChangedLaterAsync(point);
                    }
                }
                return Reply.Ok();
            });
        }

        /// <summary>A DevicePoint row: the device's id, name, comCode, image, offAlm, videoId, power, signal; the point's fields.</summary>
        private static JObject Row(JObject device, JObject point)
        {
            return new JObject
            {
                ["id"] = device["id"],
                ["name"] = device["name"],
                ["comCode"] = device["comCode"],
                ["image"] = device["image"],
                ["offAlm"] = device["offAlm"],
                ["videoId"] = device["videoId"],
                ["power"] = device["power"],
                ["signal"] = device["signal"],
                ["pointId"] = point["id"],
                ["pointName"] = point["name"],
                ["signalType"] = point["signalType"],
                ["dataType"] = point["dataType"],
                ["rwMode"] = point["rwMode"],
                ["value"] = point["value"],
                ["unit"] = point["unit"],
                ["updateTime"] = point["updateTime"],
            };
        }
    }
}
