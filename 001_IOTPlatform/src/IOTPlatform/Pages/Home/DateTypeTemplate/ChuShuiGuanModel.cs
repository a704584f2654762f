/*
 * Holds the point data for one device view: a list of general points plus one point for each
 * valve, the booster pump and auto/manual control, all as plain settable properties with no logic
 * of their own.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    /// <summary>
    /// No property is initialized here, so NormalModel and each control point stay null until a
    /// caller assigns them.
    /// </summary>
    public class ChuShuiGuanModel : INotifyPropertyChanged
    {
        #region 属性类
        //通用属性
        public List<PointDataModel> NormalModel { get; set; }

        //布水阀控制
        public PointDataModel BuShuiFaControlModel { get; set; }
        //排污阀控制
        public PointDataModel PaiWuFaControlModel { get; set; }
        //放水阀控制
        public PointDataModel FangShuiFaControlModel { get; set; }
        //增压泵控制
        public PointDataModel ZengyaBengControlModel { get; set; }
        //旁路阀控制
        public PointDataModel PangluFaControlModel { get; set; }
        //自动/手动控制 2020-2-19新增
        public PointDataModel AutoHandleControl { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
