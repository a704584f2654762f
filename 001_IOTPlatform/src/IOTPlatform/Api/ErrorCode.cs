/*
 * Status codes as an enum, with the same values as ResultStatus.Success and
 * ResultStatus.TokenInvalid.
 */
namespace Iiot.Api.Models
{
    /// <summary>
    /// 接口返回状态码
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        TokenIsInvalid = -2
    }
}
