/*
 * Id and name pair for one condition choice.
 */
namespace IOTPlatform.Pages.Me
{
    /// <summary>
    /// 条件名称
    /// </summary>
    public class ConditionName
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
