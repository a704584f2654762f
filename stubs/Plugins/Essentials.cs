// Stand-in for Xamarin.Essentials: preferences kept in a file on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>The phone's app data folder: IOTPLATFORM_DEVICE_DIR, else ~/.iotplatform-device.</summary>
        public static string AppDataDirectory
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
    }

    public static class Preferences
    {
        static readonly object s_lock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "essentials-preferences.json");

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public static string Get(string key, string defaultValue)
        {
            lock (s_lock)
            {
                return Load().TryGetValue(key, out var v) ? v : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (s_lock)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    /// <summary>The phone's dialer: the call it was asked for is shown on the screen.</summary>
    public static class PhoneDialer
    {
        public static readonly System.Collections.Concurrent.ConcurrentQueue<string> Screen = new System.Collections.Concurrent.ConcurrentQueue<string>();

        /// <summary>
        /// Starts no call and opens no dialer: the number is only queued on Screen.
        /// </summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Screen.Enqueue("[call] " + number);
        }
    }
}
