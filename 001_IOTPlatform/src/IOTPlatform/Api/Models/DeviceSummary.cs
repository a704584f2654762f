namespace Iiot.Api.Models
{
    /// <summary>
    /// Dashboard counts. Lag and Lat are strings here, unlike the double Lat and Lng in other
    /// models, so parse them before numeric use.
    /// </summary>
    public class DeviceSummary
    {
        /// <summary>
        /// 设备总数
        /// </summary>
        public int DeviceCount { get; set; }
        /// <summary>
        /// 在线数量
        /// </summary>
        public int OnlineCount { get; set; }
        /// <summary>
        /// 报警数量：1小时之内
        /// </summary>
        public int AlarmCount { get; set; }
        /// <summary>
        /// 待处理报警
        /// </summary>
        public int UnackCount { get; set; }
        /// <summary>
        /// 本月报警数量
        /// </summary>
        public int MonthCount { get; set; }
        /// <summary>
        /// 经度
        /// </summary>
        public string Lag { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public string Lat { get; set; }
    }
}
