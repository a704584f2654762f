/*
 * Holds four point readings of one device row for data binding, on top of BaseDeviceList. Readings
 * 1 and 3 turn their value text into a flag: integer text sets BooleanValue or BooleanValue3 to
 * whether it is non-zero, and that flag's event is raised after every assignment. Readings 2 and 4
 * only store the text and raise Value2 or Value4. The Switching flags raise their own events,
 * while IsSwitch, IsSwitch3 and most point fields are plain auto-properties.
 */
using System;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class ShuangLuFanKuiDDFType : BaseDeviceList, INotifyPropertyChanged
    {
        private bool m_switch = false;
        private bool m_switch3 = false;
        private string m_updateTime3;

        private string m_updateTime = string.Empty;
        private string m_value = string.Empty;
        private string m_value2 = string.Empty;
        private string m_value3 = string.Empty;
        private string m_value4 = string.Empty;
        /// <summary>
        /// Plain flags that raise no events, unlike Switching and Switching3 below.
        /// </summary>
        public bool IsSwitch { get; set; }

        public bool IsSwitch3 { get; set; }

        public bool Switching { get => m_switch; set { m_switch = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching")); } }
        public bool Switching3 { get => m_switch3; set { m_switch3 = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching3")); } }

        #region 1

        public bool BooleanValue { get; set; }

        /// <summary>
        /// "1" or "3" sets BooleanValue true and "0" sets it false. "on" or "1.0" fails
        /// int.TryParse and leaves the flag unchanged, yet the BooleanValue event is still raised.
        /// No Value event is raised.
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                if (int.TryParse(m_value, out int result))
                {
                    BooleanValue = Convert.ToBoolean(result);
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue"));
            }
        }

        public string Unit { get; set; }

        public string PointName { get; set; }

        public int SignalType { get; set; }

        public long PointId { get; set; }

        /// <summary>
        /// Raises its own event; UpdateTime2 and UpdateTime4 are plain properties.
        /// </summary>
        public string UpdateTime
        {
            get { return m_updateTime; }
            set { m_updateTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime")); }
        }

        #endregion

        #region 2

        public string UpdateTime2 { get; set; }

        public long PointId2 { get; set; }

        public bool BooleanValue2 { get; set; }

        public string PointName2 { get; set; }

        /// <summary>
        /// Stores the text and raises Value2 only; BooleanValue2 is not derived from it here.
        /// </summary>
        public string Value2
        {
            get
            {
                return m_value2;
            }
            set
            {
                m_value2 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value2"));
            }
        }

        public string Unit2 { get; set; }

        #endregion

        #region 3

        public string UpdateTime3
        {
            get { return m_updateTime3; }
            set { m_updateTime3 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime3")); }
        }

        public long PointId3 { get; set; }

        public bool BooleanValue3 { get; set; }

        public string PointName3 { get; set; }

        /// <summary>
        /// Uses the same rule as Value, applied to BooleanValue3. "0" gives false, non-integer text
        /// keeps the old flag, and only the BooleanValue3 event is raised.
        /// </summary>
        public string Value3
        {
            get
            {
                return m_value3;
            }
            set
            {
                m_value3 = value;
                if (int.TryParse(m_value3, out int result))
                {
                    BooleanValue3 = Convert.ToBoolean(result);
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue3"));
            }
        }

        public string Unit4 { get; set; }

        #endregion

        #region 4
        public string UpdateTime4 { get; set; }

        public long PointId4 { get; set; }

        public bool BooleanValue4 { get; set; }

        public string PointName4 { get; set; }

        public string Image4 { get; private set; }

        /// <summary>
        /// Stores the text and raises Value4 only; BooleanValue4 is not derived from it here.
        /// </summary>
        public string Value4
        {
            get
            {
                return m_value4;
            }
            set
            {
                m_value4 = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value4"));
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
