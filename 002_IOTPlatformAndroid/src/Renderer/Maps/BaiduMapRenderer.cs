/*
 * Renders the shared CustomMapView on Android as a Baidu MapView wrapped in a LinearLayout, and
 * redraws it whenever the forms view flips one of its flag properties. Device markers are rebuilt
 * from the view's Data on each refresh, and each marker carries a Bundle of its fields that the
 * click handlers read back to redraw its icon and fill the info window. A marker click stores the
 * marker in m_selectedMarker, which the info-window buttons and map clicks then read, so those
 * handlers rely on a marker having been clicked first. Location fixes from the shared listener
 * singleton move a single location overlay and recentre the map.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AMap3DMap.Droid;
using Com.Baidu.Location;
using Com.Baidu.Mapapi.Map;
using Com.Baidu.Mapapi.Model;
using IOTPlatform;
using IOTPlatform.DataLogic;
using IOTPlatform.Droid.Renderer;
using IOTPlatform.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMapView), typeof(BaiduMapRenderer))]
namespace IOTPlatform.Droid.Renderer
{
    /// <summary>
    /// Acts as its own listener for marker, view, map-click and location callbacks; all of them use
    /// m_view and m_BaiduMap, which only OnElementChanged assigns.
    /// </summary>
    public class BaiduMapRenderer : ViewRenderer<CustomMapView, RelativeLayout>, BaiduMap.IOnMarkerClickListener, global::Com.Baidu.Mapapi.Map.InfoWindow.IOnInfoWindowClickListener, Android.Views.View.IOnClickListener, BaiduMap.IOnMapClickListener, IBDLocationListener
    {
        CustomMapView m_view;
        LinearLayout m_layout;
		BaiduMap m_BaiduMap;
		/// <summary>
		/// Marker currently drawn with the highlighted icon; it is set on a marker click and kept
		/// until the next one, and RefreshMaps does not reset it.
		/// </summary>
		Marker m_selectedMarker;
		/// <summary>
		/// Options object reused for every location fix; after the first fix only its position
		/// changes.
		/// </summary>
		private MarkerOptions m_locationMarker;
		/// <summary>
		/// Overlay added for the latest fix, removed and replaced on each new fix so that only one
		/// location marker is shown.
		/// </summary>
		private Overlay m_locationOverlay;
        private MapView m_mapBDView;
		
        /// <summary>
        /// Bundle keys for per-marker extra info; writers in RefreshMaps and OnMarkerClickAsync and
        /// readers in the click handlers must use these same constants.
        /// </summary>
        private readonly string Key_id = "key_id";
        private readonly string Key_name = "key_name";
        private readonly string Key_code = "key_code";
        private readonly string Key_lat = "key_lat";
        private readonly string Key_lng = "key_lng";
        private readonly string Key_offAlm = "key_offAlm";
		private readonly string Key_datAlm = "key_datAlm";
        private readonly string Key_address = "key_loc";
        private readonly string Key_des = "key_des";
        private readonly string Key_videoId = "key_videoId";

        /// <summary>
        /// Label colours shared by the normal and highlighted marker icons.
        /// </summary>
        private Android.Graphics.Color m_markerNameColor = Android.Graphics.Color.Red;
        private Android.Graphics.Color m_markerDesColor = Android.Graphics.Color.Red;


        /// <summary>
        /// Point lists of the patrol areas drawn by the latest DrawPatrolArea call, cleared and
        /// rebuilt on each call.
        /// </summary>
        private readonly List<List<LatLng>> m_listLandData = new List<List<LatLng>>();

        /// <summary>
        /// Subscribes to the shared location listener, so each fix it accepts becomes a location
        /// marker on this map.
        /// </summary>
        public BaiduMapRenderer(Context context) : base(context)
        {
            CustomBaiduMapLocationListener.GetInstance().LocationReceived += BaiduMapRenderer_LocationReceived;
        }

        private void BaiduMapRenderer_LocationReceived(object sender, LocationChangedEventArgs e)
        {
			AddLocationMarker(e.Item);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomMapView> e)
        {
            base.OnElementChanged(e);

            // The native map is built only for the first element attached; later element swaps and
            // detaches leave the existing map as it is.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }

            m_view = e.NewElement;
            
            // The MapView is sized from the forms element's current Width and Height; if
            // construction throws, the method returns before m_layout and m_BaiduMap are set.
            try
            {
                m_mapBDView = new MapView(this.Context);
                m_mapBDView.LayoutParameters = new LinearLayout.LayoutParams((int)m_view.Width, (int)m_view.Height);
            }
            catch (Exception ex)
            {
                return;
            }

            m_layout = new LinearLayout(this.Context);
            this.AddView(m_layout);
            
            // Starts at zoom level 16, before any centre is applied.
            MapStatus.Builder builder = new MapStatus.Builder();
            builder.Zoom(16);
            m_mapBDView.Map.SetMapStatus(MapStatusUpdateFactory.NewMapStatus(builder.Build()));

            m_BaiduMap = m_mapBDView.Map;
            m_BaiduMap.MapType = BaiduMap.MapTypeNormal; //普通地图

			// Clears any pending data request, so that a later assignment of true raises a change
			// that OnElementPropertyChanged turns into a RefreshMaps call.
			m_view.IsUpdateData = false;
			// A centre requested before the renderer existed is applied now; UpdateCenter then
			// resets the flag.
			if(m_view.IsUpdateCenter)
			   UpdateCenter(m_view.Lat, m_view.Lng);
            
            m_layout.AddView(m_mapBDView);

            m_BaiduMap.SetOnMapClickListener(this);
        }

		/// <summary>
		/// Each flag works as a one-shot request: the handler acts when the flag turns true and
		/// then sets it back to false, which raises a second change that skips the work.
		/// </summary>
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == CustomMapView.IsUpdateDataProperty.PropertyName)
			{
				if (m_view.IsUpdateData)
				{
					RefreshMaps();
				}
				// Setting the flag back to false re-enters this handler once; that pass skips
				// RefreshMaps, and assigning false again raises no further change.
				m_view.IsUpdateData = false;
			}
			else if (e.PropertyName == CustomMapView.IsUpdateCenterProperty.PropertyName)
			{
				if (m_view.IsUpdateCenter)
				{
					UpdateCenter(m_view.Lat, m_view.Lng);
				}
			}
			else if (e.PropertyName == CustomMapView.IsPatrolTapGestureProperty.PropertyName)
			{
                // IsPatrolTapGestureAdd decides whether MBaiduMap_MapClick is attached or
                // detached; attaching twice subscribes the handler twice.
                if (m_view.IsPatrolTapGestureAdd)
                    m_BaiduMap.MapClick += MBaiduMap_MapClick;
                else
                    m_BaiduMap.MapClick -= MBaiduMap_MapClick;
			}
		}

		private void MBaiduMap_MapClick(object sender, BaiduMap.MapClickEventArgs e)
		{
			
		}

		/// <summary>
		/// Draws each land in MapsLand as a filled polygon labelled at its first vertex, then
		/// centres the map on the first vertex of the first land at zoom 16; a null list or fewer
		/// than three lands clears the map and draws nothing.
		/// </summary>
		private void DrawPatrolArea()
		{
			var lands = m_view.MapsLand;
			if (lands == null || lands.Count < 3)
			{
				m_BaiduMap.Clear();
				return;
			}

            m_listLandData.Clear();
            List<LatLng> latlngs;
            string landName = string.Empty;
            for (int j = 0; j < lands.Count; j++)
            {
                latlngs = new List<LatLng>();
                for (int i = 0; i < lands[j].Count; i++)
                {
                    latlngs.Add(new LatLng(lands[j][i].lat, lands[j][i].lng));
					// The label text comes from each land's first point and is reassigned for
					// every point of that land.
					landName = lands[j][0].name;
                }
				m_listLandData.Add(latlngs);

                PolygonOptions polygonOption = new PolygonOptions();
                polygonOption.InvokePoints(latlngs);
                // The fill has alpha 150 of 255, so the map stays visible under the area; the
                // outline is green and 3 wide.
                polygonOption.InvokeFillColor(new Android.Graphics.Color(240, 162, 38, 150));
                polygonOption.InvokeStroke(new Stroke(3, (int)Android.Graphics.Color.Green));
                m_BaiduMap.AddOverlay(polygonOption);

				// The label is anchored at the land's first vertex.
				LatLng location = new LatLng(latlngs[0].Latitude, latlngs[0].Longitude);

                // 文字圈层的配置信息
				OverlayOptions textOption = new TextOptions()
						.InvokeText(landName) //文字内容
						.InvokeBgColor(new Android.Graphics.Color(255, 255, 255, 0))
						.InvokeFontSize(24) //字号
						.InvokeFontColor((int)Android.Graphics.Color.Blue) //文字颜色
						.InvokePosition(location);

                // 在地图上批量添加文字覆盖物
				m_BaiduMap.AddOverlay(textOption);
			}

			LatLng ll = new LatLng(Convert.ToDouble(m_view.MapsLand[0][0].lat), Convert.ToDouble(m_view.MapsLand[0][0].lng));
			MapStatus mMapStatus = new MapStatus.Builder()
				.Target(ll)
				.Zoom(16)
				.Build();
			//定义MapStatusUpdate对象，以便描述地图状态将要发生的变化
			MapStatusUpdate mMapStatusUpdate = MapStatusUpdateFactory.NewMapStatus(mMapStatus);
			//改变地图状态
			m_BaiduMap.SetMapStatus(mMapStatusUpdate);
        }

		/// <summary>
		/// Builds a LatLng from a Parcel holding the two doubles, then sets Latitude and Longitude
		/// explicitly, so the point carries exactly lat and lng. The map animates to that point at
		/// its current zoom, and the flag is cleared so that the next true value triggers again.
		/// </summary>
		private void UpdateCenter(double lat, double lng)
		{
			LatLngBounds.Builder builder = new LatLngBounds.Builder();
			Parcel parcel = Parcel.Obtain();
			parcel.WriteDouble(lat);
			parcel.WriteDouble(lng);
			LatLng ll = (LatLng)LatLng.Creator.CreateFromParcel(parcel);
			ll.Latitude = lat;
			ll.Longitude = lng;
			m_BaiduMap.AnimateMapStatus(MapStatusUpdateFactory.NewLatLng(ll));
			builder.Include(ll);
			m_view.IsUpdateCenter = false;
		}

		/// <summary>
		/// Clear removes every overlay, including the location marker and any patrol areas, and
		/// then one marker per Data item is added in a single batch; each marker's Bundle stores
		/// id, name, code, both alarm flags and description for later clicks.
		/// </summary>
		private void RefreshMaps()
		{
			var markers = m_view.Data;

			m_BaiduMap.Clear();

            var options = new List<OverlayOptions>();

			try
			{
				
				foreach (var marker in markers)
				{
					LatLng ll = new LatLng(marker.lat, marker.lng);


                    Bundle bundle = new Bundle();
                    bundle.PutInt(Key_id, marker.id);
					bundle.PutString(Key_name, marker.name);
					bundle.PutString(Key_code, marker.code);
					bundle.PutBoolean(Key_offAlm, marker.offAlm);
					bundle.PutBoolean(Key_datAlm, marker.datAlm);
					bundle.PutString(Key_des, marker.des);

					// Anchor (0.5, 0.2) puts the coordinate at the horizontal centre of the icon,
					// near its top edge.
					options.Add(new MarkerOptions()
								 .InvokePosition(ll)
								 .InvokeExtraInfo(bundle)
								 .InvokeIcon(GetNormalMarker(marker.name, marker.offAlm, marker.datAlm, marker.des))
								 .Anchor(0.5f, 0.2f)
							   );
				}

				m_BaiduMap.AddOverlays(options);
				// The marker click listener is only registered here, so markers cannot be clicked
				// before the first successful refresh.
				m_BaiduMap.SetOnMarkerClickListener(this);
			}
			catch (Exception ex)
			{
				// Any exception, including one from a null Data list, aborts the batch: markers
				// built so far are never added, and a short alert is shown.
				DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
			}
		}

		/// <summary>
		/// The first fix inflates the marker layout with the location icon and creates the reusable
		/// options; later fixes move those options, remove the previous overlay and add a fresh
		/// one. In both cases the map is recentred on the fix and IsLocationStart is cleared.
		/// </summary>
		private void AddLocationMarker(LatLng latLng)
		{
            
            try
            {
                if (m_locationMarker == null)
                {
                    View inflate = View.Inflate(this.Context, Resource.Layout.layout_map_marker, null);
                    ImageView icon = inflate.FindViewById<ImageView>(Resource.Id.iv_status);
                    icon.SetImageResource(Resource.Drawable.icon_loc);
                    BitmapDescriptor bitmapDesc = BitmapDescriptorFactory.FromView(inflate);

                    m_locationMarker = new MarkerOptions();
                    m_locationMarker.InvokePosition(latLng).InvokeIcon(bitmapDesc).Anchor(0.8f, 0.8f);
                    m_locationOverlay = m_BaiduMap.AddOverlay(m_locationMarker);

                }
                else
                {
                    m_locationMarker.InvokePosition(latLng);
                    if (m_locationOverlay != null)
                        m_locationOverlay.Remove();
                    m_locationOverlay = m_BaiduMap.AddOverlay(m_locationMarker);
                }

				UpdateCenter(latLng.Latitude, latLng.Longitude);
				m_view.IsLocationStart = false;


            }
            catch (Exception ex )
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
		

        }

        /// <summary>
        /// offAlm takes priority over dataAlm: (true, true) and (true, false) both give
        /// icon_offalm, (false, true) gives icon_dataalm and (false, false) gives icon_normal. The
        /// name label is filled only when IsMarkerNameVisible is set, and the description only when
        /// it is also non-empty. Each call inflates a new view.
        /// </summary>
        private BitmapDescriptor GetNormalMarker(string name, bool offAlm, bool dataAlm, string des)
        {
            View inflate = View.Inflate(this.Context, Resource.Layout.layout_map_marker, null);
            ImageView icon = inflate.FindViewById<ImageView>(Resource.Id.iv_status);
            if (!offAlm)
            {
				if (dataAlm)
				{
					icon.SetImageResource(Resource.Drawable.icon_dataalm);
				}
				else
				{
					icon.SetImageResource(Resource.Drawable.icon_normal);
				}
            }
            else
            {
                icon.SetImageResource(Resource.Drawable.icon_offalm);
            }


            if (m_view.IsMarkerNameVisible)
            {
                TextView tv = inflate.FindViewById<TextView>(Resource.Id.tv_name);
                tv.SetText(name, TextView.BufferType.Normal);
                tv.SetTextColor(m_markerNameColor);

                if (!string.IsNullOrEmpty(des))
                {
                    TextView tvDes = inflate.FindViewById<TextView>(Resource.Id.tv_des);
                    tvDes.SetText(des, TextView.BufferType.Normal);
                    tvDes.SetTextColor(m_markerDesColor);
                }
            }
            return BitmapDescriptorFactory.FromView(inflate);
        }

        /// <summary>
        /// Same label rules as GetNormalMarker, but always with the pressed icon; it is used for
        /// the selected marker.
        /// </summary>
        private BitmapDescriptor GetHighMarker(string name, string des)
        {
            View inflate = View.Inflate(this.Context, Resource.Layout.layout_map_marker, null);
            ImageView icon = inflate.FindViewById<ImageView>(Resource.Id.iv_status);
            icon.SetImageResource(Resource.Drawable.icon_press);

            if (m_view.IsMarkerNameVisible)
            {
                TextView tv = inflate.FindViewById<TextView>(Resource.Id.tv_name);
                tv.SetText(name, TextView.BufferType.Normal);
                tv.SetTextColor(m_markerNameColor);

                if (!string.IsNullOrEmpty(des))
                {
                    TextView tvDes = inflate.FindViewById<TextView>(Resource.Id.tv_des);
                    tvDes.SetText(des, TextView.BufferType.Normal);
                    tvDes.SetTextColor(m_markerDesColor);
                }
            }
            return BitmapDescriptorFactory.FromView(inflate);
        }

        public bool OnMarkerClick(Marker marker )
		{
            // Handling finishes before returning, because OnMarkerClickAsync is an ordinary
            // synchronous method.
            OnMarkerClickAsync(marker);
			return true;
		}

		/// <summary>
		/// Restores the previous selection's normal icon from its own Bundle, highlights the
		/// clicked marker, and shows an info window with its name, code and address.
		/// </summary>
		private void OnMarkerClickAsync(Marker marker)
		{
            if (m_selectedMarker != null)
            {
                m_selectedMarker.Icon = GetNormalMarker(m_selectedMarker.ExtraInfo.GetString(Key_name), m_selectedMarker.ExtraInfo.GetBoolean(Key_offAlm), m_selectedMarker.ExtraInfo.GetBoolean(Key_datAlm), m_selectedMarker.ExtraInfo.GetString(Key_des));
            }

			m_selectedMarker = marker;
			Bundle bundle = marker.ExtraInfo;
			string name = bundle.GetString(Key_name);
			string code = bundle.GetString(Key_code);
			string loc = bundle.GetString(Key_address);
			string des = bundle.GetString(Key_des);

            marker.Icon = GetHighMarker(name, des);

			if (string.IsNullOrEmpty(loc))
			{
                try
                {
                    bundle.PutString(Key_address, loc);
				}
				catch (Exception ex)
				{
                    Toast.MakeText(this.Context, "您的网络信号弱或网络异常", ToastLength.Short).Show();
                }
			}

            View view = Android.Views.View.Inflate(Context, Resource.Layout.my_map_info_window, null);

            LinearLayout infoLayout = view.FindViewById<LinearLayout>(Resource.Id.info_layout);
            TextView tvCode = view.FindViewById<TextView>(Resource.Id.tvCode);
            TextView tvName = view.FindViewById<TextView>(Resource.Id.tvName);
            TextView tvLoc = view.FindViewById<TextView>(Resource.Id.tvLoc);

            tvName.Text = name;
            tvCode.Text = code;
            tvLoc.Text = loc;

            LinearLayout llPlan = (LinearLayout)view.FindViewById(Resource.Id.ll_plan);
            // The plan, drive and info-layout views all route to this renderer's OnClick, which
            // dispatches on the view id.
            llPlan.SetOnClickListener(this);
            LinearLayout llDrive = (LinearLayout)view.FindViewById(Resource.Id.ll_drive);
            llDrive.SetOnClickListener(this);

            InfoWindow mInfoWindow = new InfoWindow(view, marker.Position, -60);


            infoLayout.SetOnClickListener(this);

            m_BaiduMap.ShowInfoWindow(mInfoWindow);
		}

        /// <summary>
        /// Every branch that uses marker data reads m_selectedMarker, which is set by the marker
        /// click that opened the info window.
        /// </summary>
        void IOnClickListener.OnClick(View v)
        {
            int id = v.Id;
            switch (id)
            {
                case Resource.Id.ll_plan:
                    Bundle bundle = m_selectedMarker.ExtraInfo;
                    int mid = bundle.GetInt(Key_id);
                    string name = bundle.GetString(Key_name);
                    string code = bundle.GetString(Key_code);
                    string loc = bundle.GetString(Key_address);
                    int videoId = bundle.GetInt(Key_videoId);

                    // Uses the marker's current position, which a map click on a non-main map may
                    // already have moved away from the original item.
                    m_view.OnMarkerClicked(new MarkerClickedEventArgs(
                           new MapItem()
                           {
                               id = mid,
                               name = name,
                               code = code,
                               lat = m_selectedMarker.Position.Latitude,
                               lng = m_selectedMarker.Position.Longitude,
                               address = loc
                           }));

                    break;
                case Resource.Id.ll_drive:
                    //驾车导航
                    JumpBaiduApp(m_selectedMarker.Position.Latitude, m_selectedMarker.Position.Longitude, m_selectedMarker.ExtraInfo.GetString(Key_address));
                    break;
                case Resource.Id.info_layout:
                    m_BaiduMap.HideInfoWindow();
                    break;
                case Resource.Id.tvLoc:
                    break;
                case Resource.Id.tvName:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When the Baidu Maps package is installed, opens a driving route from the user's position
        /// to (lat, lng), labelled dname, in bd09ll coordinates through that app's URI scheme;
        /// otherwise shows a toast and opens the store page for the package. The activity is taken
        /// from this.Context.
        /// </summary>
        private void JumpBaiduApp(double lat, double lng, string dname)
        {
            Activity activity = this.Context as Activity;
            if (CheckMapAppsIsExist(activity, "com.baidu.BaiduMap"))
            {
                Intent intent = new Intent("android.intent.action.VIEW");
                intent.SetData(Android.Net.Uri.Parse("baidumap://map/direction?origin=我的位置&destination=name:" + dname + "|latlng:" + lat + "," + lng + "&coord_type=bd09ll&mode=driving&src=andr.baidu.openAPIdemo"));
                activity.StartActivity(intent);
            }
            else
            {
                Toast.MakeText(activity, "未安装百度地图,跳转应用商店.", ToastLength.Short).Show();
                Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=com.baidu.BaiduMap");
                Intent intent = new Intent(Intent.ActionView, uri);
                activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// Any exception from GetPackageInfo, such as the package not being found, counts as
        /// absent; the method returns true only when package info comes back non-null.
        /// </summary>
        public bool CheckMapAppsIsExist(Context context, string packagename)
        {
            PackageInfo packageinfo;
            try
            {
                packageinfo = context.PackageManager.GetPackageInfo(packagename, 0);
            }
            catch (Exception)
            {
                packageinfo = null;
            }
            if (packageinfo == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public void OnInfoWindowClick()
        {
            m_BaiduMap.HideInfoWindow();
        }

        /// <summary>
        /// Lays out the inner layout to fill the renderer exactly; for example l=0 and r=1080 give
        /// a width of exactly 1080. The child is placed at (0, 0) because child coordinates are
        /// relative to this view.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            m_layout.Measure(msw, msh);
            m_layout.Layout(0, 0, r - l, b - t);
        }

        void BaiduMap.IOnMapClickListener.OnMapPoiClick(MapPoi p0)
        {

        }

        /// <summary>
        /// Deselects by hiding the info window and restoring the normal icon, but leaves
        /// m_selectedMarker set; the tapped coordinates are always forwarded to the forms view.
        /// </summary>
        void BaiduMap.IOnMapClickListener.OnMapClick(LatLng p0)
        {
			if (m_selectedMarker != null)
			{
				m_BaiduMap.HideInfoWindow();
				m_selectedMarker.Icon = GetNormalMarker(m_selectedMarker.ExtraInfo.GetString(Key_name), m_selectedMarker.ExtraInfo.GetBoolean(Key_offAlm), m_selectedMarker.ExtraInfo.GetBoolean(Key_datAlm), m_selectedMarker.ExtraInfo.GetString(Key_des));
				// 首页地图的设备标注不随点击移动，选点地图的标注移到点击处
				if (!m_view.IsMainMap)
					m_selectedMarker.Position = p0;
			}

            m_view.OnMapClicked(new MapClickedEventArgs(p0.Latitude,p0.Longitude));
        }

        /// <summary>
        /// Stores a non-zero fix in CommonCache and shows an alert, using a fixed fallback address
        /// when the SDK gives none; unlike the shared listener, it keeps the received coordinates
        /// in that case and raises no event.
        /// </summary>
        public void OnReceiveLocation(BDLocation location)
        {
            if (location.Latitude != 0 ||location.Latitude != 0)
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().ShortAlert("定位成功！");

                CommonCache.GetInstance().Lat = location.Latitude;
                CommonCache.GetInstance().Lng = location.Longitude;

                string addr = location.AddrStr;
                if (addr == null || addr.Length == 0)
                    addr = "北京市";
                CommonCache.GetInstance().Address = addr;

                CommonCache.GetInstance().Time = location.Time;
            }

        }
    }
}
