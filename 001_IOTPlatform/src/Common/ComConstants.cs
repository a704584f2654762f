/*
 * Holds the app's shared constants: device group names, message keys, alarm level names and
 * colours, refresh intervals, and lookup tables of id and name pairs for the water-fertilizer
 * machine screens. Most members are compile-time constants or static readonly values built once,
 * when the class is first used. ServerUrl is the only logic: it rewrites a server address from an
 * environment variable when that variable is set. The message key properties are the strings that
 * pages pass to MessagingCenter, so a sender and a subscriber only meet when both use the same
 * property.
 */
using System;
using System.Collections.Generic;
using IOTPlatform.Pages.Me;
using Xamarin.Forms;

namespace IOTPlatform.Common
{
    /// <summary>
    /// Summary description for ComConstants
    /// </summary>
    public static class ComConstants
    {
        #region const
        /// <summary>
        /// null
        /// </summary>
        public const string NOEXIST = "其他";

        /// <summary>
        /// 首页设备类型分组名称
        /// </summary>
        public const string DevType_First = "温湿度";
        /// <summary>
        /// These device group names follow DevType_First; being const strings, they are copied into
        /// calling code at build time, so a change only takes effect once the code that uses them
        /// is rebuilt.
        /// </summary>
        public const string DevType_Second = "控制器";
        public const string DevType_Third = "采集器";
        public const string DevType_Four = "PLC设备";
        /// <summary>
        /// url
        /// </summary>
        public const string url = "url";
        /// <summary>
        /// headers
        /// </summary>
        public const string headers = "headers";

        /// <summary>
        /// methodType
        /// </summary>
        public const string methodType = "put";
        /// <summary>
        /// methodName
        /// </summary>
        public const string methodName = "methodName";
        /// <summary>
        /// parameters
        /// </summary>
        public const string parameters = "parameters";

        /// <summary>
        /// usejalbenia
        /// </summary>
        public const bool usejalbenia = false;

        /// <summary>
        /// JsonByJalbeNia
        /// </summary>
        public const string JsonByJalbeNia = "JsonByJalbeNia";

        /// <summary>
        /// 报警等级名称_低
        /// </summary>
        public const string Name_low = "低";
        /// <summary>
        /// 报警等级名称_中
        /// </summary>
        public const string Name_middle = "中";
        /// <summary>
        /// 报警等级名称_高
        /// </summary>
        public const string Name_high = "高";
        /// <summary>
        /// 报警等级名称_严重
        /// </summary>
        public const string Name_Seriou = "严重";

        /// <summary>
        /// 消息
        /// </summary>
        public static string MsgDelete
        {
            get
            {
                // Each message key getter returns a literal equal to its own property name;
                // MessagingCenter matches subscriptions by this string, so renaming the literal
                // breaks every pairing that uses the key.
                return "MsgDelete";
            }
        }

        /// <summary>
        /// 删除视觉系统
        /// </summary>
        public static string MsgDeleteMachine
        {
            get
            {
                return "MsgDeleteMachine";
            }
        }

        /// <summary>
        /// 消息
        /// </summary>
        public static string MsgDeletemSpot
        {
            get
            {
                return "MsgDeletemSpot";
            }
        }

        /// <summary>
        /// 消息
        /// </summary>
        public static string MsgDeleteVideo
        {
            get
            {
                // VideoPage subscribes to this key for messages sent by VideoInfoPage, and it
                // clears the cached video id and leaves the page when one arrives.
                return "MsgDeleteVideo";
            }
        }

        /// <summary>
        /// 报警等级_低
        /// </summary>
        public readonly static Color Color_low = Color.FromRgb(124, 185, 232);
        /// <summary>
        /// 报警等级_中
        /// </summary>
        public readonly static Color Color_middle = Color.FromRgb(244, 177, 131);
        /// <summary>
        /// 报警等级_高
        /// </summary>
        public readonly static Color Color_high = Color.FromRgb(255, 192, 0);
        /// <summary>
        /// 报警等级_严重
        /// </summary>
        public readonly static Color Color_Seriou = Color.FromRgb(255, 0, 0);
        /// <summary>
        /// PLC状态文字颜色：绿（运行）、灰（停止）、红（故障）
        /// </summary>
        public readonly static Color Text_color_lvse = Color.FromRgb(0, 176, 80);
        /// <summary>
        /// Grey marks a stopped PLC.
        /// </summary>
        public readonly static Color Text_color_huise = Color.FromRgb(128, 128, 128);
        /// <summary>
        /// Red marks a PLC fault and has the same RGB value as Color_Seriou.
        /// </summary>
        public readonly static Color Text_color_hongse = Color.FromRgb(255, 0, 0);

        /// <summary>
        /// 自动刷新秒数，服务端刷新间隔2分
        /// </summary>
        public const double RefreshSecond = 2.1;
        /// <summary>
        /// 加载主要时间
        /// </summary>
        public const double Main_RefreshSecond = 5.1;


        /// <summary>
        /// ERROR
        /// </summary>
        public const string ERROR = "ERROR";
        /// <summary>
        /// ERRORID
        /// </summary>
        public const string ERRORID = "ERRORID";

        /// <summary>
        /// 图片查看
        /// </summary>
        public const string CheckPic = "图片查看";

        /// <summary>
        /// 未处理
        /// </summary>
        public const string Untreated = "未处理";

        /// <summary>
        /// 手机接收处理方式
        /// </summary>
        public const string PhoneDispose = "PhoneDispose";

        /// <summary>
        /// AutoUpdate
        /// </summary>
        public const string AutoUpdate = "AutoUpdate";

