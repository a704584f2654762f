// Stand-in for Mono.Android: the phone's activity, context, toasts, shared preferences and input method.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Android.OS
{
    public partial class Bundle
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string m_text;

        Uri(string text)
        {
            m_text = text;
        }

        public static Uri Parse(string text)
        {
            return new Uri(text);
        }

        public override string ToString()
        {
            return m_text;
        }
    }

    public class Network
    {
    }

    public class ConnectivityManager
    {
        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network)
            {
            }

            public virtual void OnLosing(Network network, int maxMsToLive)
            {
            }

            public virtual void OnLost(Network network)
            {
            }

            public virtual void OnUnavailable()
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class ApplicationInfo
    {
        public string Label { get; set; }
    }

    public class PackageManager
    {
        internal readonly List<PackageInfo> Installed = new List<PackageInfo>();
        internal string Label = "IOTPlatform";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // An unknown package gives null in this stub; Android throws NameNotFoundException.
            return Installed.Find(p => p.PackageName == packageName);
        }

        public ApplicationInfo GetApplicationInfo(string packageName, int flags)
        {
            // This stub ignores the package name and returns a fixed label; Android throws for a
            // package that is not installed.
            return new ApplicationInfo { Label = Label };
        }

        public string GetApplicationLabel(ApplicationInfo info)
        {
            return info.Label;
        }

        public IList<PackageInfo> GetInstalledPackages(int flags)
        {
            return Installed;
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public string Package { get; private set; }

        public Intent SetPackage(string package)
        {
            Package = package;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            // The flags are dropped in this stub; Android adds them to the intent.
            return this;
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>SharedPreferences kept in a file in the phone's data folder.</summary>
    sealed class FileSharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object s_lock = new object();
        readonly string m_path;
        readonly Dictionary<string, string> m_pending = new Dictionary<string, string>();

        public FileSharedPreferences(string name)
        {
            m_path = Path.Combine(Context.DataDirectory, "shared_prefs_" + name + ".json");
        }

        Dictionary<string, string> Load()
        {
            return File.Exists(m_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(m_path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue)
        {
            lock (s_lock)
            {
                return Load().TryGetValue(key, out var v) && v != null ? v : defValue;
            }
        }

        public bool GetBoolean(string key, bool defValue)
        {
            var v = GetString(key, null);
            // A value stored with PutString reads here as true only if it is "true", and GetString
            // on a boolean key returns "true" or "false"; Android throws ClassCastException when
            // the stored type differs.
            return v == null ? defValue : v == "true";
        }

        public ISharedPreferencesEditor Edit()
        {
            return new FileSharedPreferences(Path.GetFileNameWithoutExtension(m_path).Substring("shared_prefs_".Length));
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            m_pending[key] = value;
            return this;
        }

        public ISharedPreferencesEditor PutBoolean(string key, bool value)
        {
            m_pending[key] = value ? "true" : "false";
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            m_pending[key] = null;
            return this;
        }

        public bool Commit()
        {
            lock (s_lock)
            {
                var all = Load();
                foreach (var kv in m_pending)
                {
                    if (kv.Value == null)
                        all.Remove(kv.Key);
                    else
                        all[kv.Key] = kv.Value;
                }
                m_pending.Clear();
                File.WriteAllText(m_path, JsonConvert.SerializeObject(all));
            }
            return true;
        }

        public void Apply()
        {
            Commit();
        }
    }

    public partial class Context
    {
        public const string InputMethodService = "input_method";

        /// <summary>The phone's data folder: IOTPLATFORM_DEVICE_DIR, else ~/.iotplatform-device.</summary>
        internal static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("IOTPLATFORM_DEVICE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".iotplatform-device");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static readonly Android.Content.PM.PackageManager s_packageManager = new Android.Content.PM.PackageManager();

        public virtual string PackageName => "com.iotplatform.app";

        public Android.Content.PM.PackageManager PackageManager
        {
            get
            {
                if (s_packageManager.Installed.Count == 0)
                    s_packageManager.Installed.Add(new Android.Content.PM.PackageInfo { PackageName = PackageName, VersionName = "1.0" });
                return s_packageManager;
            }
        }

        public Context ApplicationContext => this;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new FileSharedPreferences(name);
        }

        public object GetSystemService(string name)
        {
            return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
        }

        public void StartActivity(Intent intent)
        {
            // This stub only queues a text line; Android starts the activity the intent resolves
            // to.
            Android.Widget.Toast.Screen.Enqueue("[intent] " + intent.Action + " " + intent.Data);
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>
        /// This is always null in this stub; Android gives the view that has focus.
        /// </summary>
        public Android.Views.View CurrentFocus => null;

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            // This stub only queues a line and returns true; Android moves the task behind others
            // and returns whether it did.
            Android.Widget.Toast.Screen.Enqueue("[home]");
            return true;
        }

        /// <summary>The launcher starts the activity.</summary>
        public void PerformCreate(Android.OS.Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        public object WindowToken => null;
    }

    public class Window
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager
    {
        public static bool IsShown { get; private set; }

        public bool HideSoftInputFromWindow(object windowToken, HideSoftInputFlags flags)
        {
            // The token and flags are ignored here and the result is always true; Android acts
            // only on the window the token names.
            IsShown = false;
            return true;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        /// <summary>Lines the phone shows under the screen (toasts, notifications); the device prints and clears them.</summary>
        public static readonly ConcurrentQueue<string> Screen = new ConcurrentQueue<string>();

        readonly string m_text;

        Toast(string text)
        {
            m_text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored in this stub; Android shows a popup for the
            // chosen length.
            return new Toast(text);
        }

        public void Show()
        {
            Screen.Enqueue("[toast] " + m_text);
        }
    }
}
