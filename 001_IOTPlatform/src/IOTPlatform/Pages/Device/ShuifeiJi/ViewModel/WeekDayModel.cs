/*
 * Weekday choice item whose Source property notifies bindings on every set. Id, SourceNormal and
 * SourceOn are plain properties with no notification.
 */
using System.ComponentModel;

namespace IOTPlatform.Pages.Device.ShuifeiJi.ViewModel
{
    /// <summary>
    /// 星期选择项
    /// </summary>
    public class WeekDayModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int Id { get; set; }
        public string SourceNormal { get; set; }
        public string SourceOn { get; set; }

        string m_source;
        public string Source
        {
            get { return m_source; }
            set
            {
                m_source = value;
                // Raised on every assignment, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Source"));
            }
        }
    }
}
