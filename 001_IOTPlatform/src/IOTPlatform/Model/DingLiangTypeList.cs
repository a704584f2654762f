
/*
 * Row model for a DingLiang device. Value is a switch point whose integer text also sets
 * BooleanValue. Value2 and Value3 are readings shown with their units through FullValue2 and
 * FullValue3. Param1 to Param3 hold parameter values paired with the point ids in Param1Point to
 * Param3Point, and SwitchDianCi is a separate flag. Each value setter raises PropertyChanged for
 * itself and for the display string built from it.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：定量控制（开关、累计量与参数点）
    /// </summary>
    public class DingLiangTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private string m_value2;
        private string m_value3;
        private string m_param1;
        private string m_param2;
        private string m_param3;
        private bool m_switchDianCi;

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
                // Example: "0" clears BooleanValue, "1" sets it, and "abc" leaves it as it was.
                // Only Value and BooleanValue are announced here, because this class has no
                // FullValue.
                if (int.TryParse(m_value, out int result))
                {
                    m_booleanValue = result != 0;
                }
                OnPropertyChanged(nameof(Value), nameof(BooleanValue));
            }
        }
        public int TwoPointId { get; set; }
        public string PointName2 { get; set; }
        public string Unit2 { get; set; }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue2)); }
        }
        public int PointId3 { get; set; }
        public string Unit3 { get; set; }
        public string Value3
        {
            get { return m_value3; }
            set { m_value3 = value; OnPropertyChanged(nameof(Value3), nameof(FullValue3)); }
        }
        public int Param1Point { get; set; }
        public string Param1
        {
            get { return m_param1; }
            set { m_param1 = value; OnPropertyChanged(nameof(Param1)); }
        }
        public int Param2Point { get; set; }
        public string Param2
        {
            get { return m_param2; }
            set { m_param2 = value; OnPropertyChanged(nameof(Param2)); }
        }
        public int Param3Point { get; set; }
        public string Param3
        {
            get { return m_param3; }
            set { m_param3 = value; OnPropertyChanged(nameof(Param3)); }
        }
        public bool SwitchDianCi
        {
            get { return m_switchDianCi; }
            set { m_switchDianCi = value; OnPropertyChanged(nameof(SwitchDianCi)); }
        }
        public string FullValue2 => Value2 + Unit2;
        /// <summary>
        /// Built on each read from Value3 and Unit3; for example, "3.5" and "m³" give "3.5m³".
        /// </summary>
        public string FullValue3 => Value3 + Unit3;
    }
}
