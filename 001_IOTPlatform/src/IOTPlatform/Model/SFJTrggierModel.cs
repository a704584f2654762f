/*
 * Bindable record for one trigger rule on a device point. Setting Cdtn or AlarmLevel looks the
 * code up in a ComConstants dictionary and copies the matching name into its display string.
 * Status sets both a flag and a text. Each setter raises a change only for the derived properties.
 */
using IOTPlatform.Common;
using IOTPlatform.Pages.Me;
using System;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class SFJTriggerModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int SFJ_DeviceId { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string PointName { get; set; }
        public string PointRegister { get; set; }
        int m_cdtn;
        public int Cdtn { 
            get { return m_cdtn; } 
            set 
            { 
                m_cdtn = value;
                // When the code is missing, TryGetValue leaves name null, so StrCdtn keeps its
                // earlier text, yet the change is still raised.
                ComConstants.SFJ_Alarm_dictValues.TryGetValue(value, out ConditionName name);
                if(name != null)
                    StrCdtn = name.Name;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrCdtn"));
            } 
        }

        public string StrCdtn { get; set; }
        public Double ParamA { get; set; }
        public Double ParamB { get; set; }
        int m_alarmLevel;
        public int AlarmLevel
        {
            get { return m_alarmLevel; }
            set
            {
                m_alarmLevel = value;
                // Same lookup as Cdtn, against the alarm level table; a missing level keeps the
                // old StrAlarmLevel.
                ComConstants.SFJ_Alarm_Levels.TryGetValue(value, out ConditionName name);
                if(name != null)
                    StrAlarmLevel = name.Name;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrAlarmLevel"));
            }
        }

        public string StrAlarmLevel { get; set; }

        int m_status;
        public int Status { 
            get { return m_status; } 
            set
            {
                m_status = value;
                // Any non-zero status counts as enabled, so 2 shows as 启用 just like 1.
                B_Status = (m_status == 0 ? 0 : 1) != 0;
                StrStatus = m_status == 0 ? "未启用" : "启用";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("B_Status"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStatus"));
            }
        }

        public bool B_Status { get; set; }
        public string StrStatus { get; set; }
    }
}
