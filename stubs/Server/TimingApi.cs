// A stand-in for the IOTPlatform server (which commands the farm's machines): timing plans (api/timing/v1: a plan's
// dates, interval days, operations and switch points) and the PLC timing programs of a gateway (api/v1/timing-programs).
// Plans and programs are stored and answered back; the stand-in does not run them when their time comes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Registers HTTP endpoints that keep timing plans and PLC timing programs as JSON records in
    /// the Store: Map wires up the plan routes and then the program routes, and each handler reads
    /// its input from a form or, through Body, from a camelCased JSON body. Plans own operations
    /// and switch points, and programs own items, linked by a planId or programId field; deleting a
    /// plan or program removes those child records one by one after the parent. Plan points turn a
    /// device's Address into a read-write point through Switch, which falls back to the device's
    /// last switch when the index runs past the end. A program's status is set by the send, stop
    /// and start routes, and changing its week mode or adding or removing an item sets it back to
    /// 0.
    /// </summary>
    public static class TimingApi
    {
        public const string Plans = "timingPlans";            // {name, startDate, endDate, mode, isEnabled, createdTime}
        public const string Operations = "timingOperations";  // {planId, name, openTime, closeTime} ("HH:mm:ss", closeTime absolute)
        public const string PlanPoints = "timingPoints";      // {planId, deviceId, address, pointId}
        public const string Programs = "timingPrograms";      // {name, gatewayId, weekMode, status (0 new, 1 running, 2 stopped), description, createdTime}
        public const string ProgramItems = "timingItems";     // {programId, openTime (minutes), openSpan, channel, pointId}

        public static void Map(IEndpointRouteBuilder app)
        {
            MapPlans(app);
            MapPrograms(app);
        }

        // ---- timing plans ----

        private static void MapPlans(IEndpointRouteBuilder app)
        {
            const string tm = "/api/timing/v1/";

            app.MapGet(tm + "timing-plans/page", (HttpContext ctx, Store store) =>
                Reply.Page(store.All(Plans).OrderBy(Store.Id), Int(ctx.Request.Query["pageindex"]), Int(ctx.Request.Query["pagesize"])));

            // ResultTypr: the new plan's id in "result".
            app.MapPost(tm + "timing-plans", async (HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                string name = form["name"];
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Fail(1, "名称不能为空");
                }
                if (!DateTime.TryParse(form["startDate"], out var start) || !DateTime.TryParse(form["endDate"], out var end) || start > end)
                {
                    return Reply.Fail(1, "日期无效");
                }
                var plan = store.Add(Plans, new JObject
                {
                    ["name"] = name,
                    ["startDate"] = start.ToString("yyyy-MM-dd"),
                    ["endDate"] = end.ToString("yyyy-MM-dd"),
                    ["mode"] = Int(form["mode"]),
                    ["isEnabled"] = true,
                    ["createdTime"] = Json.Now(),
                });
                return Reply.Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = Store.Id(plan) });
            });

            app.MapDelete(tm + "timing-plans/{id:long}", (long id, Store store) =>
            {
                if (!store.Remove(Plans, id))
                {
                    return Reply.Missing("计划不存在");
                }
                foreach (var o in store.Where(Operations, o => o.Value<long>("planId") == id))
                {
                    store.Remove(Operations, Store.Id(o));
                }
                foreach (var p in store.Where(PlanPoints, p => p.Value<long>("planId") == id))
                {
                    store.Remove(PlanPoints, Store.Id(p));
                }
                return Reply.Ok();
            });

            // PUT start-date | end-date | mode | is-enabled, one form field each.
            (string path, string field)[] fields = { ("start-date", "startDate"), ("end-date", "endDate"), ("mode", "mode"), ("is-enabled", "isEnabled") };
            foreach (var f in fields)
            {
                app.MapPut(tm + "timing-plans/{id:long}/" + f.path, async (long id, HttpContext ctx, Store store) =>
                {
                    var form = await Form(ctx);
                    if (form == null || !form.ContainsKey(f.field))
                    {
                        return Reply.BadRequest("参数无效: " + f.field);
                    }
                    string value = form[f.field];
                    JToken token;
                    if (f.field == "isEnabled")
                    {
                        if (!bool.TryParse(value, out var b))
                        {
                            return Reply.BadRequest("参数无效: isEnabled");
                        }
                        token = b;
                    }
                    else if (f.field == "mode")
                    {
                        if (!int.TryParse(value, out var m) || m < 0 || m > 15)
                        {
                            return Reply.Fail(1, "间隔天数范围0~15");
                        }
                        token = m;
                    }
                    else
                    {
                        if (!DateTime.TryParse(value, out var d))
                        {
                            return Reply.Fail(1, "日期无效");
                        }
                        token = d.ToString("yyyy-MM-dd");
                    }
                    return store.Update(Plans, id, p => p[f.field] = token) == null ? Reply.Missing("计划不存在") : Reply.Ok();
                });
            }

            // Operations: POST a JSON PostOperations {Id, Spans:[{OpenTime, CloseTime}]}; ArrayResult<Operation> back.
            app.MapPost(tm + "timing-plans/{id:long}/operations", async (long id, HttpContext ctx, Store store) =>
            {
                if (store.Get(Plans, id) == null)
                {
                    return Reply.Missing("计划不存在");
                }
                var body = await Body(ctx) as JObject;
                var spans = body?["spans"] as JArray;
                if (spans == null)
                {
                    return Reply.BadRequest("参数无效: spans");
                }
                var list = new List<JObject>();
                foreach (var span in spans.OfType<JObject>())
                {
                    if (!TimeSpan.TryParse(span.Value<string>("openTime"), out var open) || !TimeSpan.TryParse(span.Value<string>("closeTime"), out var close) || close <= open)
                    {
                        return Reply.Fail(1, "时间段无效");
                    }
                    list.Add(new JObject { ["planId"] = id, ["name"] = "", ["openTime"] = open.ToString(), ["closeTime"] = close.ToString() });
                }
                list.ForEach(o => store.Add(Operations, o));
                return Reply.Ok();
            });
            app.MapGet(tm + "timing-plans/{id:long}/operations", (long id, Store store) =>
                Reply.Array(store.Where(Operations, o => o.Value<long>("planId") == id).OrderBy(o => o.Value<string>("openTime")).ThenBy(Store.Id)));
            app.MapPut(tm + "operations/{id:long}/time", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null || !TimeSpan.TryParse(form["openTime"], out var open) || !TimeSpan.TryParse(form["closeTime"], out var close) || close <= open)
                {
                    return Reply.Fail(1, "时间段无效");
                }
                return store.Update(Operations, id, o => { o["openTime"] = open.ToString(); o["closeTime"] = close.ToString(); }) == null
                    ? Reply.Missing("操作不存在") : Reply.Ok();
            });
            app.MapDelete(tm + "operations/{id:long}", (long id, Store store) => store.Remove(Operations, id) ? Reply.Ok() : Reply.Missing("操作不存在"));

            // Points: POST a JSON list [{DeviceId, Address}] (Address: the n-th switch of the device, from 0); ArrayResult<TimingPoint> back.
            app.MapPost(tm + "timing-plans/{id:long}/points", async (long id, HttpContext ctx, Store store) =>
            {
                if (store.Get(Plans, id) == null)
                {
                    return Reply.Missing("计划不存在");
                }
                var items = await Body(ctx) as JArray;
                if (items == null || items.Count == 0)
                {
                    return Reply.BadRequest("参数无效: points");
                }
                var list = new List<JObject>();
                foreach (var item in items.OfType<JObject>())
                {
                    long deviceId = item.Value<long?>("deviceId") ?? 0;
                    int address = item.Value<int?>("address") ?? 0;
                    var point = Switch(store, deviceId, address);
                    if (point == null)
                    {
                        return Reply.Fail(1, "设备测点不存在");
                    }
                    if (store.Where(PlanPoints, p => p.Value<long>("planId") == id && p.Value<long>("deviceId") == deviceId && p.Value<int>("address") == address).Any())
                    {
                        return Reply.Fail(1, "设备测点已存在");
                    }
                    list.Add(new JObject { ["planId"] = id, ["deviceId"] = deviceId, ["address"] = address, ["pointId"] = Store.Id(point) });
                }
                list.ForEach(p => store.Add(PlanPoints, p));
                return Reply.Ok();
            });
            app.MapGet(tm + "timing-plans/{id:long}/points", (long id, Store store) =>
            {
                var devices = DeviceApi.Views(store).ToDictionary(Store.Id);
                return Reply.Array(store.Where(PlanPoints, p => p.Value<long>("planId") == id).OrderBy(Store.Id).Select(p =>
                {
                    devices.TryGetValue(p.Value<long>("deviceId"), out var device);
                    var point = store.Get(Store.Points, p.Value<long>("pointId"));
                    return new JObject
                    {
                        ["id"] = Store.Id(p),
                        ["deviceId"] = p["deviceId"],
                        ["deviceName"] = device?.Value<string>("name") ?? "",
                        ["comCode"] = device?.Value<string>("comCode") ?? "",
                        ["deviceType"] = device?.Value<string>("deviceType") ?? "",
                        ["typeId"] = device?.Value<int?>("typeId") ?? 0,
                        ["address"] = p["address"],
                        ["pointId"] = p["pointId"],
                        ["status"] = device?.Value<bool?>("offAlm") == true ? 1 : 0,
                        ["value"] = point?.Value<string>("value") == "1",
                        ["updateTime"] = point?.Value<string>("updateTime") ?? "",
                    };
                }));
            });
            app.MapDelete(tm + "points/{id:long}", (long id, Store store) => store.Remove(PlanPoints, id) ? Reply.Ok() : Reply.Missing("测点不存在"));
        }

        /// <summary>The device's switch points (read-write), in order: a plan's Address is the n-th way of the device
        /// (a valve's 30°/60°/90° openings are all its one switch).</summary>
        internal static JObject Switch(Store store, long deviceId, int address)
        {
            var switches = store.Where(Store.Points, p => p.Value<long>("deviceId") == deviceId && p.Value<int>("rwMode") == 1).OrderBy(Store.Id).ToList();
            return address < 0 ? null : switches.ElementAtOrDefault(address) ?? switches.LastOrDefault();
        }

        // ---- PLC timing programs ----

        private static void MapPrograms(IEndpointRouteBuilder app)
        {
            const string tp = "/api/v1/timing-programs";

            app.MapGet(tp + "/page", (HttpContext ctx, Store store) =>
                Reply.Page(store.All(Programs).OrderBy(Store.Id).Select(p => ProgramView(store, p)), Int(ctx.Request.Query["pageindex"]), Int(ctx.Request.Query["pagesize"])));
            app.MapGet(tp + "/{id:long}", (long id, Store store) =>
            {
                var program = store.Get(Programs, id);
                return program == null ? Reply.Missing("定时程序不存在") : Reply.Entity(ProgramView(store, program));
            });
            app.MapPost(tp, async (HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                string name = form["name"];
                long gatewayId = Int(form["gatewayId"]);
                int weekMode = Int(form["weekMode"]);
                if (string.IsNullOrWhiteSpace(name) || weekMode <= 0 || weekMode > 127)
                {
                    return Reply.Fail(1, "有空余项，请重新填写");
                }
                if (store.Get(Store.Devices, gatewayId) == null)
                {
                    return Reply.Fail(1, "网关不存在");
                }
                store.Add(Programs, new JObject
                {
                    ["name"] = name,
                    ["gatewayId"] = gatewayId,
                    ["weekMode"] = weekMode,
                    ["status"] = 0,
                    ["description"] = form["description"].ToString(),
                    ["createdTime"] = Json.Now(),
                });
                return Reply.Ok();
            });
            app.MapDelete(tp + "/{id:long}", (long id, Store store) =>
            {
                if (!store.Remove(Programs, id))
                {
                    return Reply.Missing("定时程序不存在");
                }
                foreach (var item in store.Where(ProgramItems, i => i.Value<long>("programId") == id))
                {
                    store.Remove(ProgramItems, Store.Id(item));
                }
                return Reply.Ok();
            });

            app.MapPut(tp + "/{id:long}/name", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                string name = form == null ? null : form["name"].ToString();
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Fail(1, "名称不能为空");
                }
                return store.Update(Programs, id, p => p["name"] = name) == null ? Reply.Missing("定时程序不存在") : Reply.Ok();
            });
            // A changed week mode or item list has to be sent again: status back to 0.
            app.MapPut(tp + "/{id:long}/week-mode", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                int weekMode = form == null ? -1 : Int(form["weekMode"]);
                if (weekMode < 0 || weekMode > 127)
                {
                    return Reply.Fail(1, "参数无效: weekMode");
                }
                return store.Update(Programs, id, p => { p["weekMode"] = weekMode; p["status"] = 0; }) == null ? Reply.Missing("定时程序不存在") : Reply.Ok();
            });
            // send: to the gateway, which runs it (1); stop (2); start (1).
            (string path, int from, int to)[] moves = { ("send", -1, 1), ("stop", 1, 2), ("start", 2, 1) };
            foreach (var m in moves)
            {
                app.MapPut(tp + "/{id:long}/" + m.path, (long id, Store store) =>
                {
                    var program = store.Get(Programs, id);
                    if (program == null)
                    {
                        return Reply.Missing("定时程序不存在");
                    }
                    if (m.from >= 0 && program.Value<int>("status") != m.from)
                    {
                        return Reply.Fail(1, m.from == 1 ? "程序未运行" : "程序未停止");
                    }
                    store.Update(Programs, id, p => p["status"] = m.to);
                    return Reply.Ok();
                });
            }

            app.MapGet(tp + "/{id:long}/{channel:int}/items", (long id, int channel, Store store) =>
                Reply.Array(store.Where(ProgramItems, i => i.Value<long>("programId") == id && i.Value<int>("channel") == channel)
                    .OrderBy(i => i.Value<int>("openTime")).ThenBy(Store.Id)));
            app.MapPost(tp + "/{id:long}/items", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                int openTime = Int(form["openTime"]);
                int openSpan = Int(form["openSpan"]);
                if (openTime <= 0 || openTime >= 24 * 60 || openSpan <= 0 || openSpan > 250)
                {
                    return Reply.Fail(1, "不能有空选项");
                }
                if (store.Update(Programs, id, p => p["status"] = 0) == null)
                {
                    return Reply.Missing("定时程序不存在");
                }
                store.Add(ProgramItems, new JObject
                {
                    ["programId"] = id,
                    ["openTime"] = openTime,
                    ["openSpan"] = openSpan,
                    ["channel"] = Int(form["channel"]),
                    ["pointId"] = Int(form["pointId"]),
                });
                return Reply.Ok();
            });
            app.MapDelete(tp + "/{id:long}/items/{itemId:long}", (long id, long itemId, Store store) =>
            {
                var item = store.Get(ProgramItems, itemId);
                if (item == null || item.Value<long>("programId") != id)
                {
                    return Reply.Missing("定时项不存在");
                }
                store.Remove(ProgramItems, itemId);
                store.Update(Programs, id, p => p["status"] = 0);
                return Reply.Ok();
            });
        }

        private static JObject ProgramView(Store store, JObject program)
        {
            program["gatewayMac"] = store.Get(Store.Devices, program.Value<long>("gatewayId"))?.Value<string>("comCode") ?? "";
            return program;
        }

        private static async Task<IFormCollection> Form(HttpContext ctx)
        {
            return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
        }

        /// <summary>A JSON body, names camelCased (the app posts Newtonsoft's PascalCase).</summary>
        internal static async Task<JToken> Body(HttpContext ctx)
        {
            try
            {
                using var reader = new System.IO.StreamReader(ctx.Request.Body);
                return Json.Camel(JToken.Parse(await reader.ReadToEndAsync()));
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        private static int Int(string text) => int.TryParse(text, out var n) ? n : 0;
    }
}
