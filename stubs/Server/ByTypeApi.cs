// A stand-in for the IOTPlatform server (which commands the farm's machines): what the device pages by type call
// besides the device's points and SetValue: a point's timed opening, and the pest monitors' images
// (the pest image service on :8005 and the telemetry service's /open paths).
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class ByTypeApi
    {
        /// <summary>Pest images: {"imei","image","resultImage","dataTime","result":{"kind","total"}}.</summary>
        public const string PestImages = "pestImages";

        /// <summary>Telemetry photos: {"imei","picUrl","photoTime"(ms since 1970)}.</summary>
        public const string Telemeters = "telemeters";

        public static void Map(IEndpointRouteBuilder app)
        {
            // Result: opens (value "True") or closes a point, keeping the opening time (seconds) with the point.
            app.MapPut("/api/v1/points/{id:long}/time-span", async (long id, HttpContext ctx, Store store, Push push) =>
            {
                var user = store.Get(Store.Users, Tokens.UserId(ctx.User));
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                if ((user.Value<int?>("level") ?? 100) > 3)
                {
                    return Reply.Fail(SetValueResult.NoPermission, "没有操作权限");
                }
                var form = await ctx.Request.ReadFormAsync();
                if (!bool.TryParse(form["value"], out bool open) || !int.TryParse(form["openSpan"], out int span) || span < 0)
                {
                    return Reply.BadRequest("参数无效");
                }
                int result = Machines.SetPoint(store, id, open ? "1" : "0", out var point);
                switch (result)
                {
                    case SetValueResult.Done:
                        store.Update(Store.Points, id, o => o["openSpan"] = span);
                        _ = push.PointChangedLaterAsync(point);
                        return Reply.Ok();
                    case SetValueResult.NoSuchPoint:
                        return Reply.Missing("测点不存在");
                    case SetValueResult.DeviceOffline:
                        return Reply.Fail(result, "设备离线");
                    case SetValueResult.ReadOnly:
                        return Reply.Fail(result, "测点只读");
                    default:
                        return Reply.Fail(result, "值无效");
                }
            });

            // The latest image of a pest monitor ({} when it has none).
            app.MapGet("/pest/image/{imei}", (string imei, Store store) =>
                Reply.Json(PestImagesOf(store, imei, null, null).FirstOrDefault() ?? new JObject()));

            // How many images a pest monitor took in the time range.
            app.MapGet("/pest/image/{imei}/count", (string imei, HttpContext ctx, Store store) =>
                Reply.Json(new JValue(PestImagesOf(store, imei, ctx.Request.Query["startTime"], ctx.Request.Query["endTime"]).Count())));

            // One page of a pest monitor's images in the time range, newest first.
            app.MapGet("/pest/images/{imei}", (string imei, HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                int pageNum = int.TryParse(q["pageNum"], out var n) && n > 0 ? n : 1;
                int pageSize = int.TryParse(q["pageSize"], out var s) && s > 0 ? s : 20;
                var page = PestImagesOf(store, imei, q["startTime"], q["endTime"]).Skip((pageNum - 1) * pageSize).Take(pageSize);
                return Reply.Json(new JArray(page));
            });

            // The telemetry service: a pest monitor's photos between startAt and endAt ({"code":200,"msg","data":[...]}).
            app.MapGet("/open/getTelemeterInterval", (HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                string imei = q["imei"];
                if (string.IsNullOrEmpty(imei) || !TryTime(q["startAt"], out var start) || !TryTime(q["endAt"], out var end))
                {
                    return Reply.Json(new JObject { ["code"] = 400, ["msg"] = "参数无效", ["data"] = new JArray() });
                }
                long from = new DateTimeOffset(start).ToUnixTimeMilliseconds(), to = new DateTimeOffset(end).ToUnixTimeMilliseconds();
                var data = store.Where(Telemeters, t => t.Value<string>("imei") == imei
                        && t.Value<long>("photoTime") >= from && t.Value<long>("photoTime") <= to)
                    .OrderByDescending(t => t.Value<long>("photoTime"))
                    .Select(t => new JObject { ["imei"] = t["imei"], ["picUrl"] = t["picUrl"], ["photoTime"] = t["photoTime"] });
                return Reply.Json(new JObject { ["code"] = 200, ["msg"] = "success", ["data"] = new JArray(data) });
            });
        }

        private static IOrderedEnumerable<JObject> PestImagesOf(Store store, string imei, string start, string end)
        {
            bool hasStart = TryTime(start, out var from), hasEnd = TryTime(end, out var to);
            return store.Where(PestImages, p =>
                {
                    if (p.Value<string>("imei") != imei || !TryTime(p.Value<string>("dataTime"), out var t))
                    {
                        return false;
                    }
                    return (!hasStart || t >= from) && (!hasEnd || t <= to);
                })
                .Select(p => { p.Remove("id"); return p; })
                .OrderByDescending(p => p.Value<string>("dataTime"), StringComparer.Ordinal);
        }

        private static bool TryTime(string text, out DateTime time)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
        }
    }
}
