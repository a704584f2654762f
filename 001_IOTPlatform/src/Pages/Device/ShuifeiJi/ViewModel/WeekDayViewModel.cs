/*
 * Builds the seven weekday entries for binding, listed Sunday first. Each entry has a normal image
 * name and an "on" image name, and every entry starts out showing its normal image.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace IOTPlatform.Pages.Device.ShuifeiJi.ViewModel
{
    public class WeekDayViewModel : ViewModelBase
    {
        /// <summary>
        /// Day Ids follow a numbering that runs from Monday as 1 to Sunday as 7.
        /// </summary>
        const int isValue1 = 1;
        const int isValue2 = 2;
        const int isValue3 = 3;
        const int isValue4 = 4;
        const int isValue5 = 5;
        const int isValue6 = 6;
        const int isValue7 = 7;

        ObservableCollection<WeekDayModel> m_weekDayModels = new ObservableCollection<WeekDayModel>();
       

        public WeekDayViewModel()
        {
            // Sunday is listed first but takes Id 7. Monday to Saturday sit at indexes equal to
            // their Ids, for example Monday at index 1 with Id 1.
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue7, SourceNormal = "Sunday.png", SourceOn = "Sunday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue1, SourceNormal = "Monday.png", SourceOn = "Monday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue2, SourceNormal = "Tuesday.png", SourceOn = "Tuesday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue3, SourceNormal = "Wednesday.png", SourceOn = "Wednesday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue4, SourceNormal = "Thursday.png", SourceOn = "Thursday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue5, SourceNormal = "Friday.png", SourceOn = "Friday1.png" });
            m_weekDayModels.Add(new WeekDayModel() { Id = isValue6, SourceNormal = "Saturday.png", SourceOn = "Saturday1.png" });
            foreach (WeekDayModel item in m_weekDayModels)
            {
                // Only the normal image is applied here, and SourceOn is stored but not applied by
                // this class.
                item.Source = item.SourceNormal;
            }
        }

        public ObservableCollection<WeekDayModel> WeekDayModels {
            get{
                return m_weekDayModels;
            }
            set { m_weekDayModels = value;RaisePropertyChanged("WeekDayModels"); }
        }
    }
}
