/*
 * Irrigation rotation models. Round and RoundPointsList turn numeric codes into display text and
 * colors inside their setters, so those derived properties are only valid after the code
 * properties have been assigned. RoundPointsList also raises PropertyChanged for some derived
 * values so bound views refresh. Its DeviceType must be set before Address, because the Address
 * setter reads it. RoundingTS, RoundingRegionTS and RoundingPointTS nest a plan, its groups and
 * each group's point ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using IOTPlatform.TimeCount;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 滴灌分析数据
    /// </summary>
    public class AckAlarm
    {
        /// <summary>当前状态</summary>
        public int Status { get; set; }

        /// <summary>建议文字</summary>
        public string Content { get; set; }
    }


    /// <summary>
    /// Round(轮灌计划)
    /// </summary>
    public class Round
    {
        /// <summary>
        /// Backing field for Status; its setter keeps StrStatus and StatusColor in step with it.
        /// </summary>
        private int _iStatus;

        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 开始时段
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 完整的起始时间
        /// </summary>
        public string ValieTime
        {
            // Joins the two parts with a space and no parsing, so "2" and "3" give "2 3". A null
            // part becomes empty, leaving only the space on that side.
            get
            {
                return StartDate + " " + StartTime;
            }
        }
        /// <summary>
        /// 最大同开数
        /// </summary>
        public int MaxVCount { get; set; }
        /// <summary>
        /// 间隔
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// 循环次数
        /// </summary>
        public int CycleTimes { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get
            {
                return _iStatus;
            }
            set
            {
                _iStatus = value;
                // Codes 0 to 2 show green, 3 shows red and 4 shows gray, so 3 gives "程序暂停" in red.
                // Any other code leaves StrStatus and StatusColor at their previous values; before
                // any mapped code is set, StrStatus is null and StatusColor is the default Color.
                // No change notification is raised.
                switch (_iStatus)
                {
                    case 0: { StrStatus = "未下发"; StatusColor = Color.Green; break; }
                    case 1: { StrStatus = "等待执行"; StatusColor = Color.Green; break; }
                    case 2: { StrStatus = "正在执行"; StatusColor = Color.Green; break; }
                    case 3: { StrStatus = "程序暂停"; StatusColor = Color.Red; break; }
                    case 4: { StrStatus = "程序结束"; StatusColor = Color.Gray; break; }
                }
            }
        }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int DeviceId { get; set; }
        /// <summary>
        /// 启用状态
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// 轮灌序号
        /// </summary>
        public int RoundIndex { get; set; }
        /// <summary>
        /// 分组序号
        /// </summary>
        public int GroupIndex { get; set; }
        /// <summary>
        /// 动作时间
        /// </summary>
        public string ActTime { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建时间{0:yyyy-MM-dd hh:mm:ss}, DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}"}", HtmlEncode = false)]
        /// </summary>
        public string CreatedTime { get; set; }

        /// <summary>
        /// 字符状态
        /// </summary>
        public string StrStatus { get; set; }


        /// <summary>
        /// 状态颜色
        /// </summary>
        public Color StatusColor { get; set; }

        /// <summary>
        /// 倒计时
        /// </summary>
        public CountDownViewModel TimeDown { get; set; }

    }

    /// <summary>
    /// RoundGroups(轮灌计划分组列表)
    /// </summary>
    public class RoundGroups
    {
        /// <summary>
        /// ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 工作时间（分钟）
        /// </summary>
        public string OpenSpan { get; set; }
        /// <summary>
        /// 启用状态
        /// </summary>
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// RoundPoints(轮灌计划分组点位列表)
    /// </summary>
    public class RoundPoints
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
        /// 设备识别码
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 设备类型ID
        /// </summary>
        public int Typeid { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int Deviceid { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 轮灌序号
        /// </summary>
        public int OrderNo { get; set; }
        /// <summary>
        /// 点位ID
        /// </summary>
        public int PointId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }


    }

    /// <summary>
    /// Bindable point row. Unlike RoundPoints, it raises PropertyChanged for ValueString,
    /// ValueColor and UpdateTime, and it derives OpenName, status text and value text from raw
    /// codes.
    /// </summary>
    public class RoundPointsList : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared instance returned by GetInstance. The class has no declared constructor, so its
        /// implicit public one still lets callers create other instances.
        /// </summary>
        private static readonly RoundPointsList s_instance = new RoundPointsList();
        private string m_deviceType = string.Empty;

        private int m_address;

        private string m_value;

        private string m_updateTime = string.Empty;

        private int m_Status;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// 设备识别码
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 设备类型ID
        /// </summary>
        public int Typeid { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int Deviceid { get; set; }
        /// <summary>
        /// 轮灌序号
        /// </summary>
        public int OrderNo { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public int Address
        {
            get
            {
                return m_address;
            }
            set
            {
                m_address = value;

                // Reads DeviceType as it is at this moment. If DeviceType is set afterwards,
                // OpenName is not recomputed; with the initial empty DeviceType it falls to the
                // default "控制器".
                switch (DeviceType)
                {
                    // Addresses 0 to 5 map to path 1 or 2 at 30, 60 or 90 degrees, so 4 gives "2路
                    // 60°". Any other address leaves OpenName unchanged.
                    case "双控电动阀":
                        {
                            switch (m_address)
                            {
                                case 0: { OpenName = "1路 30°"; break; }
                                case 1: { OpenName = "1路 60°"; break; }
                                case 2: { OpenName = "1路 90°"; break; }
                                case 3: { OpenName = "2路 30°"; break; }
                                case 4: { OpenName = "2路 60°"; break; }
                                case 5: { OpenName = "2路 90°"; break; }
                            }
                            break;
                        }

                    // Addresses 0 to 2 give 30, 60 or 90 degrees. Other addresses leave OpenName
                    // unchanged.
                    case "无线电动阀":
                        {
                            switch (m_address)
                            {
                                case 0: { OpenName = "30°"; break; }
                                case 1: { OpenName = "60°"; break; }
                                case 2: { OpenName = "90°"; break; }
                            }
                            break;
                        }

                    case "三通电动球阀":
                        {
                            // Only 0 means left-open; every other address, including negatives, is
                            // treated as right-open.
                            var strOpen = m_address == 0 ? "左开" : "右开";
                            OpenName = strOpen;
                            break;
                        }
                    case "双控电磁阀":
                        {
                            // Only 0 selects path 1; every other address selects path 2. The pump
                            // case below uses the same rule.
                            var stropen = m_address == 0 ? "1路" : "2路";
                            OpenName = stropen;
                            break;
                        }
                    case "双控水泵":
                        {
                            var strOpen = m_address == 0 ? "1路" : "2路";
                            OpenName = strOpen;
                            break;
                        }
                    default:
                        {
                            // Any other device type, including the initial empty string or null,
                            // is shown as a plain controller.
                            OpenName = "控制器";
                            break;
                        }
                }
            }
        }


        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
        {
            get
            {
                return m_deviceType;
            }
            set
            {
                m_deviceType = value;
            }
        }

        /// <summary>
        /// 开关名称
        /// </summary>
        public string OpenName { get; set; }

        /// <summary>
        /// 点位ID
        /// </summary>
        public int PointId { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get
            {
                return m_Status;
            }
            set
            {
                m_Status = value;
                // Only 0 counts as normal with green; every other status code gives the abnormal
                // text and red. No PropertyChanged is raised here, so bound views do not refresh
                // for a status change.
                if (m_Status == 0)
                {
                    StatusString = "正常";
                    StatusColor = "Green";
                }
                else
                {
                    StatusString = "异常";
                    StatusColor = "Red";
                }
            }
        }

        /// <summary>
        /// 状态描述
        /// </summary>
        public string StatusString { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // Only "1" or "true" in any letter case count as on. null, "0", "false" and any
                // other text all count as off with the blue color. The null check comes first so
                // that ToLower is never called on null.
                if (m_value != null && (m_value.Equals("1") || m_value.ToLower().Equals("true")))
                {
                    ValueString = "开";
                    ValueColor = "Green";
                }
                else
                {
                    ValueString = "关";
                    ValueColor = "#00a0ea";
                }
                // Notifies the two derived properties rather than Value itself, since views bind
                // to the display text and color.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueString"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueColor"));
            }
        }

        /// <summary>
        /// 值描述
        /// </summary>
        public string ValueString { get; set; }

        public string ValueColor { get; set; }

        /// <summary>
        /// Always returns the same static instance.
        /// </summary>
        public static RoundPointsList GetInstance()
        {
            return s_instance;
        }

        /// <summary>
        /// Held as a color-name string for binding, unlike Round.StatusColor, which is a
        /// Xamarin.Forms Color.
        /// </summary>
        public string StatusColor { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime
        {
            get
            {
                return m_updateTime;
            }
            set
            {
                m_updateTime = value;
                // Raised for UpdateTime itself, unlike Value, which notifies only its derived
                // properties.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UpdateTime"));
            }
        }


    }

    /// <summary>
    /// Plan payload with its groups nested inside. Status here is a plain int with no text or color
    /// mapping, unlike Round.
    /// </summary>
    public class RoundingTS
    {
        /// <summary>轮灌计划ID</summary>
        public long Id { get; set; }
        /// <summary>名称</summary>
        public string Name { get; set; }
        /// <summary>开始日期</summary>
        public string StartDate { get; set; }
        /// <summary>开始时间</summary>
        public string StartTime { get; set; }
        /// <summary>最大同开数</summary>
        public int MaxVCount { get; set; }
        /// <summary>轮灌循环次数</summary>
        public int CycleTimes { get; set; }
        /// <summary>轮灌分组之间的间隔时间</summary>
        public int Interval { get; set; }

        /// <summary>轮灌计划状态</summary>
        public int Status { get; set; }
        /// <summary>当前轮次</summary>
        public int RoundIndex { get; set; }
        /// <summary>当前分组在该次轮灌中的序号</summary>
        public int GroupIndex { get; set; }
        /// <summary>动作时间</summary>
        public string ActTime { get; set; }

        /// <summary>组</summary>
        public RoundingRegionTS[] Groups { get; set; }
    }

    /// <summary>
    /// Points starts as an empty list, so new groups can add points without a null check. OpenSpan
    /// is text here, not a number.
    /// </summary>
    public class RoundingRegionTS
    {
        /// <summary>ID</summary>
        public long Id { get; set; }
        /// <summary>名称</summary>
        public string Name { get; set; }
        /// <summary>工作时间（分钟）</summary>
        public string OpenSpan { get; set; }
        /// <summary>阀门</summary>
        public List<RoundingPointTS> Points { get; set; } = new List<RoundingPointTS>();
    }

    /// <summary>
    /// Innermost level: one group entry holding only an id and the point id.
    /// </summary>
    public class RoundingPointTS
    {
        /// <summary>ID</summary>
        public long Id { get; set; }
        /// <summary>点位ID</summary>
        public int PointId { get; set; }
    }
}
