/*
 * A single success code, 0, the same value as ResultStatus.Success and Status.OK.
 */
namespace Iiot.Api
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public static class OperatingStatus
    {
        public const int Successfully = 0;
    }
}
