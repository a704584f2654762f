/*
 * Holds one account's device point with today's value and an on/off flag whose display text
 * follows the flag and is announced through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IOTPlatform.Pages.Home.Statistic
{
    public class StatisticModel : INotifyPropertyChanged
    {
        public string Id { get; set; }              // 账户编号
        public string Name { get; set; }            // 账户名称
        public int DeviceId { get; set; }           // 设备编号
        public string DeviceName { get; set; }      // 设备名称
        public string PointName { get; set; }       // 标识符名称        
        public double TodayValue { get; set; }
        bool m_status;
        public bool Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // Setting Status rewrites StrStatus: true gives the on label, false the off label.
                StrStatus = value ? "开启" : "关闭";
                // Only the StrStatus change is raised, so bindings refresh that text.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrStatus)));
            }
        }
        public string StrStatus { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
