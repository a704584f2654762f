namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// LED屏区域测点
    /// </summary>
    public class LedRegionPoint
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 区域(行)
        /// </summary>
        public int Region { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
    }
}
