// A stand-in for the IOTPlatform server (which commands the farm's machines): what a device page opens —
// point history, alarm history, device settings, online records, cameras — and the outside services those
// pages call (the EZVIZ camera cloud open.ys7.com and the SIM-card lookup), reached through IOTPLATFORM_SERVER.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class DetailApi
    {
        public const string PointHistory = "pointHistory";   // {pointId, value, time}
        public const string Alarms = "alarms";               // HistAlarm: {id, name, deviceId, deviceName, alarmTime, content, status, ...}
        public const string StatusRecords = "statusRecords"; // {deviceId, name, content: 上线|离线, status, createdTime}
        public const string TzDevices = "tzDevices";         // id = device id: {gatewayMac, frePoint, signal, channel, power, version, temperature}
        public const string TzGateways = "tzGateways";       // id = device id: {frePoint1..4, version, netCard}
        public const string GatewayRestarts = "gatewayRestarts"; // {deviceId, time}
        public const string GprsCards = "gprsCards";         // {iccid, totalGprs, remainGprs, comboValue, comboType, ...}
        public const string Videos = "videos";               // Video: {name, comCode, deviceType, groupId, url, appKey, appSecret, serial, channel, ...}
        public const string YsTokens = "ysTokens";           // {accessToken, appKey, expireTime}
        public const string PtzCalls = "ptzCalls";           // {action: start|stop, accessToken, deviceSerial, channelNo, direction, speed, time}

        public static void Map(IEndpointRouteBuilder app)
        {
            MapHistory(app);
            MapAlarms(app);
            MapDeviceSettings(app);
            MapVideos(app);
            MapOutside(app);
        }

        /// <summary>Keeps a point's new value in its history (called when a point changes).</summary>
        public static void RecordValue(Store store, JObject point)
        {
            store.Add(PointHistory, new JObject
            {
                ["pointId"] = point["id"],
                ["value"] = point["value"],
                ["time"] = point.Value<string>("updateTime") ?? Json.Now(),
            });
        }

        // ---- point history ----

        private static void MapHistory(IEndpointRouteBuilder app)
        {
            // PageResult<PointValue> {id, value, quality, time}, newest first; a switch's value is "True"/"False".
            app.MapGet("/api/v1/points/{id:long}/data", (long id, HttpContext ctx, Store store) =>
            {
                var point = store.Get(Store.Points, id);
                if (point == null)
                {
                    return Reply.Missing("测点不存在");
                }
                if (!TryRange(ctx.Request.Query["startTime"], ctx.Request.Query["endTime"], out var start, out var end))
                {
                    return Reply.BadRequest("参数无效: startTime/endTime");
                }
                var values = History(store, id, start, end).OrderByDescending(h => h.Value<string>("time"))
                    .Select(h => (JToken)new JObject
                    {
                        ["id"] = id,
                        ["value"] = Shown(point, h.Value<string>("value")),
                        ["quality"] = 0,
                        ["time"] = h["time"],
                    });
                return Reply.Page(values, Int(ctx.Request.Query["pageIndex"], 1), Int(ctx.Request.Query["pageSize"], 0));
            });

            // ArrayResult<PointData6>: the values of six points at each time one of them was recorded, oldest first.
            // Body {"Ids":[...6],"StartTime","EndTime"}.
            app.MapPost("/api/v1/points/sensor-data6", async (HttpContext ctx, Store store) =>
            {
                JObject body;
                try
                {
                    body = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                }
                catch (Exception)
                {
                    return Reply.BadRequest("参数无效");
                }
                var ids = (Prop(body, "ids") as JArray)?.Select(t => t.Value<long>()).ToList();
                if (ids == null || ids.Count == 0 || ids.Count > 6
                    || !TryRange(Prop(body, "startTime")?.ToString(), Prop(body, "endTime")?.ToString(), out var start, out var end))
                {
                    return Reply.BadRequest("参数无效");
                }
                var series = ids.Select(i => History(store, i, start, end)
                    .ToDictionary(h => h.Value<string>("time"), h => h.Value<string>("value"))).ToList();
                var rows = series.SelectMany(s => s.Keys).Distinct().OrderBy(t => t, StringComparer.Ordinal).Select(time =>
                {
                    var row = new JObject { ["time"] = time };
                    for (int i = 0; i < 6; i++)
                    {
                        string v = null;
                        if (i < series.Count)
                        {
                            series[i].TryGetValue(time, out v);
                        }
                        row["value" + (i + 1)] = float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0f;
                    }
                    return (JToken)row;
                });
                return Reply.Array(rows);
            });
        }

        private static IEnumerable<JObject> History(Store store, long pointId, DateTime start, DateTime end)
        {
            return store.Where(PointHistory, h => h.Value<long>("pointId") == pointId && InRange(h.Value<string>("time"), start, end));
        }

        private static string Shown(JObject point, string value)
        {
            if (!Machines.IsDigital(point))
            {
                return value;
            }
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ? "True" : "False";
        }

        // ---- alarm history ----

        private static void MapAlarms(IEndpointRouteBuilder app)
        {
            // PageResult<HistAlarm>, newest first: alarms from startDate to endDate (both days included); "key" in name/content/device.
            app.MapGet("/api/v1/alarms/hist/page", (HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                if (!TryRange(q["startDate"], q["endDate"], out var start, out var end))
                {
                    return Reply.BadRequest("参数无效: startDate/endDate");
                }
                string key = q["key"];
                var alarms = store.Where(Alarms, a => InRange(a.Value<string>("alarmTime"), start, end.AddDays(1))
                        && (string.IsNullOrEmpty(key) || new[] { "name", "content", "deviceName", "alarmContent" }
                            .Any(f => (a.Value<string>(f) ?? string.Empty).Contains(key))))
                    .OrderByDescending(a => a.Value<string>("alarmTime"));
                return Reply.Page(alarms, Int(q["pageIndex"], 1), Int(q["pageSize"], 0));
            });
        }

        // ---- device settings and online record ----

        private static void MapDeviceSettings(IEndpointRouteBuilder app)
        {
            // EntityResult<TzDeviceEx>: a terminal's radio state; online unless the device is offline.
            app.MapGet("/api/v1/devices/{id:long}/tz-device", (long id, Store store) =>
            {
                var device = store.Get(Store.Devices, id);
                var tz = store.Get(TzDevices, id);
                if (device == null || tz == null)
                {
                    return Reply.Missing("终端不存在");
                }
                tz["isOnline"] = !device.Value<bool>("offAlm");
                return Reply.Entity(tz);
            });

            // EntityResult<TzGatewayEx>.
            app.MapGet("/api/v1/devices/{id:long}/tz-gateway", (long id, Store store) =>
            {
                var device = store.Get(Store.Devices, id);
                var gateway = store.Get(TzGateways, id);
                if (device == null || gateway == null)
                {
                    return Reply.Missing("网关不存在");
                }
                gateway["isOnline"] = !device.Value<bool>("offAlm");
                return Reply.Entity(gateway);
            });

            // EntityResult<string>: the gateway's SIM card number.
            app.MapGet("/api/v1/devices/{id:long}/net-card", (long id, Store store) =>
            {
                var gateway = store.Get(TzGateways, id);
                return gateway == null ? Reply.Missing("网关不存在") : Reply.Entity(gateway.Value<string>("netCard") ?? string.Empty);
            });

            // ArrayResult<int>: the gateway's four frequency points.
            app.MapGet("/api/v1/devices/{id:long}/tz-gateway-frepoints", (long id, Store store) =>
            {
                var gateway = store.Get(TzGateways, id);
                return gateway == null
                    ? Reply.Missing("网关不存在")
                    : Reply.Array(Enumerable.Range(1, 4).Select(i => (JToken)(gateway.Value<int?>("frePoint" + i) ?? 0)));
            });

            // Form frePoint1..4 → ArrayResult<Integer> [{frePoint1..4}].
            app.MapPut("/api/v1/devices/{id:long}/tz-gateway-frepoints", async (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                var points = new JObject();
                for (int i = 1; i <= 4; i++)
                {
                    if (!int.TryParse(form["frePoint" + i], out var f) || f < 0)
                    {
                        return Reply.BadRequest("参数无效: frePoint" + i);
                    }
                    points["frePoint" + i] = f;
                }
                var changed = store.Update(TzGateways, id, g => g.Merge(points));
                return changed == null ? Reply.Missing("网关不存在") : Reply.Array(new[] { points });
            });

            app.MapPut("/api/v1/devices/{id:long}/tz-gateway-restart", (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var device = store.Get(Store.Devices, id);
                if (device == null || store.Get(TzGateways, id) == null)
                {
                    return Reply.Missing("网关不存在");
                }
                if (device.Value<bool>("offAlm"))
                {
                    return Reply.Fail(2, "网关不在线");
                }
                // Only a row in gatewayRestarts records the request; no gateway is actually
                // restarted, whereas the server's restart command goes out to the machine.
                store.Add(GatewayRestarts, new JObject { ["deviceId"] = id, ["time"] = Json.Now() });
                return Reply.Json(new JObject { ["status"] = 0, ["msg"] = null });
            });

            // The single-field edits: PUT devices/{id}/{path} with a form field (name also in the query).
            PutDeviceField(app, "name", "name", "name", v => v.Length > 0 && v.Length <= 16);
            PutDeviceField(app, "offline-limit", "offineLimit", "offAlmLmt", v => int.TryParse(v, out var n) && n > 0, v => int.Parse(v));
            PutDeviceField(app, "model", "model", "model", v => v.Length > 0);
            PutDeviceField(app, "order-no", "orderNo", "orderNo", v => int.TryParse(v, out var n) && n > 0, v => int.Parse(v));
            PutDeviceField(app, "installer", "installer", "installer", v => v.Length > 0);
            PutDeviceField(app, "install-time", "installTime", "installTime", v => DateTime.TryParse(v, out _));
            PutDeviceField(app, "network", "network", "isNetwork", v => bool.TryParse(v, out _), v => bool.Parse(v));

            // Form lng, lat, address.
            app.MapPut("/api/v1/devices/{id:long}/position", async (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string address = form["address"];
                if (!double.TryParse(form["lng"], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)
                    || !double.TryParse(form["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    || string.IsNullOrWhiteSpace(address))
                {
                    return Reply.BadRequest("参数无效");
                }
                var changed = store.Update(Store.Devices, id, d =>
                {
                    d["lng"] = lng;
                    d["lat"] = lat;
                    d["address"] = address.Trim();
                });
                return changed == null ? Reply.Missing("设备不存在") : Reply.Ok();
            });

            // PageResult<DevLinkRecord>, newest first.
            app.MapGet("/api/v1/devices/{id:long}/status-records/page", (long id, HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                if (!TryRange(q["startTime"], q["endTime"], out var start, out var end))
                {
                    return Reply.BadRequest("参数无效: startTime/endTime");
                }
                var records = store.Where(StatusRecords, r => r.Value<long>("deviceId") == id && InRange(r.Value<string>("createdTime"), start, end))
                    .OrderByDescending(r => r.Value<string>("createdTime"));
                return Reply.Page(records, Int(q["pageIndex"], 1), Int(q["pageSize"], 0));
            });
        }

        private static void PutDeviceField(IEndpointRouteBuilder app, string path, string field, string property,
            Func<string, bool> valid, Func<string, JToken> convert = null)
        {
            app.MapPut("/api/v1/devices/{id:long}/" + path, async (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string value = ((string)form[field] ?? (string)ctx.Request.Query[field])?.Trim();
                if (string.IsNullOrEmpty(value) || !valid(value))
                {
                    return Reply.BadRequest("参数无效: " + field);
                }
                var changed = store.Update(Store.Devices, id, d => d[property] = convert == null ? value : convert(value));
                return changed == null ? Reply.Missing("设备不存在") : Reply.Ok();
            });
        }

        // ---- cameras ----

        private static void MapVideos(IEndpointRouteBuilder app)
        {
            // ArrayResult<VideoBrif>, filtered by "where" (name, comCode, grouppath...).
            app.MapGet("/api/v1/videos", (HttpContext ctx, Store store) =>
            {
                Func<JObject, bool> test;
                try
                {
                    test = Where.Parse(ctx.Request.Query["where"]);
                }
                catch (FormatException e)
                {
                    return Reply.BadRequest("参数无效: " + e.Message);
                }
                return Reply.Array(VideoViews(store).Where(test));
            });

            app.MapGet("/api/v1/videos/{id:long}", (long id, Store store) =>
            {
                var video = VideoViews(store).FirstOrDefault(v => Store.Id(v) == id);
                return video == null ? Reply.Missing("摄像机不存在") : Reply.Entity(video);
            });

            // Form name, comCode, deviceType (球机|枪机), appKey, appSecret, channel, url → ResultTypr {status, msg, result: id}.
            app.MapPost("/api/v1/videos", async (HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string name = ((string)form["name"])?.Trim();
                string comCode = ((string)form["comCode"])?.Trim();
                string deviceType = form["deviceType"];
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(comCode)
                    || (deviceType != "球机" && deviceType != "枪机")
                    || !int.TryParse(form["channel"], out var channel) || channel <= 0)
                {
                    return Reply.BadRequest("参数无效");
                }
                var user = UserApi.Current(ctx, store);
                var added = store.Lock(() =>
                {
                    if (store.Where(Videos, v => v.Value<string>("comCode") == comCode).Any())
                    {
                        return null;
                    }
                    return store.Add(Videos, new JObject
                    {
                        ["name"] = name,
                        ["comCode"] = comCode,
                        ["serial"] = comCode,
                        ["deviceType"] = deviceType,
                        ["appKey"] = (string)form["appKey"] ?? string.Empty,
                        ["appSecret"] = (string)form["appSecret"] ?? string.Empty,
                        ["channel"] = channel,
                        ["url"] = (string)form["url"] ?? string.Empty,
                        ["groupId"] = 4,
                        ["companyId"] = user?["companyId"],
                        ["protocol"] = "EZVIZ",
                        ["offAlm"] = false,
                        ["createdTime"] = Json.Now(),
                    });
                });
                if (added == null)
                {
                    return Reply.Fail(1, "摄像机编码已存在");
                }
                return Reply.Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = added["id"] });
            });

            app.MapPut("/api/v1/videos/{id:long}/name", async (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string name = ((string)form["name"])?.Trim();
                if (string.IsNullOrEmpty(name) || name.Length > 16)
                {
                    return Reply.BadRequest("参数无效: name");
                }
                var changed = store.Update(Videos, id, v => v["name"] = name);
                return changed == null ? Reply.Missing("摄像机不存在") : Reply.Ok();
            });

            app.MapDelete("/api/v1/videos/{id:long}", (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                return store.Remove(Videos, id) ? Reply.Ok() : Reply.Missing("摄像机不存在");
            });
        }

        /// <summary>Cameras as the app reads them: the record plus its group's "groupName" and "groupPath".</summary>
        private static List<JObject> VideoViews(Store store)
        {
            return store.Lock(() =>
            {
                var groups = store.All(Store.DeviceGroups).ToDictionary(Store.Id);
                return store.All(Videos).OrderBy(Store.Id).Select(v =>
                {
                    groups.TryGetValue(v.Value<long?>("groupId") ?? 0, out var group);
                    v["groupName"] = group?.Value<string>("name") ?? string.Empty;
                    v["groupPath"] = group?.Value<string>("groupPath") ?? string.Empty;
                    return v;
                }).ToList();
            });
        }

        // ---- outside services: EZVIZ (open.ys7.com/api/lapp/...) and the SIM-card lookup ----

        private static void MapOutside(IEndpointRouteBuilder app)
        {
            // Form appKey, appSecret → {code:"200", msg, data:{accessToken, expireTime}}; a camera must carry that key pair.
            app.MapPost("/api/lapp/token/get", async (HttpContext ctx, Store store) =>
            {
                var form = await FormAsync(ctx);
                string appKey = form["appKey"];
                string appSecret = form["appSecret"];
                if (string.IsNullOrEmpty(appKey) || string.IsNullOrEmpty(appSecret))
                {
                    return Ys("10001", "参数错误");
                }
                // Only key pairs stored on some camera record get a token here, whereas the EZVIZ
                // service checks the appKey and appSecret against the developer's registered
                // application, whatever cameras it holds.
                if (!store.Where(Videos, v => v.Value<string>("appKey") == appKey && v.Value<string>("appSecret") == appSecret).Any())
                {
                    return Ys("10017", "appKey不存在或appSecret错误");
                }
                var expire = DateTimeOffset.Now.AddDays(7).ToUnixTimeMilliseconds();
                var token = store.Add(YsTokens, new JObject
                {
                    ["accessToken"] = "at." + Guid.NewGuid().ToString("N"),
                    ["appKey"] = appKey,
                    ["expireTime"] = expire,
                });
                return Reply.Json(new JObject
                {
                    ["code"] = "200",
                    ["msg"] = "操作成功!",
                    ["data"] = new JObject { ["accessToken"] = token["accessToken"], ["expireTime"] = expire.ToString() },
                });
            });

            app.MapPost("/api/lapp/device/ptz/start", (HttpContext ctx, Store store) => PtzAsync(ctx, store, "start"));
            app.MapPost("/api/lapp/device/ptz/stop", (HttpContext ctx, Store store) => PtzAsync(ctx, store, "stop"));

            // Body {agencyCode, iccid, sign} → {requestCode:"0", requestMsg, resultMap:{...}}; unknown card: requestCode "1".
            app.MapPost("/facade/singleGprsInfoQueryIccid", async (HttpContext ctx, Store store) =>
            {
                JObject body;
                try
                {
                    body = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
                }
                catch (Exception)
                {
                    return Reply.Json(new JObject { ["requestCode"] = "2", ["requestMsg"] = "请求格式错误" });
                }
                string iccid = body.Value<string>("iccid");
                var card = store.Where(GprsCards, c => c.Value<string>("iccid") == iccid).FirstOrDefault();
                if (card == null)
                {
                    return Reply.Json(new JObject { ["requestCode"] = "1", ["requestMsg"] = "卡号不存在" });
                }
                card.Remove("id");
                card["agencyCode"] = body["agencyCode"];
                return Reply.Json(new JObject { ["requestCode"] = "0", ["requestMsg"] = "查询成功", ["resultMap"] = card });
            });
        }

        /// <summary>
        /// Form accessToken, deviceSerial, channelNo, direction (0 up 1 down 2 left 3 right 8 near 9 far), speed (start only);
        /// each accepted call is kept in ptzCalls.
        /// </summary>
        private static async Task<IResult> PtzAsync(HttpContext ctx, Store store, string action)
        {
            var form = await FormAsync(ctx);
            string accessToken = form["accessToken"];
            string serial = form["deviceSerial"];
            // The token's expireTime is never compared with the clock, so a stored token passes
            // here for good, unlike EZVIZ, which rejects an expired accessToken with code 10002.
            if (string.IsNullOrEmpty(accessToken) || !store.Where(YsTokens, t => t.Value<string>("accessToken") == accessToken).Any())
            {
                return Ys("10002", "accessToken过期或异常");
            }
            if (!int.TryParse(form["channelNo"], out var channel) || !int.TryParse(form["direction"], out var direction)
                || direction < 0 || direction > 15)
            {
                return Ys("10001", "参数错误");
            }
            var video = store.Where(Videos, v => v.Value<string>("serial") == serial).FirstOrDefault();
            if (video == null)
            {
                return Ys("20002", "设备不存在");
            }
            if (video.Value<string>("deviceType") != "球机")
            {
                return Ys("60020", "不支持该命令");
            }
            var call = new JObject
            {
                ["action"] = action,
                ["accessToken"] = accessToken,
                ["deviceSerial"] = serial,
                ["channelNo"] = channel,
                ["direction"] = direction,
                ["time"] = Json.Now(),
            };
            if (action == "start")
            {
                call["speed"] = int.TryParse(form["speed"], out var speed) ? speed : 1;
            }
            // The call is only stored in ptzCalls and no camera moves, unlike the EZVIZ service,
            // where start turns the camera in the given direction until stop is sent.
            store.Add(PtzCalls, call);
            return Ys("200", "操作成功!");
        }

        private static IResult Ys(string code, string msg) => Reply.Json(new JObject { ["code"] = code, ["msg"] = msg });

        // ---- helpers ----

        /// <summary>Users above level 3 may look but not change.</summary>
        private static bool Denied(HttpContext ctx, Store store)
        {
            var user = UserApi.Current(ctx, store);
            return user == null || (user.Value<int?>("level") ?? 100) > 3;
        }

        private static async Task<IFormCollection> FormAsync(HttpContext ctx)
        {
            return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
        }

        private static JToken Prop(JObject o, string name)
        {
            return o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        /// <summary>From start (included) to end (excluded); both "yyyy-MM-dd" (or a full time).</summary>
        private static bool TryRange(string startText, string endText, out DateTime start, out DateTime end)
        {
            end = default;
            return DateTime.TryParse(startText, CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                && DateTime.TryParse(endText, CultureInfo.InvariantCulture, DateTimeStyles.None, out end)
                && start <= end;
        }

        private static bool InRange(string time, DateTime start, DateTime end)
        {
            return DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) && t >= start && t < end;
        }

        private static int Int(string text, int fallback) => int.TryParse(text, out var n) ? n : fallback;
    }
}
