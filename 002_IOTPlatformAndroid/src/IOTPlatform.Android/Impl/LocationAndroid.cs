/*
 * Registered as the Xamarin.Forms dependency behind ILocation. RequestPerssion records the asking
 * page and starts a single high-accuracy AMap fix that includes the address. The AMap client later
 * calls OnLocationChanged on this same object as its listener, which sends the result to that
 * page. StopLocation tears the client down completely.
 */
using Com.Amap.Api.Location;
using IOTPlatform.Droid;
using IOTPlatform.Droid.Impl;
using IOTPlatform.Pages.Map;
using IOTPlatform.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(LocationAndroid))]
namespace IOTPlatform.Droid.Impl
{
    /// <summary>
    /// 高德定位：定位一次，结果以 "location_return" 消息发给添加地块页面
    /// </summary>
    public class LocationAndroid : Java.Lang.Object, ILocation, IAMapLocationListener
    {
        private AMapLocationClient m_locationClient;
        private AddLandPage m_page;

        public void RequestPerssion(AddLandPage page)
        {
            m_page = page;
            // The client and its options are built on the first request only and reused
            // afterwards.
            if (m_locationClient == null)
            {
                var option = new AMapLocationClientOption();
                option.SetOnceLocation(true);
                option.SetLocationMode(AMapLocationClientOption.AMapLocationMode.HightAccuracy);
                option.SetNeedAddress(true);
                m_locationClient = new AMapLocationClient(MainActivity.Current);
                m_locationClient.SetLocationListener(this);
                m_locationClient.SetLocationOption(option);
            }
            // Stopping before starting restarts the one-shot request, so each call gets a fresh
            // fix even if an earlier one is still running.
            m_locationClient.StopLocation();
            m_locationClient.StartLocation();
        }

        public void StopLocation()
        {
            if (m_locationClient != null)
            {
                m_locationClient.StopLocation();
                m_locationClient.UnRegisterLocationListener(this);
                m_locationClient.OnDestroy();
                // Clearing the field makes the next RequestPerssion build a new client, since this
                // one has been destroyed.
                m_locationClient = null;
            }
        }

        public void OnLocationChanged(AMapLocation p0)
        {
            // With no page recorded yet there is no one to notify, so the fix is dropped.
            if (m_page == null || p0 == null)
            {
                return;
            }
            // A nonzero error code sends a null item, so subscribers must treat null as a failed
            // fix.
            Maplist item = p0.ErrorCode == 0 ? new Maplist { Lat = p0.Latitude, Lng = p0.Longitude, Address = p0.Address } : null;
            MessagingCenter.Send(m_page, "location_return", item);
        }
    }
}
