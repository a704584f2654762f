/*
 * Tests whether a map point lies inside a polygon given as an ordered list of vertices, using
 * latitude as the vertical axis and longitude as the horizontal axis.
 */
using System.Collections.Generic;
using Com.Amap.Api.Maps.Model;

namespace IOTPlatform.Droid.Utils
{
    /// <summary>
    /// 空间关系判断
    /// </summary>
    public static class SpatialRelationUtil
    {
        /// <summary>
        /// 点是否在多边形内（射线法）
        /// </summary>
        public static bool isPolygonContainsPoint(List<LatLng> polygon, LatLng point)
        {
            bool inside = false;
            // j trails i by one vertex, starting at the last one, so the first edge closes the
            // polygon; an empty list skips the loop and gives false.
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                LatLng a = polygon[i];
                LatLng b = polygon[j];
                // An edge counts only if it straddles the point's latitude, which also keeps the
                // divisor nonzero. It then counts only if its crossing lies east of the point. An
                // odd number of crossings means the point is inside.
                if ((a.Latitude > point.Latitude) != (b.Latitude > point.Latitude) &&
                    point.Longitude < (b.Longitude - a.Longitude) * (point.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
