/*
 * Renders the cross-platform CustomMapView as an AMap TextureMapView and keeps the native map in
 * step with the view's data. The shared view asks for work by setting boolean trigger properties;
 * OnElementPropertyChanged reacts to each one by drawing patrol-area polygons, adding, hiding or
 * re-showing device markers, recolouring one polygon, moving the camera or starting and stopping
 * location, and then resets the flag. Each device marker carries a Bundle of its fields, which the
 * click and info-window handlers read back. Clicks and location fixes go back to the view through
 * OnMapClicked, OnMapSingleClicked and OnMarkerClicked. The polygon lists, the marker caches and
 * the selected marker are fields shared by all these steps, and m_Amap must be set in
 * OnElementChanged before any of them run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AndroidX.Core.Content;

using IOTPlatform.Views;
using IOTPlatform.DataLogic;
using Iiot.Api;
using zaldeVia.Services;
using IOTPlatform.Droid;
using IOTPlatform.Droid.Renderer;
using IOTPlatform.Droid.Utils;

using View = Android.Views.View;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(CustomMapView), typeof(AMapRenderer))]

namespace IOTPlatform.Droid.Renderer
{
    /// <summary>
    /// Besides rendering, the class is its own click listener for the info-window buttons, its own
    /// info-window adapter for the map, and its own listener for AMap location results.
    /// </summary>
    public class AMapRenderer : ViewRenderer<CustomMapView, Com.Amap.Api.Maps.TextureMapView>, View.IOnClickListener, Com.Amap.Api.Maps.AMap.IOnMapClickListener, Com.Amap.Api.Maps.AMap.IInfoWindowAdapter, Com.Amap.Api.Maps.AMap.IOnInfoWindowClickListener, Com.Amap.Api.Location.IAMapLocationListener
    {
        /// <summary>
        /// The native map view is created once and reused when the renderer is attached again. It
        /// is only set to null when the view raises IsDeleteMapView.
        /// </summary>
        Com.Amap.Api.Maps.TextureMapView mapView;
        CustomMapView m_view = null;

        private LinearLayout m_layout;
        private AmapInfoWindowAdapter s_windowAdapter;
        /// <summary>
        /// Set in ReloadGaodeMap. Every drawing, camera and marker method reads it, so it must not
        /// be used before OnElementChanged has succeeded.
        /// </summary>
        private Com.Amap.Api.Maps.AMap m_Amap = null;
        /// <summary>
        /// This is the marker the user last clicked or whose info window was last built. RefreshMap
        /// and SetingDeviceAddress also set it to the last marker they create. OnClick and the
        /// click handlers act on it without a further lookup.
        /// </summary>
        private Com.Amap.Api.Maps.Model.Marker m_selectedMarker = null;
        private View m_infoWindow = null;

        // 定位成功围最小3点，不然没有覆盖物
        private readonly List<List<Com.Amap.Api.Maps.Model.LatLng>> m_listLandData = new List<List<Com.Amap.Api.Maps.Model.LatLng>>();

        // bundle记录设备id，name，code
        private readonly string Key_id = "key_id";
        /// <summary>
        /// These keys are used to write the marker Bundles in RefreshMap and SetingDeviceAddress
        /// and to read them back in the click and info-window code. Changing a key on one side only
        /// makes the reads return defaults.
        /// </summary>
        private readonly string Key_name = "key_name";
        private readonly string Key_code = "key_code";
        private readonly string Key_lat = "key_lat";
        private readonly string Key_lng = "key_lng";
        private readonly string Key_offAlm = "key_offAlm";
        private readonly string Key_datAlm = "key_datAlm";
        private readonly string Key_address = "key_loc";
        private readonly string Key_des = "key_des";
        private readonly string Key_img = "key_img";
        private readonly string Key_devtype = "key_devtype";
        private readonly string Key_level = "key_level";
        /// <summary>
        /// Holds the device markers that are visible and not yet hidden. UndateDeviceRemoves moves
        /// an entry from here into m_cacheMarkerDict when its device appears in RevData.
        /// </summary>
        private List<Com.Amap.Api.Maps.Model.Marker> m_uncacheMarkerList = new List<Com.Amap.Api.Maps.Model.Marker>();
        /// <summary>
        /// Holds the hidden device markers, keyed "devtype,id". For example, devtype 3 and id 17
        /// give "3,17". RefreshMap makes a cached marker visible again instead of creating a new
        /// one.
        /// </summary>
        private Dictionary<string, Com.Amap.Api.Maps.Model.Marker> m_cacheMarkerDict = new Dictionary<string, Com.Amap.Api.Maps.Model.Marker>();
        /// <summary>
        /// Index i matches m_listLandData[i] and m_view.MapsLand[i]. UpdatePolygonLandColor relies
        /// on this alignment to replace the right polygon.
        /// </summary>
        private List<Com.Amap.Api.Maps.Model.Polygon> m_landPolygon = new List<Com.Amap.Api.Maps.Model.Polygon>();

        private bool m_handlePersssion = false;             // 是否已经处理了权限设置
        /// <summary>
        /// The client is created lazily in StartLocation. StopLocation destroys it and sets it back
        /// to null, so the next start builds a fresh one.
        /// </summary>
        private Com.Amap.Api.Location.AMapLocationClient m_locationClient = null;
        private Com.Amap.Api.Location.AMapLocationClientOption m_clientOption = null;
        /// <summary>
        /// The options are kept so later fixes can move the position and add the marker again.
        /// m_locationMapMarker is the marker currently on the map, which is removed before each
        /// re-add.
        /// </summary>
        private Com.Amap.Api.Maps.Model.MarkerOptions m_locationMarker = null;        // 定位位置
        private Com.Amap.Api.Maps.Model.Marker m_locationMapMarker = null;

        public AMapRenderer(Context context) : base(context)
        {

        }
        /// <summary>
        /// Only the first attach of a new element does setup. Any exception is turned into a short
        /// network-error alert.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CustomMapView> e)
        {
            try
            {
                base.OnElementChanged(e);
                // A null NewElement means the view is being detached. A non-null OldElement means
                // the element was swapped, so setup is skipped in both cases.
                if (e.NewElement == null || e.OldElement != null)
                {
                    return;
                }
                m_view = e.NewElement;
                m_layout = new LinearLayout(Context);

                // mapview
                if (mapView == null)
                {
                    try
                    {
                        // The size is taken from the element when it is attached. A Forms element
                        // that has not been laid out yet reports -1 for both, and Android reads -1
                        // as match-parent.
                        mapView = new Com.Amap.Api.Maps.TextureMapView(Android.App.Application.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams((int)m_view.Width, (int)m_view.Height)
                        };
                        // The map view needs OnCreate before its Map can be used. It is passed no
                        // saved state.
                        mapView.OnCreate(null);
                    }
                    catch (Exception)
                    {
                        // 初始化失败不显示地图
                        return;
                    }
                }
                else
                {
                    mapView.LayoutParameters = new LinearLayout.LayoutParams((int)m_view.Width, (int)m_view.Height);
                }

                // This must run before SetInfoWindowAdapter below, because it is what assigns
                // m_Amap.
                ReloadGaodeMap();
                SetNativeControl(mapView);

                if (s_windowAdapter == null)
                {
                    s_windowAdapter = new AmapInfoWindowAdapter(Context);
                }
                s_windowAdapter.SetView(m_view);
                // The adapter registered on the map is this renderer, so GetInfoWindow below is
                // what builds the marker pop-up.
                m_Amap.SetInfoWindowAdapter(this);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Each trigger property follows the same pattern: the view sets it to true, the renderer
        /// does the work, and the renderer sets it back to false. The reset raises another change,
        /// but that change is ignored because the flag is false. Unmatched properties are only
        /// passed to the base class.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                if (e.PropertyName == CustomMapView.IsUpdateDataProperty.PropertyName)
                {
                    if (m_view.IsUpdateData)
                    {
                        // 画巡查范围
                        DrawPatrolArea();
                        // The flag is reset after drawing so the view can ask again by setting it
                        // to true once more.
                        m_view.IsUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDevUpdateDataProperty.PropertyName)
                {
                    // 刷新设备数量
                    if (m_view.IsDeviceUpdateData)
                    {
                        RefreshMap();
                        m_view.IsDeviceUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDevRemoveUpdateDataProperty.PropertyName)
                {
                    if (m_view.IsDevRemoveUpdateData)
                    {
                        UndateDeviceRemoves();
                        m_view.IsDevRemoveUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsChangePolygonColorProperty.PropertyName)
                {
                    // 更新巡查范围颜色
                    if (m_view.IsPolygonLandColor)
                    {
                        UpdatePolygonLandColor();
                        m_view.IsPolygonLandColor = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsUpdateCenterProperty.PropertyName)
                {
                    if (m_view.IsUpdateCenter)
                    {
                        UpdateCenter(m_view.Lat, m_view.Lng);
                    }
                }
                else if (e.PropertyName == CustomMapView.IsSetingDevUpdateDataProperty.PropertyName)
                {
                    // 更新选中设备数据
                    if (m_view.IsSettingUpdateData)
                    {
                        SetingDeviceAddress();
                        m_view.IsSettingUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsLocationStartProperty.PropertyName)
                {
                    // 手动定位
                    if (m_view.B_Location == 1)
                    {
                        // B_Location 1 asks for permission and then locates. B_Location 0 tears
                        // the client down. B_Location 2 does not start anything here and only
                        // changes how OnLocationChanged reports a fix.
                        RequestPerssion();
                    }
                    else if (m_view.B_Location == 0)
                    {
                        StopLocation();
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDeleteMapViewProperty.PropertyName)
                {
                    // After this, mapView is null, so the next OnElementChanged creates a new
                    // native view.
                    mapView.OnDestroy();
                    mapView = null;
                }
                else if (e.PropertyName == CustomMapView.IsMainMapLayoutProperty.PropertyName)
                {
                    _ = m_view.IsMainMap;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 重置高德地图
        private void ReloadGaodeMap()
        {
            // If the map view is still inside an earlier renderer, it is removed from it so
            // SetNativeControl can attach it again.
            if (mapView.Parent != null)
            {
                ViewRenderer<CustomMapView, Com.Amap.Api.Maps.TextureMapView> mParentView = mapView.Parent as ViewRenderer<CustomMapView, Com.Amap.Api.Maps.TextureMapView>;
                mParentView?.RemoveView(mapView);
            }
            m_Amap = mapView.Map;

            Com.Amap.Api.Maps.UiSettings uiSettings = m_Amap.UiSettings;
            uiSettings.SetLogoBottomMargin(-50);
            m_Amap.MapType = Com.Amap.Api.Maps.AMap.MapTypeNormal;

            // These event subscriptions drive the marker pop-up and the map-tap behaviour.
            m_Amap.MarkerClick += Map_MarkerClick;
            m_Amap.MapClick += Map_MapClick;
        }
        /// <summary>
        /// Only markers whose Object is a Bundle, that is device markers, open a pop-up.
        /// Patrol-area markers and the location marker are ignored.
        /// </summary>
        private void Map_MarkerClick(object sender, Com.Amap.Api.Maps.AMap.MarkerClickEventArgs e)
        {
            m_selectedMarker = e.P0;
            var data = m_selectedMarker.Object as Bundle;
            if (data == null)
            {
                return;
            }
            var name = data.GetString(Key_name);
            var code = data.GetString(Key_code);
            if (m_infoWindow == null)
            {
                // This view is inflated once and then reused for later clicks.
                m_infoWindow = View.Inflate(Context, Resource.Layout.mapview_window_info, null);
            }

            LinearLayout infoDetailLayout = m_infoWindow.FindViewById<LinearLayout>(Resource.Id.infoDetailLayout);
            TextView codeText = m_infoWindow.FindViewById<TextView>(Resource.Id.codeText);
            TextView wName = m_infoWindow.FindViewById<TextView>(Resource.Id.w_name);
            TextView districtText = m_infoWindow.FindViewById<TextView>(Resource.Id.districtText);
            wName.Text = name;
            codeText.Text = code;
            // The map builds the shown window through the adapter's GetInfoWindow, which inflates
            // its own view from the marker's Bundle.
            m_selectedMarker.ShowInfoWindow();
        }
        /// <summary>
        /// On the main map, a tap selects the patrol area under it. On any other map, a tap moves
        /// the camera and the selected marker to the tapped point and reports that point.
        /// </summary>
        private void Map_MapClick(object sender, Com.Amap.Api.Maps.AMap.MapClickEventArgs e)
        {
            if (m_view.IsMainMap) // 首页地图
            {
                var p0 = e.P0;
                int index = 0;
                List<MapItem> oldItems = null;
                // 判断是否在Polygon内
                for (int i = 0; i < m_listLandData.Count; i++)
                {
                    List<Com.Amap.Api.Maps.Model.LatLng> landData = m_listLandData[i];
                    bool b = SpatialRelationUtil.isPolygonContainsPoint(landData, p0);
                    if (b)
                    {
                        // 定位在自己范围内的范围大小优先级排序
                        var landDatas = m_view.MapsLand;
                        // The index is only used if the view's MapsLand still has an entry at it.
                        if (landDatas.Count > i)
                        {
                            var newItems = landDatas[i];
                            if (oldItems == null)
                            {
                                oldItems = newItems;
                                index = i;
                            }
                            else if (Convert.ToInt32(newItems[0].level) > Convert.ToInt32(oldItems[0].level))
                            {
                                oldItems = newItems;
                                index = i;
                            }
                        }
                    }
                }
                // The event is raised only when some area contains the tap, and it carries that
                // area's index into MapsLand.
                if (oldItems != null)
                {
                    m_view.OnMapSingleClicked(new MapClickedEventArgs(p0.Latitude, p0.Longitude, index));
                }

                // 在主地图不显示标注
                if (m_selectedMarker != null && m_selectedMarker.IsInfoWindowShown)
                {
                    m_selectedMarker.HideInfoWindow();
                }
            }
            else
            {
                // The camera uses zoom 14, tilt 15 and bearing 0, the same as UpdateCenter.
                Com.Amap.Api.Maps.Model.LatLng position = new Com.Amap.Api.Maps.Model.LatLng(e.P0.Latitude, e.P0.Longitude);

                // 设置中心点
                Com.Amap.Api.Maps.CameraUpdate cameraUpdate = Com.Amap.Api.Maps.CameraUpdateFactory.NewCameraPosition(new Com.Amap.Api.Maps.Model.CameraPosition(position, 14, 15, 0));
                m_Amap.MoveCamera(cameraUpdate);

                // 定位设置标注
                if (m_selectedMarker != null)
                {
                    if (m_selectedMarker.IsInfoWindowShown)
                    {
                        m_selectedMarker.HideInfoWindow();
                    }
                    m_selectedMarker.Position = position;
                    m_selectedMarker.Position = position;
                }
                // The tapped coordinates are reported whether or not a marker was selected.
                m_view.OnMapClicked(new MapClickedEventArgs(position.Latitude, position.Longitude));
            }
        }

        /// <summary>
        /// 更新中心点
        /// </summary>
        private void UpdateCenter(double lat, double lng)
        {
            try
            {
                Com.Amap.Api.Maps.Model.LatLngBounds.Builder builder = new Com.Amap.Api.Maps.Model.LatLngBounds.Builder();
                Com.Amap.Api.Maps.Model.LatLng latLng = new Com.Amap.Api.Maps.Model.LatLng(lat, lng)
                {
                    Latitude = lat,
                    Longitude = lng
                };
                // The camera is placed at the given point with zoom 14, tilt 15 and bearing 0. For
                // example, (30.27, 120.15) becomes the map centre.
                Com.Amap.Api.Maps.CameraUpdate cu = Com.Amap.Api.Maps.CameraUpdateFactory.NewCameraPosition(new Com.Amap.Api.Maps.Model.CameraPosition(latLng, 14, 15, 0));
                m_Amap.MoveCamera(cu);
                builder.Include(latLng);
                // The trigger is reset here rather than in OnElementPropertyChanged, so it is also
                // cleared when DrawPatrolArea and SetingDeviceAddress call this method.
                m_view.IsUpdateCenter = false;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 切换设备地图需要重绘
        /// </summary>
        private void DrawPatrolArea()
        {
            // Clearing the map removes every overlay, including device markers and the location
            // marker. For that reason the marker caches and polygon lists are emptied too, so they
            // never point at removed objects.
            var drawData = m_view.MapsLand;
            m_Amap.Clear();
            m_cacheMarkerDict.Clear();
            m_uncacheMarkerList.Clear();
            m_listLandData.Clear();
            m_landPolygon.Clear();
            // With no areas to draw, the camera falls back to the coordinates from CompanySetting.
            if (drawData == null || drawData.Count == 0)
            {
                UpdateCenter(CompanySetting.GetInstance().Lat, CompanySetting.GetInstance().Lng);
                return;
            }

            // These bounds cover the points of all areas and are used to fit the camera after the
            // loop.
            double maxLat = 0, minLat = 90, maxLon = 0, minLon = 180;
            List<Com.Amap.Api.Maps.Model.LatLng> latLngList;
            Com.Amap.Api.Maps.Model.LatLng centerPos;
            string title = string.Empty;
            int level = 0;
            int waterState = 0;

            // Each inner list of MapItems is one area. Its points become the polygon outline, in
            // the order given.
            for (int j = 0; j < drawData.Count; j++)
            {
                latLngList = new List<Com.Amap.Api.Maps.Model.LatLng>();
                centerPos = new Com.Amap.Api.Maps.Model.LatLng(0, 0);
                double lgt = 0;
                double lat = 0;
                for (int k = 0; k < drawData[j].Count; k++)
                {
                    double lgt_x = drawData[j][k].lat;
                    double lat_x = drawData[j][k].lng;
                    if (lgt_x > maxLat)
                    {
                        maxLat = lgt_x;
                    }
                    if (lgt_x < minLat)
                    {
                        minLat = lgt_x;
                    }
                    if (lat_x > maxLon)
                    {
                        maxLon = lat_x;
                    }
                    if (lat_x < minLon)
                    {
                        minLon = lat_x;
                    }
                    latLngList.Add(new Com.Amap.Api.Maps.Model.LatLng(lgt_x, lat_x));
                    // The first item of an area supplies its title, level and state, which set the
                    // label and the colour.
                    if (k == 0)
                    {
                        title = drawData[j][0].name;
                        level = drawData[j][0].level;
                        waterState = drawData[j][0].state;
                    }
                    lgt += lgt_x;
                    lat += lat_x;
                }
                // The label position is the plain mean of the vertices. For example, (30,120),
                // (30,121) and (31,120) give (30.333, 120.333).
                centerPos = new Com.Amap.Api.Maps.Model.LatLng(lgt / drawData[j].Count, lat / drawData[j].Count);
                var polygonOptions = GetPolygonOptions(level, waterState);
                polygonOptions.Add(latLngList.ToArray());
                // The outline is kept in the same index as the polygon so that tap hit-testing and
                // recolouring can use it.
                m_listLandData.Add(latLngList);

                // The area label is a marker with the "tz" icon and no Bundle, so tapping it opens
                // no pop-up.
                var marker = new Com.Amap.Api.Maps.Model.MarkerOptions().InvokeTitle(title).InvokePosition(centerPos).
                    InvokeIcon(GetNormalMarker(title, string.Empty, "tz")).Anchor(0.5f, 0.2f);
                m_Amap.AddMarker(marker);

                var polygon = m_Amap.AddPolygon(polygonOptions);
                m_landPolygon.Add(polygon);
            }
            // The camera animates to fit every area's points with 50 px of padding.
            var bounds = new Com.Amap.Api.Maps.Model.LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(minLat, minLon), new Com.Amap.Api.Maps.Model.LatLng(maxLat, maxLon));
            m_Amap.AnimateCamera(Com.Amap.Api.Maps.CameraUpdateFactory.NewLatLngBounds(bounds, 50));
        }

        /// <summary>
        /// Adds a marker for each device in m_view.Data, or re-shows a cached marker for it. The
        /// camera is fitted to the devices only when no patrol areas are drawn.
        /// </summary>
        private void RefreshMap()
        {
            var infoItems = m_view.Data;
            try
            {
                Com.Amap.Api.Maps.Model.LatLng latLng;

                Bundle bundle;
                Com.Amap.Api.Maps.Model.MarkerOptions mOption;
                var count = 0;

                double maxLat = 0, minLat = 90, maxLon = 0, minLon = 180;
                foreach (MapItem info in infoItems)
                {
                    // The counter only goes up for newly created markers, and the loop stops once
                    // it passes 80. At most 81 new markers are added per call, while re-shown
                    // cached markers do not count.
                    if (count > 80)
                    {
                        break;
                    }
                    latLng = new Com.Amap.Api.Maps.Model.LatLng(info.lat, info.lng);
                    double latitude = info.lat;
                    double longitude = info.lng;
                    if (latitude > maxLat)
                    {
                        maxLat = info.lat;
                    }
                    if (latitude < minLat)
                    {
                        minLat = info.lat;
                    }
                    if (longitude > maxLon)
                    {
                        maxLon = info.lng;
                    }
                    if (longitude < minLon)
                    {
                        minLon = info.lng;
                    }
                    // A device whose "devtype,id" key is in RevData and already has a hidden
                    // marker is made visible again and skipped, so no duplicate marker is created.
                    if (m_cacheMarkerDict.Keys.Count > 0)
                    {
                        var key = $"{info.devtype},{info.id}";
                        if (m_view.RevData.Contains(key))
                        {
                            m_cacheMarkerDict.TryGetValue(key, out var marker);
                            if (marker != null)
                            {
                                marker.Visible = true;
                                continue;
                            }
                        }
                    }

                    // The Bundle stores the device fields on the marker so the click handlers can
                    // rebuild a MapItem later.
                    bundle = new Bundle();
                    bundle.PutInt(Key_id, info.id);
                    bundle.PutInt(Key_devtype, info.devtype);
                    bundle.PutString(Key_name, info.name);
                    bundle.PutString(Key_code, info.code);
                    bundle.PutDouble(Key_lat, info.lat);
                    bundle.PutDouble(Key_lng, info.lng);
                    bundle.PutInt(Key_level, info.level);
                    bundle.PutBoolean(Key_offAlm, info.offAlm);

                    mOption = new Com.Amap.Api.Maps.Model.MarkerOptions().InvokeTitle(info.name).InvokePosition(latLng).
                        InvokeIcon(GetNormalMarker(info.name, info.des, "dt" + info.devtype));
                    mOption.Anchor(0.3f, 0.3f);
                    var mDataMarker = m_Amap.AddMarker(mOption);
                    mDataMarker.Object = bundle;
                    m_uncacheMarkerList.Add(mDataMarker);
                    // The selection ends up on the last marker created in this call.
                    m_selectedMarker = mDataMarker;
                    count++;
                }
                // When areas exist, DrawPatrolArea has already framed them, so the device bounds
                // are not applied. The padding here is 150 px.
                if (m_view.MapsLand == null || m_view.MapsLand.Count == 0)
                {
                    var bounds = new Com.Amap.Api.Maps.Model.LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(minLat, minLon), new Com.Amap.Api.Maps.Model.LatLng(maxLat, maxLon));
                    m_Amap.AnimateCamera(Com.Amap.Api.Maps.CameraUpdateFactory.NewLatLngBounds(bounds, 150));
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 设置设备地址
        /// </summary>
        private void SetingDeviceAddress()
        {
            // Clears the whole map and, only when the view holds exactly one item, shows that
            // device's marker and centres on it. With zero items or with several, the map is left
            // empty.
            var infoItems = m_view.Data;
            try
            {
                // Clearing removes all polygons and markers from the map. The cache lists are not
                // emptied here.
                m_Amap.Clear();
                if (infoItems != null && infoItems.Count == 1)
                {
                    Com.Amap.Api.Maps.Model.LatLng latLng;

                    MapItem info = infoItems[0];

                    latLng = new Com.Amap.Api.Maps.Model.LatLng(info.lat, info.lng);

                    var bundle = new Bundle();
                    bundle.PutInt(Key_id, info.id);
                    bundle.PutInt(Key_devtype, info.devtype);
                    bundle.PutString(Key_name, info.name);
                    bundle.PutString(Key_code, info.code);
                    bundle.PutDouble(Key_lat, info.lat);
                    bundle.PutDouble(Key_lng, info.lng);
                    bundle.PutInt(Key_level, info.level);
                    bundle.PutBoolean(Key_offAlm, info.offAlm);
                    var mOption = new Com.Amap.Api.Maps.Model.MarkerOptions().InvokeTitle(info.name).InvokePosition(latLng).
                        InvokeIcon(GetNormalMarker(info.name, info.des, "dt" + info.devtype));
                    mOption.Anchor(0.3f, 0.3f);
                    var mDataMarker = m_Amap.AddMarker(mOption);
                    mDataMarker.Object = bundle;

                    m_selectedMarker = mDataMarker;

                    UpdateCenter(info.lat, info.lng);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        // 隐藏删除设备
        private void UndateDeviceRemoves()
        {
            // Hides every device marker whose "devtype,id" key is in RevData and moves it into the
            // cache so RefreshMap can show it again later.
            var dic = m_view.RevData;
            try
            {
                var allMarkers = new List<Com.Amap.Api.Maps.Model.Marker>();
                // 开始展示=》选择=》开始展示时找不到
                allMarkers.AddRange(m_uncacheMarkerList);
                allMarkers.AddRange(m_cacheMarkerDict.Values);
                foreach (var marker in allMarkers)
                {
                    var d = (Bundle)marker.Object;
                    var id = d.GetInt(Key_id);
                    var devtype = d.GetInt(Key_devtype);

                    var key = $"{devtype},{id}";
                    if (dic.Contains(key))
                    {
                        marker.Visible = false;
                        // For a marker that is already cached, TryAdd keeps the existing entry, so
                        // running this twice is harmless.
                        m_cacheMarkerDict.TryAdd(key, marker);
                        m_uncacheMarkerList.Remove(marker);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// 更新区域颜色
        /// </summary>
        private void UpdatePolygonLandColor()
        {
            try
            {
                // Redraws the polygon at PolygonLandIndex with the colour for its level and the
                // view's PolygonLandWaterStates. Out-of-range indexes and empty data leave the map
                // unchanged.
                var index = m_view.PolygonLandIndex;
                if (m_landPolygon.Count > index)
                {
                    List<List<MapItem>> mapLands = m_view.MapsLand;
                    if (mapLands == null || mapLands.Count <= index)
                    {
                        return;
                    }
                    List<MapItem> mapItems = mapLands[index];
                    if (mapItems == null || mapItems.Count == 0)
                    {
                        return;
                    }
                    MapItem mapItem = mapItems[0];
                    if (mapItem == null)
                    {
                        return;
                    }

                    // The old polygon is removed from the map and a new one is drawn from the
                    // saved outline at the same index.
                    var polygon = m_landPolygon[index];
                    polygon.Remove();

                    var polygonOption = GetPolygonOptions(mapItem.level, m_view.PolygonLandWaterStates);
                    polygonOption.Add(m_listLandData[index].ToArray());
                    var polygon2 = m_Amap.AddPolygon(polygonOption);

                    m_Amap.ReloadMap();
                    // The new polygon goes in at the index and the old one, pushed to index+1, is
                    // dropped. For example, at index 2 in [A,B,C,D] this gives [A,B,C',D], keeping
                    // the alignment with m_listLandData.
                    m_landPolygon.Insert(index, polygon2);
                    m_landPolygon.RemoveAt(index + 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The colour comes from the state first. State 0 picks green, yellow or blue by level (1,
        /// 2, anything else). States 1, 2 and 3 have fixed colours. Alpha 127 makes the fill about
        /// half transparent.
        /// </summary>
        private Com.Amap.Api.Maps.Model.PolygonOptions GetPolygonOptions(int level, int waterStates)
        {
            var polygonOption = new Com.Amap.Api.Maps.Model.PolygonOptions();
            polygonOption.InvokeStrokeWidth(5);

            // Any state not listed here keeps only the 5 px stroke width with no colour set.
            switch (waterStates)
            {
                case 0:
                    //  正常
                    switch (level)
                    {
                        case 1:

                            //  绿色区域
                            polygonOption.InvokeFillColor(Color.Argb(127, 27, 231, 158));
                            polygonOption.InvokeStrokeColor(Color.Argb(127, 27, 231, 158));
                            break;
                        case 2:
                            //  黄色区域
                            polygonOption.InvokeFillColor(Color.Argb(127, 216, 165, 24));
                            polygonOption.InvokeStrokeColor(Color.Argb(127, 216, 165, 24));
                            break;
                        default:
                            //  蓝色区域
                            polygonOption.InvokeFillColor(Color.Argb(127, 12, 196, 204));
                            polygonOption.InvokeStrokeColor(Color.Argb(127, 12, 196, 204));
                            break;
                    }
                    break;
                case 2:
                    //  正在巡查
                    polygonOption.InvokeFillColor(Color.Argb(127, 226, 97, 0));
                    polygonOption.InvokeStrokeColor(Color.Argb(127, 226, 97, 0));
                    break;
                case 3:
                    //  超时红色区域
                    polygonOption.InvokeFillColor(Color.Argb(127, 151, 20, 2));
                    polygonOption.InvokeStrokeColor(Color.Argb(127, 151, 20, 2));
                    break;
                case 1:
                    //  绿色区域
                    polygonOption.InvokeFillColor(Color.Argb(127, 76, 135, 6));
                    polygonOption.InvokeStrokeColor(Color.Argb(127, 76, 135, 6));
                    break;
            }
            return polygonOption;
        }

        /// <summary>
        /// Builds a marker icon by inflating the marker layout, choosing the image and optionally
        /// filling in the name and description labels. The filled view is then turned into a
        /// bitmap.
        /// </summary>
        private Com.Amap.Api.Maps.Model.BitmapDescriptor GetNormalMarker(string name, string des, string image)
        {
            try
            {
                View view = LayoutInflater.From(Context).Inflate(Resource.Layout.mapview_markver, null);
                var imageView = (ImageView)view.FindViewById(Resource.Id.markerImage);
                if (image == "tz")
                {
                    imageView.SetImageResource(Resource.Drawable.iot_devicewatch);
                }
                else if (image == "dt-1")
                {
                    imageView.SetImageResource(Resource.Drawable.iot_levelnone);
                }
                else
                {
                    // Other image names are resolved as drawable resource names. For example,
                    // devtype 3 gives "dt3". A name with no matching drawable resolves to 0,
                    // Android's invalid resource id.
                    imageView.SetImageResource(Context.Resources.GetIdentifier(image, "drawable", Context.PackageName));
                }

                // The labels are filled only when the view enables marker names. The description
                // is set only when it is non-empty.
                if (m_view.IsMarkerNameVisible)
                {
                    var nameText = (TextView)view.FindViewById(Resource.Id.nameText);
                    nameText.SetText(name, TextView.BufferType.Normal);
                    if (!string.IsNullOrEmpty(des))
                    {
                        var desText = (TextView)view.FindViewById(Resource.Id.desText);
                        desText.SetText(des, TextView.BufferType.Normal);
                    }
                }
                return Com.Amap.Api.Maps.Model.BitmapDescriptorFactory.FromView(view);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            // On any inflation or lookup error, the method returns null and the marker gets no
            // custom icon.
            return null;
        }

        /// <summary>
        /// Measures and lays out m_layout to exactly the renderer's bounds, for example 1080x600
        /// for l=0, t=0, r=1080, b=600.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                base.OnLayout(changed, l, t, r, b);
                int measureWidth = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int measureHeight = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
                m_layout.Measure(measureWidth, measureHeight);
                m_layout.Layout(0, 0, r - l, b - t);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Handles the buttons in the info window built by GetInfoWindow. It acts on
        /// m_selectedMarker, which GetInfoWindow set just before the window was shown.
        /// </summary>
        public void OnClick(View v)
        {
            var id = v.Id;
            switch (id)
            {
                case Resource.Id.devName:
                    {
                        // The MapItem is rebuilt from the marker's Bundle, with the current marker
                        // position taking the place of the stored lat and lng.
                        Bundle data = m_selectedMarker.Object as Bundle;
                        var id_m = data.GetInt(Key_id);
                        var name_m = data.GetString(Key_name);
                        var code_m = data.GetString(Key_code);
                        var devtype_m = data.GetInt(Key_devtype);
                        m_view.OnMarkerClicked(new MarkerClickedEventArgs(new MapItem
                        {
                            id = id_m,
                            name = name_m,
                            code = code_m,
                            devtype = devtype_m,
                            lat = m_selectedMarker.Position.Latitude,
                            lng = m_selectedMarker.Position.Longitude
                        }));
                    }
                    break;
                case Resource.Id.devNavTo:
                    JumpGaodeApp(m_selectedMarker.Position.Latitude, m_selectedMarker.Position.Longitude, "当前位置");
                    break;
                case Resource.Id.infoDetailLayout:
                    m_selectedMarker.HideInfoWindow();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Hides any open pop-up and reports the tapped point to the view.
        /// </summary>
        public void OnMapClick(Com.Amap.Api.Maps.Model.LatLng p0)
        {
            if (m_selectedMarker != null)
            {
                m_selectedMarker.HideInfoWindow();
            }
            m_view.OnMapClicked(new MapClickedEventArgs(p0.Latitude, p0.Longitude));
        }
        /// <summary>
        /// Returns null, so the whole window comes from GetInfoWindow below.
        /// </summary>
        public View GetInfoContents(Com.Amap.Api.Maps.Model.Marker p0)
        {
            return null;
        }
        /// <summary>
        /// Builds the pop-up for a device marker from its Bundle and wires the details and navigate
        /// buttons to OnClick. Markers without a Bundle, and any error, return null.
        /// </summary>
        public View GetInfoWindow(Com.Amap.Api.Maps.Model.Marker p0)
        {
            try
            {
                m_selectedMarker = p0;
                using (var data = m_selectedMarker.Object as Bundle)
                {
                    if (data == null)
                    {
                        return null;
                    }
                    var name = data.GetString(Key_name);
                    var code = data.GetString(Key_code);
                    var window = View.Inflate(Context, Resource.Layout.mapview_window_info, null);

                    LinearLayout infoDetailLayout = window.FindViewById<LinearLayout>(Resource.Id.infoDetailLayout);
                    TextView codeText = window.FindViewById<TextView>(Resource.Id.codeText);
                    TextView wName = window.FindViewById<TextView>(Resource.Id.w_name);
                    TextView districtText = window.FindViewById<TextView>(Resource.Id.districtText);
                    wName.Text = name;
                    codeText.Text = code;

                    // Only these two containers get this renderer as their click listener.
                    var btnInfo = window.FindViewById<LinearLayout>(Resource.Id.devName);
                    var btnNav = window.FindViewById<LinearLayout>(Resource.Id.devNavTo);

                    btnInfo.SetOnClickListener(this);
                    btnNav.SetOnClickListener(this);

                    m_selectedMarker.ShowInfoWindow();

                    return window;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Tapping the pop-up itself closes it.
        /// </summary>
        public void OnInfoWindowClick(Com.Amap.Api.Maps.Model.Marker p0)
        {
            m_selectedMarker.HideInfoWindow();
        }

        // 跳转高德app
        private async void JumpGaodeApp(double lat, double lng, string dname)
        {
            // The renderer's Context must be an Activity for StartActivity to be called below.
            var activity = Context as Android.App.Activity;
            var isExist = CheckMapAppsIsExist(activity, "com.autonavi.minimap");
            if (isExist)
            {
                string address = null;
                try
                {
                    // A reverse-geocode result with Status "1" supplies the formatted address. Any
                    // other status sets fallback text. An exception leaves the address null, so
                    // dname stays empty.
                    GaodeMapLocationResult<RegeocodeModel> result = await ApiClient.GetInstance().GetGaodeMapLocationAsync(lat, lng);
                    if (result.Status == "1")
                    {
                        var regecode = result.Regeocode;
                        if (regecode != null)
                        {
                            address = regecode.Formatted_address;
                        }
                    }
                    else
                    {
                        address = "未定位到详细地址";
                    }
                }
                catch { }
                Java.Lang.StringBuffer stringBuffer = new Java.Lang.StringBuffer("androidamap://route?sourceApplication=");
                stringBuffer.Append("amap");
                stringBuffer.Append("&dlat=");
                stringBuffer.Append(lat);
                stringBuffer.Append("&dlon=");
                stringBuffer.Append(lng);
                stringBuffer.Append("&dname=");
                if (!string.IsNullOrEmpty(address))
                {
                    stringBuffer.Append(address);
                }
                stringBuffer.Append("&dev=");
                stringBuffer.Append(0);
                stringBuffer.Append("&t=");
                stringBuffer.Append(0);

                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(stringBuffer.ToString()));
                intent.SetPackage("com.autonavi.minimap");
                activity.StartActivity(intent);
            }
            else
            {
                // When the app is not installed, a toast is shown and the store page for the
                // package is opened.
                Toast.MakeText(activity, "未安装高德地图,跳转应用商店.", ToastLength.Short).Show();
                var uri = Android.Net.Uri.Parse("market://details?id=com.autonavi.minimap");
                var intent = new Intent(Intent.ActionView, uri);
                activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// 应用是否存在,根据包名检测某个App是否安装
        /// </summary>
        /// <param name="context"></param>
        /// <param name="packagename"></param>
        /// <returns></returns>
        public bool CheckMapAppsIsExist(Context context, string packagename)
        {
            // GetPackageInfo throws when the package is not installed. The catch turns that into
            // false.
            PackageInfo packageInfo;
            try
            {
                packageInfo = context.PackageManager.GetPackageInfo(packagename, 0);
            }
            catch (Exception)
            {
                packageInfo = null;
            }
            return packageInfo != null;
        }
        /// <summary>
        /// 检查权限
        /// </summary>
        public bool CheckPerssion()
        {
            // Returns true only if both coarse and fine location are granted. Otherwise it starts
            // an asynchronous permission request and returns false, and Current_PermissionCallBack
            // resumes the work later.
            bool permission = true;
            var permissionArray = new string[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
            foreach (var p in permissionArray)
            {
                if (ContextCompat.CheckSelfPermission(Context, p) != Permission.Granted)
                {
                    permission = false;
                }
            }
            if (!permission)
            {
                // The flag records that this handler was subscribed, so that StopLocation only
                // unsubscribes in that case.
                MainActivity.Current.PermissionCallBack += Current_PermissionCallBack;
                m_handlePersssion = true;
                // Request code 200 is the value that Current_PermissionCallBack matches.
                AndroidX.Core.App.ActivityCompat.RequestPermissions(Context.GetActivity(), permissionArray, 200);
            }
            return permission;
        }
        /// <summary>
        /// Stops and destroys the location client and drops the options, so the next StartLocation
        /// rebuilds both from scratch.
        /// </summary>
        private void StopLocation()
        {
            if (m_handlePersssion)
            {
                MainActivity.Current.PermissionCallBack -= Current_PermissionCallBack;
            }
            if (m_locationClient != null)
            {
                m_locationClient.StopLocation();
                m_locationClient.UnRegisterLocationListener(this);
                m_locationClient.OnDestroy();
                m_locationClient = null;
            }
            if (m_clientOption != null)
            {
                m_clientOption = null;
            }
        }
        /// <summary>
        /// Starts locating at once if permission is already held. If not, locating starts from the
        /// permission callback once the user grants it.
        /// </summary>
        public void RequestPerssion()
        {
            if (!CheckPerssion())
            {
                return;
            }
            StartLocation();
        }
        /// <summary>
        /// The options ask for a single high-accuracy fix with an address, so each start yields one
        /// OnLocationChanged callback.
        /// </summary>
        private void StartLocation()
        {
            if (m_clientOption == null)
            {
                m_clientOption = new Com.Amap.Api.Location.AMapLocationClientOption();
                // 是否定位一次，默认为false
                m_clientOption.SetOnceLocation(true);
                m_clientOption.SetLocationMode(Com.Amap.Api.Location.AMapLocationClientOption.AMapLocationMode.HightAccuracy);
                m_clientOption.SetNeedAddress(true);
            }
            if (m_locationClient == null)
            {
                m_locationClient = new Com.Amap.Api.Location.AMapLocationClient(Context);
                m_locationClient.SetLocationListener(this);
                m_locationClient.SetLocationOption(m_clientOption);
            }
            // Stopping first makes repeated requests restart cleanly instead of overlapping.
            m_locationClient.StopLocation();
            m_locationClient.StartLocation();
        }
        /// <summary>
        /// Only the grant for this renderer's request code starts locating. A denial does nothing.
        /// </summary>
        private void Current_PermissionCallBack(object sender, PermissionEventArgs e)
        {
            if (e.RequestCode == 200 && e.B_Permisson)
            {
                StartLocation();
            }
        }
        /// <summary>
        /// Puts the location marker at the fix and reports the point to the view. When exactly one
        /// device is shown, the camera is fitted to include both the device and the fix.
        /// </summary>
        private void AddLocationMarker(Com.Amap.Api.Maps.Model.LatLng latLng)
        {
            try
            {
                if (m_locationMarker == null)
                {
                    // add marker
                    View view = LayoutInflater.From(Context).Inflate(Resource.Layout.mapview_markver, null);
                    var imageView = (ImageView)view.FindViewById(Resource.Id.markerImage);
                    imageView.SetImageResource(Resource.Drawable.iot_location);
                    Com.Amap.Api.Maps.Model.BitmapDescriptor bitmapDescriptor = Com.Amap.Api.Maps.Model.BitmapDescriptorFactory.FromView(view);
                    m_locationMarker = new Com.Amap.Api.Maps.Model.MarkerOptions().InvokePosition(latLng).
                        InvokeIcon(bitmapDescriptor);
                    m_locationMarker.Anchor(0.3f, 0.3f);
                    m_locationMapMarker = m_Amap.AddMarker(m_locationMarker);
                }
                else
                {
                    // The saved options are moved to the new fix and the previous marker is
                    // removed, so only one location marker is ever on the map.
                    m_locationMarker.InvokePosition(latLng);
                    if (m_locationMapMarker != null)
                        m_locationMapMarker.Remove();
                    m_locationMapMarker = m_Amap.AddMarker(m_locationMarker);
                }
                var mapDatas = m_view.Data;
                // The device and the fix form the two corners of the bounds, with 50 px of
                // padding.
                if (mapDatas != null && mapDatas.Count == 1)
                {
                    MapItem info = mapDatas[0];
                    var bounds = new Com.Amap.Api.Maps.Model.LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(info.lat, info.lng), new Com.Amap.Api.Maps.Model.LatLng(latLng.Latitude, latLng.Longitude));
                    m_Amap.AnimateCamera(Com.Amap.Api.Maps.CameraUpdateFactory.NewLatLngBounds(bounds, 50));
                }
                m_view.OnMapClicked(new MapClickedEventArgs(latLng.Latitude, latLng.Longitude));
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// ErrorCode 0 means a valid fix. Mode 2 only reports the coordinates, while mode 1 also
        /// draws the location marker. Mode 0 never gets here, because StopLocation has already
        /// destroyed the client.
        /// </summary>
        public void OnLocationChanged(Com.Amap.Api.Location.AMapLocation p0)
        {
            if (p0 != null)
            {
                if (p0.ErrorCode == 0)
                {
                    if (m_view.B_Location == 2)
                    {
                        m_view.OnMapClicked(new MapClickedEventArgs(p0.Latitude, p0.Longitude));
                    }
                    else if (m_view.B_Location == 1)
                    {

                        AddLocationMarker(new Com.Amap.Api.Maps.Model.LatLng(p0.Latitude, p0.Longitude));
                    }
                }
                else
                {
                    // On failure, a toast shows the AMap error code and its message.
                    Toast.MakeText(MainActivity.Current, "定位失败" + p0.ErrorCode + ", errInfo:" + p0.ErrorInfo, ToastLength.Short).Show();
                }
            }
        }
    }
}
