namespace Iiot.Api.Models
{
    /// <summary>
    /// Flat row joining a timing plan point with its device and device type; each property's note
    /// names its source column. Id is long while DeviceId and PointId are int, and Value is a
    /// boolean.
    /// </summary>
    public class TimingPoint
    {
        /// <summary>
        ///  timingplanpoint.Id
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// device.Name
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// device.ComCode
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// devicetype.Name
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// device.TypeId
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// timingplanpoint.DeviceId
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// device.Address
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// timingplanpoint.PointId
        /// </summary>
        public int PointId { get; set; }
        /// <summary>
        /// timingplanpoint.Status
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// timingplanpoint.Value
        /// </summary>
        public bool Value { get; set; }
        /// <summary>
        /// 点位最后更新时间
        /// </summary>
        public string UpdateTime { get; set; }

    }
}
