namespace Iiot.Api.Models
{
    /// <summary>
    /// 用户模型
    /// </summary>
    public class User
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 登录账户
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// 真实姓名
        /// </summary>
        public string RealName { get; set; }

        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }
        /// <summary>
        /// 相对路径
        /// </summary>
        public string HeadPath { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string Sign { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 微信
        /// </summary>
        public string Wechat { get; set; }
        /// <summary>
        /// 公众号推送
        /// </summary>
        public bool IsPush { get; set; }

        /// <summary>
        /// 用户级别
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 0 禁用 1 启用
        /// </summary>
        public byte Validity { get; set; }
        /// <summary>
        /// Score has no note and is a float, unlike the integer Level. Validity above is a byte
        /// where 0 means disabled and 1 enabled; other values have no stated meaning. Description
        /// is the one text field initialised to empty rather than null.
        /// </summary>
        public float Score { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
    }
}
