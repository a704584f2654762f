// Stand-in for the AMap (Gaode) Android SDK: the map view keeps the markers and polygons the app adds (the phone prints
// them), the camera moves, and the location client reports the phone's GPS fix (the device's `gps <lat> <lon>` command).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Amap.Api.Maps.Model;

namespace Com.Amap.Api.Maps
{
    public class TextureMapView : Android.Views.View
    {
        public TextureMapView(Android.Content.Context context) : base(context)
        {
        }

        public AMap Map { get; } = new AMap();

        public void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        public void OnDestroy()
        {
            Map.Clear();
        }
    }

    public class UiSettings
    {
        /// <summary>
        /// The margin is ignored in this stub, unlike AMap, which moves its logo by it.
        /// </summary>
        public void SetLogoBottomMargin(int margin)
        {
        }
    }

    public class CameraUpdate
    {
        internal CameraPosition Position;
        internal LatLngBounds Bounds;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate { Position = position };

        /// <summary>
        /// The padding is ignored, and the update only points the camera at the middle of the
        /// bounds; AMap also changes the zoom so the bounds fit in the view with that padding.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate { Bounds = bounds };
    }

    public class AMap
    {
        public const int MapTypeNormal = 1;

        public interface IOnMapClickListener
        {
            void OnMapClick(LatLng p0);
        }

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker p0);
            Android.Views.View GetInfoWindow(Marker p0);
        }

        public interface IOnInfoWindowClickListener
        {
            void OnInfoWindowClick(Marker p0);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker p0)
            {
                P0 = p0;
            }

            public Marker P0 { get; }
            public bool Handled { get; set; } = true;
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng p0)
            {
                P0 = p0;
            }

            public LatLng P0 { get; }
        }

        readonly List<Marker> m_markers = new List<Marker>();
        readonly List<Polygon> m_polygons = new List<Polygon>();

        public UiSettings UiSettings { get; } = new UiSettings();
        public int MapType { get; set; }
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        /// <summary>Where the camera looks: a position, else the bounds it was fitted to.</summary>
        public LatLng CameraTarget { get; private set; }

        public IReadOnlyList<Marker> Markers => m_markers;
        public IReadOnlyList<Polygon> Polygons => m_polygons;

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MapClickEventArgs> MapClick;

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            m_markers.Add(marker);
            return marker;
        }

        public Polygon AddPolygon(PolygonOptions options)
        {
            var polygon = new Polygon(this, options);
            m_polygons.Add(polygon);
            return polygon;
        }

        internal void Remove(Marker marker) => m_markers.Remove(marker);
        internal void Remove(Polygon polygon) => m_polygons.Remove(polygon);

        public void Clear()
        {
            m_markers.Clear();
            m_polygons.Clear();
        }

        public void MoveCamera(CameraUpdate update)
        {
            if (update.Position != null)
                CameraTarget = update.Position.Target;
            else if (update.Bounds != null)
                CameraTarget = update.Bounds.Center;
        }

        /// <summary>
        /// The camera jumps at once in this stub, unlike AMap, which animates the move.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        /// <summary>
        /// This does nothing in this stub.
        /// </summary>
        public void ReloadMap()
        {
        }

        /// <summary>The user taps the map at a point.</summary>
        public void SendMapClick(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        /// <summary>The user taps a marker.</summary>
        public void SendMarkerClick(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        /// <summary>One line a visible marker, then one a polygon.</summary>
        public IEnumerable<string> Describe()
        {
            foreach (var m in m_markers.Where(m => m.Visible))
                yield return $"[marker] {m.Title} ({m.Position})" + (m.IsInfoWindowShown ? " [info]" : "");
            foreach (var p in m_polygons)
                yield return $"[polygon] {p.Points.Count} points #{p.FillColor:X8}";
        }
    }
}

