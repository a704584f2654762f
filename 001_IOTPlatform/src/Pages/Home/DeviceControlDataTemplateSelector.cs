/*
 * Maps a device list item to a control or sensor template by testing its runtime type and then its
 * DeviceTypeId against EnumDeviceType values. Each item class has its own switch over the ids it
 * handles, so the same id yields a special template only when it is carried by the matching class.
 * Type tests run in a fixed order, and the first matching class decides the result. Unknown
 * classes, unlisted ids and any exception thrown while choosing all end at NormalDataTemplate.
 */
using IOTPlatform.Model;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    /// <summary>
    /// 根据设备类型选择相应的模板
    /// </summary>
    public class DeviceControlDataTemplateSelector : DataTemplateSelector
    {
        //默认模板
        public DataTemplate NormalDataTemplate { get; set; }

        //双控-急停带复位
        public DataTemplate ShuangKongDCDataTemplate { get; set; }

        //双控-重启带复位
        public DataTemplate ShuangKongDDFDataTemplate { get; set; }

        //电磁阀
        public DataTemplate DiancifaDataTemplate { get; set; }

        //无线远程控制(重启带复位)
        public DataTemplate WuXianDDFDataTemplate { get; set; }

        //流量计水表
        public DataTemplate ShuiBiaoCGQDataTemplate { get; set; }

        //温湿度土壤水分 土壤PH 土壤电导率
        public DataTemplate DampYePHYaliDataTemplate { get; set; }


        //降雨量传感器(仅显示当日降水量)
        public DataTemplate RainFallDataTemplate { get; set; }

        //直流电压控制模块
        public DataTemplate DampYaliFankuiDataTemplate { get; set; }


        //土壤氮磷钾温湿度
        public DataTemplate SoilNPKTempDampSoilDataTemplate { get; set; }  


        //温湿度传感器（四路）
        public DataTemplate FourTempDampDataTemplate { get; set; }


        //温湿度传感器（六路）
        public DataTemplate SixTempDampDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            #region 修改默认逻辑
            // An exception thrown inside the type tests is swallowed by the empty catch below, so
            // the method falls through to NormalDataTemplate instead of propagating it.
            try
            {
                #region 无线
                // Case labels cast EnumDeviceType members to int so they can match the integer
                // DeviceTypeId.
                if (item is ThreeDeviceTypeList threeDeviceTypeList)
                {
                    switch (threeDeviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.无线远程控制:
                            return WuXianDDFDataTemplate;
                        case (int)EnumDeviceType.无线集中控制:
                            return ShuangKongDDFDataTemplate;
                        // Stacked case labels let two enum members share one template, and the
                        // switches below group their ids the same way.
                        case (int)EnumDeviceType.SoilNPKTempDampSoil:
                        case (int)EnumDeviceType.SoilNPKTempDampSoilC:
                            return SoilNPKTempDampSoilDataTemplate;
                        default:
                            return NormalDataTemplate;
                    } 
                }
                #endregion
                #region 2路
                #region 重启带复位
                // 双控重启 and the other three ids here get ShuangKongDCDataTemplate, whose property
                // comment names 急停带复位. By contrast, 无线集中控制 in the switch above gets
                // ShuangKongDDFDataTemplate.
                if (item is TwoKZDeviceTypeList twoKZDeviceTypeList)
                {
                    switch (twoKZDeviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.双控重启:
                        case (int)EnumDeviceType.Rod211:
                        case (int)EnumDeviceType.Dbshc48:
                        case (int)EnumDeviceType.PCJH1:
                            return ShuangKongDCDataTemplate;
                        default:
                            return NormalDataTemplate;
                    }
                }
                #endregion
                #endregion
                #region 水表
                if (item is OneDeviceTypeList oneDeviceTypeList)
                {
                    switch (oneDeviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.水表:
                        case (int)EnumDeviceType.Six4055_MH:
                        case (int)EnumDeviceType.Fk560_NY:
                        case (int)EnumDeviceType.NutrientSolutionFlowSum:
                        case (int)EnumDeviceType.TWCOutflowSDS485:
                            return ShuiBiaoCGQDataTemplate;
                        default:
                            return NormalDataTemplate;
                    }
                }
                #endregion
                #region 传感器
                #region 电磁阀x1
                // Ids of this class are split three ways: the first four ids go to
                // DiancifaDataTemplate, the next four to DampYePHYaliDataTemplate, and the
                // rainfall id to RainFallDataTemplate.
                if (item is DeviceTypeList deviceTypeList)
                {
                    switch (deviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.电磁阀:
                        case (int)EnumDeviceType.Gzjdcf_B:
                        case (int)EnumDeviceType.Hwjdcf_B:
                        case (int)EnumDeviceType.水泵_hs:
                            return DiancifaDataTemplate;

                        //仅温湿度
                        case (int)EnumDeviceType.室内温湿度1:
                        case (int)EnumDeviceType.土壤水分2:
                        case (int)EnumDeviceType.土壤温湿度_A:
                        case (int)EnumDeviceType.DO_RJY:
                            return DampYePHYaliDataTemplate;

                        case (int)EnumDeviceType.降雨量传感器:
                            return RainFallDataTemplate;
                        default:
                            return NormalDataTemplate;
                    }
                }
                #endregion
                #region 带反馈x2
                // Only two ids of this class have a dedicated template.
                if (item is ControlDeviceTypeList controlDeviceTypeList)
                {
                    switch (controlDeviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.直流电压控制模块:
                        case (int)EnumDeviceType.ECPG_RJY:
                            return DampYaliFankuiDataTemplate;
                        default:
                            return NormalDataTemplate;
                    }
                }
                #endregion
                #region 四路
                if (item is FourDeviceTypeList fourDeviceTypeList)
                {
                    switch (fourDeviceTypeList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.温湿度传感器FourCn:
                        case (int)EnumDeviceType.FourTempDamp1B:
                            return FourTempDampDataTemplate;
                        default:
                            return NormalDataTemplate;
                    }
                }
                #endregion
                #region 六路
                // This switch has no default, so an unlisted id leaves the switch and reaches the
                // final return, giving NormalDataTemplate just as the default branches above do.
                if (item is ManyDeviceDateList manyDeviceDateList)
                {
                    switch (manyDeviceDateList.DeviceTypeId)
                    {
                        case (int)EnumDeviceType.温湿度传感器SixCn:
                            return SixTempDampDataTemplate;
                    }
                }
                #endregion
                #endregion
            }
            catch (System.Exception)
            {
            }
            #endregion

            // Reached for items of none of the tested classes, for unlisted ids of the last class,
            // and after a swallowed exception. A null item also lands here because every
            // is-pattern fails on null.
            return NormalDataTemplate;
        }
    }
}
