using IOTPlatform.Api.Models;
using System;
using Xamarin.Forms;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 定时(控制器定时任务)
    /// </summary>
    public class TimingPrograms
    {
        private int m_status;
        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 网关ID
        /// </summary>
        public int GatewayId { get; set; }
        /// <summary>
        /// 网关MAC
        /// </summary>
        public string GatewayMac { get; set; }
        /// <summary>
        /// 定时循环方式
        /// </summary>
        public int WeekMode { get; set; }
        /// <summary>
        /// 状态显示
        /// </summary>
        public string StatusString { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
                // Only 0, 1 and 2 are mapped; other codes leave StatusString at its previous text,
                // or null if never set.
                switch(m_status)
                {
                    case 0: { StatusString = "未下发"; break; }
                    case 1: { StatusString = "启动"; break; }
                    case 2: { StatusString = "停止"; break; }
                }
            }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建时间{0:yyyy-MM-dd hh:mm:ss}, DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}"}", HtmlEncode = false)]
        /// </summary>
        public string CreatedTime { get; set; }
    }

    /// <summary>
    /// 定时(控制器定时任务)
    /// </summary>
    public class TimingItem
    {
        /// <summary>
        /// ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// OpenTimeStr is derived only by the OpenTime setter; its private set keeps the two in
        /// step.
        /// </summary>
        private int m_openTime;
        /// <summary>
        /// 开启时间
        /// </summary>
        public int OpenTime
        {
            get
            {
                return m_openTime;
            }
            set
            {
                m_openTime = value;
                // OpenTime is minutes after midnight: 510 gives "08:30". There is no range check,
                // so 1500 gives "25:00" and -30 gives "00:-30".
                OpenTimeStr = string.Format("{0:00}:{1:00}", m_openTime / 60, m_openTime % 60);
            }
        }
        /// <summary>
        /// 开启时长
        /// </summary>
        public int OpenSpan { get; set; }
        /// <summary>
        /// 通道
        /// </summary>
        public int Channel { get; set; }
        /// <summary>
        /// 点位Id
        /// </summary>
        public long PointId { get; set; }

        /// <summary>
        /// 开启时间字符串
        /// </summary>
        public string OpenTimeStr { get; private set; }
    }

    /// <summary>
    /// Value is a short, and BgColr uses the Xamarin.Forms Color type, tying this model to that
    /// library.
    /// </summary>
    public class TimingLocal
    {
        /// <summary>
        /// 对应的值
        /// </summary>
        public short Value { get; set; }

        /// <summary>
        /// 显示的值
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 定时任务ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color BgColr { get; set; }

        /// <summary>
        /// 开启时间的索引
        /// </summary>
        public int Index { get; set; }
    }
}
