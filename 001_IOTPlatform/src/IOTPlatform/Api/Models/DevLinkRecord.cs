/*
 * Holds one device link record whose Content setter also picks a display Color from the status
 * text.
 */
namespace Iiot.Api.Models
{
    public class DevLinkRecord
    {
        public string Name { get; set; }
        private string m_content = string.Empty;
        public string Content
        {
            get
            {
                return m_content;
            }
            set
            {
                m_content = value;

                // Color changes only for these two exact strings; any other value, including null,
                // leaves Color as it was.
                if(m_content == "上线")
                {
                    Color = "Green";
                }

                if (m_content == "离线")
                {
                    Color = "Red";
                }
            }
        }
        public string Color { get; set; }
        public int DeviceId { get; set; }
        public string CreatedTime { get; set; }
        public int Status { get; set; }
    }
}
