/*
 * Android implementation of the keyboard-hiding service, registered with DependencyService; it
 * asks the input method manager to hide the soft keyboard for the current activity's window.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using IOTPlatform.Droid;
using IOTPlatform.Droid.Impl;
using IOTPlatform.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(KeyboardHelper))]
namespace IOTPlatform.Droid.Impl
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            // Relies on MainActivity.Current, which is set in OnCreate and is null before that.
            var activity = (Activity)MainActivity.Current;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
