/*
 * Keeps the Android context and the map view for an AMap marker info window; the view is attached
 * after construction through SetView.
 */
using Android.Content;
using IOTPlatform.Views;

namespace IOTPlatform.Droid
{
    /// <summary>
    /// 高德地图信息窗口
    /// </summary>
    public class AmapInfoWindowAdapter
    {
        private readonly Context m_context;
        private CustomMapView m_view;

        public AmapInfoWindowAdapter(Context context)
        {
            m_context = context;
        }

        public void SetView(CustomMapView view)
        {
            m_view = view;
        }
    }
}
