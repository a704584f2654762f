// A stand-in for the IOTPlatform server (which commands the farm's machines): its in-memory store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>
    /// Records kept by kind ("users", "devices", "points", ...), each a JSON object with an
    /// integer "id". Property names are camelCase. Every call takes the lock and hands out
    /// copies, so callers never share a record with another request.
    /// </summary>
    public sealed class Store
    {
        public const string Companies = "companies";
        public const string Clients = "clients";
        public const string Users = "users";
        public const string DeviceGroups = "deviceGroups";
        public const string DeviceTypes = "deviceTypes";
        public const string DeviceTypeGroups = "deviceTypeGroups";
        public const string Devices = "devices";
        public const string Points = "points";

        private readonly object m_gate = new object();
        private readonly Dictionary<string, List<JObject>> m_kinds =
            new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        public static Store Load(string path)
        {
            var store = new Store();
            var root = JObject.Parse(File.ReadAllText(path));
            foreach (var kind in root.Properties())
            {
                var list = store.KindList(kind.Name);
                foreach (var item in kind.Value.Children<JObject>())
                {
                    list.Add((JObject)Json.Camel(item));
                }
            }
            return store;
        }

        /// <summary>Runs several steps as one, under the store's lock.</summary>
        public T Lock<T>(Func<T> body)
        {
            lock (m_gate)
            {
                return body();
            }
        }

        public List<JObject> All(string kind)
        {
            lock (m_gate)
            {
                return KindList(kind).Select(o => (JObject)o.DeepClone()).ToList();
            }
        }

        public List<JObject> Where(string kind, Func<JObject, bool> match)
        {
            lock (m_gate)
            {
                return KindList(kind).Where(match).Select(o => (JObject)o.DeepClone()).ToList();
            }
        }

        public JObject Get(string kind, long id)
        {
            lock (m_gate)
            {
                return (JObject)Find(kind, id)?.DeepClone();
            }
        }

        /// <summary>Adds a record; gives it the next free id when it has none.</summary>
        public JObject Add(string kind, JObject item)
        {
            lock (m_gate)
            {
                var list = KindList(kind);
                var copy = (JObject)Json.Camel(item);
                if (Id(copy) <= 0)
                {
                    copy["id"] = list.Count == 0 ? 1 : list.Max(Id) + 1;
                }
                list.Add(copy);
                return (JObject)copy.DeepClone();
            }
        }

        /// <summary>Changes a record in place; null when there is none with that id.</summary>
        public JObject Update(string kind, long id, Action<JObject> change)
        {
            lock (m_gate)
            {
                var item = Find(kind, id);
                if (item == null)
                {
                    return null;
                }
                change(item);
                return (JObject)item.DeepClone();
            }
        }

        public bool Remove(string kind, long id)
        {
            lock (m_gate)
            {
                var item = Find(kind, id);
                return item != null && KindList(kind).Remove(item);
            }
        }

        public static long Id(JObject item) => item.Value<long?>("id") ?? 0;

        private JObject Find(string kind, long id) => KindList(kind).FirstOrDefault(o => Id(o) == id);

        private List<JObject> KindList(string kind)
        {
            if (!m_kinds.TryGetValue(kind, out var list))
            {
                list = new List<JObject>();
                m_kinds[kind] = list;
            }
            return list;
        }
    }

    /// <summary>JSON helpers: camelCase names, as an ASP.NET Core server writes them.</summary>
    public static class Json
    {
        public static JToken Camel(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var result = new JObject();
                    foreach (var p in obj.Properties())
                    {
                        result[CamelName(p.Name)] = Camel(p.Value);
                    }
                    return result;
                case JArray array:
                    return new JArray(array.Select(Camel));
                default:
                    return token?.DeepClone();
            }
        }

        public static string CamelName(string name)
        {
            if (string.IsNullOrEmpty(name) || !char.IsUpper(name[0]))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        public static string Text(JToken token) => token.ToString(Formatting.None);

        public static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
