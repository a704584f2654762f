/*
 * Produces a lowercase hex MD5 digest of a string and converts between DateTime values and
 * Unix-epoch seconds or milliseconds. The methods are independent static helpers with no shared
 * state.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IOTPlatform.Utils
{
    public class MD5
    {
        public static string MD5_32(string str)
        {
            // Encoding.Default decides the bytes that get hashed, so the same text can give a
            // different digest wherever the default encoding differs.
            byte[] bytes = System.Text.Encoding.Default.GetBytes(str);
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            bytes = md5.ComputeHash(bytes);
            string result = "";
            // Each of the 16 digest bytes becomes two hex digits. PadLeft restores the leading
            // zero that ToString("x") drops, so 0x0a becomes "0a", for 32 characters in total.
            for (int i = 0; i < bytes.Length; i++)
            {
                result += bytes[i].ToString("x").PadLeft(2, '0');
            }
            return result;
        }

        public static long GetTimeStamp(DateTime dateTime)
        {
            // The epoch has an unspecified kind and no time-zone conversion is made, so a local
            // dateTime yields seconds on the local clock. Convert.ToInt64 rounds to the nearest
            // second rather than truncating.
            DateTime tt = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return Convert.ToInt64((dateTime - tt).TotalSeconds);
        }

        public static double GetBetweenSecond(DateTime date1,DateTime date2)
        {
            // Duration makes the difference absolute, so swapping the two dates gives the same
            // result.
            var d = date1.Subtract(date2).Duration();
            return d.TotalSeconds;
        }

        public static DateTime GetDateTime(long seconds)
        {
            var dateTime = DateTime.MinValue;

            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); // 当地时区
            // The unit is chosen by digit count: 10 digits, such as 1600000000, are seconds and 13
            // digits are milliseconds. Any other length, with a minus sign counted as a character,
            // returns DateTime.MinValue.
            if (seconds.ToString().Length == 10)
            {
                dateTime = startTime.AddSeconds(seconds);

            }
            if (seconds.ToString().Length == 13)
            {
                dateTime = startTime.AddMilliseconds(seconds);
                
            }
            return dateTime;
        }
    }
}
