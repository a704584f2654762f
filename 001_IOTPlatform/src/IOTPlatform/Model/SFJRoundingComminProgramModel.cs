/*
 * Models one valve program for display and for schedule conflict checks. Property setters turn raw
 * values into display forms: a start date string becomes a DateTime, minutes after midnight become
 * hh:mm, a status code becomes a colour and text, and timing and trigger codes become names from
 * ComConstants lists. The three methods share one layout rule. Valve points are handed out to MaxV
 * ValveChannel objects: the first MaxV points go one per channel in order, and each later point
 * goes to whichever channel is shortest so far. The program's length is then the longest channel.
 * IntersectTime and CalculateRoundingTime use that length to test overlap with another schedule or
 * a time window.
 */
using IOTPlatform.Api.Models;
using IOTPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IOTPlatform.Model
{
    public class SFJRoundingComminProgramModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string Name { get; set; }

        private string m_startDate;
        public string StartDate
        {
            get { return m_startDate; }
            set
            {
                m_startDate = value;
                // DateTime.Parse throws on null or on text it can't parse, so StartDate must hold
                // a valid date string; only DtStartDate is announced.
                DtStartDate = System.DateTime.Parse(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DtStartDate"));
            }
        }
        public DateTime DtStartDate { get; set; }

        int m_startTime;
        public int StartTime
        {
            get { return m_startTime; }
            set
            {
                m_startTime = value;
                // StartTime counts minutes from midnight, so 570 gives 09:30. The hh format drops
                // whole days, so 1500 minutes shows 01:00.
                StartTimeSpan = TimeSpan.FromMinutes(value);
                StrStartTime = StartTimeSpan.ToString(@"hh\:mm");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStartTime"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StartTimeSpan"));
            }
        }
        public TimeSpan StartTimeSpan { get; set; }
        public string StrStartTime { get; set; }

        public int MaxV { get; set; }

        public int CycleCount { get; set; }
        public int CycleInterval { get; set; }
        public double Factor { get; set; }

        int m_rainstop;
        public int RainStop 
        {
            get { return m_rainstop; }
            set
            {
                m_rainstop = value;
                // Only 1 counts as true; 0, 2 or any other value gives false.
                BRainStop = (value == 1 ? 1 : 0) != 0;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BRainStop"));
            }
        }
        public bool BRainStop { get; set; }
        public string FormulaId { get; set; }

        int m_status;
        public int Status {
            get { return m_status; }
            set
            {
                m_status = value;
                // Every non-zero status is shown green with 执行; only 0 is black, shown as 未启用,
                // with BStatus false.
                switch (m_status)
                {
                    case 0:
                        StatusColor = Xamarin.Forms.Color.Black;
                        StrExecStatus = "未启用";
                        BStatus = false;
                        break;
                    default:
                        StatusColor = Xamarin.Forms.Color.Green;
                        StrExecStatus = "执行";
                        BStatus = true;
                        break;
                }
                // Maps codes 0 through 10 to detailed text. Any other code leaves AllExecStatus at
                // its previous value, although the change is still raised below.
                switch (m_status)
                {
                    case 0:
                        AllExecStatus = "程序关闭"; break;
                    case 1:
                        AllExecStatus = "程序启用"; break;
                    case 2:
                        AllExecStatus = "等待执行"; break;
                    case 3:
                        AllExecStatus = "正在执行"; break;
                    case 4:
                        AllExecStatus = "暂停"; break;
                    case 5:
                        AllExecStatus = "下雨停止"; break;
                    case 6:
                        AllExecStatus = "急停停止"; break;
                    case 7:
                        AllExecStatus = "故障停止"; break;
                    case 8:
                        AllExecStatus = "执行完毕"; break;
                    case 9:
                        AllExecStatus = "断电停止"; break;
                    case 10:
                        AllExecStatus = "（因时间过了）未执行"; break;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AllExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
            }
        }

        public bool BStatus { get; set; }
        public ProgramValvePoint[] ValvePoints { get; set; }

        public string StrExecStatus { get; set; }

        public string AllExecStatus { get; set; }

        public Xamarin.Forms.Color StatusColor { get; set; }

        public int TimingModeIndex { get; set; }

        int m_timingMode;
        public int TimingMode {
            get { return m_timingMode; }
            set
            {
                m_timingMode = value;
                // Values below 128 all become index 0, while exactly 128, 256 and 512 become 1, 2
                // and 3. Any other value, such as 300 or 1024, leaves TimingModeIndex as it was.
                if (value < 128)
                {
                    TimingModeIndex = 0;
                }
                else if (value == 128)
                {
                    TimingModeIndex = 1;
                }
                else if (value == 256)
                {
                    TimingModeIndex = 2;
                }
                else if (value == 512)
                {
                    TimingModeIndex = 3;
                }
                    
                // The index is used only when the list is long enough; otherwise StrTimingModel
                // keeps its old text and no change is raised.
                if(ComConstants.SFJ_Program_TimingList.Count > TimingModeIndex)
                {
                    StrTimingModel = ComConstants.SFJ_Program_TimingList[TimingModeIndex];
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrTimingModel"));
                }
            }
        }
        public string StrTimingModel { get; private set; }

        public ProgramTriggerPoint[] TriggerPoints { get; set; }
        public double StartValue { get; set; }
        public double StopValue { get; set; }

        int m_triggerMode;
        public int TriggerMode {
            get { return m_triggerMode; }
            set
            {
                m_triggerMode = value;
                // Same guard as TimingMode: a value at or past the list's end leaves
                // StrTriggerModel unchanged.
                if (ComConstants.SFJ_ConditionList.Count > value)
                {
                    StrTriggerModel = ComConstants.SFJ_ConditionList[value].Name;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrTriggerModel"));
                }
            }
        }

        public string StrTriggerModel { get; private set; }

        public int[] OpenTimes { get; set; }

        public int ProgramType { get; set; }


        /// <summary>
        /// 计算出给定开启时间序列对应的持续时间
        /// </summary>
        public int GetTaskTimeSpan(List<ProgramValvePoint> valvePoints, int maxV, double factor = 1.0)
        {
            // Example with maxV 2, factor 1 and spans 10, 20 and 5. Channel 0 takes 10 and channel
            // 1 takes 20. The 5 then goes to the shorter channel 0, making 15, so the result is
            // 20.
            int number = 0;
            // With maxV 0 or less the list stays empty, so First and Max throw
            // InvalidOperationException.
            List<ValveChannel> channels = new List<ValveChannel>();
            for (int i = 0; i < maxV; ++i)
            {
                channels.Add(new ValveChannel());
            }
            foreach (ProgramValvePoint point in valvePoints)
            {
                if(number < maxV)
                {
                    // Each SwitchAction scales its span by factor and truncates, so 10 minutes at
                    // factor 1.25 counts as 12.
                    channels[number++].Add(new SwitchAction(0, point.OpenSpan, factor));
                }
                else
                {
                    // OrderBy is stable, so ties go to the lowest-numbered channel.
                    channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, point.OpenSpan, factor));
                }
            }
            return channels.Max(t => t.Span);
        }


        /// <summary>
        /// Decides whether another schedule, given by its timing mode, start minutes and span,
        /// could run at the same time as this program.
        /// </summary>
        public bool IntersectTime(int timingMode, List<int> openTimes, int span, double factor)
        {
            // Rules out overlap by mode before any time maths. Two modes below 128 that share no
            // bit cannot clash, for example 3 and 4. A mode of 128 or 256 against this program's
            // sub-128 mode also cannot clash. Other pairings fall through to the time check.
            if(timingMode < 128 && TimingMode < 128)
            {
                if ((timingMode & TimingMode) == 0)
                {
                    return false;
                }
            }
            if(timingMode == 128 && TimingMode < 128)
            {
                return false;
            }
            if (timingMode == 256 && TimingMode < 128)
            {
                return false;
            }
            // Works out this program's own length the same way as GetTaskTimeSpan, but from MaxV
            // and ValvePoints; factor scales only this program's spans, not the span argument.
            int number = 0;
            List<ValveChannel> channels = new List<ValveChannel>();
            for (int i = 0; i < MaxV; ++i)
            {
                channels.Add(new ValveChannel());
            }
            foreach (ProgramValvePoint point in ValvePoints)
            {
                if (number < MaxV)
                {
                    channels[number++].Add(new SwitchAction(0, point.OpenSpan, factor));
                }
                else
                {
                    channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, point.OpenSpan, factor));
                }
            }
            int programSpan = channels.Max(t => t.Span);
            // The runs [timeStart, timeStart + span] and [timeI, timeI + programSpan] overlap if
            // either start lies inside the other, and touching ends count. Example: the other run
            // starts at 600 for 30 and this one at 620 for 60; 620 lies within 600..630, so the
            // result is true.
            foreach (int timeStart in openTimes)
            {
                foreach(int timeI in OpenTimes)
                {
                    if(((timeStart >= timeI) && (timeStart <= timeI + programSpan)) || ((timeI >= timeStart) && (timeI <= timeStart + span)))
                    {
                        return true;
                    }
                    // Also true when the other schedule's end falls within this program's run.
                    if((timeStart + span >= timeI) && (timeStart + span <= timeI + programSpan))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns whether this program's run on its start date overlaps the window from startCheck
        /// to endCheck.
        /// </summary>
        public bool CalculateRoundingTime(DateTime startCheck, DateTime endCheck, double factor)
        {
            int number = 0;
            List<ValveChannel> channels = new List<ValveChannel>();
            for (int i = 0; i < MaxV; ++i)
            {
                channels.Add(new ValveChannel());
            }

            foreach (ProgramValvePoint point in ValvePoints)
            {
                if (number < MaxV)
                {
                    channels[number++].Add(new SwitchAction(0, point.OpenSpan, factor));
                }
                else
                {
                    channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, point.OpenSpan, factor));
                }
            }
            int programSpan = channels.Max(t => t.Span);
            // Total length is CycleCount runs plus CycleInterval between each pair. For example, 3
            // cycles of 40 minutes with 10 between give 3*40 + 2*10 = 140 minutes; a CycleCount of
            // 0 gives 0.
            int interval = 0;
            if(CycleCount >= 1)
            {
                interval = CycleInterval * (CycleCount - 1);
            }
            int span = CycleCount * programSpan + interval;

            // Only the date part of StartDate is kept, and StartTime supplies the hour and minute,
            // so 570 places the first run at 09:30 that day. Values of 1440 or more wrap within
            // the same day, since TimeSpan.Hours drops whole days.
            DateTime dtStart = Convert.ToDateTime(StartDate);
            TimeSpan spanStart = TimeSpan.FromMinutes(StartTime);
            DateTime dtFirst = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day, spanStart.Hours, spanStart.Minutes, spanStart.Seconds);
            DateTime dtEnd = dtFirst.AddMinutes(span);


            // Comparisons are strict: a window that ends exactly at the first run, or starts
            // exactly at its end, does not count as overlapping.
            if (DateTime.Compare(startCheck, dtEnd) < 0)
            {
                if(DateTime.Compare(endCheck, dtFirst) > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
