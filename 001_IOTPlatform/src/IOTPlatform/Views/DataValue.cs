/*
 * One chart point: a float value and its time as text.
 */
namespace zaldeVia.Views
{
    /// <summary>
    /// 图表数据点
    /// </summary>
    public class DataValue
    {
        public float Value { get; set; }
        public string Time { get; set; }
    }
}
