/*
 * Two static classes of int status codes. Several names share a value: 0 for every success name,
 * and -2 for both TokenInvalid and Timeout. Names with the same value cannot both be case labels
 * in one switch.
 */
namespace Iiot.Api
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public static class ResultStatus
    {
        public const int Successful = 0;
        public const int Success = 0;
        public const int NoError = 0;
        public const int TokenInvalid = -2;
        public const int Timeout = -2;
    }

    /// <summary>
    /// 接口返回状态
    /// </summary>
    public static class Status
    {
        public const int OK = 0;
        public const int Session_Expired = -2;
        public const int Network_Exception = -10;
    }
}
