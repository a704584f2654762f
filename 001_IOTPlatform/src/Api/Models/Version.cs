using System;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// APP版本数据对象
    /// </summary>
    public class VersionModel
    {
        /// <summary>返回状态 1：没有更新；2：关闭更新；3：正常发布；4：灰度发布；5：强行更新</summary>
        public int Status { get; set; }
        /// <summary>追踪Id</summary>
        public string TrackId { get; set; }

        /// <summary>追踪视图的Url</summary>
        public string TrackViewUrl { get; set; }

        /// <summary>追踪名称</summary>
        public string TrackName { get; set; }

        /// <summary>版本</summary>
        public string Version { get; set; }

        /// <summary>构建KEY</summary>
        public string BuildKey { get; set; }

        /// <summary>构建类型</summary>
        public string BuildType { get; set; }

        /// <summary>构建名称</summary>
        public string BuildName { get; set; }

        /// <summary>构建版本</summary>
        public string BuildVersion { get; set; }

        /// <summary>构建版本号</summary>
        public string BuildVersionNo { get; set; }

        /// <summary>构建URL</summary>
        public string BuildShortcutUrl { get; set; }
    }

    /// <summary>
    /// 查询的到的App版本结果
    /// </summary>
    public class VersionResult
    {
        /// <summary>错误码</summary>
        public int Code { get; set; }

        /// <summary>错误信息</summary>
        public string Message { get; set; }

        /// <summary>版本数据</summary>
        public VersionModel Data { get; set; }
    }

    /// <summary>
    /// 手机返回的版本模型
    /// </summary>
    public class AppVersion
    {
        /// <summary>ID</summary>
        public int Id { get; set; }

        /// <summary>包名 iosMonKey=IOS猕猴祭、androidMonKey=安卓猕猴祭、iosTimingKey=IOC定时、androidTimingKey=安卓定时、iosIOTKey=物联网管控--IOS、androidIOTKey=物联网管控--安卓</summary>
        public string PkgName { get; set; }
        /// <summary>版本号</summary>
        public string Version { get; set; }
        /// <summary>创建时间{0:yyyy-MM-dd hh:mm:ss}, DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}"}", HtmlEncode = false)]</summary>
        public string CreatedTime { get; set; }
    }
}
