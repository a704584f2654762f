/*
 * Holds an asynchronously loaded point model for binding; that model carries a single point's data
 * in one property.
 */
using IOTPlatform.Model;

namespace IOTPlatform.ViewModels
{
    /// <summary>
    /// 杀虫灯测点
    /// </summary>
    public class KillLampPointViewModel
    {
        public NotifyTaskCompletion<KillLampPointModel> ModelResult { get; set; }
    }

    public class KillLampPointModel
    {
        public PointDataModel ZeroModel { get; set; }
    }
}
