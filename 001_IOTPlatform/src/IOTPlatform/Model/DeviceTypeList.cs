
/*
 * Row model for a device shown with a single point. Value carries the raw reading and, when it
 * parses as an integer, also the on/off state in BooleanValue. FullValue appends Unit for display,
 * and DeviceNumbers gives DeviceNumber as text. The setters of Value, BooleanValue, IsSwitch and
 * the three Switching flags raise PropertyChanged; the id and mode fields are plain data.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：每台设备一个测点
    /// </summary>
    public class DeviceTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private bool m_isSwitch;
        private bool m_switching1;
        private bool m_switching2;
        private bool m_switching3;

        public int DeviceNumber { get; set; }
        public int RwMode { get; set; }
        public int PointIdTwo { get; set; }
        public int TwoPointId { get; set; }
        public int ThreePointId { get; set; }
        public bool BooleanValue
        {
            get { return m_booleanValue; }
            set { m_booleanValue = value; OnPropertyChanged(nameof(BooleanValue)); }
        }
        public string Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                // Any nonzero integer counts as on, so "-1" gives true. Text that does not parse
                // keeps the previous BooleanValue.
                if (int.TryParse(m_value, out int result))
                {
                    m_booleanValue = result != 0;
                }
                OnPropertyChanged(nameof(Value), nameof(FullValue), nameof(BooleanValue));
            }
        }
        public bool BooleanValueTwo { get; set; }
        public bool BooleanValueThree { get; set; }
        public bool IsSwitch
        {
            get { return m_isSwitch; }
            set { m_isSwitch = value; OnPropertyChanged(nameof(IsSwitch)); }
        }
        public bool Switching1
        {
            get { return m_switching1; }
            set { m_switching1 = value; OnPropertyChanged(nameof(Switching1)); }
        }
        public bool Switching2
        {
            get { return m_switching2; }
            set { m_switching2 = value; OnPropertyChanged(nameof(Switching2)); }
        }
        public bool Switching3
        {
            get { return m_switching3; }
            set { m_switching3 = value; OnPropertyChanged(nameof(Switching3)); }
        }
        public string FullValue => Value + Unit;
        /// <summary>
        /// Computed on each read, so DeviceNumber 7 gives "7". It raises no change notice of its
        /// own.
        /// </summary>
        public string DeviceNumbers => DeviceNumber.ToString();
    }
}
