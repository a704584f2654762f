// A stand-in for the IOTPlatform server (which commands the farm's machines): the water-fertiliser machine.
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
    /// <summary>
    /// Paths under api/mqtt/v1/water-fertilizers/{devId}/. The machine's own records (lands, formulas,
    /// programs, groups, triggers, gateways, logs, alarms, program records, device types) are kept by kind,
    /// each with "machineId"; its child devices are devices with "parentId" = the machine and their
    /// type in "wfTypeId" (kept out of the platform's type lists).
    /// </summary>
    public static class SfjApi
    {
        public const string Lands = "wfLands";
        public const string Formulas = "wfFormulas";
        public const string CommonPrograms = "wfCommonPrograms";
        public const string RoundingPrograms = "wfRoundingPrograms";
        public const string Groups = "wfRoundingGroups";
        public const string Triggers = "wfTriggers";
        public const string Gateways = "wfGateways";
        public const string Logs = "wfLogs";
        public const string Alarms = "wfAlarms";
        public const string ProgramRecords = "wfProgramRecords";
        public const string DeviceTypes = "wfDeviceTypes";
        public const string Protocols = "protocols";
        public const string Templets = "templets";
        public const string Configs = "wfConfigs";

        private const string WF = "/api/mqtt/v1/water-fertilizers/{devId:long}/";

        public static void Map(IEndpointRouteBuilder app)
        {
            Crud(app, "lands", Lands, "地块");
            Crud(app, "formulas", Formulas, "配方");
            Crud(app, "common-programs", CommonPrograms, "程序");
            Crud(app, "rounding-programs", RoundingPrograms, "程序");
            Crud(app, "triggers", Triggers, "触发器");
            Crud(app, "gateways", Gateways, "网关");

            // 轮灌组: kept with "programId".
            app.MapGet(WF + "rounding-programs/{p:long}/groups", (long devId, long p, Store store) =>
                Reply.Array(store.Where(Groups, g => Of(g, devId) && g.Value<long>("programId") == p).OrderBy(Store.Id)));
            app.MapPost(WF + "rounding-programs/{p:long}/groups", async (long devId, long p, HttpContext ctx, Store store) =>
            {
                if (store.Where(RoundingPrograms, r => Of(r, devId) && Store.Id(r) == p).Count == 0)
                {
                    return Reply.Missing("程序不存在");
                }
                return await AddAsync(ctx, store, Groups, devId, "轮灌组", g => g["programId"] = p);
            });
            app.MapPut(WF + "rounding-programs/{p:long}/groups/{id:long}", async (long devId, long p, long id, HttpContext ctx, Store store) =>
                await ChangeAsync(ctx, store, Groups, devId, id, "轮灌组"));
            app.MapDelete(WF + "rounding-programs/{p:long}/groups/{id:long}", (long devId, long p, long id, HttpContext ctx, Store store) =>
                Remove(ctx, store, Groups, devId, id, "轮灌组"));

            // 设备类型与设备(含点位).
            app.MapGet(WF + "device-types", (long devId, Store store) =>
                Reply.Array(store.Where(DeviceTypes, t => Of(t, devId)).OrderBy(t => t.Value<int>("orderNo"))));
            app.MapGet(WF + "device-types/{t:int}/devices", (long devId, int t, Store store) =>
                Reply.Array(Children(store, devId).Where(d => d.Value<int>("wfTypeId") == t).Select(d => WithPoints(store, d))));

            // 控制点位(可写开关) 与 传感点位(模拟量): the machine's and its child devices' points.
            app.MapGet(WF + "control-points", (long devId, Store store) => Reply.Array(Points(store, devId, true)));
            app.MapGet(WF + "sensor-points", (long devId, Store store) => Reply.Array(Points(store, devId, false)));

            // 日志、报警: by date, "time" within [startDate, endDate].
            app.MapGet(WF + "logs", (long devId, HttpContext ctx, Store store) => Dated(ctx, store.Where(Logs, l => Of(l, devId)), "time"));
            app.MapGet(WF + "alarms", (long devId, HttpContext ctx, Store store) => Dated(ctx, store.Where(Alarms, a => Of(a, devId)), "time"));

            // 阀门统计: each switch-on of a valve point, from the points' history.
            app.MapGet(WF + "valve-statistics", (long devId, HttpContext ctx, Store store) =>
                Dated(ctx, ValveStatistics(store, devId), "startTime"));
            app.MapGet(WF + "program-statistics", (long devId, HttpContext ctx, Store store) =>
                Dated(ctx, store.Where(ProgramRecords, r => Of(r, devId)).Select(r =>
                {
                    r.Remove("valveStatistics");
                    return r;
                }).ToList(), "startTime"));
            app.MapGet(WF + "program-records/{id:long}", (long devId, long id, Store store) =>
            {
                var record = store.Where(ProgramRecords, r => Of(r, devId) && Store.Id(r) == id).FirstOrDefault();
                return record == null ? Reply.Missing("记录不存在")
                    : Reply.Entity(new JObject { ["valveStatistics"] = record["valveStatistics"] ?? new JArray() });
            });

            // 水肥机配置: one per machine, replaced by each PUT.
            app.MapGet(WF + "wfm-config", (long devId, Store store) =>
                Reply.Entity(store.Where(Configs, c => Of(c, devId)).FirstOrDefault() ?? new JObject()));
            app.MapPut(WF + "wfm-config", async (long devId, HttpContext ctx, Store store) =>
            {
                var body = await CheckAsync(ctx, store, devId, "配置");
                if (body is IResult refused)
                {
                    return refused;
                }
                var config = (JObject)body;
                config["machineId"] = devId;
                store.Lock(() =>
                {
                    foreach (var old in store.Where(Configs, c => Of(c, devId)))
                    {
                        store.Remove(Configs, Store.Id(old));
                    }
                    return store.Add(Configs, config);
                });
                return Reply.Ok();
            });

            // 网关下的设备, 添加设备.
            app.MapGet(WF + "gateways/{mac}/devices", (long devId, string mac, HttpContext ctx, Store store) =>
            {
                int.TryParse(ctx.Request.Query["pageIndex"], out var index);
                int.TryParse(ctx.Request.Query["pageSize"], out var size);
                string key = ctx.Request.Query["key"];
                var devices = Children(store, devId).Where(d => d.Value<string>("pComCode") == mac
                    && (string.IsNullOrEmpty(key) || (d.Value<string>("name") ?? "").Contains(key)));
                return Reply.Page(devices.Select(Brif), index, size);
            });
            app.MapPost(WF + "devices", async (long devId, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                if (!(await ReadJsonAsync(ctx) is JObject body) || string.IsNullOrWhiteSpace(body.Value<string>("Name") ?? body.Value<string>("name")))
                {
                    return Reply.BadRequest("参数无效: 名称不能为空");
                }
                body = (JObject)Json.Camel(body);
                string mac = body.Value<string>("gateway");
                if (store.Where(Gateways, g => Of(g, devId) && g.Value<string>("mac") == mac).Count == 0)
                {
                    return Reply.Missing("网关不存在");
                }
                var device = store.Add(Store.Devices, new JObject
                {
                    ["name"] = body.Value<string>("name").Trim(),
                    ["comCode"] = body.Value<string>("mac") ?? "",
                    ["typeId"] = -1,
                    ["wfTypeId"] = body.Value<int>("typeId"),
                    ["wfTypeName"] = store.Get(Store.DeviceTypes, body.Value<int>("typeId"))?["name"] ?? "",
                    ["templetId"] = body.Value<int>("templetId"),
                    ["groupId"] = 0,
                    ["parentId"] = devId,
                    ["pComCode"] = mac,
                    ["offAlm"] = false,
                    ["image"] = "",
                    ["lastTime"] = Json.Now(),
                    ["createdTime"] = Json.Now(),
                });
                // 模板的点位
                var templet = store.Get(Templets, body.Value<long>("templetId"));
                foreach (var p in templet?["points"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    var point = (JObject)p.DeepClone();
                    point["deviceId"] = device["id"];
                    point["value"] = point["value"] ?? "0";
                    point["updateTime"] = Json.Now();
                    store.Add(Store.Points, point);
                }
                return Reply.Ok();
            });

            // 未关联触摸屏的网关: the company's gateways that no machine has yet.
            app.MapGet("/api/mqtt/v1/gateways/unlinked-screen", (Store store) =>
            {
                var linked = new HashSet<string>(store.All(Gateways).Select(g => g.Value<string>("mac")));
                return Reply.Array(store.Where(Store.Devices, d => d.Value<int?>("typeId") == 0 && !linked.Contains(d.Value<string>("comCode")))
                    .Select(d => new JObject { ["name"] = d["name"], ["mac"] = d["comCode"], ["offlineLimit"] = d["offAlmLmt"] }));
            });

            // 阀门点位: a device's switch points with their flow.
            app.MapGet("/api/mqtt/v1/valves/{id:long}/valve-points", (long id, Store store) =>
            {
                var device = DeviceApi.Views(store).FirstOrDefault(d => Store.Id(d) == id);
                if (device == null)
                {
                    return Reply.Missing("设备不存在");
                }
                return Reply.Array(store.Where(Store.Points, p => p.Value<long>("deviceId") == id && Machines.IsDigital(p)).OrderBy(Store.Id)
                    .Select(p => new JObject
                    {
                        ["id"] = p["id"],
                        ["name"] = p["name"],
                        ["deviceName"] = device["name"],
                        ["deviceCode"] = device["comCode"],
                        ["deviceType"] = device["deviceType"],
                        ["flow"] = p["flow"] ?? 0,
                    }));
            });
            app.MapPut("/api/mqtt/v1/valve-points/{id:long}", async (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                if (!(await ReadJsonAsync(ctx) is JObject body))
                {
                    return Reply.BadRequest("参数无效");
                }
                body = (JObject)Json.Camel(body);
                string name = body.Value<string>("name");
                double flow = body.Value<double?>("flow") ?? -1;
                if (string.IsNullOrWhiteSpace(name) || flow < 0)
                {
                    return Reply.BadRequest("参数无效: 名称或流量");
                }
                var changed = store.Update(Store.Points, id, p =>
                {
                    p["name"] = name.Trim();
                    p["flow"] = flow;
                });
                return changed == null ? Reply.Missing("点位不存在") : Reply.Ok();
            });

            // 协议、数据模板、删除设备.
            app.MapGet("/api/v1/protocols", (Store store) => Reply.Array(store.All(Protocols).OrderBy(Store.Id)));
            app.MapGet("/api/v1/device-types/{t:int}/templets", (int t, HttpContext ctx, Store store) =>
            {
                string protocol = ctx.Request.Query["protocol"];
                return Reply.Array(store.Where(Templets, x => x.Value<int>("typeId") == t
                        && (string.IsNullOrEmpty(protocol) || string.Equals(x.Value<string>("protocol"), protocol, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(Store.Id).Select(x => new JObject { ["id"] = x["id"], ["name"] = x["name"] }));
            });
            app.MapDelete("/api/v1/devices/{id:long}", (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                bool removed = store.Lock(() =>
                {
                    if (!store.Remove(Store.Devices, id))
                    {
                        return false;
                    }
                    foreach (var p in store.Where(Store.Points, p => p.Value<long>("deviceId") == id))
                    {
                        store.Remove(Store.Points, Store.Id(p));
                    }
                    return true;
                });
                return removed ? Reply.Ok() : Reply.Missing("设备不存在");
            });
        }

        /// <summary>GET/POST WF/{path}, PUT/DELETE WF/{path}/{id}: the machine's records of one kind.</summary>
        private static void Crud(IEndpointRouteBuilder app, string path, string kind, string what)
        {
            app.MapGet(WF + path, (long devId, Store store) =>
                Reply.Array(store.Where(kind, x => Of(x, devId)).OrderBy(Store.Id)));
            app.MapPost(WF + path, async (long devId, HttpContext ctx, Store store) =>
                await AddAsync(ctx, store, kind, devId, what, null));
            app.MapPut(WF + path + "/{id:long}", async (long devId, long id, HttpContext ctx, Store store) =>
                await ChangeAsync(ctx, store, kind, devId, id, what));
            app.MapDelete(WF + path + "/{id:long}", (long devId, long id, HttpContext ctx, Store store) =>
                Remove(ctx, store, kind, devId, id, what));
        }

        private static async Task<IResult> AddAsync(HttpContext ctx, Store store, string kind, long devId, string what, Action<JObject> more)
        {
            var body = await CheckAsync(ctx, store, devId, what);
            if (body is IResult refused)
            {
                return refused;
            }
            var item = (JObject)body;
            item.Remove("id");
            item["machineId"] = devId;
            more?.Invoke(item);
            store.Add(kind, item);
            Log(store, devId, $"添加{what}: {item.Value<string>("name")}");
            return Reply.Ok();
        }

        private static async Task<IResult> ChangeAsync(HttpContext ctx, Store store, string kind, long devId, long id, string what)
        {
            var body = await CheckAsync(ctx, store, devId, what);
            if (body is IResult refused)
            {
                return refused;
            }
            var item = (JObject)body;
            item.Remove("id");
            item.Remove("machineId");
            item.Remove("programId");
            var changed = store.Lock(() => store.Where(kind, x => Of(x, devId) && Store.Id(x) == id).Count == 0
                ? null : store.Update(kind, id, x => x.Merge(item, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace })));
            if (changed == null)
            {
                return Reply.Missing(what + "不存在");
            }
            Log(store, devId, $"修改{what}: {changed.Value<string>("name")}");
            return Reply.Ok();
        }

        private static IResult Remove(HttpContext ctx, Store store, string kind, long devId, long id, string what)
        {
            if (Denied(ctx, store))
            {
                return Reply.Fail(1, "您无权限进行此操作");
            }
            var item = store.Where(kind, x => Of(x, devId) && Store.Id(x) == id).FirstOrDefault();
            if (item == null || !store.Remove(kind, id))
            {
                return Reply.Missing(what + "不存在");
            }
            Log(store, devId, $"删除{what}: {item.Value<string>("name")}");
            return Reply.Ok();
        }

        /// <summary>The posted record (camelCase), or the refusal: no permission, no machine, no name.</summary>
        private static async Task<object> CheckAsync(HttpContext ctx, Store store, long devId, string what)
        {
            if (Denied(ctx, store))
            {
                return Reply.Fail(1, "您无权限进行此操作");
            }
            if (!IsMachine(store, devId))
            {
                return Reply.Missing("水肥机不存在");
            }
            if (!(await ReadJsonAsync(ctx) is JObject body))
            {
                return Reply.BadRequest("参数无效");
            }
            body = (JObject)Json.Camel(body);
            if (body.ContainsKey("name") && string.IsNullOrWhiteSpace(body.Value<string>("name")))
            {
                return Reply.BadRequest("参数无效: " + what + "名称不能为空");
            }
            return body;
        }

        private static bool IsMachine(Store store, long devId) => store.Get(Store.Devices, devId)?.Value<int?>("typeId") == 28;

        private static bool Of(JObject item, long devId) => item.Value<long?>("machineId") == devId;

        private static void Log(Store store, long devId, string content)
        {
            store.Add(Logs, new JObject { ["machineId"] = devId, ["content"] = content, ["time"] = Json.Now() });
        }

        private static List<JObject> Children(Store store, long devId) =>
            store.Where(Store.Devices, d => d.Value<long?>("parentId") == devId && d.Value<int?>("typeId") == -1).OrderBy(Store.Id).ToList();

        private static JObject WithPoints(Store store, JObject device)
        {
            device["points"] = new JArray(store.Where(Store.Points, p => p.Value<long>("deviceId") == Store.Id(device)).OrderBy(Store.Id));
            return device;
        }

        private static JObject Brif(JObject d) => new JObject
        {
            ["id"] = d["id"],
            ["name"] = d["name"],
            ["comCode"] = d["comCode"],
            ["deviceType"] = d["wfTypeName"] ?? "",
            ["image"] = d["image"] ?? "",
            ["lastTime"] = d["lastTime"],
            ["orderNo"] = d["orderNo"] ?? 0,
        };

        /// <summary>SFJDevicePoint: switch points (control) or analog points (sensor) of the machine and its children.</summary>
        private static IEnumerable<JObject> Points(Store store, long devId, bool control)
        {
            var devices = new List<JObject>();
            var machine = store.Get(Store.Devices, devId);
            if (machine != null)
            {
                devices.Add(machine);
            }
            devices.AddRange(Children(store, devId));
            foreach (var device in devices)
            {
                foreach (var p in store.Where(Store.Points, p => p.Value<long>("deviceId") == Store.Id(device)
                    && Machines.IsDigital(p) == control && (!control || (p.Value<int?>("rwMode") ?? 0) != 0)).OrderBy(Store.Id))
                {
                    yield return new JObject
                    {
                        ["name"] = p["name"],
                        ["register"] = p["id"].ToString(),
                        ["deviceCode"] = device["comCode"],
                        ["deviceName"] = device["name"],
                    };
                }
            }
        }

        /// <summary>SFJValveStatistic: each time a valve of the machine was on, from the history of its switch points.</summary>
        private static List<JObject> ValveStatistics(Store store, long devId)
        {
            var result = new List<JObject>();
            var deviceIds = new HashSet<long>(Children(store, devId).Select(Store.Id)) { devId };
            var valves = store.Where(Store.Points, p => deviceIds.Contains(p.Value<long>("deviceId")) && Machines.IsDigital(p)
                && (p.Value<int?>("rwMode") ?? 0) != 0);
            foreach (var valve in valves)
            {
                var history = store.Where(DetailApi.PointHistory, h => h.Value<long>("pointId") == Store.Id(valve))
                    .OrderBy(h => h.Value<string>("time"), StringComparer.Ordinal).ThenBy(Store.Id).ToList();
                string start = null;
                foreach (var h in history)
                {
                    bool on = h.Value<string>("value") == "1" || string.Equals(h.Value<string>("value"), "true", StringComparison.OrdinalIgnoreCase);
                    if (on && start == null)
                    {
                        start = h.Value<string>("time");
                    }
                    else if (!on && start != null)
                    {
                        result.Add(Span(valve, start, h.Value<string>("time")));
                        start = null;
                    }
                }
                if (start != null)
                {
                    result.Add(Span(valve, start, null));
                }
            }
            return result;
        }

        private static JObject Span(JObject valve, string start, string end)
        {
            var from = DateTime.ParseExact(start, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            var to = end == null ? DateTime.Now : DateTime.ParseExact(end, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            int seconds = (int)Math.Max(0, (to - from).TotalSeconds);
            return new JObject
            {
                ["name"] = valve["name"],
                ["startTime"] = start,
                ["endTime"] = end ?? "",
                ["span"] = seconds,
                ["flow"] = Math.Round((valve.Value<double?>("flow") ?? 0) * seconds / 3600.0, 3),
            };
        }

        /// <summary>The records whose date field lies in [startDate, endDate] (yyyy-MM-dd, both optional), newest first.</summary>
        private static IResult Dated(HttpContext ctx, List<JObject> items, string field)
        {
            string start = ctx.Request.Query["startDate"];
            string end = ctx.Request.Query["endDate"];
            if (!Day(start, out var from) || !Day(end, out var to))
            {
                return Reply.BadRequest("参数无效: startDate/endDate");
            }
            return Reply.Array(items.Where(x =>
            {
                string time = x.Value<string>(field) ?? "";
                string day = time.Length >= 10 ? time.Substring(0, 10) : time;
                return (from == null || string.CompareOrdinal(day, from) >= 0) && (to == null || string.CompareOrdinal(day, to) <= 0);
            }).OrderByDescending(x => x.Value<string>(field), StringComparer.Ordinal));
        }

        private static bool Day(string text, out string day)
        {
            day = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
            {
                day = d.ToString("yyyy-MM-dd");
                return true;
            }
            return false;
        }

        private static bool Denied(HttpContext ctx, Store store)
        {
            var user = UserApi.Current(ctx, store);
            return user == null || (user.Value<int?>("level") ?? 100) > 3;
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
    }
}
