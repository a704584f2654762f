/*
 * Plain data shapes for timing operations and points, with no behavior beyond one derived range
 * string.
 */
namespace Iiot.Timing.Models
{
    public class PostOperations
    {
        public long Id { get; set; }

        public OperationSpan[] Spans { get; set; }
    }

    public class OperationSpan
    {
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }

        /// <summary>
        /// Recomputed on every read, so "a" and "b" give "a----b".
        /// </summary>
        public string RangeDate => OpenTime + "----" + CloseTime;
    }

    public class PostPoints
    {
        public long DeviceId { get; set; }

        public int Address { get; set; }
    }


    public class PostLEDPoint
    {
        public string Name { get; set; }

        public int PointId { get; set; }
    }
}
