// A stand-in for the IOTPlatform server (which commands the farm's machines): devices, groups, types, points.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public static class DeviceApi
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            // EntityResult<DeviceGroup>: the company's root group, its subgroups nested in "children".
            app.MapGet("/api/v1/device-groups", (Store store) =>
            {
                var groups = store.All(Store.DeviceGroups);
                var root = groups.Where(g => g.Value<long>("parentId") == 0).OrderBy(Order).FirstOrDefault();
                return root == null ? Reply.Missing("没有设备分组") : Reply.Entity(GroupTree(root, groups));
            });

            // ArrayResult<Device>: the devices of a group and of its subgroups.
            app.MapGet("/api/v1/device-groups/{id:long}/devices", (long id, Store store) =>
            {
                var group = store.Get(Store.DeviceGroups, id);
                if (group == null)
                {
                    return Reply.Missing("分组不存在");
                }
                var path = group.Value<string>("groupPath") ?? string.Empty;
                return Reply.Array(Views(store).Where(d => (d.Value<string>("groupPath") ?? string.Empty).StartsWith(path, StringComparison.Ordinal)));
            });

            // ArrayResult<DeviceTypeGroup>: top-level type groups, "children" nested, "deviceCount" counted.
            app.MapGet("/api/v1/device-type-groups", (Store store) =>
            {
                var groups = store.All(Store.DeviceTypeGroups);
                var devices = store.All(Store.Devices);
                return Reply.Array(groups.Where(g => g.Value<long>("parentId") == 0).OrderBy(Store.Id)
                    .Select(g => TypeGroupTree(g, groups, devices)));
            });

            // ArrayResult<DeviceBrif>: the devices whose type is in the type group ("group" repeats the id).
            app.MapGet("/api/v1/device-type-groups/{g:long}/devices", (long g, Store store) =>
            {
                var groups = store.All(Store.DeviceTypeGroups);
                var group = groups.FirstOrDefault(x => Store.Id(x) == g);
                if (group == null)
                {
                    return Reply.Missing("分组不存在");
                }
                var types = TypesOf(group, groups);
                return Reply.Array(Views(store).Where(d => types.Contains(d.Value<int>("typeId"))));
            });

            // ArrayResult<DeviceType>.
            app.MapGet("/api/v1/device-types", (Store store) => Reply.Array(store.All(Store.DeviceTypes).OrderBy(Store.Id)));

            // ArrayResult<Device>: the devices of one type.
            app.MapGet("/api/v1/device-types/{id:int}/devices", (int id, Store store) =>
                Reply.Array(Views(store).Where(d => d.Value<int>("typeId") == id)));

            // ArrayResult<DeviceBrif>, filtered by the SQL-like "where".
            app.MapGet("/api/v1/devices", (HttpContext ctx, Store store) =>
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
                return Reply.Array(Views(store).Where(test));
            });

            // EntityResult<Device>.
            app.MapGet("/api/v1/devices/{id:long}", (long id, Store store) =>
            {
                var device = Views(store).FirstOrDefault(d => Store.Id(d) == id);
                return device == null ? Reply.Missing("设备不存在") : Reply.Entity(device);
            });

            // ArrayResult<IotPoint>: a device's points.
            app.MapGet("/api/v1/devices/{id:long}/points", (long id, Store store) =>
            {
                if (store.Get(Store.Devices, id) == null)
                {
                    return Reply.Missing("设备不存在");
                }
                return Reply.Array(store.Where(Store.Points, p => p.Value<long>("deviceId") == id).OrderBy(Store.Id));
            });
        }

        /// <summary>
        /// Every device as the app reads it: the stored record plus its type's name ("deviceType"),
        /// its group's "groupName" and "groupPath", "time" (= lastTime) and "parenId" (= parentId).
        /// </summary>
        public static List<JObject> Views(Store store)
        {
            return store.Lock(() =>
            {
                var groups = store.All(Store.DeviceGroups).ToDictionary(Store.Id);
                var types = store.All(Store.DeviceTypes).ToDictionary(Store.Id);
                return store.All(Store.Devices).OrderBy(Order).Select(d => View(d, groups, types)).ToList();
            });
        }

        private static JObject View(JObject device, Dictionary<long, JObject> groups, Dictionary<long, JObject> types)
        {
            groups.TryGetValue(device.Value<long?>("groupId") ?? 0, out var group);
            types.TryGetValue(device.Value<long?>("typeId") ?? 0, out var type);
            device["deviceType"] = type?.Value<string>("name") ?? string.Empty;
            device["groupName"] = group?.Value<string>("name") ?? string.Empty;
            device["groupPath"] = group?.Value<string>("groupPath") ?? string.Empty;
            device["time"] = device["lastTime"];
            device["parenId"] = device.Value<long?>("parentId") ?? 0;
            return device;
        }

        private static JObject GroupTree(JObject group, List<JObject> groups)
        {
            var node = (JObject)group.DeepClone();
            node["children"] = new JArray(groups.Where(g => g.Value<long>("parentId") == Store.Id(group))
                .OrderBy(Order).Select(g => GroupTree(g, groups)));
            return node;
        }

        private static JObject TypeGroupTree(JObject group, List<JObject> groups, List<JObject> devices)
        {
            var node = (JObject)group.DeepClone();
            var children = groups.Where(g => g.Value<long>("parentId") == Store.Id(group)).OrderBy(Store.Id)
                .Select(g => TypeGroupTree(g, groups, devices)).ToList();
            node["children"] = new JArray(children);
            var types = TypesOf(group, groups);
            node["deviceCount"] = devices.Count(d => types.Contains(d.Value<int>("typeId")));
            return node;
        }

        /// <summary>A type group's device types: its children's, or its own when it has no children.</summary>
        internal static HashSet<int> TypesOf(JObject group, List<JObject> groups)
        {
            var children = groups.Where(g => g.Value<long>("parentId") == Store.Id(group)).ToList();
            if (children.Count == 0)
            {
                return new HashSet<int> { group.Value<int?>("deviceTypeId") ?? -1 };
            }
            var types = new HashSet<int>();
            foreach (var child in children)
            {
                types.UnionWith(TypesOf(child, groups));
            }
            return types;
        }

        internal static long Order(JObject o) => (o.Value<long?>("orderNo") ?? 0) * 100000 + Store.Id(o);
    }
}
