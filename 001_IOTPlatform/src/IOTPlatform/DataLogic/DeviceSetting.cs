/*
 * Holds the fields of one device being set up or edited on a single shared instance, so several
 * screens can fill in and read the same record. The fields cover identity, group path, type,
 * protocol, acquisition cycle, address, coordinates, model and image. The instance is created
 * once, and the private constructor prevents any other. NeedFreshMap is only stored here; nothing
 * in this class sets or clears it apart from its own setter.
 */
using Iiot.Api.Models;

namespace IOTPlatform.DataLogic
{
    internal sealed class DeviceSetting
    {
        int m_deviceId = 0;
        string m_deviceName = string.Empty;
        string m_deviceCode = string.Empty;
        string m_groupPath = string.Empty;
        string m_deviceType = string.Empty;
        string m_protocol = string.Empty;
        /// <summary>
        /// The acquisition cycle starts at 1, while the other numeric settings start at 0.
        /// </summary>
        int m_acqCycle = 1;
        string m_setAddress = string.Empty;
        double m_lat = 0.0;
        double m_lng = 0.0;
        string m_Model = string.Empty;

        public string Model
        {
            get
            {
                return m_Model;
            }

            set
            {
                m_Model = value;
            }
        }

        public int DeviceId
        {
            get { return m_deviceId; }
            set { m_deviceId = value; }
        }
        public string DeviceName
        {
            get { return m_deviceName; }
            set { m_deviceName = value; }
        }
        public string DeviceCode
        {
            get { return m_deviceCode; }
            set { m_deviceCode = value; }
        }
        /// <summary>
        /// Exposed as DevGroup but stores the group path string kept in m_groupPath.
        /// </summary>
        public string DevGroup
        {
            get { return m_groupPath; }
            set { m_groupPath = value; }
        }

        public bool IsNetwork { get; set; }
        public string DeviceType
        {
            get { return m_deviceType; }
            set { m_deviceType = value; }
        }
        public int OrderNo { get; set; }
        public string Protocol
        {
            get { return m_protocol; }
            set { m_protocol = value; }
        }
        public int AcqCycle
        {
            get { return m_acqCycle; }
            set { m_acqCycle = value; }
        }

        public int Sort { get; set; }
        public int TypeId { get; set; }
        public string SetAddress
        {
            get { return m_setAddress; }
            set { m_setAddress = value; }
        }

        public double Lat
        {
            get
            {
                return m_lat;
            }

            set
            {
                m_lat = value;
            }
        }

        public double Lng
        {
            get
            {
                return m_lng;
            }

            set
            {
                m_lng = value;
            }
        }

        string m_devImage = string.Empty;
        public string DevImage
        {
            get { return m_devImage; }
            set { m_devImage = value; }
        }

        private bool m_needFreshMap = false;
        public bool NeedFreshMap
        {
            get { return m_needFreshMap; }
            set { m_needFreshMap = value; }
        }
        /// <summary>
        /// Together with the static instance below, the private constructor makes GetInstance
        /// return the same object to every caller within the process.
        /// </summary>
        private DeviceSetting() { }
        private static readonly DeviceSetting s_instance = new DeviceSetting();
        public static DeviceSetting GetInstance()
        {
            return s_instance;
        }
    }
}
