/*
 * Receives Baidu location fixes in one static listener instance, writes each accepted fix into the
 * shared CommonCache, and rebroadcasts it through LocationReceived as a LocationChangedEventArgs.
 * Renderers subscribe through GetInstance, so every subscriber sees the same fixes.
 */
using System;
using AMap3DMap.Droid;
using Com.Baidu.Location;
using Com.Baidu.Mapapi.Model;
using IOTPlatform.DataLogic;
using IOTPlatform.Droid.Renderer;
using IOTPlatform.Model;
using Java.Util;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(CustomBaiduMapLocationListener))]
namespace IOTPlatform.Droid.Renderer
{
    public class CustomBaiduMapLocationListener : BDAbstractLocationListener
    {
        private static CustomBaiduMapLocationListener m_singleListener = new CustomBaiduMapLocationListener();

        public event EventHandler<LocationChangedEventArgs> LocationReceived;

        public static CustomBaiduMapLocationListener GetInstance()
        {
            return m_singleListener;
        }

        public override void OnReceiveLocation(BDLocation location)
        {
            // A fix at (0, 0), or one whose coordinates are both 5E-324, is dropped before it
            // touches the cache or raises the event.
            if ((location.Latitude == 0 && location.Longitude == 0) || (location.Longitude == 5E-324 && location.Latitude == 5E-324))
            {
                return;
            }

            //设置成共享的缓存数据
            CommonCache.GetInstance().Lat = (double)location.Latitude;
            CommonCache.GetInstance().Lng = (double)location.Longitude;

            string addr = location.AddrStr;
            // With no address, the cache gets a fixed fallback address and fixed coordinates, yet
            // the event still carries the received location, so the cache and subscribers can
            // disagree.
            if (addr == null || addr.Length == 0)
            {
                addr = "北京市";
                CommonCache.GetInstance().Lat = 39.914558;
                CommonCache.GetInstance().Lng = 116.405724;
            }

            CommonCache.GetInstance().Address = addr;

            CommonCache.GetInstance().Time = location.Time;

            // The null-conditional call skips raising the event when nothing has subscribed.
            LocationReceived?.Invoke(this, new LocationChangedEventArgs(new LatLng(location.Latitude, location.Longitude)));
        }

    }
    public class LocationChangedEventArgs : EventArgs
    {
        readonly LatLng m_latlng;
        public LatLng Item
        {
            get { return m_latlng; }
        }

        public LocationChangedEventArgs(LatLng item)
        {
            m_latlng = item;
        }
    }
}
