namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// Linkage(联动列表)
    /// </summary>
    public class Link
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 点位ID
        /// </summary>
        public int PointId { get; set; }
        /// <summary>
        /// 条件
        /// </summary>
        public int Condition { get; set; }
        /// <summary>
        /// 输入值1
        /// </summary>
        public float Param1 { get; set; }
        /// <summary>
        /// 输入值2
        /// </summary>
        public float Param2 { get; set; }
        /// <summary>
        /// 报警方式
        /// </summary>
        public int AlarmMode { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 创建时间{0:yyyy-MM-dd hh:mm:ss}, DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}"}", HtmlEncode = false)]
        /// </summary>
        public string CreatedTime { get; set; }

        /// <summary>
        /// 点位
        /// </summary>
        public LinkPoint[] linkPoints { get; set; }

    }

    /// <summary>
    /// Linkage LinkPoint(联动列表LinkPoint)
    /// </summary>
    public class LinkPoint
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 点位ID
        /// </summary>
        public int PointId { get; set; }

    }

    /// <summary>
    /// Linkage(联动列表)
    /// </summary>
    public class LinkageBrif
    {
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 条件
        /// </summary>
        public int Condition { get; set; }
        /// <summary>
        /// 输入值1
        /// </summary>
        public float Param1 { get; set; }
        /// <summary>
        /// 输入值2
        /// </summary>
        public float Param2 { get; set; }
        /// <summary>
        /// 报警方式
        /// </summary>
        public int AlarmMode { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
