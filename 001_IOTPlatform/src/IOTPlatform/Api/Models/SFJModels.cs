using Iiot.Api.Models;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 水肥机网关
    /// </summary>
    public class SFJGateway
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 网关名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 网关Mac
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// 与触摸屏通讯方式：0 本地 1 无线云端
        /// </summary>
        public int LinkMode { get; set; }
        /// <summary>
        /// 本地串口号
        /// </summary>
        public int SerialPort { get; set; }
        /// <summary>
        /// 离线超时
        /// </summary>
        public int OfflineLimit { get; set; }
        /// <summary>
        /// 网关类别
        /// </summary>
        public int Category { get; set; }
    }

    /// <summary>
    /// 未关联的网关
    /// </summary>
    public class SFJGatewayBrif
    {
        /// <summary>
        /// 网关名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 网关Mac
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// 离线超时
        /// </summary>
        public int OfflineLimit { get; set; }
    }

    /// <summary>
    /// 网关下的设备
    /// </summary>
    public class SFJDeviceBrif
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// 最后通讯时间
        /// </summary>
        public string LastTime { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderNo { get; set; }
    }

    /// <summary>
    /// 网关添加设备
    /// </summary>
    public class SFJDeviceInput
    {
        /// <summary>
        /// 网关Mac
        /// </summary>
        public string Gateway { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备Mac
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// 设备类型ID
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// 数据模板ID
        /// </summary>
        public int TempletId { get; set; }
    }

    /// <summary>
    /// 设备及其点位
    /// </summary>
    public class DeviceWithPoints
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get; set; }
        /// <summary>
        /// 离线报警
        /// </summary>
        public bool OffAlm { get; set; }
        /// <summary>
        /// 视频ID
        /// </summary>
        public int VideoId { get; set; }
        /// <summary>
        /// 电量
        /// </summary>
        public int Power { get; set; }
        /// <summary>
        /// 信号
        /// </summary>
        public int Signal { get; set; }
        /// <summary>
        /// 点位
        /// </summary>
        public IotPoint[] Points { get; set; }
    }

    /// <summary>
    /// 数据模板
    /// </summary>
    public class DataTempletBrif
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 阀门点位
    /// </summary>
    public class SFJValvePoint
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 阀门名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 流量 m3/h
        /// </summary>
        public float Flow { get; set; }
    }

    /// <summary>
    /// 控制点位
    /// </summary>
    public class SFJDevicePoint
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
    /// 配方
    /// </summary>
    public class Formula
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
        /// EC值
        /// </summary>
        public double EcValue { get; set; }
        /// <summary>
        /// PH值
        /// </summary>
        public double PhValue { get; set; }
        /// <summary>
        /// 搅拌时间
        /// </summary>
        public int StirTime { get; set; }
        /// <summary>
        /// 肥桶
        /// </summary>
        public int Bucket { get; set; }
    }

    /// <summary>
    /// 地块
    /// </summary>
    public class SFJLand
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 地块名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 种植作物
        /// </summary>
        public string Crop { get; set; }
        /// <summary>
        /// 土壤类型
        /// </summary>
        public string SoilType { get; set; }
        /// <summary>
        /// 面积(亩)
        /// </summary>
        public double Area { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderNo { get; set; }
        /// <summary>
        /// 状态(位)：0 湿度低 1 湿度高 2 灌溉中
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 湿度下限
        /// </summary>
        public double LowHumi { get; set; }
        /// <summary>
        /// 湿度上限
        /// </summary>
        public double HighHumi { get; set; }
        /// <summary>
        /// 湿度点位
        /// </summary>
        public SFJLandPoint[] Points { get; set; }
    }

    /// <summary>
    /// 地块点位
    /// </summary>
    public class SFJLandPoint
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
    /// 水肥机报警触发器
    /// </summary>
    public class SFJTrigger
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
        /// 设备识别码
        /// </summary>
        public string DeviceCode { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 点位名称
        /// </summary>
        public string PointName { get; set; }
        /// <summary>
        /// 点位寄存器
        /// </summary>
        public string PointRegister { get; set; }
        /// <summary>
        /// 条件
        /// </summary>
        public int Cdtn { get; set; }
        /// <summary>
        /// 值1
        /// </summary>
        public double ParamA { get; set; }
        /// <summary>
        /// 值2
        /// </summary>
        public double ParamB { get; set; }
        /// <summary>
        /// 报警级别
        /// </summary>
        public int AlarmLevel { get; set; }
        /// <summary>
        /// 启用状态：0 未启用 1 启用
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// 水肥机日志
    /// </summary>
    public class SFJLog
    {
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public string Time { get; set; }
    }

    /// <summary>
    /// 阀门灌溉统计
    /// </summary>
    public class SFJValveStatistic
    {
        /// <summary>
        /// 阀门名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 灌溉时长(秒)
        /// </summary>
        public int Span { get; set; }
        /// <summary>
        /// 灌溉量(m³)
        /// </summary>
        public double Flow { get; set; }
    }

    /// <summary>
    /// 程序灌溉统计
    /// </summary>
    public class SFJProgramStatistic
    {
        /// <summary>
        /// 程序执行记录ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 程序名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 灌溉时长(秒)
        /// </summary>
        public int Span { get; set; }
        /// <summary>
        /// 灌溉量(m³)
        /// </summary>
        public double Flow { get; set; }
        /// <summary>
        /// 设计灌溉量(m³)
        /// </summary>
        public double DesignFlow { get; set; }
        /// <summary>
        /// 湿度
        /// </summary>
        public string Humidity { get; set; }
        /// <summary>
        /// 停止原因
        /// </summary>
        public string StopReason { get; set; }
        /// <summary>
        /// 灌溉模式
        /// </summary>
        public string IrrigateMode { get; set; }
    }

    /// <summary>
    /// 程序执行记录
    /// </summary>
    public class SFJProgramRecord
    {
        /// <summary>
        /// 各阀门灌溉统计
        /// </summary>
        public SFJValveStatistic[] ValveStatistics { get; set; }
    }

    /// <summary>
    /// 水肥机配置
    /// </summary>
    public class WfmConfig
    {
        /// <summary>
        /// 流量计
        /// </summary>
        public bool FlowMeter { get; set; }
        /// <summary>
        /// 过滤器
        /// </summary>
        public bool Filter { get; set; }
        /// <summary>
        /// 压力表
        /// </summary>
        public bool PressureGauge { get; set; }
        /// <summary>
        /// PH1
        /// </summary>
        public bool PH1 { get; set; }
        /// <summary>
        /// PH2
        /// </summary>
        public bool PH2 { get; set; }
        /// <summary>
        /// EC1
        /// </summary>
        public bool EC1 { get; set; }
        /// <summary>
        /// EC2
        /// </summary>
        public bool EC2 { get; set; }
        /// <summary>
        /// 注肥泵延时时间(分钟)
        /// </summary>
        public string PumpDelay { get; set; }
        /// <summary>
        /// 肥料桶容量(L)
        /// </summary>
        public string TankVolume { get; set; }
        /// <summary>
        /// 酸通道
        /// </summary>
        public bool AcidChannel { get; set; }
        /// <summary>
        /// A肥通道
        /// </summary>
        public bool AChannel { get; set; }
        /// <summary>
        /// B肥通道
        /// </summary>
        public bool BChannel { get; set; }
        /// <summary>
        /// C肥通道
        /// </summary>
        public bool CChannel { get; set; }
        /// <summary>
        /// D肥通道
        /// </summary>
        public bool DChannel { get; set; }
        /// <summary>
        /// E肥通道
        /// </summary>
        public bool EChannel { get; set; }
        /// <summary>
        /// F肥通道
        /// </summary>
        public bool FChannel { get; set; }
        /// <summary>
        /// G肥通道
        /// </summary>
        public bool GChannel { get; set; }
        /// <summary>
        /// H肥通道
        /// </summary>
        public bool HChannel { get; set; }
    }
}
