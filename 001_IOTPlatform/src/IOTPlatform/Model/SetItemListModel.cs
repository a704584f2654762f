/*
 * Bindable row for a configured alarm item, where Used and AlmMode are turned into display text as
 * they are set.
 */
using IOTPlatform.Utils;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class SetItemListModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Criteria { get; set; }
        public string Linkage { get; set; }
        public string Save { get; set; }
        public int DeviceId { get; set; }
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public int Id { get; set; }

        private bool m_isUsed = false;
        public bool Used
        {
            get { return m_isUsed;}
            set
            {
                m_isUsed = value;
                // true shows 开启 and false 关闭. StrUsed stays null until Used is first set, even
                // though the flag starts false.
                StrUsed = value ? "开启" : "关闭";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrUsed"));
            }
        }
        public string StrUsed { get; set; }
        public string StrAlmModel { get; set; }

        private int m_model = 0;
        public int AlmMode
        {
            get { return m_model; }
            set
            {
                m_model = value;
                // Rebuilds the text from scratch. Concatenating onto null treats it as empty, so
                // the first match needs no separator.
                StrAlmModel = null;
                // 处理报警方式字符串
                if (BitUtils.GetBitValue(m_model, 0))
                {
                    StrAlmModel += "APP";
                }
                // Later channels get a comma only when text is already present. With none of the
                // three bits set, StrAlmModel stays null.
                if (BitUtils.GetBitValue(m_model, 1))
                {
                    if (StrAlmModel != null && StrAlmModel.Length > 0)
                    {
                        StrAlmModel += ",";
                    }
                        
                    StrAlmModel += "短信";
                }
                if (BitUtils.GetBitValue(m_model, 2))
                {
                    if (StrAlmModel != null && StrAlmModel.Length > 0)
                    {
                        StrAlmModel += ",";
                    }
                        
                    StrAlmModel += "邮件";
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrAlmModel"));
            }
        }
    }
}
