
/*
 * Row model for a device with six paired channels. Value to Value12 are stored as consecutive
 * pairs, (Value, Value2), (Value3, Value4) and so on. Each pair is joined into one display string:
 * FullValue3 for the first pair and FullValueTwoData to FullValueSixData for the rest. Every pair
 * uses Unit for its first half and Unit2 for its second. Each value setter announces itself and
 * its pair's string, and PointNameOne to PointNameSix expose PointName to PointName6 under
 * matching names.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：多路温湿度采集（每路温度、湿度两个点）
    /// </summary>
    public class ManyDeviceDateList : BaseDeviceList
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
        private string m_value12;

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
        public int PointId12 { get; set; }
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
            // Both halves of a pair announce the same display string, so setting either half
            // refreshes it. For this pair that string is FullValue3, not FullValue.
            set { m_value = value; OnPropertyChanged(nameof(Value), nameof(FullValue3)); }
        }
        public string Value2
        {
            get { return m_value2; }
            set { m_value2 = value; OnPropertyChanged(nameof(Value2), nameof(FullValue3)); }
        }
        public string Value3
        {
            get { return m_value3; }
            // Value3 and Value4 form the second pair and announce FullValueTwoData. The pattern
            // continues up to Value11 and Value12, which announce FullValueSixData.
            set { m_value3 = value; OnPropertyChanged(nameof(Value3), nameof(FullValueTwoData)); }
        }
        public string Value4
        {
            get { return m_value4; }
            set { m_value4 = value; OnPropertyChanged(nameof(Value4), nameof(FullValueTwoData)); }
        }
        public string Value5
        {
            get { return m_value5; }
            set { m_value5 = value; OnPropertyChanged(nameof(Value5), nameof(FullValueThreeData)); }
        }
        public string Value6
        {
            get { return m_value6; }
            set { m_value6 = value; OnPropertyChanged(nameof(Value6), nameof(FullValueThreeData)); }
        }
        public string Value7
        {
            get { return m_value7; }
            set { m_value7 = value; OnPropertyChanged(nameof(Value7), nameof(FullValueFourData)); }
        }
        public string Value8
        {
            get { return m_value8; }
            set { m_value8 = value; OnPropertyChanged(nameof(Value8), nameof(FullValueFourData)); }
        }
        public string Value9
        {
            get { return m_value9; }
            set { m_value9 = value; OnPropertyChanged(nameof(Value9), nameof(FullValueFiveData)); }
        }
        public string Value10
        {
            get { return m_value10; }
            set { m_value10 = value; OnPropertyChanged(nameof(Value10), nameof(FullValueFiveData)); }
        }
        public string Value11
        {
            get { return m_value11; }
            set { m_value11 = value; OnPropertyChanged(nameof(Value11), nameof(FullValueSixData)); }
        }
        public string Value12
        {
            get { return m_value12; }
            set { m_value12 = value; OnPropertyChanged(nameof(Value12), nameof(FullValueSixData)); }
        }
        /// <summary>
        /// Example: Value "25.1", Unit "℃", Value2 "60" and Unit2 "%" give "25.1℃ / 60%". A null
        /// value leaves its unit in place, giving for example "℃ / 60%".
        /// </summary>
        public string FullValue3 => Value + Unit + " / " + Value2 + Unit2;
        /// <summary>
        /// Unit and Unit2 are reused for every pair; Unit3 and Unit4 play no part in any of these
        /// strings.
        /// </summary>
        public string FullValueTwoData => Value3 + Unit + " / " + Value4 + Unit2;
        public string FullValueThreeData => Value5 + Unit + " / " + Value6 + Unit2;
        public string FullValueFourData => Value7 + Unit + " / " + Value8 + Unit2;
        public string FullValueFiveData => Value9 + Unit + " / " + Value10 + Unit2;
        /// <summary>
        /// The last pair: Value11 "20" and Value12 "55", with units "℃" and "%", read "20℃ / 55%".
        /// </summary>
        public string FullValueSixData => Value11 + Unit + " / " + Value12 + Unit2;
        /// <summary>
        /// Read-only mirrors with no change notice; on each read they return the current PointName
        /// to PointName6.
        /// </summary>
        public string PointNameOne => PointName;
        public string PointNameTwo => PointName2;
        public string PointNamethree => PointName3;
        public string PointNameFour => PointName4;
        public string PointNameFive => PointName5;
        public string PointNameSix => PointName6;
    }
}
