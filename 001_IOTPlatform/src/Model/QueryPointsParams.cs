/*
 * Groups an array of point ids with start and end times kept as unparsed strings.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 查询点号的参数
    /// </summary>
    public class QueryPointsParams
    {
        public int[] Ids { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }
    }
}
