/*
 * Stores strings and booleans in the app's private shared preferences named "iotplatform" and is
 * registered with DependencyService. Each call opens the preferences afresh through the current
 * activity, and each write commits at once. Missing keys read as an empty string or false.
 */
using Android.Content;
using IOTPlatform.Droid;
using IOTPlatform.Droid.Impl;
using Xamarin.Forms;
using zaldeVia.Services;

[assembly: Dependency(typeof(UserPreferences))]
namespace IOTPlatform.Droid.Impl
{
    public class UserPreferences : IUserPreferences
    {
        ISharedPreferences Preferences
        {
            get { return MainActivity.Current.GetSharedPreferences("iotplatform", FileCreationMode.Private); }
        }

        public void SetString(string key, string value)
        {
            // Commit writes synchronously and returns after the write, unlike Apply.
            Preferences.Edit().PutString(key, value).Commit();
        }

        public void SetBoolean(string key, bool value)
        {
            Preferences.Edit().PutBoolean(key, value).Commit();
        }

        public string GetString(string key)
        {
            return Preferences.GetString(key, string.Empty);
        }

        public bool GetBoolean(string key)
        {
            return Preferences.GetBoolean(key, false);
        }

        public void Delete(string key)
        {
            Preferences.Edit().Remove(key).Commit();
        }
    }
}
