/*
 * Point is a row for one device output. It turns the numeric Address into a channel label chosen
 * by DeviceType, and turns Value or BoolValue into on/off text and a color, raising change
 * notifications for those. DeviceType must be set before Address, because the label is picked only
 * when Address is assigned. PointList keeps one shared list of points behind a single static
 * instance. Integer just carries four integers.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Iiot.Timing.Models
{
    /// <summary>
    /// Change notifications are raised only for ValueString, ValueColor and UpdateTime, so changes
    /// to the other properties are not announced to bound views.
    /// </summary>
    public class Point : INotifyPropertyChanged
    {
        #region 属性
        public long Id { get; set; }
        public string OpenName { get; set; }

        public string DeviceName { get; set; }

        public string ComCode { get; set; }

        public string DeviceType { get; set; }

        public int TypeId { get; set; }

        public int DeviceId { get; set; }

        public int PointId { get; set; }
        public string PointName { get; set; }

        public long PlanId { get; set; }

        public int Address
        {
            get => m_address;
            set
            {
                m_address = value;
                // The label is chosen at assignment and is not refreshed if DeviceType changes
                // later. For the multi-position valves, an address outside the listed cases leaves
                // OpenName as it was. For example, address 4 on "双控电动阀" gives "2路 60°".
                switch (DeviceType)
                {
                    case "双控电动阀":
                        switch (m_address)
                        {
                            case 0: OpenName = "1路 30°"; break;
                            case 1: OpenName = "1路 60°"; break;
                            case 2: OpenName = "1路 90°"; break;
                            case 3: OpenName = "2路 30°"; break;
                            case 4: OpenName = "2路 60°"; break;
                            case 5: OpenName = "2路 90°"; break;
                        }
                        break;
                    case "无线电动阀":
                        switch (m_address)
                        {
                            case 0: OpenName = "30°"; break;
                            case 1: OpenName = "60°"; break;
                            case 2: OpenName = "90°"; break;
                        }
                        break;
                    case "三通电动球阀":
                        // The two-way types map address 0 to the first label and every other
                        // address, including negatives, to the second.
                        OpenName = m_address == 0 ? "左开" : "右开";
                        break;
                    case "双控电磁阀":
                        OpenName = m_address == 0 ? "1路" : "2路";
                        break;
                    case "双控水泵":
                        OpenName = m_address == 0 ? "1路" : "2路";
                        break;
                    case "双路灯光控制器":
                        OpenName = m_address == 0 ? "1路" : "2路";
                        break;
                    // Covers a null or unlisted DeviceType.
                    default: OpenName = "控制器"; break;
                }
            }
        }
        public string Value
        {
            get => m_value;
            set
            {
                m_value = value;
                // Only "1" or any casing of "true" counts as on. Null, "0", "false" and every
                // other string fall to off.
                if (m_value != null && (m_value.Equals("1") || m_value.ToLower().Equals("true")))
                {
                    ValueString = "开";
                    ValueColor = "Green";
                }
                else
                {
                    ValueString = "关";
                    ValueColor = "#00a0ea";
                }
                // Both notifications fire on every assignment, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueString)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueColor)));
            }
        }

        public bool BoolValue
        {
            get => m_bvalue;
            set
            {
                // Value and BoolValue both write ValueString and ValueColor, so whichever was set
                // last decides the display. Neither one updates the other's backing field.
                m_bvalue = value;
                if (m_bvalue)
                {
                    ValueString = "开";
                    ValueColor = "Green";
                }
                else
                {
                    ValueString = "关";
                    ValueColor = "#00a0ea";
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueString)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValueColor)));
            }
        }
        /// <summary>
        /// Plain auto-properties that raise no notification themselves. Setting them directly does
        /// not refresh bound views; they are announced only through the Value and BoolValue
        /// setters.
        /// </summary>
        public string ValueColor { get; set; }
        public string ValueString { get; set; }

        public int Status { get; set; }

        public string UpdateTime
        {
            get => m_updateTime;
            set
            {
                m_updateTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateTime)));
            }
        }
        #endregion

        private string m_value;
        private int m_address;
        private string m_updateTime = string.Empty;

        private bool m_bvalue;
        public event PropertyChangedEventHandler PropertyChanged;
    }
    public class Integer
    {
        public int frePoint1 { get; set; }
        public int frePoint2 { get; set; }
        public int frePoint3 { get; set; }
        public int frePoint4 { get; set; }
    }

    public class PointList
    {
        /// <summary>
        /// Eagerly created, so GetInstance always returns this one object and every caller shares
        /// the same list.
        /// </summary>
        private static readonly PointList s_instance = new PointList();

        public static PointList GetInstance()
        {
            return s_instance;
        }

        public List<Point> AllAddOperation
        {
            get => m_allAddOperation;
            // Replacing the list does not change references callers already hold, so they keep
            // seeing the old list.
            set
            {
                m_allAddOperation = value;
            }
        }

        private List<Point> m_allAddOperation = new List<Point>();
    }
}