        /// <summary>
        /// 轮灌倒计时消息
        /// </summary>
        public const string MsgCenter_timeDownPage = "TimeDown";
        #endregion

        /// <summary>
        /// 服务器地址：设置了环境变量 IOTPLATFORM_SERVER 时，用它替换地址中的主机（它带端口时也替换端口）
        /// </summary>
        public static string ServerUrl(string url)
        {
            // The variable is read on every call, so a value set while the app runs applies to the
            // next call.
            string server = Environment.GetEnvironmentVariable("IOTPLATFORM_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                // With no override, the address is returned exactly as given, without being
                // parsed.
                return url;
            }
            // new Uri throws UriFormatException when the variable is not an absolute URI, and that
            // exception reaches the caller.
            Uri to = new Uri(server);
            // Only the scheme and host come from the override; the path, query and port of url are
            // kept for now.
            UriBuilder builder = new UriBuilder(url) { Scheme = to.Scheme, Host = to.Host };
            if (new UriBuilder(url).Uri.IsDefaultPort)
            {
                // A port of -1 tells UriBuilder to use the default port of the new scheme.
                builder.Port = -1;
            }
            if (!to.IsDefaultPort || server.TrimEnd('/').EndsWith(":" + to.Port))
            {
                builder.Port = to.Port;
            }
            // Uri.ToString leaves out the port when it is the scheme's default.
            return builder.Uri.ToString();
        }

        /// <summary>
        /// 推送点位消息类型：开关量为布尔包，模拟量为浮点包
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Digital is 0, Analog is 1 and TempPack is 2.
            /// </summary>
            Digital,
            Analog,
            TempPack,
            /// <summary>
            /// BoolPack and DoublePack are aliases sharing the values 0 and 1, so converting a
            /// value back to its name does not guarantee one particular alias.
            /// </summary>
            BoolPack = Digital,
            DoublePack = Analog
        }

        /// <summary>
        /// 水肥机网关条件选择类型
        /// </summary>
        public enum SFJGatwayConditionType
        {
            /// <summary>
            /// Implicit values run 0, 1 and 2 in declaration order.
            /// </summary>
            GatewayType,
            LinkType,
            Gateway
        }

        /// <summary>
        /// 水肥机网关类别
        /// </summary>
        public static readonly List<ConditionName> SFJ_Gateway_TypeList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "控制网关" },
            new ConditionName { Id = 1, Name = "采集网关" }
        };

        /// <summary>
        /// 水肥机网关与触摸屏的链接方式
        /// </summary>
        public static readonly List<ConditionName> SFJ_Gateway_LinkTypeList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "本地" },
            new ConditionName { Id = 1, Name = "无线云端" }
        };

        /// <summary>
        /// 水肥机普通程序定时方式
        /// </summary>
        public static readonly List<string> SFJ_Program_TimingList = new List<string> { "按周", "单日", "双日", "每天" };

        /// <summary>
        /// 水肥机程序触发条件
        /// </summary>
        public static readonly List<ConditionName> SFJ_ConditionList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "定时" },
            new ConditionName { Id = 1, Name = "湿度" },
            new ConditionName { Id = 2, Name = "光照" },
            new ConditionName { Id = 3, Name = "温度" },
            new ConditionName { Id = 4, Name = "水位" }
        };

        /// <summary>
        /// 水肥机地块状态
        /// </summary>
        public static readonly List<ConditionName> SFJ_Land_StatusList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "湿度过低" },
            new ConditionName { Id = 1, Name = "湿度过高" },
            new ConditionName { Id = 2, Name = "正在灌溉" }
        };

        /// <summary>
        /// 水肥机触发器条件
        /// </summary>
        public static readonly Dictionary<int, ConditionName> SFJ_Alarm_dictValues = new Dictionary<int, ConditionName>
        {
            { 0, new ConditionName { Id = 0, Name = "开关OFF" } },
            { 1, new ConditionName { Id = 1, Name = "开关ON" } },
            { 2, new ConditionName { Id = 2, Name = "数值小于A" } },
            { 3, new ConditionName { Id = 3, Name = "数值大于A" } },
            { 4, new ConditionName { Id = 4, Name = "数值大于A且小于B" } },
            { 5, new ConditionName { Id = 5, Name = "数值小于A或大于B" } },
            { 6, new ConditionName { Id = 6, Name = "数值等于A" } },
            { 7, new ConditionName { Id = 7, Name = "累积值到A" } }
        };

        /// <summary>
        /// 联动控制触发条件
        /// </summary>
        public static readonly Dictionary<int, ConditionName> Link_dictValues = new Dictionary<int, ConditionName>
        {
            { 0, new ConditionName { Id = 0, Name = "下雨关阀" } },
            { 1, new ConditionName { Id = 1, Name = "低于A开阀，高于B关阀" } }
        };

        /// <summary>
        /// LED屏型号
        /// </summary>
        public static readonly Dictionary<string, string> LED_Model = new Dictionary<string, string>
        {
            { "Color1", "单色" },
            { "Color2", "双色" },
            { "Color3", "全彩" }
        };

        /// <summary>
        /// 水肥机报警级别
        /// </summary>
        public static readonly Dictionary<int, ConditionName> SFJ_Alarm_Levels = new Dictionary<int, ConditionName>
        {
            { 0, new ConditionName { Id = 0, Name = Name_low } },
            { 1, new ConditionName { Id = 1, Name = Name_middle } },
            { 2, new ConditionName { Id = 2, Name = Name_high } },
            { 3, new ConditionName { Id = 3, Name = Name_Seriou } }
        };
    }

}
