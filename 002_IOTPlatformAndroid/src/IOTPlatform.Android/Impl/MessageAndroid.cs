/*
 * Android implementation of the message service, registered with DependencyService: long and short
 * toasts shown on the current activity, and sending the app's task to the background as if Home
 * were pressed.
 */
using Android.App;
using Android.Widget;
using IOTPlatform.Droid;
using IOTPlatform.Droid.Impl;
using Xamarin.Forms;
using zaldeVia.Services;

[assembly: Dependency(typeof(MessageAndroid))]
namespace IOTPlatform.Droid.Impl
{
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(MainActivity.Current, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(MainActivity.Current, message, ToastLength.Short).Show();
        }

        public void ClickHomeKey()
        {
            ((Activity)MainActivity.Current).MoveTaskToBack(true);
        }
    }
}
