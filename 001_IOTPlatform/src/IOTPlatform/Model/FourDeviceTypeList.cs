
/*
 * Row model for a device with several reading points. Value to Value4 each pair with a unit and a
 * display string: FullValue, FullValue2, FullValueThree and FullValueFour. Value5 to Value11 are
 * plain text that only announce themselves. The point ids and names for the extra points are plain
 * fields. Each value setter raises PropertyChanged for the raw value and, where one exists, its
 * display string in the same call, so a bound view reads both after a single update.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：每台设备四个采集点
    /// </summary>
    public class FourDeviceTypeList : BaseDeviceList
    {
        private string m_value;
        private string m_value2;
        private string m_value3;
        private string m_value4;
        private string m_value5;
        private string m_value6;
        private string m_value7;
        private string m_value8;
        private string m_value9;
        private string m_value10;
        private string m_value11;

        public int PointIdTwo { get; set; }
        public int PointIdThree { get; set; }
        public int PointIdFour { get; set; }
        public int PointId4 { get; set; }
        public int PointId5 { get; set; }
        public int PointId6 { get; set; }
        public int PointId7 { get; set; }
        public int PointId8 { get; set; }
        public int PointId9 { get; set; }
        public int PointId10 { get; set; }
        public int PointId11 { get; set; }
        public string PointName2 { get; set; }
        public string PointName3 { get; set; }
        public string PointName4 { get; set; }
        public string PointName5 { get; set; }
        public string PointName6 { get; set; }
        public string Unit2 { get; set; }
        public string Unit3 { get; set; }
        public string Unit4 { get; set; }
        public string Value
        {
            get { return m_value; }
            // Units are plain properties, so bindings re-read FullValue only when this setter
            // announces it.
            set { m_value = value; OnPropertyChanged(nameof(Value), nameof(FullValue)); }
        }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue2)); }
        }
        public string Value3
        {
            get { return m_value3; }
            set { m_value3 = value; OnPropertyChanged(nameof(Value3), nameof(FullValueThree)); }
        }
        public string Value4
        {
            get { return m_value4; }
            set { m_value4 = value; OnPropertyChanged(nameof(Value4), nameof(FullValueFour)); }
        }
        public string Value5
        {
            get { return m_value5; }
            // Value5 and the values after it have no unit or display string, so a view bound to
            // them shows the raw text.
            set { m_value5 = value; OnPropertyChanged(nameof(Value5)); }
        }
        public string Value6
        {
            get { return m_value6; }
            set { m_value6 = value; OnPropertyChanged(nameof(Value6)); }
        }
        public string Value7
        {
            get { return m_value7; }
            set { m_value7 = value; OnPropertyChanged(nameof(Value7)); }
        }
        public string Value8
        {
            get { return m_value8; }
            set { m_value8 = value; OnPropertyChanged(nameof(Value8)); }
        }
        public string Value9
        {
            get { return m_value9; }
            set { m_value9 = value; OnPropertyChanged(nameof(Value9)); }
        }
        public string Value10
        {
            get { return m_value10; }
            set { m_value10 = value; OnPropertyChanged(nameof(Value10)); }
        }
        public string Value11
        {
            get { return m_value11; }
            set { m_value11 = value; OnPropertyChanged(nameof(Value11)); }
        }
        public string FullValue => Value + Unit;
        public string FullValue2 => Value2 + Unit2;
        /// <summary>
        /// The third and fourth display strings are named FullValueThree and FullValueFour, and
        /// these are the names that Value3 and Value4 announce.
        /// </summary>
        public string FullValueThree => Value3 + Unit3;
        /// <summary>
        /// Example: Value4 "1.2" with Unit4 "kPa" gives "1.2kPa", and a null Value4 gives just
        /// "kPa".
        /// </summary>
        public string FullValueFour => Value4 + Unit4;
    }
}
