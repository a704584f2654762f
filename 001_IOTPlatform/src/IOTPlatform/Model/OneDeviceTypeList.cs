
/*
 * Row model for a device with two readings. Value and Value2 are stored as text and joined with
 * Unit and Unit2 in FullValue and FullValue2, and each setter raises PropertyChanged for both the
 * raw name and the joined name.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：每台设备两个采集点
    /// </summary>
    public class OneDeviceTypeList : BaseDeviceList
    {
        private string m_value;
        private string m_value2;

        public string Value
        {
            get { return m_value; }
            set { m_value = value; OnPropertyChanged(nameof(Value), nameof(FullValue)); }
        }
        public int TwoPointId { get; set; }
        public string PointName2 { get; set; }
        public string Unit2 { get; set; }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue2)); }
        }
        public string FullValue => Value + Unit;
        public string FullValue2 => Value2 + Unit2;
    }
}
