namespace Iiot.Api.Models
{
    /// <summary>
    /// Full video device record, as returned by DescriablizeEntityVideoFromJson. VideoBrif holds a
    /// subset (Id, ComCode, Name, DeviceType, Lng, Lat and Address) plus its own OffAlm and Image.
    /// </summary>
    public class Video
    {
        //<summary>
        ///   主键
        /// </summary>
        public int Id { get; set; }
        //<summary>
        ///   名称
        /// </summary>
        public string Name { get; set; }
        //<summary>
        ///   条码
        /// </summary>
        public string BarCode { get; set; }
        //<summary>
        ///   通信地址
        /// </summary>
        public string ComCode { get; set; }
        //<summary>
        ///   型号
        /// </summary>
        public string Model { get; set; }
        //<summary>
        ///   生产厂
        /// </summary>
        public string Producer { get; set; }
        //<summary>
        ///   经度
        /// </summary>
        public double Lng { get; set; }
        //<summary>
        ///   纬度
        /// </summary>
        public double Lat { get; set; }
        //<summary>
        ///   地址
        /// </summary>
        public string Address { get; set; }
        //<summary>
        ///   安装商
        /// </summary>
        public string Installer { get; set; }
         //<summary>
        ///   安装时间
        /// </summary>
        public string InstallTime { get; set; }
        //<summary>
        ///   设备负责人
        /// </summary>
        public string Principal { get; set; }
        //<summary>
        ///   负责人电话
        /// </summary>
        public string Phone { get; set; }
        //<summary>
        ///   设备类型
        /// </summary>
        public string DeviceType { get; set; }
        //<summary>
        ///   通信协议
        /// </summary>
        public string Protocol { get; set; }
        //<summary>
        ///   URL
        /// </summary>
        public string Url { get; set; }
        //<summary>
        ///   公司
        /// </summary>
        public int CompanyId { get; set; }
        //<summary>
        ///   说明
        /// </summary>
        public string Description { get; set; }
        //<summary>
        ///   创建时间
        /// </summary>
        public string CreatedTime { get; set; }
        /// <summary>
        /// Ip and Port have no note. They are separate from Url and ComCode, and Port is a plain
        /// int with no range limit in this model. Channel below is likewise an int, while Serial is
        /// text.
        /// </summary>
        public string Ip { get; set; }
        public int Port { get; set; }
        //<summary>
        ///   用于萤石App的敞亮授权
        /// </summary>
        public string AppKey { get; set; }
        //<summary>
        ///   用于萤石App的敞亮授权
        /// </summary>
        public string AppSecret { get; set; }
        //<summary>
        ///   通道序列号
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 通道号
        /// </summary>
        public int Channel { get; set; }
    }
}
