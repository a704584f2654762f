namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 水肥机程序状态
    /// </summary>
    public enum ProgramStatus
    {
        StatusCstIdle = 0
    }
}
