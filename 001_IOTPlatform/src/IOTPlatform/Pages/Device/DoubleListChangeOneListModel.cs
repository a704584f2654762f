/*
 * Plain data row holding one time string and six float readings taken at the same moment, one per
 * layer.
 */
namespace IOTPlatform.Pages.Device
{
    /// <summary>
    /// 六层测点同一时刻的数据行
    /// </summary>
    public class DoubleListChangeOneListModel
    {
        public string Time { get; set; }
        public float Value1 { get; set; }
        public float Value2 { get; set; }
        public float Value3 { get; set; }
        public float Value4 { get; set; }
        public float Value5 { get; set; }
        public float Value6 { get; set; }
    }
}
