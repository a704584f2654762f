/*
 * Wraps a gateway record for binding. Setting LinkMode or Category also fills a matching display
 * string and raises PropertyChanged for that string, not for the numeric property itself.
 */
using IOTPlatform.Pages.Me;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class SFJGatewayModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Id { get; set; }
        public string Name { get; set; }
        public string Mac { get; set; }
        int m_linkmodel;
        public int LinkMode 
        { 
            get { return m_linkmodel; } 
            set 
            {
                m_linkmodel = value;
                // 0 maps to 本地 and any other value to 无线云端.
                StrLinkMode = value == 0 ? "本地" : "无线云端";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrLinkMode"));
            } 
        }

        public string StrLinkMode { get; private set; }
        public int SerialPort { get; set; }
        public int OfflineLimit { get; set; }
        int m_category;
        public int Category 
        { 
            get { return m_category; }
            set
            {
                m_category = value;
                // A value at or past the list's end, or a null entry, leaves StrCategory as it was
                // and raises no change.
                if(IOTPlatform.Common.ComConstants.SFJ_Gateway_TypeList.Count > value)
                {
                    ConditionName name = IOTPlatform.Common.ComConstants.SFJ_Gateway_TypeList[value];
                    if(name != null)
                    {
                        StrCategory = name.Name;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrCategory"));
                    }
                }
            }
        }

        public string StrCategory { get; private set; }
    }
}
