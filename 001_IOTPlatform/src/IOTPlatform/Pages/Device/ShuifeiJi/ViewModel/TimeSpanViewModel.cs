/*
 * Keeps at most six start times in a bindable list, stamping each added entry with a rising Id and
 * reporting add or remove results as strings, with an empty string meaning success.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IOTPlatform.Pages.Device.ShuifeiJi.ViewModel
{
    public class TimeSpanViewModel: ViewModelBase
    {
        int m_id;
        ObservableCollection<TimeSpanModel> m_startTimespans = new ObservableCollection<TimeSpanModel>();

        public TimeSpanViewModel()
        {
        }

        public ObservableCollection<TimeSpanModel> StartTimeSpans {
            get {
                return m_startTimespans;
            }
            set {
                m_startTimespans = value;
                RaisePropertyChanged("StartTimeSpans");
            }
        }



        public string AddTimeSpanView(TimeSpanModel model)
        {
            // Adds only while Count is at most 5: the add at Count 5 succeeds, and the add at
            // Count 6 returns the limit message.
            if (m_startTimespans.Count <= 5)
            {
                // Pre-increment makes the first Id 1. Removals do not lower m_id, so freed Ids are
                // not reused.
                model.Id = ++m_id;
                m_startTimespans.Add(model);
                return "";
            }
            return "时间不超过6个";
        }

        public string RemoveTimeSpanView(TimeSpanModel model)
        {
            if (m_startTimespans.Contains(model))
            {
                m_startTimespans.Remove(model);
                return "";
            }
            return "不存在";
        }


    }

    public class TimeSpanModel
    {
        public int Id { get; set; }
        public TimeSpan Timespan { get; set; }
        public string StrTimespan { get; set; }
    }
}
