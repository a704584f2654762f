namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 轮灌分组
    /// </summary>
    public class SFJRoundingGroup
    {
        /// <summary>
        /// Id is a long here, and ValvePoints stays null until assigned, so check it before
        /// iterating.
        /// </summary>
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 工作时间
        /// </summary>
        public int OpenSpan { get; set; }

        /// <summary>
        /// 阀门
        /// </summary>
        public RoundingProgramValvePoint[] ValvePoints { get; set; }
    }

    /// <summary>
    /// 控制器
    /// </summary>
    public class SFJValvePointInput
    {
        public string Name { get; set; }

        /// <summary>
        /// 流量 m3/h
        /// </summary>
        public float Flow { get; set; }
    }
}
