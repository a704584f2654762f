/*
 * Holds four point readings of one device row for data binding, on top of BaseDeviceList. Each
 * ValueN setter tries to parse its text as an integer and, on success, sets BooleanValueN to
 * whether it is non-zero. Readings 2 and 4 then also pick Image2 or Image4: bz_auto_open.png for
 * true and bz_auto_gray.png for false. Each setter raises the event for its flag, plus the image
 * event for readings 2 and 4, even when parsing fails, but none raises an event for the value text
 * itself.
 */
using System;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class ShuangLuFanKuiTypeList : BaseDeviceList, INotifyPropertyChanged
    {
        private string m_updateTime3;
        private string m_updateTime = string.Empty;
        private string m_value = string.Empty;
        private string m_value2 = string.Empty;
        private string m_value3 = string.Empty;
        private string m_value4 = string.Empty;
        private bool m_switch = false;
        private bool m_switch3 = false;
        /// <summary>
        /// Plain flag with no event, unlike Switching and Switching3.
        /// </summary>
        public bool IsSwitch { get; set; }
        public bool Switching { get => m_switch; set { m_switch = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching")); } }
        public bool Switching3 { get => m_switch3; set { m_switch3 = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Switching3")); } }

        #region 1
        public bool BooleanValue { get; set; }

        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // "2" gives true and "0" gives false; "abc" fails the parse and keeps the previous
                // flag.
                if (Int32.TryParse(m_value, out int result))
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
        /// UpdateTime and UpdateTime3 raise events, while UpdateTime2 and UpdateTime4 do not.
        /// </summary>
        public string UpdateTime
        {
            get { return m_updateTime; }
            set { m_updateTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime")); }
        }

        #endregion

        public string UpdateTime2 { get; set; }

        public long PointId2 { get; set; }

        public bool BooleanValue2 { get; set; }

        public string PointName2 { get; set; }
        /// <summary>
        /// Private setter, so it only changes through Value2. It stays null until Value2 first
        /// receives integer text.
        /// </summary>
        public string Image2 { get; private set; }
        public string Value2
        {
            get
            {
                return m_value2;
            }
            set
            {
                m_value2 = value;
                // "1" gives true and bz_auto_open.png, and "0" gives false and bz_auto_gray.png.
                // "x" leaves both as they were.
                if (Int32.TryParse(m_value2, out int result))
                {
                    BooleanValue2 = Convert.ToBoolean(result);
                    if (BooleanValue2)
                    {
                        Image2 = "bz_auto_open.png";
                    }
                    else
                    {
                        Image2 = "bz_auto_gray.png";
                    }
                }
                // Raised outside the parse branch, so listeners are told to re-read even when
                // nothing changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image2"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue2"));
            }
        }

        #region 3
        public string UpdateTime3
        {
            get { return m_updateTime3; }
            set { m_updateTime3 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime3")); }
        }

        public long PointId3 { get; set; }

        public bool BooleanValue3 { get; set; }

        public string PointName3 { get; set; }

        public string Value3
        {
            get
            {
                return m_value3;
            }
            set
            {
                m_value3 = value;
                // As for Value: non-zero integers give true, and non-integer text keeps the old
                // BooleanValue3.
                if (Int32.TryParse(m_value3, out int result))
                {
                    BooleanValue3 = Convert.ToBoolean(result);
                }
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue3"));

            }
        }

        #endregion

        #region 4
        public string UpdateTime4 { get; set; }

        public long PointId4 { get; set; }

        public bool BooleanValue4 { get; set; }

        public string PointName4 { get; set; }

        /// <summary>
        /// Private setter, changed only by Value4 under the same rule as Image2.
        /// </summary>
        public string Image4 { get; private set; }

        public string Value4
        {
            get
            {
                return m_value4;
            }
            set
            {
                m_value4 = value;
                // Same mapping as Value2: "1" gives true with bz_auto_open.png, "0" gives false
                // with bz_auto_gray.png, and non-integer text keeps both.
                if (Int32.TryParse(m_value4, out int result))
                {
                    BooleanValue4 = Convert.ToBoolean(result);
                    if (BooleanValue4)
                    {
                        Image4 = "bz_auto_open.png";
                    }
                    else
                    {
                        Image4 = "bz_auto_gray.png";
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Image4"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BooleanValue4"));
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
