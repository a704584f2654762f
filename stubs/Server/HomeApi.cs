// A stand-in for the IOTPlatform server (which commands the farm's machines): what the home page and the device
// lists call besides the device paths — the project's weather key and place, the Moji weather service
// (aliv8.data.moji.com, reached through IOTPLATFORM_SERVER) and adding a device by scanning its code.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class HomeApi
    {
        public const string Weathers = "weathers"; // Moji data by APPCODE: {key, city, condition, forecast[], sfc, alerts[]}

        public static void Map(IEndpointRouteBuilder app)
        {
            // EntityResult<GroupWeather>: the user's company's weather key and place.
            app.MapGet("/api/v1/user/project/weather", (HttpContext ctx, Store store) =>
            {
                var user = UserApi.Current(ctx, store);
                var company = user == null ? null : store.Get(Store.Companies, user.Value<long>("companyId"));
                if (company == null)
                {
                    return Reply.Missing("项目不存在");
                }
                return Reply.Entity(new JObject
                {
                    ["key"] = company.Value<string>("weatherKey") ?? string.Empty,
                    ["lat"] = company["lat"],
                    ["lng"] = company["lng"]
                });
            });

            // ALResult<T> of the Moji service: {code, msg, data}; the APPCODE names the data.
            app.MapPost("/whapi/json/aliweather/condition", (HttpContext ctx, Store store) =>
                Moji(ctx, store, w => new JObject { ["city"] = w["city"], ["condition"] = w["condition"] }));
            app.MapPost("/whapi/json/aliweather/forecast15days", (HttpContext ctx, Store store) =>
                Moji(ctx, store, w => new JObject { ["city"] = w["city"], ["forecast"] = w["forecast"] }));
            app.MapPost("/whapi/json/aliweather/shortforecast", (HttpContext ctx, Store store) =>
                Moji(ctx, store, w => new JObject { ["city"] = w["city"], ["sfc"] = w["sfc"] }));
            app.MapPost("/whapi/json/aliweather/alert", (HttpContext ctx, Store store) =>
                Moji(ctx, store, w => new JObject { ["city"] = w["city"], ["alerts"] = w["alerts"] ?? new JArray() }));

            // EntityResult<DeviceBrif>: adds the scanned device to the group (form: comCode, typeId, protocol,
            // parentId, deviceGroup, groupPath).
            app.MapPost("/api/v1/devices/scan", ScanAsync);
        }

        private static IResult Moji(HttpContext ctx, Store store, Func<JObject, JObject> data)
        {
            string auth = ctx.Request.Headers.Authorization.ToString();
            string key = auth.StartsWith("APPCODE ", StringComparison.Ordinal) ? auth.Substring(8).Trim() : string.Empty;
            var weather = key.Length == 0 ? null : store.Where(Weathers, w => w.Value<string>("key") == key).FirstOrDefault();
            if (weather == null)
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
            return Reply.Json(new JObject { ["code"] = 0, ["msg"] = "success", ["data"] = data(weather) });
        }

        private static async Task<IResult> ScanAsync(HttpContext ctx, Store store)
        {
            var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
            string code = ((string)form["comCode"] ?? string.Empty).Replace("-", string.Empty).ToUpperInvariant();
            if (!int.TryParse(form["typeId"], out int typeId) || !long.TryParse(form["parentId"], out long parentId)
                || code.Length != 8)
            {
                return Reply.BadRequest("参数无效");
            }
            string groupPath = form["groupPath"];
            var added = store.Lock(() =>
            {
                var type = store.Get(Store.DeviceTypes, typeId);
                if (type == null)
                {
                    return (JObject)null;
                }
                string comCode = (type.Value<string>("comCode") ?? string.Empty) + code;
                if (store.Where(Store.Devices, d => d.Value<string>("comCode") == comCode).Any())
                {
                    return new JObject { ["exists"] = true };
                }
                var groups = store.All(Store.DeviceGroups);
                var group = groups.FirstOrDefault(g => g.Value<string>("groupPath") == groupPath)
                    ?? groups.Where(g => g.Value<long>("parentId") == 0).OrderBy(DeviceApi.Order).First();
                var parent = parentId == 0 ? null : store.Get(Store.Devices, parentId);
                return store.Add(Store.Devices, new JObject
                {
                    ["name"] = type.Value<string>("name") + code.Substring(4),
                    ["comCode"] = comCode,
                    ["model"] = string.Empty,
                    ["typeId"] = typeId,
                    ["groupId"] = Store.Id(group),
                    ["parentId"] = parent == null ? 0 : parentId,
                    ["pComCode"] = parent?.Value<string>("comCode") ?? string.Empty,
                    ["protocol"] = (string)form["protocol"] ?? string.Empty,
                    ["address"] = string.Empty,
                    ["offAlm"] = false,
                    ["devAlm"] = false,
                    ["datAlm"] = false,
                    ["offAlmLmt"] = 30,
                    ["lastTime"] = Json.Now(),
                    ["isNetwork"] = true,
                    ["image"] = string.Empty,
                    ["orderNo"] = 0,
                    ["templetId"] = 0,
                    ["linkUrl"] = string.Empty,
                    ["videoId"] = 0,
                    ["createdTime"] = Json.Now()
                });
            });
            if (added == null)
            {
                return Reply.Missing("设备类型不存在");
            }
            if (added.Value<bool?>("exists") == true)
            {
                return Reply.Fail(1, "设备已存在");
            }
            return Reply.Entity(DeviceApi.Views(store).First(d => Store.Id(d) == Store.Id(added)));
        }
    }
}
