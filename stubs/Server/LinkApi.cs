// A stand-in for the IOTPlatform server (which commands the farm's machines): linkages (when a point does X, switch Y),
// alarm triggers, the company's points, and LED screens with their regions' points.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class LinkApi
    {
        public const string Linkages = "linkages";       // Link: {id, name, deviceName, pointName, pointId, condition, param1, param2, alarmMode, isEnabled, createdTime}
        public const string LinkPoints = "linkPoints";   // LinkPoint: {id, linkageId, deviceName, pointName, pointId}
        public const string Triggers = "triggers";       // Trigger: {id, name, deviceId, pointId, cdtn, param1, param2, store, almMode, enabled, almCtt, rsmCtt, link, linkPointId, linkValue, ...}
        public const string Leds = "leds";               // LEDValue: {id, name, comCode, model, switchTime, protocol, regionCount, screenCount, nameColor, fontColor, showName, showTime, brightness, status, ...}
        public const string LedPoints = "ledPoints";     // LedRegionPoint: {id, ledId, region, name, pointId, deviceCode, deviceName, pointName}

        public static void Map(IEndpointRouteBuilder app)
        {
            MapPoints(app);
            MapLinkages(app);
            MapTriggers(app);
            MapLeds(app);
        }

        // ---- the company's points ----

        private static void MapPoints(IEndpointRouteBuilder app)
        {
            // ArrayResult<PointEx>: every point with its device's name, code, type and offline flag.
            app.MapGet("/api/v1/points", (Store store) => Reply.Array(PointViews(store)));
        }

        private static List<JObject> PointViews(Store store)
        {
            return store.Lock(() =>
            {
                var devices = store.All(Store.Devices).ToDictionary(Store.Id);
                return store.All(Store.Points).OrderBy(Store.Id).Select(p =>
                {
                    devices.TryGetValue(p.Value<long>("deviceId"), out var d);
                    p["deviceComCode"] = d?.Value<string>("comCode") ?? string.Empty;
                    p["deviceName"] = d?.Value<string>("name") ?? string.Empty;
                    p["deviceTypeId"] = d?.Value<int?>("typeId") ?? 0;
                    p["deviceOffAlm"] = d?.Value<bool?>("offAlm") ?? false;
                    return p;
                }).ToList();
            });
        }

        // ---- linkages ----

        private static void MapLinkages(IEndpointRouteBuilder app)
        {
            const string LK = "/api/link/v1/linkages";

            // PageResult<LinkageBrif>.
            app.MapGet(LK + "/page", (HttpContext ctx, Store store) =>
                Reply.Page(store.All(Linkages).OrderBy(Store.Id), Int(ctx.Request.Query["pageIndex"], 1), Int(ctx.Request.Query["pageSize"], 0)));

            // EntityResult<Link> with its "linkPoints".
            app.MapGet(LK + "/{id:long}", (long id, Store store) =>
            {
                var link = store.Get(Linkages, id);
                if (link == null)
                {
                    return Reply.Missing("联动控制不存在");
                }
                link["linkPoints"] = new JArray(store.Where(LinkPoints, p => p.Value<long>("linkageId") == id).OrderBy(Store.Id));
                return Reply.Entity(link);
            });

            // Link as JSON; its "linkPoints" are kept beside it.
            app.MapPost(LK, async (HttpContext ctx, Store store) =>
            {
                var body = await ReadJsonAsync(ctx) as JObject;
                if (body == null)
                {
                    return Reply.BadRequest("参数无效");
                }
                body = (JObject)Json.Camel(body);
                if (string.IsNullOrWhiteSpace(body.Value<string>("name")))
                {
                    return Reply.Fail(1, "名称不能为空");
                }
                if (store.Get(Store.Points, body.Value<long?>("pointId") ?? 0) == null)
                {
                    return Reply.Fail(1, "触发测点不存在");
                }
                var points = body["linkPoints"] as JArray ?? new JArray();
                if (points.Count == 0)
                {
                    return Reply.Fail(1, "请选择联动设备");
                }
                body.Remove("linkPoints");
                body["id"] = 0;
                body["isEnabled"] = true;
                body["createdTime"] = Json.Now();
                var link = store.Add(Linkages, body);
                AddLinkPoints(store, Store.Id(link), points);
                return Reply.Ok();
            });

            // LinkPoint[] as JSON, added to the linkage.
            app.MapPost(LK + "/{id:long}/link-points", async (long id, HttpContext ctx, Store store) =>
            {
                if (store.Get(Linkages, id) == null)
                {
                    return Reply.Missing("联动控制不存在");
                }
                if (!(await ReadJsonAsync(ctx) is JArray points) || points.Count == 0)
                {
                    return Reply.BadRequest("参数无效");
                }
                AddLinkPoints(store, id, points);
                return Reply.Ok();
            });

            app.MapDelete(LK + "/link-points/{pointId:long}", (long pointId, Store store) =>
                store.Remove(LinkPoints, pointId) ? Reply.Ok() : Reply.Missing("联动设备不存在"));

            app.MapDelete(LK + "/{id:long}", (long id, Store store) =>
            {
                if (!store.Remove(Linkages, id))
                {
                    return Reply.Missing("联动控制不存在");
                }
                foreach (var p in store.Where(LinkPoints, p => p.Value<long>("linkageId") == id))
                {
                    store.Remove(LinkPoints, Store.Id(p));
                }
                return Reply.Ok();
            });

            // PUT LK/{id}/{param1|param2|alarm-mode|is-enabled}, a form with one field.
            (string path, string form, Func<string, JToken> parse)[] fields =
            {
                ("param1", "param1", Number),
                ("param2", "param2", Number),
                ("alarm-mode", "alarmMode", Integer),
                ("is-enabled", "isEnabled", Boolean),
            };
            foreach (var f in fields)
            {
                app.MapPut(LK + "/{id:long}/" + f.path, (long id, HttpContext ctx, Store store) =>
                    PutFieldAsync(ctx, store, Linkages, id, f.form, f.parse, "联动控制不存在"));
            }
        }

        private static void AddLinkPoints(Store store, long linkageId, JArray points)
        {
            foreach (var p in points.OfType<JObject>())
            {
                var point = (JObject)Json.Camel(p);
                point["id"] = 0;
                point["linkageId"] = linkageId;
                store.Add(LinkPoints, point);
            }
        }

        // ---- alarm triggers ----

        private static void MapTriggers(IEndpointRouteBuilder app)
        {
            // PageResult<Trigger>, with the names of the device and points.
            app.MapGet("/api/v1/triggers/page", (HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                return Reply.Page(store.All(Triggers).OrderBy(Store.Id).Select(t => TriggerView(store, t)),
                    Int(q["pageindex"], 1), Int(q["pagesize"], 0));
            });

            // A form; ResultTypr {status, msg, result: the new id}.
            app.MapPost("/api/v1/triggers", async (HttpContext ctx, Store store) =>
            {
                if (!ctx.Request.HasFormContentType)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                var form = await ctx.Request.ReadFormAsync();
                var t = new JObject();
                try
                {
                    t["name"] = Required(form["name"]);
                    t["deviceId"] = (long)Integer(form["deviceId"]);
                    t["pointId"] = (long)Integer(form["pointId"]);
                    t["cdtn"] = (int)Integer(form["cdtn"]);
                    t["param1"] = Number(form["param1"]);
                    t["param2"] = Number(form["param2"]);
                    t["store"] = Boolean(form["store"]);
                    t["almMode"] = Integer(form["almMode"]);
                    t["enabled"] = Boolean(form["enabled"]);
                    t["almCtt"] = (string)form["almCtt"] ?? string.Empty;
                    t["rsmCtt"] = (string)form["rsmCtt"] ?? string.Empty;
                    t["link"] = Boolean(form["link"]);
                    t["linkPointId"] = (long)Integer(form["linkPointId"]);
                    t["linkValue"] = (string)form["linkValue"] ?? "0";
                }
                catch (FormatException e)
                {
                    return Reply.BadRequest("参数无效: " + e.Message);
                }
                var point = store.Get(Store.Points, t.Value<long>("pointId"));
                if (point == null || point.Value<long>("deviceId") != t.Value<long>("deviceId"))
                {
                    return Reply.Fail(1, "数据点不存在");
                }
                int cdtn = t.Value<int>("cdtn");
                if (cdtn < 0 || cdtn > 7)
                {
                    return Reply.Fail(1, "触发条件无效");
                }
                t["trigged"] = false;
                t["createdTime"] = Json.Now();
                var added = store.Add(Triggers, t);
                return Reply.Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = Store.Id(added) });
            });

            app.MapPut("/api/v1/triggers/{id:long}/enabled", (long id, HttpContext ctx, Store store) =>
                PutFieldAsync(ctx, store, Triggers, id, "enabled", Boolean, "预警设置不存在"));

            app.MapDelete("/api/v1/triggers/{id:long}", (long id, Store store) =>
                store.Remove(Triggers, id) ? Reply.Ok() : Reply.Missing("预警设置不存在"));
        }

        private static JObject TriggerView(Store store, JObject t)
        {
            var point = store.Get(Store.Points, t.Value<long>("pointId"));
            var device = store.Get(Store.Devices, t.Value<long>("deviceId"));
            t["deviceName"] = device?.Value<string>("name") ?? string.Empty;
            t["pointName"] = point?.Value<string>("name") ?? string.Empty;
            long linkId = t.Value<long?>("linkPointId") ?? 0;
            var linkPoint = linkId > 0 ? store.Get(Store.Points, linkId) : null;
            var linkDevice = linkPoint == null ? null : store.Get(Store.Devices, linkPoint.Value<long>("deviceId"));
            t["linkPointName"] = linkPoint?.Value<string>("name") ?? string.Empty;
            t["linkDeviceName"] = linkDevice?.Value<string>("name") ?? string.Empty;
            return t;
        }

        /// <summary>
        /// A point took a new value: every enabled trigger on it whose condition now holds (and did not before)
        /// makes an alarm, pushed to the app as a message; one that stops holding is reset.
        /// </summary>
        public static async Task PointChangedAsync(Store store, Push push, JObject point)
        {
            if (point == null)
            {
                return;
            }
            long pointId = Store.Id(point);
            var device = store.Get(Store.Devices, point.Value<long>("deviceId"));
            foreach (var t in store.Where(Triggers, t => t.Value<long>("pointId") == pointId && t.Value<bool>("enabled")))
            {
                bool holds = Holds(t, point.Value<string>("value"));
                if (holds == t.Value<bool>("trigged"))
                {
                    continue;
                }
                store.Update(Triggers, Store.Id(t), o => o["trigged"] = holds);
                if (!holds)
                {
                    continue;
                }
                var alarm = store.Add(DetailApi.Alarms, new JObject
                {
                    ["name"] = t.Value<string>("name"),
                    ["deviceId"] = point.Value<long>("deviceId"),
                    ["deviceName"] = device?.Value<string>("name") ?? string.Empty,
                    ["pointId"] = pointId,
                    ["pointName"] = point.Value<string>("name"),
                    ["alarmTime"] = Json.Now(),
                    ["content"] = t.Value<string>("almCtt"),
                    ["value"] = point.Value<string>("value"),
                    ["status"] = 0,
                });
                await push.MessageAsync(new JObject
                {
                    ["type"] = 1,
                    ["id"] = Store.Id(alarm),
                    ["title"] = t.Value<string>("name"),
                    ["content"] = $"{alarm.Value<string>("deviceName")}-{point.Value<string>("name")}: {t.Value<string>("almCtt")}",
                    ["time"] = alarm.Value<string>("alarmTime"),
                });
            }
        }

        private static bool Holds(JObject t, string value)
        {
            if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            {
                return false;
            }
            double a = t.Value<double?>("param1") ?? 0, b = t.Value<double?>("param2") ?? 0;
            switch (t.Value<int>("cdtn"))
            {
                case 0: return v == 0;
                case 1: return v != 0;
                case 2: return v < a;
                case 3: return v > a;
                case 4: return v > a && v < b;
                case 5: return v < a || v > b;
                case 6: return v == a;
                case 7: return v >= a;
                default: return false;
            }
        }

        // ---- LED screens ----

        private static void MapLeds(IEndpointRouteBuilder app)
        {
            const string L = "/api/v1/leds";

            // PageResult<LEDValue>, filtered by the SQL-like "where" (e.g. grouppath like'/1/%').
            app.MapGet(L + "/page", (HttpContext ctx, Store store) =>
            {
                var q = ctx.Request.Query;
                Func<JObject, bool> test;
                try
                {
                    test = Where.Parse(q["where"]);
                }
                catch (FormatException e)
                {
                    return Reply.BadRequest("参数无效: " + e.Message);
                }
                return Reply.Page(store.All(Leds).Where(test).OrderBy(Store.Id), Int(q["pageindex"], 1), Int(q["pagesize"], 0));
            });

            app.MapGet(L + "/{id:long}", (long id, Store store) =>
            {
                var led = store.Get(Leds, id);
                return led == null ? Reply.Missing("LED屏不存在") : Reply.Entity(led);
            });

            // A form.
            app.MapPost(L, async (HttpContext ctx, Store store) =>
            {
                if (!ctx.Request.HasFormContentType)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                var form = await ctx.Request.ReadFormAsync();
                var led = new JObject();
                try
                {
                    led["name"] = Required(form["name"]);
                    led["comCode"] = Required(form["comCode"]);
                    led["switchTime"] = Integer(form["switchTime"]);
                    led["protocol"] = (string)form["protocol"] ?? string.Empty;
                    led["regionCount"] = Integer(form["regionCount"]);
                    led["screenCount"] = Integer(form["screenCount"]);
                    led["nameColor"] = Integer(form["nameColor"]);
                    led["fontColor"] = Integer(form["fontColor"]);
                    led["showName"] = Boolean(form["showName"]);
                    led["showTime"] = Boolean(form["showTime"]);
                    led["model"] = (string)form["model"] ?? string.Empty;
                }
                catch (FormatException e)
                {
                    return Reply.BadRequest("参数无效: " + e.Message);
                }
                if (store.Where(Leds, l => l.Value<string>("comCode") == led.Value<string>("comCode")).Count > 0)
                {
                    return Reply.Fail(1, "编码已存在");
                }
                led["groupPath"] = store.All(Store.DeviceGroups).OrderBy(DeviceApi.Order).FirstOrDefault()?.Value<string>("groupPath") ?? "/";
                led["brightness"] = 8;
                led["status"] = 1;
                led["offAlm"] = false;
                led["createdTime"] = Json.Now();
                store.Add(Leds, led);
                return Reply.Ok();
            });

            app.MapDelete(L + "/{id:long}", (long id, Store store) =>
            {
                if (!store.Remove(Leds, id))
                {
                    return Reply.Missing("LED屏不存在");
                }
                foreach (var p in store.Where(LedPoints, p => p.Value<long>("ledId") == id))
                {
                    store.Remove(LedPoints, Store.Id(p));
                }
                return Reply.Ok();
            });

            // PUT L/{id}/{field}, a form with one field.
            (string path, string form, Func<string, JToken> parse)[] fields =
            {
                ("brightness", "brightness", Integer),
                ("show-name", "showName", Boolean),
                ("switch-time", "switchTime", Integer),
                ("name", "name", Required),
                ("name-color", "nameColor", Integer),
                ("font-color", "fontColor", Integer),
            };
            foreach (var f in fields)
            {
                app.MapPut(L + "/{id:long}/" + f.path, (long id, HttpContext ctx, Store store) =>
                    PutFieldAsync(ctx, store, Leds, id, f.form, f.parse, "LED屏不存在"));
            }
            app.MapPut(L + "/{id:long}/power-up", (long id, Store store) =>
                store.Update(Leds, id, l => l["status"] = 1) == null ? Reply.Missing("LED屏不存在") : Reply.Ok());
            app.MapPut(L + "/{id:long}/power-off", (long id, Store store) =>
                store.Update(Leds, id, l => l["status"] = 0) == null ? Reply.Missing("LED屏不存在") : Reply.Ok());

            // ArrayResult<LedRegionPoint>: the points a region (row) shows.
            app.MapGet(L + "/{id:long}/regions/{r:int}/points", (long id, int r, Store store) =>
                store.Get(Leds, id) == null ? Reply.Missing("LED屏不存在")
                    : Reply.Array(store.Where(LedPoints, p => p.Value<long>("ledId") == id && p.Value<int>("region") == r).OrderBy(Store.Id)));

            // PostLEDPoint {name, pointId} as JSON.
            app.MapPost(L + "/{id:long}/regions/{r:int}/points", async (long id, int r, HttpContext ctx, Store store) =>
            {
                var led = store.Get(Leds, id);
                if (led == null)
                {
                    return Reply.Missing("LED屏不存在");
                }
                if (r < 1 || r > (led.Value<int?>("regionCount") ?? 0))
                {
                    return Reply.Fail(1, "区域不存在");
                }
                var body = await ReadJsonAsync(ctx) as JObject;
                var point = LedPoint(store, body);
                if (point == null)
                {
                    return Reply.Fail(1, "测点不存在");
                }
                point["ledId"] = id;
                point["region"] = r;
                store.Add(LedPoints, point);
                return Reply.Ok();
            });

            app.MapPut(L + "/{id:long}/regions/{r:int}/points/{p:long}", async (long id, int r, long p, HttpContext ctx, Store store) =>
            {
                var body = await ReadJsonAsync(ctx) as JObject;
                var point = LedPoint(store, body);
                if (point == null)
                {
                    return Reply.Fail(1, "测点不存在");
                }
                var changed = store.Update(LedPoints, p, o =>
                {
                    if (o.Value<long>("ledId") != id)
                    {
                        return;
                    }
                    foreach (var prop in point.Properties())
                    {
                        o[prop.Name] = prop.Value;
                    }
                    o["region"] = r;
                });
                return changed == null || changed.Value<long>("ledId") != id ? Reply.Missing("LED测点不存在") : Reply.Ok();
            });

            app.MapDelete(L + "/{id:long}/regions/{r:int}/points/{p:long}", (long id, int r, long p, Store store) =>
            {
                var point = store.Get(LedPoints, p);
                if (point == null || point.Value<long>("ledId") != id || point.Value<int>("region") != r)
                {
                    return Reply.Missing("LED测点不存在");
                }
                store.Remove(LedPoints, p);
                return Reply.Ok();
            });

            // A form with the ids of the points ("pointIds") a region shows, each under its own name.
            app.MapPost(L + "/{id:long}/regions/{r:int}/groups", async (long id, int r, HttpContext ctx, Store store) =>
            {
                if (store.Get(Leds, id) == null)
                {
                    return Reply.Missing("LED屏不存在");
                }
                if (!ctx.Request.HasFormContentType)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                var form = await ctx.Request.ReadFormAsync();
                foreach (string pid in form["pointIds"])
                {
                    var point = LedPoint(store, new JObject { ["pointId"] = pid });
                    if (point == null)
                    {
                        return Reply.Fail(1, "测点不存在");
                    }
                    point["ledId"] = id;
                    point["region"] = r;
                    store.Add(LedPoints, point);
                }
                return Reply.Ok();
            });
        }

        /// <summary>A LED point from a PostLEDPoint {name, pointId}: the point's device and names; null when there is no such point.</summary>
        private static JObject LedPoint(Store store, JObject body)
        {
            if (body == null)
            {
                return null;
            }
            body = (JObject)Json.Camel(body);
            var point = store.Get(Store.Points, body.Value<long?>("pointId") ?? 0);
            if (point == null)
            {
                return null;
            }
            var device = store.Get(Store.Devices, point.Value<long>("deviceId"));
            string name = body.Value<string>("name");
            return new JObject
            {
                ["name"] = string.IsNullOrWhiteSpace(name) ? point.Value<string>("name") : name,
                ["pointId"] = Store.Id(point),
                ["pointName"] = point.Value<string>("name"),
                ["deviceCode"] = device?.Value<string>("comCode") ?? string.Empty,
                ["deviceName"] = device?.Value<string>("name") ?? string.Empty,
            };
        }

        // ---- helpers ----

        private static async Task<IResult> PutFieldAsync(HttpContext ctx, Store store, string kind, long id, string field, Func<string, JToken> parse, string missing)
        {
            if (!ctx.Request.HasFormContentType)
            {
                return Reply.BadRequest("表单格式错误");
            }
            var form = await ctx.Request.ReadFormAsync();
            if (!form.ContainsKey(field))
            {
                return Reply.BadRequest("参数无效: " + field);
            }
            JToken value;
            try
            {
                value = parse(form[field]);
            }
            catch (FormatException e)
            {
                return Reply.BadRequest("参数无效: " + e.Message);
            }
            return store.Update(kind, id, o => o[Json.CamelName(field)] = value) == null ? Reply.Missing(missing) : Reply.Ok();
        }

        private static async Task<JToken> ReadJsonAsync(HttpContext ctx)
        {
            try
            {
                using var reader = new System.IO.StreamReader(ctx.Request.Body);
                return JToken.Parse(await reader.ReadToEndAsync());
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        private static JToken Required(string s) =>
            string.IsNullOrWhiteSpace(s) ? throw new FormatException("不能为空") : s.Trim();

        private static JToken Number(string s) =>
            double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new FormatException(s);

        private static JToken Integer(string s) =>
            long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : throw new FormatException(s);

        private static JToken Boolean(string s) =>
            bool.TryParse(s, out var b) ? b : s == "1" ? true : s == "0" ? false : throw new FormatException(s);

        private static int Int(string s, int fallback) => int.TryParse(s, out var n) ? n : fallback;
    }
}
