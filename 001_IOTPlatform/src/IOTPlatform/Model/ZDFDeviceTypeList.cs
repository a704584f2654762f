
/*
 * Device type list item whose combined value-plus-unit text refreshes for bindings whenever the
 * third value is set.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备类型列表项：阀门开关与两个采集点
    /// </summary>
    public class ZDFDeviceTypeList : ThreeDeviceTypeList
    {
        public new string Value3
        {
            get { return base.Value3; }
            // Only assignments through this type raise the FullValue3 notice, because `new` hides
            // the base property rather than overriding it.
            set { base.Value3 = value; OnPropertyChanged(nameof(FullValue3)); }
        }
        public string FullValue3 => Value3 + Unit3;
    }
}
