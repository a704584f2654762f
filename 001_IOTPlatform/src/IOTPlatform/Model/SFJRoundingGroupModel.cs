/*
 * Holds a named group of valve points with an open time in minutes. Setting OpenSpan refreshes
 * StrOpenTime as hh:mm, so 90 becomes 01:30, and announces only StrOpenTime.
 */
using IOTPlatform.Api.Models;
using System;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class SFJRoundingGroupModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long Id { get; set; }
        public string Name { get; set; }

        int m_openspan;
        public int OpenSpan { 
            get { return m_openspan; } 
            set 
            { 
                m_openspan = value;
                StrOpenTime = TimeSpan.FromMinutes(value).ToString(@"hh\:mm");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrOpenTime"));
            }
        }

        public string StrOpenTime { get; set; }
        public RoundingProgramValvePoint[] ValvePoints { get; set; }
    }
}
