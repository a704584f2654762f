
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：阀门开关与两个采集点
    /// </summary>
    public class ZDFDeviceTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private string m_updateTime;
        private string m_value2;
        private string m_twoUpdateTime;
        private string m_value3;
        private bool m_switching1;

        public string DeviceType { get; set; }
        public int SignalType { get; set; }
        public int PointId { get; set; }
        public string PointName { get; set; }
        public string Unit { get; set; }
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
                OnPropertyChanged(nameof(Value), nameof(BooleanValue));
            }
        }
        public string UpdateTime
        {
            get { return m_updateTime; }
            set { m_updateTime = value; OnPropertyChanged(nameof(UpdateTime)); }
        }
        public int PointIdTwo { get; set; }
        public string PointName2 { get; set; }
        public string Unit2 { get; set; }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue2)); }
        }
        public string TwoUpdateTime
        {
            get { return m_twoUpdateTime; }
            set { m_twoUpdateTime = value; OnPropertyChanged(nameof(TwoUpdateTime)); }
        }
        public int PointIdThree { get; set; }
        public string PointName3 { get; set; }
        public string Unit3 { get; set; }
        public string Value3
        {
            get { return m_value3; }
            set { m_value3 = value; OnPropertyChanged(nameof(Value3), nameof(FullValue3)); }
        }
        public bool Switching1
        {
            get { return m_switching1; }
            set { m_switching1 = value; OnPropertyChanged(nameof(Switching1)); }
        }
        public string FullValue2 => Value2 + Unit2;
        public string FullValue3 => Value3 + Unit3;
    }
}
