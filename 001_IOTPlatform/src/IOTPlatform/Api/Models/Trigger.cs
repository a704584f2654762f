namespace Iiot.Api.Models
{
    /// <summary>
    /// 报警触发规则
    /// </summary>
    public sealed class Trigger
    {

        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位
        /// </summary>
        public int PointId { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 条件
        /// </summary>
        public int Cdtn { get; set; }
        /// <summary>
        /// 值1
        /// </summary>
        public double Param1 { get; set; }
        /// <summary>
        /// 值2
        /// </summary>
        public double Param2 { get; set; }
        /// <summary>
        /// 是否回差
        /// </summary>
        public bool Store { get; set; }
        /// <summary>
        /// 报警方式
        /// </summary>
        public int AlmMode { get; set; }
        /// <summary>
        /// 启用状态
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// 报警文案
        /// </summary>
        public string AlmCtt { get; set; }
        /// <summary>
        /// 回复文案
        /// </summary>
        public string RsmCtt { get; set; }
        /// <summary>
        /// 是否发起点位联动
        /// </summary>
        public bool Link { get; set; }
        /// <summary>
        /// 联动点位
        /// </summary>
        public int LinkPointId { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string LinkDeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string LinkPointName { get; set; }
        /// <summary>
        /// Value paired with LinkPointId for the linkage flagged by Link. It is text rather than a
        /// number, so boolean and numeric points share this one field and parsing is left to the
        /// reader. The flag named Store above holds the hysteresis switch per its own summary, not
        /// a storage setting.
        /// </summary>
        public string LinkValue { get; set; }
        /// <summary>
        /// 触发状态
        /// </summary>
        public bool Trigged { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreatedTime { get; set; }

    }
}
