/*
 * Holds one map point's latitude, longitude and address, plus a sequence number whose setter
 * rebuilds a display label.
 */
namespace IOTPlatform.Pages.Map
{
    /// <summary>
    /// 地图使用列表
    /// </summary>
    public class Maplist
    {

        /// <summary>
        /// 坐标纬度
        /// </summary>
        public double Lat { get; set; }

        /// <summary>
        /// 坐标经度
        /// </summary>
        public double Lng { get; set; }

        /// <summary>
        /// 坐标地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Starts at 1, but CountString stays null until Count is assigned, since the initializer
        /// bypasses the setter.
        /// </summary>
        private int m_count = 1;
        public int Count
        {
            get => m_count;
            set
            {
                m_count = value;
                // For example, setting Count to 3 gives the prefix followed by " 3".
                CountString = $"坐标 {m_count.ToString()}";
            }
        }

        public string CountString { get; set; }
    }
}
