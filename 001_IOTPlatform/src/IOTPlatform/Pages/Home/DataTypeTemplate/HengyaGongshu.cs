/*
 * Groups point data for binding: a list of points plus one separately bound point, both plain
 * settable properties.
 */
using IOTPlatform.Model;
using System.Collections.Generic;
using System.ComponentModel;

namespace IOTPlatform.Pages.Home.DataTypeTemplate
{
    public class HengyaGongshuiModel : INotifyPropertyChanged
    {
        #region 绑定属性
        public List<PointDataModel> NormalModel { get; set; }
        public PointDataModel WaterHandleControl { get; set; }
        #endregion
        /// <summary>
        /// Required by INotifyPropertyChanged; the setters above do not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