namespace Com.Amap.Api.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString() =>
            Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
    }

    public class LatLngBounds
    {
        public class Builder
        {
            readonly List<LatLng> m_points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                m_points.Add(point);
                return this;
            }

            public LatLngBounds Build() => new LatLngBounds(
                new LatLng(m_points.Min(p => p.Latitude), m_points.Min(p => p.Longitude)),
                new LatLng(m_points.Max(p => p.Latitude), m_points.Max(p => p.Longitude)));
        }

        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        internal LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);
    }

    public class CameraPosition
    {
        /// <summary>
        /// Tilt and bearing are dropped here, unlike AMap's CameraPosition, which keeps them.
        /// </summary>
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Android.Views.View view)
        {
            View = view;
        }

        public Android.Views.View View { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromView(Android.Views.View view) => new BitmapDescriptor(view);
    }

    public class MarkerOptions
    {
        public string Title { get; private set; }
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions InvokeTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions InvokePosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions InvokeIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        /// <summary>
        /// The anchor is ignored, unlike AMap, which uses it to place the icon against the marker's
        /// position.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker
    {
        readonly Maps.AMap m_map;

        internal Marker(Maps.AMap map, MarkerOptions options)
        {
            m_map = map;
            Title = options.Title;
            Position = options.Position;
            Icon = options.Icon;
        }

        public string Title { get; set; }
        public LatLng Position { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public bool Visible { get; set; } = true;
        public object Object { get; set; }
        public bool IsInfoWindowShown { get; private set; }

        /// <summary>The window the map's info window adapter made for the marker when it was shown.</summary>
        public Android.Views.View InfoWindow { get; private set; }

        public void ShowInfoWindow()
        {
            if (IsInfoWindowShown) return;
            IsInfoWindowShown = true;
            InfoWindow = m_map.InfoWindowAdapter?.GetInfoWindow(this);
        }
        public void HideInfoWindow() => IsInfoWindowShown = false;
        public void Remove() => m_map.Remove(this);
    }

    public class PolygonOptions
    {
        internal readonly List<LatLng> Points = new List<LatLng>();
        internal int FillColor;
        internal int StrokeColor;

        /// <summary>
        /// The width is ignored, unlike AMap, which draws the outline with it.
        /// </summary>
        public PolygonOptions InvokeStrokeWidth(float width) => this;

        public PolygonOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public PolygonOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public PolygonOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }
    }

    public class Polygon
    {
        readonly Maps.AMap m_map;

        internal Polygon(Maps.AMap map, PolygonOptions options)
        {
            m_map = map;
            Points = options.Points.ToList();
            // The stroke colour set in the options is not kept on the polygon in this stub.
            FillColor = options.FillColor;
        }

        public IReadOnlyList<LatLng> Points { get; }
        public int FillColor { get; }

        public void Remove() => m_map.Remove(this);
    }
}

namespace Com.Amap.Api.Location
{
    public interface IAMapLocationListener
    {
        void OnLocationChanged(AMapLocation p0);
    }

    public class AMapLocation
    {
        public int ErrorCode { get; set; }
        public string ErrorInfo { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
    }

    public class AMapLocationClientOption
    {
        public enum AMapLocationMode
        {
            Battery_Saving,
            Device_Sensors,
            HightAccuracy
        }

        public bool OnceLocation { get; private set; }

        public AMapLocationClientOption SetOnceLocation(bool once)
        {
            OnceLocation = once;
            return this;
        }

        /// <summary>
        /// The mode is ignored here, unlike AMap, where it selects which sources give the fix.
        /// </summary>
        public AMapLocationClientOption SetLocationMode(AMapLocationMode mode) => this;

        /// <summary>
        /// This is ignored, so AMapLocation.Address stays null in this stub, unlike AMap, which
        /// fills the address in when asked.
        /// </summary>
        public AMapLocationClientOption SetNeedAddress(bool need) => this;
    }

    public class AMapLocationClient
    {
        /// <summary>The phone's GPS fix (latitude, longitude), set by the device's `gps` command.</summary>
        public static double Latitude = 39.9045;
        public static double Longitude = 116.4078;

        IAMapLocationListener m_listener;
        bool m_started;

        public AMapLocationClient(Android.Content.Context context)
        {
        }

        public void SetLocationListener(IAMapLocationListener listener) => m_listener = listener;

        public void UnRegisterLocationListener(IAMapLocationListener listener)
        {
            if (m_listener == listener)
                m_listener = null;
        }

        /// <summary>
        /// The option is ignored in this stub.
        /// </summary>
        public void SetLocationOption(AMapLocationClientOption option)
        {
        }

        /// <summary>Reports the fix once, on the main thread.</summary>
        public void StartLocation()
        {
            // The fix is reported once, from the static Latitude and Longitude read at the time of
            // this call, whatever the option says; AMap keeps reporting at intervals unless
            // once-location is set.
            m_started = true;
            double lat = Latitude, lng = Longitude;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if (m_started)
                    m_listener?.OnLocationChanged(new AMapLocation { Latitude = lat, Longitude = lng });
            });
        }

        public void StopLocation() => m_started = false;

        public void OnDestroy() => m_listener = null;
    }
}
