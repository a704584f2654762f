/*
 * Plain record of a timing plan: id, name, start and end date strings, a mode number, an enabled
 * flag and a creation time.
 */
namespace IOTPlatform.Model
{
    public class TimingPlanDate
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int Mode { get; set; }
        public bool IsEnabled { get; set; }
        public string CreatedTime { get; set; }
    }
}
