/*
 * Holds one process-wide set of values about the current session and the device being worked on.
 * These values include a location with address and time, device identity and type, login and scan
 * flags, profile details and a list of timing points. The constructor is private and the only
 * instance is a static readonly field, so every caller of GetInstance reads and writes the same
 * object. A value set on one page is therefore seen by the next. Nothing here resets these values;
 * they stay until overwritten.
 */
using IOTPlatform.Model;
using System.Collections.Generic;

namespace IOTPlatform.DataLogic
{
    public sealed class CommonCache
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Address { get; set; }

        public string Time { get; set; }
        int m_deviceId = 0;
        bool m_isOffline = false;
        int m_videoId = 0;
        /// <summary>
        /// Backs IsScan and starts true, unlike the other flags, so IsScan reads true until
        /// something sets it false.
        /// </summary>
        bool m_isSace = true;
        int m_TypeId = 0;
        string m_deviceName = string.Empty;
        string m_deviceCode = string.Empty;

        public int TypeId
        {
            get { return m_TypeId; }
            set { m_TypeId = value; }
        }
        string m_headPath = string.Empty;
        /// <summary>
        /// Backs Islogin; it also starts true before any code sets it.
        /// </summary>
        bool m_islogin = true;
        string m_sign = string.Empty;

        string m_deviceType = string.Empty;

        public string DeviceType
        {
            get { return m_deviceType; }
            set { m_deviceType = value; }
        }


        public string Sign
        {
            get { return m_sign; }
            set { m_sign = value; }
        }

        public bool Islogin
        {
            get
            {
                return m_islogin;
            }

            set
            {
                m_islogin = value;
            }
        }

        public string HeadPath
        {
            get
            {
                return m_headPath;
            }

            set
            {
                m_headPath = value;
            }
        }

        public string NickName { get;set; }
        public int DeviceId
        {
            get { return m_deviceId; }
            set
            {
                m_deviceId = value;
            }
        }

        public string DeviceName
        {
            get { return m_deviceName; }
            set { m_deviceName = value;}
        }

        public bool IsScan
        {
            get { return m_isSace; }
            set { m_isSace = value; }
        }

        public string DeviceCode
        {
            get { return m_deviceCode; }
            set { m_deviceCode = value; }
        }

        public bool Offline
        {
            get
            {
                return m_isOffline;
            }

            set
            {
                m_isOffline = value;
            }
        }

        public int VideoId
        {
            get
            {
                return m_videoId;
            }

            set
            {
                m_videoId = value;
            }
        }

        /// <summary>
        /// Starts as an empty list rather than null. The setter can replace it, even with null, so
        /// callers still holding the old list reference won't see the new one.
        /// </summary>
        List<Model.DeviceListItemModel> m_timingPoints = new List<Model.DeviceListItemModel>();
        public List<Model.DeviceListItemModel> TimingPoints
        {
            get
            {
                return m_timingPoints;
            }

            set
            {
                m_timingPoints = value;
            }
        }

        public bool IsAdvancedMode { get; set; }

        public bool B_checkUpdate { get; set; }

        /// <summary>
        /// Built once by the static initializer when the type is first used; the private
        /// constructor below stops any other instance from being created.
        /// </summary>
        private static readonly CommonCache s_instance = new CommonCache();
        private CommonCache()
        { 
        
        }
        public static CommonCache GetInstance()
        {
            return s_instance;
        }
    }
}
