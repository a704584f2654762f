/*
 * LED screen models. LEDValue describes one screen: location, offline alarm flag, region and
 * screen counts, display options, brightness, status and group. LEDDevices is a device entry with
 * alarm flags, group data and linked video and region ids. The only logic is in
 * LEDValue.FontColor, whose setter also fills FontColorString.
 */
namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// LED屏
    /// </summary>
    public class LEDValue
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ComCode { get; set; }

        public string Model { get; set; }

        public double Lng { get; set; }

        public double Lat { get; set; }

        public string Address { get; set; }

        public bool OffAlm { get; set; }

        public int SwitchTime { get; set; }

        public string AcqTime { get; set; }

        public string Protocol { get; set; }

        public int RegionCount { get; set; }

        public int ScreenCount { get; set; }

        /// <summary>
        /// NameColor is a plain int with no matching text property, unlike FontColor below.
        /// </summary>
        public int NameColor { get; set; }

        private int m_fontColor;

        public int FontColor
        {
            get
            {
                return m_fontColor;
            }
            set
            {
                m_fontColor = value;
                // Codes 1 to 7 map to red, green, yellow, blue, purple, cyan and white, so 4 gives
                // "蓝色". Any other code, including 0, leaves FontColorString at its previous value,
                // which is null until a mapped code is set.
                switch (m_fontColor)
                {
                    case 1: { FontColorString = "红色"; break; }
                    case 2: { FontColorString = "绿色"; break; }
                    case 3: { FontColorString = "黄色"; break; }
                    case 4: { FontColorString = "蓝色"; break; }
                    case 5: { FontColorString = "紫色"; break; }
                    case 6: { FontColorString = "青色"; break; }
                    case 7: { FontColorString = "白色"; break; }
                }
            }
        }

        public string FontColorString { get; set; }

        public bool ShowName { get; set; }

        public bool ShowTime { get; set; }

        public int Brightness { get; set; }

        public int Status { get; set; }

        public string GroupName { get; set; }

        public string Image { get; set; }

        public string CreatedTime { get; set; }


    }

    public class LEDDevices
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ComCode { get; set; }

        public double Lng { get; set; }

        public double Lat { get; set; }

        public string Address { get; set; }

        public string DeviceType { get; set; }

        public bool OffAlm { get; set; }

        /// <summary>
        /// DevAlm, DatAlm and OffAlm are three separate flags; none is computed from the others
        /// here.
        /// </summary>
        public bool DevAlm { get; set; }

        public bool DatAlm { get; set; }

        public string Time { get; set; }

        public string Image { get; set; }

        public string GroupName { get; set; }

        public string GroupPath { get; set; }


        public int VideoId { get; set; }

        public int RegionId { get; set; }


    }
}
