/*
 * Combines point fields like IotPoint's, without Store, with the owning device's id, ComCode,
 * name, type id and DeviceOffAlm flag in one flat record; Unit starts empty rather than null.
 */
namespace Iiot.Api.Models
{
    public class PointEx
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; } = string.Empty;
        public short SignalType { get; set; }
        public short DataType { get; set; }
        public short RwMode { get; set; }
        public string Value { get; set; }
        public string UpdateTime { get; set; }
        public int DeviceId { get; set; }
        public string DeviceComCode { get; set; }
        public string DeviceName { get; set; }
        public int DeviceTypeId { get; set; }
        public bool DeviceOffAlm { get; set; }
    }
}
