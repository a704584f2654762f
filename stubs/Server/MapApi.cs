// A stand-in for the IOTPlatform server (which commands the farm's machines): the lands drawn on the map, and the
// map service's reverse geocoding (an address for a point: the nearest device's address).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class MapApi
    {
        public const string Lands = "lands";

        // PUT api/v1/lands/{id}/{path}: the form field and the land's property it changes.
        static readonly Dictionary<string, (string Field, string Property, bool Number)> Fields = new Dictionary<string, (string, string, bool)>
        {
            ["name"] = ("name", "name", false),
            ["crop"] = ("crop", "crop", false),
            ["area"] = ("area", "area", true),
            ["altitude"] = ("altitude", "altitude", true),
            ["soil-type"] = ("soilType", "soilType", false),
            ["description"] = ("description", "description", false),
        };

        public static void Map(IEndpointRouteBuilder app)
        {
            // ArrayResult<Land>: the lands of a group and of its subgroups.
            app.MapGet("/api/v1/device-groups/{id:long}/lands", (long id, Store store) =>
            {
                var group = store.Get(Store.DeviceGroups, id);
                if (group == null)
                {
                    return Reply.Missing("分组不存在");
                }
                var path = group.Value<string>("groupPath") ?? string.Empty;
                return Reply.Array(Views(store).Where(l => (l.Value<string>("groupPath") ?? string.Empty).StartsWith(path, StringComparison.Ordinal)));
            });

            app.MapGet("/api/v1/lands/{id:long}", (long id, Store store) =>
            {
                var land = Views(store).FirstOrDefault(l => Store.Id(l) == id);
                return land == null ? Reply.Missing("地块不存在") : Reply.Entity(land);
            });

            // Form name, crop, region ([[lng,lat],...], 3 points at least), area, altitude, soilType, waterType, groupId.
            app.MapPost("/api/v1/lands", async (HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string name = ((string)form["name"])?.Trim();
                string region = form["region"];
                if (string.IsNullOrEmpty(name))
                {
                    return Reply.BadRequest("参数无效: name");
                }
                if (!IsRegion(region))
                {
                    return Reply.BadRequest("参数无效: region");
                }
                if (!TryNumber(form["area"], out var area) || !TryNumber(form["altitude"], out var altitude))
                {
                    return Reply.BadRequest("参数无效: area/altitude");
                }
                if (!long.TryParse(form["groupId"], out var groupId) || store.Get(Store.DeviceGroups, groupId) == null)
                {
                    return Reply.BadRequest("参数无效: groupId");
                }
                store.Add(Lands, new JObject
                {
                    ["name"] = name,
                    ["crop"] = ((string)form["crop"])?.Trim() ?? string.Empty,
                    ["region"] = region,
                    ["area"] = area,
                    ["altitude"] = altitude,
                    ["soilType"] = ((string)form["soilType"])?.Trim() ?? string.Empty,
                    ["waterType"] = ((string)form["waterType"])?.Trim() ?? string.Empty,
                    ["description"] = string.Empty,
                    ["groupId"] = groupId,
                    ["waterStatus"] = 0,
                    ["createdTime"] = Json.Now(),
                });
                return Reply.Ok();
            });

            app.MapPut("/api/v1/lands/{id:long}/{path}", async (long id, string path, HttpContext ctx, Store store) =>
            {
                if (!Fields.TryGetValue(path, out var field))
                {
                    return Results.NotFound();
                }
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                var form = await FormAsync(ctx);
                string value = ((string)form[field.Field])?.Trim();
                if (string.IsNullOrEmpty(value) && field.Field != "description")
                {
                    return Reply.BadRequest("参数无效: " + field.Field);
                }
                JToken stored = value ?? string.Empty;
                if (field.Number)
                {
                    if (!TryNumber(value, out var number))
                    {
                        return Reply.BadRequest("参数无效: " + field.Field);
                    }
                    stored = number;
                }
                var changed = store.Update(Lands, id, l => l[field.Property] = stored);
                return changed == null ? Reply.Missing("地块不存在") : Reply.Ok();
            });

            app.MapDelete("/api/v1/lands/{id:long}", (long id, HttpContext ctx, Store store) =>
            {
                if (Denied(ctx, store))
                {
                    return Reply.Fail(1, "您无权限进行此操作");
                }
                return store.Remove(Lands, id) ? Reply.Ok() : Reply.Missing("地块不存在");
            });

            // The map service's reverse geocoding: location=lng,lat → the address of the nearest device that has one.
            app.MapGet("/v3/geocode/regeo", (HttpContext ctx, Store store) =>
            {
                // Only the location parameter is read here. The key parameter, which the real
                // reverse-geocoding service requires, is ignored, so no request is refused for a
                // missing or wrong key.
                var parts = ((string)ctx.Request.Query["location"] ?? string.Empty).Split(',');
                if (parts.Length != 2 || !TryNumber(parts[0], out var lng) || !TryNumber(parts[1], out var lat))
                {
                    return Reply.Json(new JObject { ["status"] = "0", ["info"] = "INVALID_PARAMS", ["infocode"] = "20000" });
                }
                var nearest = store.All(Store.Devices)
                    .Where(d => !string.IsNullOrEmpty(d.Value<string>("address")))
                    .OrderBy(d => Math.Pow(d.Value<double>("lat") - lat, 2) + Math.Pow(d.Value<double>("lng") - lng, 2))
                    .FirstOrDefault();
                return Reply.Json(new JObject
                {
                    ["status"] = "1",
                    ["info"] = "OK",
                    ["infocode"] = "10000",
                    ["regeocode"] = new JObject { ["formatted_address"] = nearest?.Value<string>("address") ?? string.Empty },
                });
            });
        }

        /// <summary>The lands with their group's name and path.</summary>
        public static List<JObject> Views(Store store)
        {
            var groups = store.All(Store.DeviceGroups);
            return store.All(Lands).OrderBy(Store.Id).Select(l =>
            {
                var view = (JObject)l.DeepClone();
                var group = groups.FirstOrDefault(g => Store.Id(g) == l.Value<long>("groupId"));
                view["groupName"] = group?.Value<string>("name") ?? string.Empty;
                view["groupPath"] = group?.Value<string>("groupPath") ?? string.Empty;
                return view;
            }).ToList();
        }

        private static bool IsRegion(string region)
        {
            try
            {
                var points = JsonConvert.DeserializeObject<double[][]>(region ?? string.Empty);
                return points != null && points.Length >= 3 && points.All(p => p != null && p.Length == 2);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private static bool TryNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static bool Denied(HttpContext ctx, Store store)
        {
            var user = UserApi.Current(ctx, store);
            return user == null || (user.Value<int?>("level") ?? 100) > 3;
        }

        private static async Task<IFormCollection> FormAsync(HttpContext ctx)
        {
            return ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
        }
    }
}
