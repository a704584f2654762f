namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 墨迹天气(阿里云市场)接口返回
    /// </summary>
    public class ALResult<T>
    {
        /// <summary>
        /// 返回码，0 成功
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 返回信息
        /// </summary>
        public string Msg { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T Data { get; set; }
    }
}
