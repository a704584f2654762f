/*
 * Renders MapNaviView as an empty LinearLayout that fills its area, and touches
 * CommonCache.LocationSuc when an element attaches. The class also holds location-manager helpers:
 * a criteria builder, provider callbacks that all feed UpdateLocation, and an async permission
 * check. None of these helpers is called from the two framework overrides, OnElementChanged and
 * OnLayout.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using zaldeVia.Views;
using IOTPlatform.DataLogic;
using IOTPlatform.Droid.Renderer;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MapNaviView), typeof(BaiduNaviRenderer))]
namespace IOTPlatform.Droid.Renderer
{
    public class BaiduNaviRenderer : ViewRenderer<MapNaviView, RelativeLayout>
    {
        private MapNaviView m_navView;
        private LinearLayout m_layout;
        private LocationManager m_locationManager;

        public BaiduNaviRenderer(Android.Content.Context context) : base(context)
        {

        }

        /// <summary>
        /// Any exception during attach, including one from the base call, is shown as a toast
        /// instead of propagating.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<MapNaviView> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (e.NewElement == null || e.OldElement != null)
                {
                    return;
                }
                m_layout = new LinearLayout(this.Context);
                m_navView = e.NewElement;
                AddView(m_layout);

                // The value is discarded, so this line exists only to run the LocationSuc getter.
                _ = CommonCache.GetInstance().LocationSuc;
            }
            catch (Exception ex)
            {
                Toast.MakeText(this.Context, ex.Message, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Picks the best enabled provider that matches GetCriteria; OnProviderEnabled depends on
        /// m_locationManager being assigned here first.
        /// </summary>
        private void InitProviderLocation()
        {
            m_locationManager = (LocationManager)Context.GetSystemService(Context.LocationService);
            string provider = m_locationManager.GetBestProvider(GetCriteria(), true);
        }

        /// <summary>
        /// Asks for fine accuracy in every dimension at low power, with no cost allowed and no
        /// altitude or speed required.
        /// </summary>
        private Criteria GetCriteria()
        {
            Criteria criteria = new Criteria()
            {
                Accuracy = Accuracy.Fine,
                PowerRequirement = Power.Low,
                AltitudeRequired = false,//需要高度信息？
                BearingAccuracy = Accuracy.Fine,//方位要求的精度
                CostAllowed = false,
                HorizontalAccuracy = Accuracy.Fine,
                SpeedAccuracy = Accuracy.Fine,
                SpeedRequired = false,
                VerticalAccuracy = Accuracy.Fine,
            };

            return criteria;
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            //修改GPS
            UpdateLocation(location);
        }

        public void OnProviderDisabled(string provider)
        {
            // A disabled provider passes null, which UpdateLocation ignores.
            UpdateLocation(null);
        }

        public void OnProviderEnabled(string provider)
        {
            // Replays the provider's last known fix, which may also be null when it has none.
            Android.Locations.Location location = m_locationManager.GetLastKnownLocation(provider);
            UpdateLocation(location);
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Android.OS.Bundle extras)
        {
            switch (status)
            {
                case Availability.OutOfService:
                    //没有获取卫星状态
                    break;
                case Availability.TemporarilyUnavailable:
                    //获取卫星数量为0，通常为室内
                    break;
                case Availability.Available:
                    //可见卫星数量大于0
                    break;
                default:
                    break;
            }
        }

        private void UpdateLocation(Android.Locations.Location location)
        {
            // Only non-null fixes are logged and passed on to GetCityInfo.
            if (location != null)
            {
                Console.WriteLine(location.Latitude.ToString() + "==================" + location.Longitude.ToString());//定位的当前坐标
                GetCityInfo(location.Latitude, location.Longitude);
            }
        }

        /// <summary>
        /// Requests location permission only when it is not already granted; the result is true
        /// only if the final status is Granted, so denied, restricted or unknown all return false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckPerssion()
        {
            var permissionRequest = Plugin.Permissions.CrossPermissions.Current;

            var rStatus = await permissionRequest.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);
            if (rStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var RequestRec = await permissionRequest.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);
                rStatus = RequestRec[Plugin.Permissions.Abstractions.Permission.Location];
            }

            if (rStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void GetCityInfo(double lat, double lng)
        {
        }

        /// <summary>
        /// Same fill-the-renderer layout as the map renderer; if attach failed before m_layout was
        /// created, the resulting exception is caught and shown as a toast.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                base.OnLayout(changed, l, t, r, b);

                var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                m_layout.Measure(msw, msh);
                m_layout.Layout(0, 0, r - l, b - t);
            }
            catch (Exception ex)
            {
                Toast.MakeText(this.Context, ex.Message, ToastLength.Short).Show();
            }
        }
    }
}
