/*
 * Process-wide holder for one start and end time pair, with MergeTime joining them for display.
 */
namespace Iiot.Timing.Models
{
    public class OperationlistData
    {
        private  static readonly OperationlistData s_instance= new OperationlistData();
        public  static OperationlistData GetInstance()
        {
            return s_instance;
        }
        private string  m_startTime;
      
        public string StartTime
        {
            get 
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;

            }
        }
        private string m_endTime;

        public string EndTime
        {
            get
            {
                return m_endTime;
            }
            set
            {
                m_endTime = value;
            }
        }
        /// <summary>
        /// Built on each read with five dashes between the parts. A null part becomes empty, so
        /// "08:00" with no end time gives "08:00-----".
        /// </summary>
        public string MergeTime
        {
            get
            {
                return StartTime + "-----" + EndTime;
            }
        }

    }
}
