using System;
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
        #endregion

        /// <summary>
        /// 服务器地址：设置了环境变量 IOTPLATFORM_SERVER 时，用它替换地址中的主机（它带端口时也替换端口）
        /// </summary>
        public static string ServerUrl(string url)
        {
            string server = Environment.GetEnvironmentVariable("IOTPLATFORM_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }
            Uri to = new Uri(server);
            UriBuilder builder = new UriBuilder(url) { Scheme = to.Scheme, Host = to.Host };
            if (!to.IsDefaultPort || server.TrimEnd('/').EndsWith(":" + to.Port))
            {
                builder.Port = to.Port;
            }
            return builder.Uri.ToString();
        }

        /// <summary>
        /// 推送点位消息类型：开关量为布尔包，模拟量为浮点包
        /// </summary>
        public enum MessageType
        {
            Digital,
            Analog,
            TempPack,
            BoolPack = Digital,
            DoublePack = Analog
        }
    }

}
