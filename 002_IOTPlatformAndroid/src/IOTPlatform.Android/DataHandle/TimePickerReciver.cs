/*
 * An empty class with only a default constructor, holding no state or behavior.
 */
namespace IOTPlatform.Droid.DataHandle
{
    public class TimePickerReciver
    {
        public TimePickerReciver()
        {
        }
    }
}
