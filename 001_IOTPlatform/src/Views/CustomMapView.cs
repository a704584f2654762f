/*
 * Defines a map view that draws nothing itself: it hands over data through private lists and
 * fields and announces each update by changing a bindable boolean. Methods such as Chart,
 * LandChart and SetCenter first store their payload, then set or toggle the matching flag.
 * Anything observing property changes then reads the payload back through Data, MapsLand, RevData,
 * Lat, Lng and the other read-only accessors. Chart, MapDeviceUpdate and MapSettingDeviceUpdate
 * all refill the same Data list, so the flag that changed tells which kind of update it holds.
 * Clicks travel the other way: the On methods raise events for subscribers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public sealed class CustomMapView : View
    {
        /// <summary>
        /// Registered as "UpdateData", not IsUpdateData, so change notifications carry that string;
        /// several other flags here also differ from their CLR names. The value creator replaces
        /// the null default with false.
        /// </summary>
        public static readonly BindableProperty IsUpdateDataProperty = BindableProperty.Create(
            "UpdateData",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsMainMapLayoutProperty = BindableProperty.Create(
            propertyName: "IsMainMapLayout",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsUpdateCenterProperty = BindableProperty.Create(
            propertyName: "UpdateCenter",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.Default,
            defaultValueCreator: bindable => false);

        /// <summary>
        /// The only flag whose default is true, so marker names start out visible.
        /// </summary>
        public static readonly BindableProperty IsMarkerNameVisibleProperty = BindableProperty.Create(
            propertyName: "IsMarkerNameVisible",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValue: null,
            defaultBindingMode: BindingMode.Default,
            defaultValueCreator: bindable => true);

        public static readonly BindableProperty IsDevUpdateDataProperty = BindableProperty.Create(
            "DevUpdateData",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsPatrolTapGestureProperty = BindableProperty.Create(
           propertyName: "IsPatrolTapGesture",
           returnType: typeof(bool),
           declaringType: typeof(CustomMapView),
           defaultValue: null,
           defaultBindingMode: BindingMode.Default,
           defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsLocationStartProperty = BindableProperty.Create(
          propertyName: "IsLocationStart",
          returnType: typeof(bool),
          declaringType: typeof(CustomMapView),
          defaultValue: null,
          defaultBindingMode: BindingMode.Default,
          defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsDevRemoveUpdateDataProperty = BindableProperty.Create(
            "DevRemoveUpdateData",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsChangePolygonColorProperty = BindableProperty.Create(
            "ChangePolygonColor",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsSetingDevUpdateDataProperty = BindableProperty.Create(
            "SetingDevUpdateData",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public static readonly BindableProperty IsDeleteMapViewProperty = BindableProperty.Create(
            "DeleteMapView",
            typeof(bool),
            typeof(CustomMapView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        /// <summary>
        /// The one list shared by Chart, MapDeviceUpdate and MapSettingDeviceUpdate. Each clears it
        /// before adding, so it holds only the latest payload.
        /// </summary>
        private readonly List<MapItem> m_data = new List<MapItem>();
        /// <summary>
        /// Holds the "devtype,id" strings built by MapRemoveDeviceUpdate.
        /// </summary>
        private readonly List<string> m_revdata = new List<string>();
        /// <summary>
        /// One inner list per land polygon, replaced as a whole by LandChart. The inner lists are
        /// the caller's own instances, not copies.
        /// </summary>
        private readonly List<List<MapItem>> m_mps = new List<List<MapItem>>();
        /// <summary>
        /// Water state and polygon index from the most recent OnChangedPolygonColor call; both are
        /// 0 before any call.
        /// </summary>
        private int m_polygonLandStates = 0;
        private int m_polygonLandIndex = 0;


        /// <summary>
        /// Returns the live list, not a copy, so readers see any later Clear and Add.
        /// </summary>
        public List<MapItem> Data => m_data;

        /// <summary>
        /// The value last passed to OnLocationStartOrNot; 0 before any call.
        /// </summary>
        public int B_Location => m_location;

        public List<string> RevData => m_revdata;

        public double Lat => m_lat;

        public double Lng => m_lng;

        public int PolygonLandWaterStates => m_polygonLandStates;

        public int PolygonLandIndex => m_polygonLandIndex;

        public List<List<MapItem>> MapsLand => m_mps;

        private int m_location;

        public bool IsMapMainLayout
        {
            get { return (bool)GetValue(IsMainMapLayoutProperty); }
            set { SetValue(IsMainMapLayoutProperty, value); }
        }

        public bool IsMarkerNameVisible
        {
            get { return (bool)GetValue(IsMarkerNameVisibleProperty); }
            set { SetValue(IsMarkerNameVisibleProperty, value); }
        }

        public bool IsUpdateData
        {
            get { return (bool)GetValue(IsUpdateDataProperty); }
            set { SetValue(IsUpdateDataProperty, value); }
        }

        public bool IsDeviceUpdateData
        {
            get { return (bool)GetValue(IsDevUpdateDataProperty); }
            set { SetValue(IsDevUpdateDataProperty, value); }
        }

        public bool IsSettingUpdateData
        {
            get { return(bool) GetValue(IsSetingDevUpdateDataProperty); }
            set { SetValue(IsSetingDevUpdateDataProperty, value); }
        }

        public bool IsDevRemoveUpdateData
        {
            get { return (bool)GetValue(IsDevRemoveUpdateDataProperty); }
            set { SetValue(IsDevRemoveUpdateDataProperty, value); }
        }

        public bool IsUpdateCenter
        {
            get { return (bool)GetValue(IsUpdateCenterProperty); }
            set { SetValue(IsUpdateCenterProperty, value); }
        }

        public bool IsPatrolTapGestureAdd
        {
            get { return (bool)GetValue(IsPatrolTapGestureProperty); }
            set { SetValue(IsPatrolTapGestureProperty, value); }
        }

        public bool IsLocationStart
        {
            get { return (bool)GetValue(IsLocationStartProperty); }
            set { SetValue(IsLocationStartProperty, value); }
        }

        public bool IsPolygonLandColor
        {
            get { return (bool)GetValue(IsChangePolygonColorProperty); }
            set { SetValue(IsChangePolygonColorProperty, value); }
        }

        public bool IsDeleteMapView
        {
            get { return (bool)GetValue(IsDeleteMapViewProperty); }
            set { SetValue(IsDeleteMapViewProperty, value); }
        }

        public event EventHandler<MapClickedEventArgs> MapDoubleClicked;
        public event EventHandler<MapClickedEventArgs> MapSingleClicked;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<MarkerClickedEventArgs> MarkerClicked;

        public CustomMapView()
        {
        }

        private bool m_main;
        /// <summary>
        /// A plain field, not bindable, so changing it alone raises no notification. MainMapLayout
        /// sets it together with toggling the layout flag.
        /// </summary>
        public bool IsMainMap
        {
            get
            {
                return m_main;
            }
            set
            {
                m_main = value;
            }
        }

        public void MainMapLayout(bool isMainMap)
        {
            m_main = isMainMap;
            // Toggled rather than set to true, so every call changes the value and notifies, even
            // when the same argument is passed twice.
            IsMapMainLayout = !IsMapMainLayout;

        }

        private double m_lat;
        private double m_lng;

        public void SetCenter(double lat, double lng)
        {
            m_lat = lat;
            m_lng = lng;
            // The coordinates are stored first so they are current when the notification fires.
            // Assigning true notifies only if the flag was false, and nothing in this class resets
            // it. So a repeated call, here or in any method below that assigns true, signals only
            // after the flag has been set back to false.
            IsUpdateCenter = true;
        }

        public void LandChart(List<List<MapItem>> data)
        {
            // Null leaves the previous data unchanged and sends no signal; an empty list clears
            // the data and still signals.
            if (data == null)
            {
                return;
            }
            m_mps.Clear();
            m_mps.AddRange(data);
            // Uses the same flag as Chart, so one change can mean new Data or new MapsLand.
            IsUpdateData = true;
        }

        public void Chart(MapItem[] data)
        {
            if (data == null)
            {
                return;
            }
            m_data.Clear();
            m_data.AddRange(data);
            IsUpdateData = true;
        }

        public void MapDeviceUpdate(List<MapItem> data)
        {
            if (data == null)
            {
                return;
            }
            m_data.Clear();
            m_data.AddRange(data);
            IsDeviceUpdateData = true;
        }

        public void MapSettingDeviceUpdate(MapItem data)
        {
            if (data == null)
            {
                return;
            }
            m_data.Clear();
            // After this, Data holds exactly this one item.
            m_data.Add(data);
            IsSettingUpdateData = true;
        }

        public void OnLocationStartOrNot(int bLoc)
        {
            m_location = bLoc;
            // Toggled, so each call notifies even when bLoc repeats; B_Location carries the
            // number.
            IsLocationStart = !IsLocationStart;
        }

        public void MapRemoveDeviceUpdate(List<MapItem> data)
        {
            if (data == null)
            {
                return;
            }
            m_revdata.Clear();
            foreach (var d in data)
            {
                // Keeps only device type and id, joined by a comma: devtype 2 and id 15 give
                // "2,15".
                m_revdata.Add((d.devtype.ToString() + ",") + d.id.ToString());
            }
            IsDevRemoveUpdateData = true;
        }

        public void OnChangedPolygonColor(int index,int waterStatus)
        {
            m_polygonLandStates = waterStatus;
            m_polygonLandIndex = index;
            // Index and state are stored before the flag is set, so they are current when it
            // notifies.
            IsPolygonLandColor = true;
        }
        public void OnMapDoubleClicked(MapClickedEventArgs e)
        {
            // With no subscribers the click is dropped without error; the other On methods behave
            // the same way.
            MapDoubleClicked?.Invoke(this, e);
        }

        public void OnMapSingleClicked(MapClickedEventArgs e)
        {
            MapSingleClicked?.Invoke(this, e);
        }

        public void OnMarkerClicked(MarkerClickedEventArgs e)
        {
            MarkerClicked?.Invoke(this, e);
        }

        public void OnMapClicked(MapClickedEventArgs e)
        {
            MapClicked?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Plain data holder with public fields. Within this class only devtype and id are read, to
    /// build the removal strings.
    /// </summary>
    public class MapItem
    {
        public MapItem()
        {

        }

        public int id;
        public string code;
        public string name;
        public double lat;
        public double lng;
        public bool offAlm;
        public bool datAlm;
        public string address;
        public string des;
        public string image;
        public int level;
        public int state;
        public int devtype;
    }

    public class MapClickedEventArgs : EventArgs
    {
        private readonly double m_lat;
        private readonly double m_lng;
        private readonly int m_landIndex;

        public double Lat => m_lat;

        public double Lng => m_lng;

        public int LandIndex => m_landIndex;

        /// <summary>
        /// With this constructor LandIndex keeps its default of 0.
        /// </summary>
        public MapClickedEventArgs(double lat, double lng)
        {
            m_lat = lat;
            m_lng = lng;
        }

        public MapClickedEventArgs(double lat, double lng, int landIndex)
        {
            m_lat = lat;
            m_lng = lng;
            m_landIndex = landIndex;
        }
    }

    public class MarkerClickedEventArgs : EventArgs
    {
        private readonly MapItem m_item;
        /// <summary>
        /// Gives subscribers the same MapItem instance that was passed in, not a copy.
        /// </summary>
        public MapItem Item => m_item;
        public MarkerClickedEventArgs(MapItem item)
        {
            m_item = item;
        }
    }
}
