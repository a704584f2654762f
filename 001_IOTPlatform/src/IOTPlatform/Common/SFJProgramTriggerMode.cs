/*
 * Numbers the trigger modes from Timing at 0 to Water at 4.
 */
namespace IOTPlatform.Common
{
    enum SFJProgramTriggerMode
    {
        Timing = 0,
        Humidity = 1,
        Illumination = 2,
        Temperature = 3,
        Water = 4
    }
}
