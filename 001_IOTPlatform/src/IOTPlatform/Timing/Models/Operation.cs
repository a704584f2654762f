namespace Iiot.Timing.Models
{
    /// <summary>
    /// 定时计划的操作时段
    /// </summary>
    public class Operation
    {
        /// <summary>
        /// 主键
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 开启时间
        /// </summary>
        public string OpenTime { get; set; }
        /// <summary>
        /// 关闭时间
        /// </summary>
        public string CloseTime { get; set; }
    }
}
