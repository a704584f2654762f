/*
 * Holds one LED device's list-row data as plain settable properties, plus two read-only strings
 * that format SwitchTime and Brightness for display.
 */
namespace IOTPlatform.Pages.Home.LED
{
    public class LEDLisrtItemModel
    {
        private bool m_isVisible;

        private int m_switchTime;

        public bool ShowTime { get; set; }

        public int RegionCount { get; set; }

        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;
            }
        }

        public bool ShowName { get; set; }

        public int Brightness { get; set; }

        /// <summary>
        /// The setter stores any value unchecked, so zero or negative numbers reach Duration as
        /// they are.
        /// </summary>
        public int SwitchTime
        {
            get
            {
                return m_switchTime;
            }
            set
            {
                m_switchTime = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read from SwitchTime; for example, SwitchTime 5 gives "5 分钟" (minutes).
        /// </summary>
        public string Duration => SwitchTime.ToString() + " 分钟";

        /// <summary>
        /// Rebuilt on every read; Brightness 80 gives "亮度 80".
        /// </summary>
        public string Bright => "亮度 " + Brightness.ToString();

        public int Id { get; set; }

        public string ComCode { get; set; }

        public string Name { get; set; }

        public bool IsOnline { get; set; }

        public string LastDate { get; set; }

        public int PointId { get; set; }

        public int VideoId { get; set; }

       public string DevImage { get; set; }
       
        public string IsState { get; set; }
    }
}
