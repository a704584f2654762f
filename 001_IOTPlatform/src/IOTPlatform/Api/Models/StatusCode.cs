namespace Iiot.Api.Models
{
    /// <summary>
    /// 接口返回的状态码
    /// </summary>
    public static class StatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const int Ok = 0;

        /// <summary>
        /// 网络异常
        /// </summary>
        public const int NetworkException = -10;
    }
}
