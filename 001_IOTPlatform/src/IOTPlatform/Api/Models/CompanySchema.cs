namespace Iiot.Api.Models
{
    /// <summary>
    /// 公司模型
    /// </summary>
    public class CompanySchema
    {
        /// <summary>
        /// 主键
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 企业名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 负责人
        /// </summary>
        public string Director { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 企业URL
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 位置纬度
        /// </summary>
        public double Lat { get; set; }
        /// <summary>
        /// 位置经度
        /// </summary>
        public double Lng { get; set; }
        /// <summary>
        /// 系统名称
        /// </summary>
        public string SysName { get; set; }
        /// <summary>
        /// 模块信息
        /// </summary>
        public int Models { get; set; }
        /// <summary>
        /// 和风天气key
        /// </summary>
        public string WeatherKey { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreatedTime { get; set; }
    }
}
