namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 水肥机普通程序
    /// </summary>
    public class SFJCommonProgram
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
        /// 触发方式
        /// </summary>
        public int TriggerMode { get; set; }
        /// <summary>
        /// 定时方式
        /// </summary>
        public int TimingMode { get; set; }
        /// <summary>
        /// 开启时间(分钟)
        /// </summary>
        public int[] OpenTimes { get; set; }
        /// <summary>
        /// 触发点位
        /// </summary>
        public ProgramTriggerPoint[] TriggerPoints { get; set; }
        /// <summary>
        /// 启动值
        /// </summary>
        public double StartValue { get; set; }
        /// <summary>
        /// 停止值
        /// </summary>
        public double StopValue { get; set; }
        /// <summary>
        /// 最大同开阀门数
        /// </summary>
        public int MaxV { get; set; }
        /// <summary>
        /// 雨停：1 下雨停止
        /// </summary>
        public int RainStop { get; set; }
        /// <summary>
        /// 配方
        /// </summary>
        public string FormulaId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 阀门
        /// </summary>
        public ProgramValvePoint[] ValvePoints { get; set; }
    }

    /// <summary>
    /// 水肥机轮灌程序
    /// </summary>
    public class RoundingProgram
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
        /// 触发方式
        /// </summary>
        public int TriggerMode { get; set; }
        /// <summary>
        /// 开始日期 yyyy-MM-dd
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 开始时间(分钟)
        /// </summary>
        public int StartTime { get; set; }
        /// <summary>
        /// 触发点位
        /// </summary>
        public ProgramTriggerPoint[] TriggerPoints { get; set; }
        /// <summary>
        /// 启动值
        /// </summary>
        public double StartValue { get; set; }
        /// <summary>
        /// 停止值
        /// </summary>
        public double StopValue { get; set; }
        /// <summary>
        /// 最大同开阀门数
        /// </summary>
        public int MaxV { get; set; }
        /// <summary>
        /// 循环次数
        /// </summary>
        public int CycleCount { get; set; }
        /// <summary>
        /// 循环间隔(分钟)
        /// </summary>
        public int CycleInterval { get; set; }
        /// <summary>
        /// 配方
        /// </summary>
        public string FormulaId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 雨停：1 下雨停止
        /// </summary>
        public int RainStop { get; set; }
    }

    /// <summary>
    /// 程序阀门点位
    /// </summary>
    public class ProgramValvePoint
    {
        /// <summary>
        /// 点位名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 寄存器
        /// </summary>
        public string Register { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 开启时长(分钟)
        /// </summary>
        public int OpenSpan { get; set; }
        /// <summary>
        /// 循环运行
        /// </summary>
        public int CycleRun { get; set; }
        /// <summary>
        /// 入渗：1 启用
        /// </summary>
        public int Seep { get; set; }
        /// <summary>
        /// 入渗时长
        /// </summary>
        public int SeepSpan { get; set; }
    }

    /// <summary>
    /// 程序触发点位
    /// </summary>
    public class ProgramTriggerPoint
    {
        /// <summary>
        /// 点位名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 寄存器
        /// </summary>
        public string Register { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// 轮灌分组阀门点位
    /// </summary>
    public class RoundingProgramValvePoint
    {
        /// <summary>
        /// 点位名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 寄存器
        /// </summary>
        public string Register { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
    }
}
