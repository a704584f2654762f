/*
 * Describes one point with its type codes, Store code, latest Value as text and UpdateTime; Unit
 * starts empty rather than null.
 */
namespace Iiot.Api.Models
{
    public class IotPoint
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; } = string.Empty;
        public short SignalType { get; set; }
        public short DataType { get; set; }
        public short RwMode { get; set; }
        public short Store { get; set; }
        public string Value { get; set; }
        public string UpdateTime { get; set; }
    }
}
