/*
 * Holds a point's value, quality byte and time, rewriting boolean text into display words as it is
 * set.
 */
namespace Iiot.Api.Models
{
    public class PointValue
    {
        private string m_value = string.Empty;
        public int Id { get; set; }
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // The match is exact and case-sensitive, so "true" or any other text passes
                // through unchanged.
                if (m_value == "True")
                {
                    m_value = "开";
                }

                if (m_value == "False")
                {
                    m_value = "关";
                }
            }
        }

        public byte Quality { get; set; }
        public string Time { get; set; }
    }
}
