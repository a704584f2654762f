
/*
 * Row model for a device with one control point and one reading point. Value holds the first
 * point's raw text and also sets the switch state; Value2 holds the second reading. FullValue and
 * FullValue2 join each value with its unit for display. The setters raise PropertyChanged for both
 * the raw name and the derived name, so bindings refresh together; IsSwitch and the Switching
 * flags also notify.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：一路控制一路采集
    /// </summary>
    public class ControlDeviceTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private string m_value2;
        private bool m_isSwitch;
        private bool m_switching1;
        private bool m_switching2;
        private bool m_switching3;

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
                // Integer text sets the switch: "0" gives false, and "1" or "2" gives true. Text
                // that is not an integer, such as "12.5" or null, leaves BooleanValue unchanged,
                // but its change notice is still raised.
                if (int.TryParse(m_value, out int result))
                {
                    m_booleanValue = result != 0;
                }
                OnPropertyChanged(nameof(Value), nameof(FullValue), nameof(BooleanValue));
            }
        }
        public int PointIdTwo { get; set; }
        public int TwoPointId { get; set; }
        public string PointName2 { get; set; }
        public string Unit2 { get; set; }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue2)); }
        }
        public int ThreePointId { get; set; }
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
        /// <summary>
        /// Null parts join as empty text, so Value "20" with a null Unit reads "20".
        /// </summary>
        public string FullValue => Value + Unit;
        public string FullValue2 => Value2 + Unit2;
    }
}
