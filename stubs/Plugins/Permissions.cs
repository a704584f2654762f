// Stand-in for Plugin.Permissions: the phone's user answers permission requests (camera, storage) with "allow".
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Storage,
        Location
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        static readonly CrossPermissions s_current = new CrossPermissions();
        readonly HashSet<Permission> m_granted = new HashSet<Permission>();

        public static CrossPermissions Current => s_current;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (m_granted)
            {
                return Task.FromResult(m_granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }

        /// <summary>
        /// Every requested permission becomes Granted, and no prompt is shown. A permission that
        /// was never requested checks as Denied here, where the real plugin asks the OS.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (m_granted)
            {
                foreach (var p in permissions)
                {
                    m_granted.Add(p);
                    results[p] = PermissionStatus.Granted;
                }
            }
            return Task.FromResult(results);
        }
    }
}
