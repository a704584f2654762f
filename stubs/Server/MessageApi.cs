// A stand-in for the IOTPlatform server (which commands the farm's machines): real-time alarms and their
// acknowledgement, the recent messages, and the data statistics (a point's runs, one by one or summed by day).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class MessageApi
    {
        public const string Messages = "messages";              // Messagees: {id, name, content, status, deviceId, createdTime}
        public const string Statistics = "statistics";          // Statistics: {id, name, deviceId, deviceName, pointId, pointName, stsType, switchId, switchName, formula, unit, status}
        public const string StatisticValues = "statisticValues"; // {id, statisticId, startTime, endTime, value}: one run (e.g. the pump on, and the power it used)

        public const int RecentMessages = 50;

        public static void Map(IEndpointRouteBuilder app)
        {
            MapAlarms(app);
            MapMessages(app);
            MapStatistics(app);
        }

        // ---- real-time alarms (those not yet acknowledged) ----

        private static void MapAlarms(IEndpointRouteBuilder app)
        {
            // ArrayResult<RealAlarm>, newest first; an alarm without a source is from its device.
            app.MapGet("/api/v1/alarms/real/all", (Store store) =>
                Reply.Array(store.Where(DetailApi.Alarms, IsReal)
                    .OrderByDescending(a => a.Value<string>("alarmTime"))
                    .Select(a =>
                    {
                        if (string.IsNullOrEmpty(a.Value<string>("source")))
                        {
                            a["source"] = a.Value<string>("deviceName");
                        }
                        return (JToken)a;
                    })));

            // Result. JSON {Status, Content}: the alarm is acknowledged by the user and leaves the real-time list.
            app.MapPost("/api/v1/alarms/{id:long}/ack", async (long id, HttpContext ctx, Store store) =>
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
                string content = (string)(body.GetValue("content", StringComparison.OrdinalIgnoreCase) as JValue);
                int status = (int?)(body.GetValue("status", StringComparison.OrdinalIgnoreCase) as JValue) ?? -1;
                if (string.IsNullOrWhiteSpace(content) || (status != 0 && status != 1))
                {
                    return Reply.BadRequest("参数无效: status/content");
                }
                var user = UserApi.Current(ctx, store);
                var alarm = store.Get(DetailApi.Alarms, id);
                if (alarm == null)
                {
                    return Reply.Missing("报警不存在");
                }
                if (!IsReal(alarm))
                {
                    return Reply.Fail(1, "报警已确认");
                }
                store.Update(DetailApi.Alarms, id, o =>
                {
                    o["status"] = status;
                    o["ackContent"] = content.Trim();
                    o["ackName"] = user?.Value<string>("realName") ?? user?.Value<string>("account") ?? string.Empty;
                    o["ackTime"] = Json.Now();
                });
                return Reply.Ok();
            });
        }

        public static bool IsReal(JObject alarm) => string.IsNullOrEmpty(alarm.Value<string>("ackTime"));

        // ---- recent messages ----

        private static void MapMessages(IEndpointRouteBuilder app)
        {
            // ArrayResult<Messagees>, the newest first.
            app.MapGet("/api/v1/messages/recent", (Store store) =>
                Reply.Array(store.All(Messages).OrderByDescending(m => m.Value<string>("createdTime")).Take(RecentMessages)));
        }

        // ---- data statistics ----

        private static void MapStatistics(IEndpointRouteBuilder app)
        {
            const string S = "/api/asts/v1/statistics";

            // ArrayResult<Statistics>, each with today's total.
            app.MapGet(S, (Store store) =>
            {
                return Reply.Array(store.All(Statistics).Select(s =>
                {
                    s["todayValue"] = Runs(store, Store.Id(s), DateTime.Today, DateTime.Today).Sum(r => r.Value);
                    return (JToken)s;
                }));
            });

            // Result. A multipart form with the Statistics fields.
            app.MapPost(S, async (HttpContext ctx, Store store) =>
            {
                var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
                if (string.IsNullOrWhiteSpace(form["name"]) || !long.TryParse(form["pointId"], out var pointId))
                {
                    return Reply.BadRequest("参数无效: name/pointId");
                }
                if (store.Get(Store.Points, pointId) == null)
                {
                    return Reply.Missing("数据点不存在");
                }
                var item = new JObject { ["id"] = 0 };
                foreach (var f in new[] { "name", "deviceName", "pointName", "switchName", "formula", "unit" })
                {
                    item[f] = form[f].ToString();
                }
                foreach (var f in new[] { "deviceId", "pointId", "stsType", "switchId", "status" })
                {
                    item[f] = long.TryParse(form[f], out var n) ? n : 0;
                }
                store.Add(Statistics, item);
                return Reply.Ok();
            });

            // ArrayResult<TimeValue>: the day's runs.
            app.MapGet(S + "/{id:long}/day", (long id, HttpContext ctx, Store store) =>
            {
                var statistic = store.Get(Statistics, id);
                if (statistic == null)
                {
                    return Reply.Missing("统计不存在");
                }
                if (!Day(ctx.Request.Query["day"], out var day))
                {
                    return Reply.BadRequest("参数无效: day");
                }
                return Reply.Array(Runs(store, id, day, day).Select(r => (JToken)new JObject
                {
                    ["startTime"] = r.Start.ToString("HH:mm"),
                    ["endTime"] = r.End.ToString("HH:mm"),
                    ["span"] = Span(r.End - r.Start),
                    ["value"] = r.Value,
                    ["unit"] = statistic["unit"],
                }));
            });

            // ArrayResult<DayValue>: the month's values summed by day.
            app.MapGet(S + "/{id:long}/month", (long id, HttpContext ctx, Store store) =>
            {
                var statistic = store.Get(Statistics, id);
                if (statistic == null)
                {
                    return Reply.Missing("统计不存在");
                }
                if (!int.TryParse(ctx.Request.Query["year"], out var year) || !int.TryParse(ctx.Request.Query["month"], out var month)
                    || year < 1 || year > 9999 || month < 1 || month > 12)
                {
                    return Reply.BadRequest("参数无效: year/month");
                }
                var first = new DateTime(year, month, 1);
                return Reply.Array(Days(store, statistic, first, first.AddMonths(1).AddDays(-1)));
            });

            // ArrayResult<DayValue>: the values from startDay to endDay (both included) summed by day.
            app.MapGet(S + "/{id:long}/date-span", (long id, HttpContext ctx, Store store) =>
            {
                var statistic = store.Get(Statistics, id);
                if (statistic == null)
                {
                    return Reply.Missing("统计不存在");
                }
                if (!Day(ctx.Request.Query["startDay"], out var start) || !Day(ctx.Request.Query["endDay"], out var end) || start > end)
                {
                    return Reply.BadRequest("参数无效: startDay/endDay");
                }
                return Reply.Array(Days(store, statistic, start, end));
            });
        }

        private static IEnumerable<JToken> Days(Store store, JObject statistic, DateTime first, DateTime last)
        {
            return Runs(store, Store.Id(statistic), first, last).GroupBy(r => r.Start.Date).Select(g => (JToken)new JObject
            {
                ["day"] = g.Key.ToString("yyyy-MM-dd"),
                ["span"] = Span(TimeSpan.FromTicks(g.Sum(r => (r.End - r.Start).Ticks))),
                ["times"] = g.Count(),
                ["value"] = g.Sum(r => r.Value),
                ["unit"] = statistic["unit"],
            });
        }

        /// <summary>A statistic's runs that start from the first day to the last (both included), in order.</summary>
        private static List<(DateTime Start, DateTime End, double Value)> Runs(Store store, long id, DateTime first, DateTime last)
        {
            return store.Where(StatisticValues, v => v.Value<long>("statisticId") == id)
                .Select(v => (Start: Time(v.Value<string>("startTime")), End: Time(v.Value<string>("endTime")), Value: v.Value<double>("value")))
                .Where(r => r.Start.Date >= first.Date && r.Start.Date <= last.Date)
                .OrderBy(r => r.Start)
                .ToList();
        }

        private static DateTime Time(string text) => DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        private static string Span(TimeSpan span) => $"{(int)span.TotalHours}小时{span.Minutes}分";

        private static bool Day(string text, out DateTime day)
        {
            return DateTime.TryParseExact((text ?? string.Empty).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
        }
    }
}
