/*
 * The launcher activity: it stores itself in the static Current, which the platform services above
 * use as their context, then starts Xamarin.Forms and loads the App.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IOTPlatform.Droid
{
    [Activity(Label = "IOTPlatform", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Current { get; private set; }

        public event EventHandler<PermissionEventArgs> PermissionCallBack;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This is set before LoadApplication, so services called while the app starts already
            // find an activity.
            Current = this;
            Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
