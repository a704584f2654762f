// A stand-in for the IOTPlatform server (which commands the farm's machines): round (rotation) plans of a gateway,
// their groups (each opened for a span in turn) and the groups' switch points. Sending a plan hands it to the gateway
// (status 1, waiting); stop pauses it (3); start runs it (2) and the gateway reports its round on the hub
// (OnRoundActionChanged); reset takes it back to 0. The stand-in does not run the rounds when their time comes.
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
    public static class RoundApi
    {
        public const string Plans = "roundPlans";             // {name, startDate, startTime, maxVCount, cycleTimes, interval, deviceId, isEnabled, status, roundIndex, groupIndex, actTime, createdTime}
        public const string Groups = "roundGroups";           // {planId, name, openSpan "HH:mm:ss", isEnabled}
        public const string GroupPoints = "roundGroupPoints"; // {groupId, deviceId, address, pointId, orderNo}

        public static void Map(IEndpointRouteBuilder app)
        {
            MapPlans(app);
            MapGroups(app);

            // ArrayResult<DeviceBrif>: the devices under a gateway whose type is in the type group.
            app.MapGet("/api/v1/devices/{id:long}/device-type-groups/{g:long}/devices", (long id, long g, Store store) =>
            {
                var groups = store.All(Store.DeviceTypeGroups);
                var group = groups.FirstOrDefault(x => Store.Id(x) == g);
                if (group == null)
                {
                    return Reply.Missing("分组不存在");
                }
                var types = DeviceApi.TypesOf(group, groups);
                return Reply.Array(DeviceApi.Views(store).Where(d => d.Value<long>("parentId") == id && types.Contains(d.Value<int>("typeId"))));
            });
        }

        // ---- plans ----

        private static void MapPlans(IEndpointRouteBuilder app)
        {
            const string rp = "/api/v1/round-plans";

            app.MapGet(rp + "/page", (HttpContext ctx, Store store) =>
                Reply.Page(store.All(Plans).OrderBy(Store.Id), Int(ctx.Request.Query["pageIndex"]), Int(ctx.Request.Query["pageSize"])));
            app.MapGet(rp + "/{id:long}", (long id, Store store) =>
            {
                var plan = store.Get(Plans, id);
                return plan == null ? Reply.Missing("轮灌程序不存在") : Reply.Entity(plan);
            });

            // ResultTypr: the new plan's id in "result".
            app.MapPost(rp, async (HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null)
                {
                    return Reply.BadRequest("表单格式错误");
                }
                string name = form["name"];
                long deviceId = Int(form["deviceId"]);
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Fail(1, "名称不能为空");
                }
                if (!DateTime.TryParse(form["startDate"], out var date) || !TimeSpan.TryParse(form["startTime"], out var time))
                {
                    return Reply.Fail(1, "开始时间无效");
                }
                string error = Check("maxVCount", Int(form["maxVCount"])) ?? Check("cycleTimes", Int(form["cycleTimes"])) ?? Check("interval", Int(form["interval"]));
                if (error != null)
                {
                    return Reply.Fail(1, error);
                }
                if (store.Get(Store.Devices, deviceId) == null)
                {
                    return Reply.Fail(1, "网关不存在");
                }
                var plan = store.Add(Plans, new JObject
                {
                    ["name"] = name,
                    ["startDate"] = date.ToString("yyyy-MM-dd"),
                    ["startTime"] = time.ToString(@"hh\:mm\:ss"),
                    ["maxVCount"] = Int(form["maxVCount"]),
                    ["cycleTimes"] = Int(form["cycleTimes"]),
                    ["interval"] = Int(form["interval"]),
                    ["deviceId"] = deviceId,
                    ["isEnabled"] = !bool.TryParse(form["isEnabled"], out var enabled) || enabled,
                    ["status"] = 0,
                    ["roundIndex"] = 0,
                    ["groupIndex"] = 255,
                    ["actTime"] = Json.Now(),
                    ["createdTime"] = Json.Now(),
                });
                return Reply.Json(new JObject { ["status"] = 0, ["msg"] = "", ["result"] = Store.Id(plan) });
            });

            app.MapDelete(rp + "/{id:long}", (long id, Store store) =>
            {
                if (!store.Remove(Plans, id))
                {
                    return Reply.Missing("轮灌程序不存在");
                }
                foreach (var group in store.Where(Groups, g => g.Value<long>("planId") == id))
                {
                    RemoveGroup(store, Store.Id(group));
                }
                return Reply.Ok();
            });

            // PUT start-date | start-time | interval | cycle-times | max-v-count, one form field each, while not handed to the gateway.
            (string path, string field)[] fields =
            {
                ("start-date", "startDate"), ("start-time", "startTime"), ("interval", "interval"), ("cycle-times", "cycleTimes"), ("max-v-count", "maxVCount"),
            };
            foreach (var f in fields)
            {
                app.MapPut(rp + "/{id:long}/" + f.path, async (long id, HttpContext ctx, Store store) =>
                {
                    var plan = store.Get(Plans, id);
                    if (plan == null)
                    {
                        return Reply.Missing("轮灌程序不存在");
                    }
                    if (!Editable(plan))
                    {
                        return Reply.Fail(1, "当前任务状态不支持编辑");
                    }
                    var form = await Form(ctx);
                    if (form == null || !form.ContainsKey(f.field))
                    {
                        return Reply.BadRequest("参数无效: " + f.field);
                    }
                    string text = form[f.field];
                    JToken value;
                    if (f.field == "startDate")
                    {
                        if (!DateTime.TryParse(text, out var d))
                        {
                            return Reply.Fail(1, "日期无效");
                        }
                        value = d.ToString("yyyy-MM-dd");
                    }
                    else if (f.field == "startTime")
                    {
                        if (!TimeSpan.TryParse(text, out var t))
                        {
                            return Reply.Fail(1, "时间无效");
                        }
                        value = t.ToString(@"hh\:mm\:ss");
                    }
                    else
                    {
                        if (!int.TryParse(text, out var n))
                        {
                            return Reply.Fail(1, "参数无效: " + f.field);
                        }
                        string error = Check(f.field, n);
                        if (error != null)
                        {
                            return Reply.Fail(1, error);
                        }
                        value = n;
                    }
                    store.Update(Plans, id, p => p[f.field] = value);
                    return Reply.Ok();
                });
            }

            app.MapPut(rp + "/{id:long}/send", (long id, Store store) =>
            {
                var plan = store.Get(Plans, id);
                if (plan == null)
                {
                    return Reply.Missing("轮灌程序不存在");
                }
                if (!Editable(plan))
                {
                    return Reply.Fail(1, "任务已下发");
                }
                var groups = store.Where(Groups, g => g.Value<long>("planId") == id);
                if (groups.Count == 0)
                {
                    return Reply.Fail(1, "没有设备组");
                }
                var empty = groups.FirstOrDefault(g => !store.Where(GroupPoints, p => p.Value<long>("groupId") == Store.Id(g)).Any());
                if (empty != null)
                {
                    return Reply.Fail(1, "设备组" + empty.Value<string>("name") + "设备为空！");
                }
                store.Update(Plans, id, p => { p["status"] = 1; p["roundIndex"] = 0; p["groupIndex"] = 255; });
                return Reply.Ok();
            });
            app.MapPut(rp + "/{id:long}/stop", (long id, Store store) =>
            {
                var plan = store.Get(Plans, id);
                if (plan == null)
                {
                    return Reply.Missing("轮灌程序不存在");
                }
                int status = plan.Value<int>("status");
                if (status != 1 && status != 2)
                {
                    return Reply.Fail(1, "任务未运行");
                }
                store.Update(Plans, id, p => p["status"] = 3);
                return Reply.Ok();
            });
            // Start: the gateway runs the first group of the first round and reports it (actTime: when that group ends).
            app.MapPut(rp + "/{id:long}/start", async (long id, Store store, Push push) =>
            {
                var plan = store.Get(Plans, id);
                if (plan == null)
                {
                    return Reply.Missing("轮灌程序不存在");
                }
                if (plan.Value<int>("status") != 3)
                {
                    return Reply.Fail(1, "任务未暂停");
                }
                var first = store.Where(Groups, g => g.Value<long>("planId") == id).OrderBy(Store.Id).FirstOrDefault();
                var span = TimeSpan.TryParse(first?.Value<string>("openSpan"), out var s) ? s : TimeSpan.Zero;
                string actTime = DateTime.Now.Add(span).ToString("yyyy-MM-dd HH:mm:ss");
                store.Update(Plans, id, p => { p["status"] = 2; p["roundIndex"] = 1; p["groupIndex"] = 0; p["actTime"] = actTime; });
                await push.SendAsync("OnRoundActionChanged", new JObject { ["id"] = id, ["roundIndex"] = 1, ["groupIndex"] = 0, ["actTime"] = actTime });
                return Reply.Ok();
            });
            app.MapPut(rp + "/{id:long}/reset", (long id, Store store) =>
                store.Update(Plans, id, p => { p["status"] = 0; p["roundIndex"] = 0; p["groupIndex"] = 255; p["actTime"] = Json.Now(); }) == null
                    ? Reply.Missing("轮灌程序不存在") : Reply.Ok());

            // The gateway's round plans with their groups (openSpan in minutes) and points: ArrayResult<RoundingTS>.
            app.MapGet("/api/v1/devices/tz-gateways/{id:long}/roundings", (long id, Store store) =>
                Reply.Array(store.Where(Plans, p => p.Value<long>("deviceId") == id).OrderBy(Store.Id).Select(p =>
                {
                    p["groups"] = new JArray(store.Where(Groups, g => g.Value<long>("planId") == Store.Id(p)).OrderBy(Store.Id).Select(g => new JObject
                    {
                        ["id"] = Store.Id(g),
                        ["name"] = g["name"],
                        ["openSpan"] = ((int)(TimeSpan.TryParse(g.Value<string>("openSpan"), out var s) ? s : TimeSpan.Zero).TotalMinutes).ToString(),
                        ["points"] = new JArray(store.Where(GroupPoints, x => x.Value<long>("groupId") == Store.Id(g)).OrderBy(Store.Id)
                            .Select(x => new JObject { ["id"] = Store.Id(x), ["pointId"] = x["pointId"] })),
                    }));
                    return p;
                })));
        }

        private static bool Editable(JObject plan) => plan.Value<int>("status") == 0 || plan.Value<int>("status") == 4;

        private static string Check(string field, int value)
        {
            switch (field)
            {
                case "maxVCount": return value < 1 || value > 16 ? "最大开阀数应在1到16之间" : null;
                case "cycleTimes": return value < 1 || value > 16 ? "循环次数应在1到16之间" : null;
                default: return value < 0 ? "间隔时间无效" : null;
            }
        }

        // ---- groups and their points ----

        private static void MapGroups(IEndpointRouteBuilder app)
        {
            app.MapGet("/api/v1/round-plans/{id:long}/groups", (long id, Store store) =>
                Reply.Array(store.Where(Groups, g => g.Value<long>("planId") == id).OrderBy(Store.Id)));
            app.MapPost("/api/v1/round-plans/{id:long}/groups", async (long id, HttpContext ctx, Store store) =>
            {
                var plan = store.Get(Plans, id);
                if (plan == null)
                {
                    return Reply.Missing("轮灌程序不存在");
                }
                var form = await Form(ctx);
                string name = form == null ? null : form["name"].ToString();
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Fail(1, "名称不能为空");
                }
                if (form == null || !TimeSpan.TryParse(form["openSpan"], out var span) || span <= TimeSpan.Zero)
                {
                    return Reply.Fail(1, "请输入有效时长");
                }
                if (store.Where(Groups, g => g.Value<long>("planId") == id).Count >= 24)
                {
                    return Reply.Fail(1, "最大分组个数24");
                }
                store.Add(Groups, new JObject { ["planId"] = id, ["name"] = name, ["openSpan"] = span.ToString(@"hh\:mm\:ss"), ["isEnabled"] = true });
                return Reply.Ok();
            });
            app.MapDelete("/api/v1/round-groups/{id:long}", (long id, Store store) => RemoveGroup(store, id) ? Reply.Ok() : Reply.Missing("设备组不存在"));
            app.MapPut("/api/v1/round-groups/{id:long}/name", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                string name = form == null ? null : form["name"].ToString();
                if (string.IsNullOrWhiteSpace(name))
                {
                    return Reply.Fail(1, "请输入名称");
                }
                return store.Update(Groups, id, g => g["name"] = name) == null ? Reply.Missing("设备组不存在") : Reply.Ok();
            });
            // The group's open span ("openSpan", HH:mm) under the path the app names start-date.
            app.MapPut("/api/v1/round-groups/{id:long}/start-date", async (long id, HttpContext ctx, Store store) =>
            {
                var form = await Form(ctx);
                if (form == null || !TimeSpan.TryParse(form["openSpan"], out var span) || span <= TimeSpan.Zero)
                {
                    return Reply.Fail(1, "请输入有效时长");
                }
                return store.Update(Groups, id, g => g["openSpan"] = span.ToString(@"hh\:mm\:ss")) == null ? Reply.Missing("设备组不存在") : Reply.Ok();
            });

            // Points: POST a JSON list [{DeviceId, Address}] (as for timing plans); ArrayResult<RoundPoints> back.
            app.MapPost("/api/v1/round-groups/{id:long}/points", async (long id, HttpContext ctx, Store store) =>
            {
                if (store.Get(Groups, id) == null)
                {
                    return Reply.Missing("设备组不存在");
                }
                var items = await TimingApi.Body(ctx) as JArray;
                if (items == null || items.Count == 0)
                {
                    return Reply.BadRequest("参数无效: points");
                }
                var list = new List<JObject>();
                int order = store.Where(GroupPoints, p => p.Value<long>("groupId") == id).Count;
                foreach (var item in items.OfType<JObject>())
                {
                    long deviceId = item.Value<long?>("deviceId") ?? 0;
                    int address = item.Value<int?>("address") ?? 0;
                    var point = TimingApi.Switch(store, deviceId, address);
                    if (point == null)
                    {
                        return Reply.Fail(1, "设备测点不存在");
                    }
                    if (store.Where(GroupPoints, p => p.Value<long>("groupId") == id && p.Value<long>("deviceId") == deviceId && p.Value<int>("address") == address).Any())
                    {
                        return Reply.Fail(1, "设备测点已存在");
                    }
                    list.Add(new JObject { ["groupId"] = id, ["deviceId"] = deviceId, ["address"] = address, ["pointId"] = Store.Id(point), ["orderNo"] = ++order });
                }
                list.ForEach(p => store.Add(GroupPoints, p));
                return Reply.Ok();
            });
            app.MapGet("/api/v1/round-groups/{id:long}/points", (long id, Store store) =>
            {
                var devices = DeviceApi.Views(store).ToDictionary(Store.Id);
                return Reply.Array(store.Where(GroupPoints, p => p.Value<long>("groupId") == id).OrderBy(p => p.Value<int>("orderNo")).Select(p =>
                {
                    devices.TryGetValue(p.Value<long>("deviceId"), out var device);
                    var point = store.Get(Store.Points, p.Value<long>("pointId"));
                    return new JObject
                    {
                        ["id"] = Store.Id(p),
                        ["deviceName"] = device?.Value<string>("name") ?? "",
                        ["comCode"] = device?.Value<string>("comCode") ?? "",
                        ["typeid"] = device?.Value<int?>("typeId") ?? 0,
                        ["deviceid"] = p["deviceId"],
                        ["address"] = p["address"],
                        ["deviceType"] = device?.Value<string>("deviceType") ?? "",
                        ["orderNo"] = p["orderNo"],
                        ["pointId"] = p["pointId"],
                        ["status"] = device?.Value<bool?>("offAlm") == true ? 1 : 0,
                        ["value"] = point?.Value<string>("value") ?? "0",
                        ["updateTime"] = point?.Value<string>("updateTime") ?? "",
                    };
                }));
            });
            app.MapDelete("/api/v1/round-group-points/{id:long}", (long id, Store store) => store.Remove(GroupPoints, id) ? Reply.Ok() : Reply.Missing("测点不存在"));
        }

        private static bool RemoveGroup(Store store, long id)
        {
            if (!store.Remove(Groups, id))
            {
                return false;
            }
            foreach (var p in store.Where(GroupPoints, x => x.Value<long>("groupId") == id))
            {
                store.Remove(GroupPoints, Store.Id(p));
            }
            return true;
        }

        private static async Task<IFormCollection> Form(HttpContext ctx)
        {
            return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
        }

        private static int Int(string text) => int.TryParse(text, out var n) ? n : 0;
    }
}
