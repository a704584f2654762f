/*
 * Defines the pieces used to lay out and run a valve schedule. A ValveChannel queues SwitchAction
 * steps back to back, each recording its start offset. A SwitchAction opens one point and closes
 * another through the API client. ProgramValvePointModel is a bindable row for one valve point; it
 * keeps an hh:mm form of its open time and an image name for its seep flag.
 */
using IOTPlatform.Api.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class ValveChannel
    {
        int m_span;
        public int Span { get { return m_span; } }
        int m_time;
        readonly List<SwitchAction> m_actions = new List<SwitchAction>();
        /// <summary>
        /// Stamps the action with the channel's current length as its start offset, then grows the
        /// length. Adding 10 then 20 gives offsets 0 and 10 and a Span of 30.
        /// </summary>
        public void Add(SwitchAction action)
        {
            action.Time = m_span;
            m_actions.Add(action);
            m_span += action.OpenSpan;
        }
        /// <summary>
        /// Appends an empty step, then sets each step to close the point the previous step opened,
        /// so the final step only closes the last valve. An empty channel is left untouched.
        /// </summary>
        public void Build()
        {
            if(m_actions.Count == 0)
            {
                return;
            }
            Add(new SwitchAction());
            for(int i = 1; i < m_actions.Count; ++i)
            {
                m_actions[i].ClosePointId = m_actions[i - 1].OpenPointId;
            }
            m_time = 0;
        }
    }

    public class SwitchAction
    {
        readonly int m_openSpan;
        readonly int m_openPointId;
        int m_closePointId;

        public int OpenSpan { get { return m_openSpan; } }
        public int Time { get; set; }
        public int OpenPointId { get { return m_openPointId; } }
        public int ClosePointId { get { return m_closePointId; } set { m_closePointId = value; } }

        public SwitchAction():this(0, 0, 0.0)
        {
        }
        public SwitchAction(int openPointId, int openSpan, double factor)
        {
            m_openPointId = openPointId;
            // The int cast truncates the scaled span, so 7 at factor 0.5 becomes 3.
            m_openSpan = (int)(openSpan * factor);
        }
        /// <summary>
        /// Opens first by writing "1", then closes by writing "0"; an id of 0 or less skips that
        /// write.
        /// </summary>
        public async System.Threading.Tasks.Task Excute()
        {
            if (m_openPointId > 0 )
            {
                await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(m_openPointId, "1");
            }
            if(m_closePointId > 0)
            {
                await Iiot.Api.ApiClient.GetInstance().SetPointValueAsync(m_closePointId, "0");
            }
        }
    }


    public class ProgramValvePointModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int m_openSpan = 0;

        public string Name { get; set; }
        public string Register { get; set; }

        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }

        public int OpenSpan
        {
            get { return m_openSpan; } 
            set
            {
                m_openSpan = value;
                // The hh:mm text is refreshed together with OpenSpan, and both names are raised.
                m_strOpenspan = TimeSpan.FromMinutes(value).ToString(@"hh\:mm");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OpenSpan"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrOpenSpan"));
            }
        }

        public int CycleRun { get; set; }

        public int SeepSpan { get; set; }

        string m_strOpenspan = "00:00";
        public string StrOpenSpan
        {
            get
            {
                return m_strOpenspan;
            }
        }
        /// <summary>
        /// Seep equal to 1 gives the on image; any other value gives the off image.
        /// </summary>
        public string SeepImage
        {
            get
            {
                if (m_seep == 1)
                {
                    return "rushen_on.png";
                }
                return "rushen_no.png";
            }
        }
        int m_seep = 0;
        public int Seep
        {
            get { return m_seep; }
            set
            {
               
                m_seep = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SeepImage"));
            }
        }
    }
}
