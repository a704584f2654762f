/*
 * Static settings backed by Xamarin.Essentials Preferences. Each property reads and writes one key
 * in the app's persistent preferences, so values survive restarts. An unset key reads as an empty
 * string, and App treats an empty Token as logged out.
 */
using Xamarin.Essentials;

namespace IOTPlatform
{
    public class UserConfig
    {
        #region 系統參數
        public static string Token
        {
            set { Preferences.Set("token", value); }
            // Every get reads the store again, so no cached copy can go stale.
            get { return Preferences.Get("token", ""); }
        }

        public static string ConnectToken
        {
            set { Preferences.Set("connect_token", value); }
            get { return Preferences.Get("connect_token", ""); }
        }

        public static string Account
        {
            set { Preferences.Set("account", value); }
            get { return Preferences.Get("account", ""); }
        }

        public static string LastLoginAccount
        {
            set { Preferences.Set("last_account", value); }
            get { return Preferences.Get("last_account", ""); }
        }

        public static string Password
        {
            set { Preferences.Set("password", value); }
            get { return Preferences.Get("password", ""); }
        }
        #endregion

    }
}
