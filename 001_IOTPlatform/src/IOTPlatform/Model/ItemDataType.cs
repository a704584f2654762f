/*
 * Holds integer data-type codes for points; ShortInt = 1 is the only one defined.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 测点数据类型
    /// </summary>
    public static class ItemDataType
    {
        public const int ShortInt = 1;
    }
}
