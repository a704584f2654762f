
/*
 * Row model for a device with three points, each of which can act as a switch. Value, Value2 and
 * Value3 hold raw text; when one parses as an integer, it also sets the matching BooleanValue,
 * BooleanValueTwo or BooleanValueThree, with nonzero meaning on. Each setter then announces the
 * raw value, its unit display string and the flag together. The second and third points have their
 * own update times, and ElectricName3 cuts a short label from PointNames.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：每台设备三个测点
    /// </summary>
    public class ThreeDeviceTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private bool m_booleanValueTwo;
        private string m_value2;
        private string m_twoUpdateTime;
        private bool m_booleanValueThree;
        private string m_value3;
        private string m_threeUpdateTime;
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
                if (int.TryParse(m_value, out int result))
                {
                    m_booleanValue = result != 0;
                }
                OnPropertyChanged(nameof(Value), nameof(FullValue), nameof(BooleanValue));
            }
        }
        public int TwoPointId { get; set; }
        public int PointIdTwo { get; set; }
        public string PointName2 { get; set; }
        public string Unit2 { get; set; }
        public bool BooleanValueTwo
        {
            get { return m_booleanValueTwo; }
            set { m_booleanValueTwo = value; OnPropertyChanged(nameof(BooleanValueTwo)); }
        }
        public string Value2
        {
            get { return m_value2; }
            set
            {
                m_value2 = value;
                // The same rule as Value: "1" sets BooleanValueTwo and "0" clears it. Text that is
                // not an integer, such as "on", leaves it as it was, but the change notice still
                // fires.
                if (int.TryParse(m_value2, out int result))
                {
                    m_booleanValueTwo = result != 0;
                }
                OnPropertyChanged(nameof(Value2), nameof(FullValue2), nameof(BooleanValueTwo));
            }
        }
        /// <summary>
        /// The second point's own timestamp, kept apart from the base UpdateTime and announced when
        /// it changes.
        /// </summary>
        public string TwoUpdateTime
        {
            get { return m_twoUpdateTime; }
            set { m_twoUpdateTime = value; OnPropertyChanged(nameof(TwoUpdateTime)); }
        }
        public int ThreePointId { get; set; }
        public int PointIdThree { get; set; }
        public string PointName3 { get; set; }
        /// <summary>
        /// The source text for ElectricName3, kept apart from PointName3.
        /// </summary>
        public string PointNames { get; set; }
        public string Unit3 { get; set; }
        public bool BooleanValueThree
        {
            get { return m_booleanValueThree; }
            set { m_booleanValueThree = value; OnPropertyChanged(nameof(BooleanValueThree)); }
        }
        public string Value3
        {
            get { return m_value3; }
            set
            {
                m_value3 = value;
                if (int.TryParse(m_value3, out int result))
                {
                    m_booleanValueThree = result != 0;
                }
                // Announces FullValueThree, not FullValue3, which matches the name of the display
                // property below.
                OnPropertyChanged(nameof(Value3), nameof(FullValueThree), nameof(BooleanValueThree));
            }
        }
        public string ThreeUpdateTime
        {
            get { return m_threeUpdateTime; }
            set { m_threeUpdateTime = value; OnPropertyChanged(nameof(ThreeUpdateTime)); }
        }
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
        public string FullValue2 => Value2 + Unit2;
        /// <summary>
        /// Example: Value3 "1" with a null Unit3 gives "1".
        /// </summary>
        public string FullValueThree => Value3 + Unit3;
        /// <summary>
        /// Takes the characters at indexes 5 to 7 when PointNames has at least 8 characters, which
        /// keeps Substring(5, 3) in range; for example, "ABCDEFGHIJ" gives "FGH". Null or shorter
        /// text is returned as it is, so "ABCDEFG" stays "ABCDEFG".
        /// </summary>
        public string ElectricName3 => PointNames != null && PointNames.Length >= 8 ? PointNames.Substring(5, 3) : PointNames;
    }
}
