/*
 * Holds one timing plan's fields for display. Setting Mode also rewrites ModelString, and setting
 * Value also sets BooleanValue when SignalType is 0, so SignalType has to be assigned before Value
 * for that step to run. GetInstance hands out a single shared object created once per type.
 */
namespace Iiot.Timing.Models
{
    public class TimingPlanList
    {
        #region 属性
        public long Id
        {
            get => m_id;
            set
            {
                m_id = value;
            }
        }

        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
            }
        }

        public string OperationName
        {
            get => m_OperationName;
            set
            {
                m_OperationName = value;
            }
        }
        public string StartDate
        {
            get => m_starData;
            set
            {
                m_starData = value;
            }
        }

        public string EndDate
        {
            get => m_endData;
            set
            {
                m_endData = value;
            }
        }

        /// <summary>
        /// Worked out on every read and not stored in m_rangeData, so it always shows the current
        /// dates: StartDate "a" and EndDate "b" give "a----b".
        /// </summary>
        public string RangeDate => m_starData + "----" + m_endData;

        public int Mode
        {
            get => m_mode;
            set
            {
                m_mode = value;
                // Mode 0 gives the every-day label, which starts with a space. Any other value n
                // gives "隔n天", so 3 gives "隔3天". Negative values also take this second branch.
                ModelString = m_mode == 0 ? " 每天" : "隔" + m_mode.ToString() + "天";
            }
        }
        /// <summary>
        /// Can also be assigned directly, but the next Mode assignment overwrites it.
        /// </summary>
        public string ModelString
        {
            get; set;
        }
        public bool BooleanValue { get; set; }
        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                m_isEnabled = value;
            }
        }
        public int SignalType { get; set; }

        public int CompanyId
        {
            get => m_companyId;
            set
            {
                m_companyId = value;
            }
        }

        public string CreatedTime
        {
            get => m_createdTime;
            set
            {
                m_createdTime = value;
            }
        }

        public string Value
        {
            get => m_value;
            set
            {
                m_value = value;
                // Checked only when Value is set, so changing SignalType later does not recompute
                // BooleanValue. Exactly "0" gives false, and any other string, including empty or
                // null, gives true.
                if (SignalType == 0)
                {
                    BooleanValue = m_value == "0" ? false : true;
                }
            }
        }
        #endregion
        private long m_id;
        private string m_name = string.Empty;
        private string m_starData = string.Empty;
        private string m_endData = string.Empty;
        private string m_rangeData = string.Empty;
        private string m_description = string.Empty;
        private int m_mode = 0;
        private bool m_isEnabled = false;
        private string m_createdTime = string.Empty;
        private int m_companyId = 0;
        private string m_OperationName = string.Empty;

        private string m_value = string.Empty;
        /// <summary>
        /// Created eagerly, so every GetInstance call returns the same object and all callers read
        /// and change one shared plan.
        /// </summary>
        private static readonly TimingPlanList s_instance = new TimingPlanList();

        public static TimingPlanList GetInstance()
        {
            return s_instance;
        }
    }
}
