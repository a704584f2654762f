
/*
 * Row model for a TwoKZ device with two switch points. Value and Value2 hold raw text, and integer
 * text also sets BooleanValue and BooleanValueTwo, with nonzero meaning on. Unlike the reading
 * models, this class has no unit display strings. Light1Img and Light2Img hold image names, and
 * the second point has its own update time. The setters of these members raise PropertyChanged, so
 * bound switches and images refresh.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：两路控制
    /// </summary>
    public class TwoKZDeviceTypeList : BaseDeviceList
    {
        private bool m_booleanValue;
        private string m_value;
        private bool m_booleanValueTwo;
        private string m_value2;
        private string m_twoUpdateTime;
        private string m_light1Img;
        private string m_light2Img;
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
                // Example: "1" sets BooleanValue, "0" clears it, and "-3" also sets it, as any
                // nonzero integer does. Text that is not an integer, null included, keeps the old
                // flag, and both names are still announced.
                if (int.TryParse(m_value, out int result))
                {
                    m_booleanValue = result != 0;
                }
                OnPropertyChanged(nameof(Value), nameof(BooleanValue));
            }
        }
        public int PointIdTwo { get; set; }
        public int TwoPointId { get; set; }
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
                // The same parsing for the second point, setting BooleanValueTwo instead.
                if (int.TryParse(m_value2, out int result))
                {
                    m_booleanValueTwo = result != 0;
                }
                OnPropertyChanged(nameof(Value2), nameof(BooleanValueTwo));
            }
        }
        public string TwoUpdateTime
        {
            get { return m_twoUpdateTime; }
            set { m_twoUpdateTime = value; OnPropertyChanged(nameof(TwoUpdateTime)); }
        }
        public int ThreePointId { get; set; }
        /// <summary>
        /// A plain auto-property: unlike the first two flags, it raises no change notice, and no
        /// value setter in this class sets it.
        /// </summary>
        public bool BooleanValueThree { get; set; }
        /// <summary>
        /// The image name for the first point; setting it announces Light1Img so bound images
        /// update.
        /// </summary>
        public string Light1Img
        {
            get { return m_light1Img; }
            set { m_light1Img = value; OnPropertyChanged(nameof(Light1Img)); }
        }
        public string Light2Img
        {
            get { return m_light2Img; }
            set { m_light2Img = value; OnPropertyChanged(nameof(Light2Img)); }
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
    }
}
