/*
 * Names integer codes for device types, some of them in Chinese. The members are written out of
 * numeric order, and Enum.GetValues lists them by value, not in written order. Casting a code that
 * is not listed gives an unnamed value.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 水肥机子设备类型
    /// </summary>
    public enum EnumDeviceType
    {
        电磁阀 = 3,
        Gzjdcf_B = 6,
        Hwjdcf_B = 7,
        水泵_hs = 8,
        室内温湿度1 = 13,
        土壤水分2 = 16,
        土壤温湿度_A = 24,
        DO_RJY = 26,
        降雨量传感器 = 43,
        无线远程控制 = 4,
        无线集中控制 = 21,
        SoilNPKTempDampSoil = 18,
        SoilNPKTempDampSoilC = 31,
        双控重启 = 9,
        Rod211 = 17,
        Dbshc48 = 37,
        PCJH1 = 38,
        水表 = 1,
        Six4055_MH = 5,
        Fk560_NY = 14,
        NutrientSolutionFlowSum = 15,
        TWCOutflowSDS485 = 23,
        直流电压控制模块 = 22,
        ECPG_RJY = 36,
        温湿度传感器FourCn = 10,
        FourTempDamp1B = 25,
        温湿度传感器SixCn = 33
    }
}
