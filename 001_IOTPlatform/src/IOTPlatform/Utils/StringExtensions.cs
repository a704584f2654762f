/*
 * Checks whether a string parses as a double or as a 32-bit int; each uses TryParse, discards the
 * parsed value, and gives false for null or unparseable text.
 */
namespace IOTPlatform.Utils
{
    /// <summary>
    /// 字符串校验
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 是否为数字
        /// </summary>
        public static bool IsNumeric(this string value)
        {
            return double.TryParse(value, out _);
        }

        /// <summary>
        /// 是否为有效整数
        /// </summary>
        public static bool IsVoildInt(this string value)
        {
            return int.TryParse(value, out _);
        }
    }
}
