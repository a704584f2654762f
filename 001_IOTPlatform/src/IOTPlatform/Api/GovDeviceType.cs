/*
 * Names integer device type codes. The values are sparse, so casting a code that falls between
 * listed members, such as 1, gives an unnamed enum value.
 */
namespace Iiot.Api.Models
{
    /// <summary>
    /// 设备类型编号
    /// </summary>
    public enum GovDeviceType
    {
        LinktoDevice = 0,
        WeatherStation = 2,
        NoiseSensor = 18,
        DTU = 19,
        GarbageBin = 21,
        Water_Level = 28,
        CricketRearing = 33,
        Toilet = 40,
        SP_IR_Control = 41,
        KillLampBox = 48,
        EnvWeatherDetector = 49,
        ArtificialcloudToppingSystem = 50,
        SOLAR_Drying_OneKey = 57
    }
}
