/*
 * One row of history: a time label kept as text plus six float readings. A reading left unset
 * stays 0, which looks the same as a real zero.
 */
namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 六个点位同一时刻的历史数据
    /// </summary>
    public class PointData6
    {
        /// <summary>
        /// 时间
        /// </summary>
        public string Time { get; set; }
        public float Value1 { get; set; }
        public float Value2 { get; set; }
        public float Value3 { get; set; }
        public float Value4 { get; set; }
        public float Value5 { get; set; }
        public float Value6 { get; set; }
    }
}
