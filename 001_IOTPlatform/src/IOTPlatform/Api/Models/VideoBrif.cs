namespace Iiot.Api.Models
{
    public class VideoBrif
    {
        /// <summary>
        /// Image stays null until DeviceType is first assigned.
        /// </summary>
        private string m_deviceType = string.Empty;
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 通信编码
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string DeviceType
        {
            get
            {
                return m_deviceType;
            }
            // Setting DeviceType also sets Image: exactly 枪机 gives videostick.png, and anything
            // else, including null or empty, gives videoball.png. Setting Image afterwards
            // overrides it, and setting DeviceType again resets it.
            set
            {
                m_deviceType = value;
                Image = m_deviceType == "枪机" ? "videostick.png" : "videoball.png";
            }
        }
        /// <summary>
        /// 经度
        /// </summary>
        public double Lng { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public double Lat { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 设备离线报警
        /// </summary>
        public bool OffAlm { get; set; }
        /// <summary>
        /// 关联图片地址
        /// </summary>
        public string Image { get; set; }
    }
}
