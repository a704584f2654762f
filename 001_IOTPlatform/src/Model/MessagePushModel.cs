/*
 * Carries one point reading: device and point ids, with value and time both kept as strings.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 推送实体
    /// </summary>
    public class MessagePushModel
    {
        public int DeviceId { get; set; }
        public int PointId { get; set; }
        public string Value { get; set; }
        public string Time { get; set; }
    }
}
