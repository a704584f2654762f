/*
 * The shared base for device list rows. It holds identity, first-point and status fields, and
 * turns a power level and a signal reading into an icon file name plus a short label. Subclasses
 * call OnPropertyChanged with several names at once, so that a raw value and the display strings
 * built from it refresh together. Of the members declared here, only UpdateTime announces its own
 * changes.
 */
using System.ComponentModel;

namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备列表项的公共部分
    /// </summary>
    public class BaseDeviceList : INotifyPropertyChanged
    {
        private int m_power;
        private int m_signal;
        /// <summary>
        /// Stays null until IsOnline is assigned; while it is null, the online state comes from
        /// OffAlm.
        /// </summary>
        private bool? m_isOnline;
        private string m_updateTime;

        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int DeviceTypeId { get; set; }
        public string DevImage { get; set; }
        public int VideoId { get; set; }
        public int OrderNo { get; set; }
        public string DeviceType { get; set; }
        public int SignalType { get; set; }

        /// <summary>
        /// 首个测点(定时选中的点位)
        /// </summary>
        public int PointId { get; set; }
        public string PointName { get; set; }
        public string Unit { get; set; }
        public string UpdateTime
        {
            get { return m_updateTime; }
            set { m_updateTime = value; OnPropertyChanged(nameof(UpdateTime)); }
        }

        /// <summary>
        /// 离线报警：true 表示设备离线
        /// </summary>
        public bool OffAlm { get; set; }

        /// <summary>
        /// 在线状态：未设置时由离线报警得出
        /// </summary>
        public bool IsOnline
        {
            // Example: if IsOnline was never set and OffAlm is true, this returns false. Once
            // IsOnline = true has been assigned, OffAlm no longer matters.
            get { return m_isOnline ?? !OffAlm; }
            set { m_isOnline = value; }
        }

        /// <summary>
        /// 电量：0 低 1 正常 2 充足
        /// </summary>
        public int Power
        {
            get
            {
                return m_power;
            }
            set
            {
                m_power = value;
                // Only 0, 1 and 2 are mapped. Any other value is stored, but PowerString and
                // PowerTest keep what they had before, which is null if they were never set.
                switch (m_power)
                {
                    case 0:
                        PowerString = "BatteryN.png";
                        PowerTest = "低";
                        break;
                    case 1:
                        PowerString = "BatteryW.png";
                        PowerTest = "正常";
                        break;
                    case 2:
                        PowerString = "BatteryF.png";
                        PowerTest = "充足";
                        break;
                }
            }
        }
        public string PowerString { get; set; }
        public string PowerTest { get; set; }

        /// <summary>
        /// 信号强度(dBm)
        /// </summary>
        public int Signal
        {
            get
            {
                return m_signal;
            }
            set
            {
                m_signal = value;
                // Bands: above -90 is strong, -90 to -120 inclusive is normal, and below -120 is
                // weak. Example: -100 fails the first test and passes >= -120, giving signalW.png;
                // -90 itself also falls in the normal band.
                if (m_signal > -90)
                {
                    SignalString = "signalF.png";
                    SignalTest = "强";
                }
                else if (m_signal >= -120)
                {
                    SignalString = "signalW.png";
                    SignalTest = "正常";
                }
                else
                {
                    SignalString = "signalN.png";
                    SignalTest = "弱";
                }
            }
        }
        public string SignalString { get; set; }
        public string SignalTest { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With params, a subclass can announce a value and its derived strings in one call. Names
        /// are raised in the order given, and nothing happens when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(params string[] names)
        {
            foreach (var name in names)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
