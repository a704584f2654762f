using IOTPlatform.Model;
using System.Collections.Generic;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    /// <summary>
    /// Groups the point bindings for one template. NormalModel holds the list of regular points,
    /// and each other property binds a single control or limit point. Nothing is initialised here,
    /// so every property, the list included, stays null until assigned, and readers must check for
    /// null rather than empty.
    /// </summary>
    public class DantongdaoShuifeijiModel
    {
        /// <summary>
        /// 常规点绑定模型
        /// </summary>
        public List<PointDataModel> NormalModel { get; set; }

        /// <summary>
        /// 自动/手动控制模型
        /// </summary>
        public PointDataModel AutoHandleControl { get; set; }

        /// <summary>
        /// 变频均衡控制模型
        /// </summary>
        public PointDataModel ChangeControlModel { get; set; }

        /// <summary>
        /// 阻尼上限
        /// </summary>
        public PointDataModel DampUpLimitModel { get; set; }

        /// <summary>
        /// 阻尼下限
        /// </summary>
        public PointDataModel DampDownLimitModel { get; set; }

        /// <summary>
        /// 水费时间长度控制
        /// </summary>
        public PointDataModel WaterTimeLenControlModel { get; set; }

        /// <summary>
        /// 水费数量控制
        /// </summary>
        public PointDataModel WaterAmountControlModel { get; set; }

        /// <summary>
        /// 水费量控制
        /// </summary>
        public PointDataModel ShuifeiliangControlModel { get; set; }

        /// <summary>
        /// 水费清除
        /// </summary>
        public PointDataModel ShuifeiClearModel { get; set; }

        /// <summary>
        /// 费页清除
        /// </summary>
        public PointDataModel FeiyeClearModel { get; set; }

        /// <summary>
        /// 开始加水控制
        /// </summary>
        public PointDataModel StartWaterControlModel { get; set; }

        /// <summary>
        /// 结束加水控制
        /// </summary>
        public PointDataModel EndWaterControlModel { get; set; }
    }
}
