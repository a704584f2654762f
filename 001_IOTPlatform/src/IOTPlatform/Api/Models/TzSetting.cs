/*
 * Declares detail records for a device and a gateway, plus TzSetting, which repeats both sets of
 * fields in one class. TzSetting holds one static instance created at type initialisation and
 * returned by GetInstance, so every caller of GetInstance reads and writes the same values. Its
 * implicit public constructor still allows separate instances that do not share that state.
 */
namespace Iiot.Api.Models
{
  
    public class TzDeviceEx
    {
        public bool IsOnline { get; set; }
        public string GatewayMac { get; set; }
        public int FrePoint { get; set; }
        public int Signal { get; set; }
        public int Channel { get; set; }
        public int Power { get; set; }
        public string Version { get; set; }
        public float Temperature { get; set; }
    }

    /// <summary>
    /// Gateway detail with four separate FrePoint values rather than the device's single one.
    /// </summary>
    public class TzGatewayEx
    {
        public bool IsOnline { get; set; }
        public int FrePoint1 { get; set; }
        public int FrePoint2 { get; set; }
        public int FrePoint3 { get; set; }
        public int FrePoint4 { get; set; }
        public string Version { get; set; }
        public string NetCard { get; set; }
    }

    public class TzSetting
    {
        private static readonly TzSetting s_instance = new TzSetting();
        public bool IsOnline { get; set; }
        public int FrePoint1 { get; set; }
        public int FrePoint2 { get; set; }
        public int FrePoint3 { get; set; }
        public int FrePoint4 { get; set; }
        public string Version { get; set; }
        public string NetCard { get; set; }
        public string GatewayMac { get; set; }
        public int FrePoint { get; set; }
        public int Signal { get; set; }
        public int Channel { get; set; }
        public int Power { get; set; }
        public float Temperature { get; set; }

        /// <summary>
        /// Returns the same object on each call; nothing here resets its values.
        /// </summary>
        public static TzSetting GetInstance()
        {
            return s_instance;
        }
    }
}
