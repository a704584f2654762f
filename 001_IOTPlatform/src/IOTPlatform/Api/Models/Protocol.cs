namespace Iiot.Api.Models
{
    /// <summary>
    /// Mode is free text. Its expected values, CS and SC, are only documented and not enforced by a
    /// type.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 工作方式：CS客户端 、SC服务端
        /// </summary>
        public string Mode { get; set; }

        /// <summary>
        /// 服务器地址
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 介绍
        /// </summary>
        public string Description { get; set; }
    }
}
