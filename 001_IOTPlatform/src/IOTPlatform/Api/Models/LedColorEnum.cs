/*
 * Colour codes run from 1 to 7, so default(LedColorEnum), which is 0, has no name.
 */
namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// LED颜色（1=红色&2=绿色&3=黄色&4=蓝色&5=紫色&6=青色&7=白色）
    /// </summary>
    public enum LedColorEnum
    {
        Red = 1,
        Greed = 2,
        Yellow = 3,
        Blue = 4,
        Purple = 5,
        Cyan = 6,
        White = 7
    }
}
