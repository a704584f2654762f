using System.ComponentModel;

namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// Land(地块列表)
    /// </summary>
    public class Land : AbstractGetValue, INotifyPropertyChanged
    {
        /// <summary>
        /// 地块ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 地块名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 种植作物
        /// </summary>
        public string Crop { get; set; }
        /// <summary>
        /// 区域
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// 面积（亩）
        /// </summary>
        public float Area { get; set; }
        /// <summary>
        /// 海拔（米）
        /// </summary>
        public float Altitude { get; set; }
        /// <summary>
        /// 土壤类型
        /// </summary>
        public string SoilType { get; set; }
        /// <summary>
        /// 水源
        /// </summary>
        public string WaterType { get; set; }
        /// <summary>
        /// 详细描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 创建时间{0:yyyy-MM-dd hh:mm:ss}, DataFormatString = "{0:yyyy-MM-dd HH:mm:ss}"}", HtmlEncode = false)]
        /// </summary>
        public string CreatedTime { get; set; }
        /// <summary>
        /// 分组ID
        /// </summary>
        public int GroupId { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// 权属情况
        /// </summary>
        public string Ownership { get; set; }
        /// <summary>
        /// 租赁年限（年）
        /// </summary>
        public float RentYears { get; set; }
        /// <summary>
        /// 作物年限（年）
        /// </summary>
        public float CropYears { get; set; }
        /// <summary>
        /// 作物产量（斤）
        /// </summary>
        public float CropOutput { get; set; }

        private int m_waterState;
        /// <summary>
        /// Raised only from the WaterStatus setter; no other property change notifies.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every set raises the event, even when the value is unchanged.
        /// </summary>
        public int WaterStatus
        {
            get
            {
                return m_waterState;
            }
            set
            {
                m_waterState = value;
                // Only 0 and 1 are mapped; any other status keeps the previous WaterName, or null
                // if none was set.
                switch (m_waterState)
                {
                    case 0: { WaterName = "无灌溉"; break; }
                    case 1: { WaterName = "灌溉中"; break; }
                }
                // The notification names WaterName, not WaterStatus, so bindings to WaterStatus
                // itself are not refreshed. The null check lets this run with no subscribers.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WaterName"));
            }
        }

        public string WaterName { get; set; }

        /// <summary>
        /// 获取对应属性的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetValue(string propertyName)
        {
            // This hides the base GetValue; both behave the same. The name is case-sensitive and
            // must be a public property; an unknown name makes GetProperty return null and the
            // call throws NullReferenceException.
            return GetType().GetProperty(propertyName).GetValue(this, null);
        }
    }

    public class AbstractGetValue
    {
        /// <summary>
        /// 获取对应属性的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetValue(string propertyName)
        {
            // GetType returns the runtime type, so properties declared on derived classes are
            // found too.
            return GetType().GetProperty(propertyName).GetValue(this, null);
        }
    }
}
