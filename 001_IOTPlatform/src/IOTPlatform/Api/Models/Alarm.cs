namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 实时报警
    /// </summary>
    public class RealAlarm
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 报警时间
        /// </summary>
        public string AlarmTime { get; set; }
        /// <summary>
        /// 报警类别
        /// </summary>
        public int Category { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 报警级别
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 报警来源
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// 历史报警
    /// </summary>
    public class HistAlarm : RealAlarm
    {
        /// <summary>
        /// 处理状态：0 未处理 1 已处理
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 处理人
        /// </summary>
        public string AckName { get; set; }
        /// <summary>
        /// 处理内容
        /// </summary>
        public string AckContent { get; set; }
        /// <summary>
        /// 处理时间
        /// </summary>
        public string AckTime { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 报警文案
        /// </summary>
        public string AlarmContent { get; set; }
        /// <summary>
        /// 恢复时间
        /// </summary>
        public string RsmTime { get; set; }
    }

    /// <summary>
    /// 水肥机报警
    /// </summary>
    public class SFJAlarm
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 报警时间
        /// </summary>
        public string Time { get; set; }
        /// <summary>
        /// 报警类别
        /// </summary>
        public int Category { get; set; }
        /// <summary>
        /// 报警类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 报警级别
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 报警来源
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        public string Content { get; set; }
    }
}
