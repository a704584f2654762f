/*
 * Static helpers for bit masking on 32-bit integers, regular-expression checks on strings,
 * comparing dotted version strings and requesting camera permission. Each method stands alone and
 * none shares state. All are static except IsHandset, which needs an instance.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace IOTPlatform.Utils
{
    public class BitUtils
    {
        /// <summary>
        /// Builds a one-bit mask and tests it. For example, value 5 (binary 101) with index 2 gives
        /// mask 4, and 5 &amp; 4 == 4, so the result is true. Index 31 gives the sign-bit mask
        /// int.MinValue, and the equality test still works for it.
        /// </summary>
        public static bool GetBitValue(Int32 value, UInt16 index)
        {
            // C# masks the shift count, so 1 << 32 equals 1. Without this throw, indexes above 31
            // would quietly test a lower bit.
            if (index > 31)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            Int32 mask = 1 << index;
            return ((value & mask) == mask);
        }

        /// <summary>
        /// Returns value with one bit cleared or set; the compound assignments change only the
        /// local parameter. For example, value 5, index 0, false gives 5 &amp; ~1 = 4, and value 4,
        /// index 0, true gives 5.
        /// </summary>
        public static Int32 SetBitValue(Int32 value, UInt16 index, bool bitValue)
        {
            if (index > 31)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            Int32 mask = 1 << index;
            if (bitValue == false)
                return value &= ~mask;
            else
                return value |= mask;
        }

        public static bool IsNumeric(string value)
        {
            // Accepts an optional sign, then digits with an optional dot and fraction, or a dot
            // followed by digits. "-3.14", "+7." and ".5" match, while "1e5", "." and "" do not. A
            // null string throws ArgumentNullException from Regex.
            return Regex.IsMatch(value, @"^[+-]?(\d+[.]?\d*|[.]\d+)$");
        }

        //验证字符串是否为正整数
        public static bool IsVoildInt(string s)
        {
            // Matches only digits, zero or more of them, so "007" and "" match while "-1" and
            // "1.0" do not.
            string pattern = @"^\d*$";
            return Regex.IsMatch(s, pattern);
        }

        public static bool IsPhoneNumberValid(string phoneNumber)
        {
            // An optional 3- or 4-digit prefix with a hyphen, then 6 to 8 digits: "010-12345678"
            // and "1234567" match, "12345" does not.
            return Regex.IsMatch(phoneNumber, @"^(\d{3,4}-)?\d{6,8}$");
        }

        public bool IsHandset(string phoneNumber)
        {
            return Regex.IsMatch(phoneNumber, @"^[1]+[3,5]+\d{9}");
        }

        public static bool CompareVersion(string serVersion, string locVersion)
        {
            if(string.IsNullOrEmpty(serVersion)|| string.IsNullOrEmpty(locVersion))
            {
                return false;
            }
            
            // System.Version compares each component as a number, so "1.2.10" ranks above "1.2.9"
            // even though a string comparison would not. Text that Version cannot parse, such as
            // "1" or "1.a", throws here.
            System.Version ser = new System.Version(serVersion);
            System.Version loc = new System.Version(locVersion);
            // True only when the server version is strictly greater; equal versions return false.
            if(ser> loc)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks camera permission and asks the user only when it is not yet granted. The returned
        /// value reflects the status after that request, so denial or any other non-granted status
        /// gives false.
        /// </summary>
        public static async Task<bool> CheckPerssion()
        {
            var permissions = CrossPermissions.Current;
            var status = await permissions.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                var results = await permissions.RequestPermissionsAsync(new[] { Permission.Camera });
                status = results[Permission.Camera];
            }
            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }

        public static bool IsIllegalHexadecimal(string hex)
        {
            // Matches when at least one character lies outside 0-9, A-F and a-f, whitespace
            // included. So "1A2f" gives false, "1G" and "1A 2F" give true, and "" gives false.
            string pattern = @"([^A-Fa-f0-9]|\s+?)+";
            return Regex.IsMatch(hex, pattern);
        }
    }
}
