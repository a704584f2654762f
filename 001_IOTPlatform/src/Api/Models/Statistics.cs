using System;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 统计
    /// </summary>
    public class Statistics
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位ID
        /// </summary>
        public int PointId { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 计算类型
        /// </summary>
        public int StsType { get; set; }
        /// <summary>
        /// 计时开关设备点位ID
        /// </summary>
        public int SwitchId { get; set; }
        /// <summary>
        /// 计时开关名称
        /// </summary>
        public string SwitchName { get; set; }
        /// <summary>
        /// 计算公式
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 今日值
        /// </summary>
        public double TodayValue { get; set; }
    }

    /// <summary>
    /// 按小时统计返回
    /// </summary>
    public class TimeValue
    {
        /// <summary>开始时间</summary>
        public string StartTime { get; set; }

        /// <summary>结束时间</summary>
        public string EndTime { get; set; }

        /// <summary>时间段</summary>
        public string Span { get; set; }

        /// <summary>值</summary>
        public double Value { get; set; }

        /// <summary>单位</summary>
        public string Unit { get; set; }
    }

    /// <summary>
    /// 按天统计返回
    /// </summary>
    public class DayValue
    {
        /// <summary>Day</summary>
        public string Day { get; set; }

        /// <summary>时间段</summary>
        public string Span { get; set; }

        /// <summary>开关次数</summary>
        public int Times { get; set; }

        /// <summary>值</summary>
        public double Value { get; set; }

        /// <summary>单位</summary>
        public string Unit { get; set; }
    }




}
