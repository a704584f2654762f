/*
 * Static string helpers. IsFloat uses a regex, IsInteger uses Convert, and IsBoolean compares
 * case-insensitively. AddDateMinut shifts a timestamp parsed with a Java SimpleDateFormat, and
 * FormatTwoDecimal formats a value with two decimal places. dateFormat is a shared pattern callers
 * can pass to AddDateMinut.
 */
using Java.Text;
using Java.Util;
using System;

namespace IOTPlatform.Droid.Renderer
{
    public class Utils
    {
        public static SimpleDateFormat dateFormat = new SimpleDateFormat("yyyy-MM-dd HH:mm:ss");

        public static bool IsFloat(string str)
        {
            // Requires digits, a dot, then digits: "3.5" matches, while "3", "3.", ".5" and "-1.2"
            // do not.
            String regEx = @"^\d+\.\d+$";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regEx);
            return reg.IsMatch(str);
        }

        public static bool IsInteger(string str)
        {
            try
            {
                // Convert.ToInt32 returns 0 for null, so null counts as an integer. Non-numeric or
                // out-of-range text throws and yields false.
                int value = Convert.ToInt32(str);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool IsBoolean(string str)
        {
            try
            {
                // The comparison is case-insensitive, so "TRUE" passes. A null string throws
                // inside the try and yields false.
                if (str.ToLower().Equals("true") || str.ToLower().Equals("false"))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// x/60 is added as minutes and x%60 as seconds, so x acts as seconds. For x=90, 1.5
        /// truncates to 1 minute and 30 seconds are added; a fractional part of x%60 is dropped.
        /// </summary>
        public static string AddDateMinut(string day, SimpleDateFormat format, float x)
        {
            Date date = null;
            try
            {
                date = format.Parse(day);
            }
            catch (Java.Text.ParseException e)
            {
                e.PrintStackTrace();
            }
            // A string that fails to parse returns "" instead of a date.
            if (date == null)
            {
                return "";
            }

            Calendar cal = Calendar.Instance;
            cal.Time = date;
            float hourValue = x / 60f;
            float m = x % 60;
            cal.Add(CalendarField.Minute, (int)hourValue);
            cal.Add(CalendarField.Second, (int)m);
            date = cal.Time;
            return format.Format(date);
        }

        public static string FormatTwoDecimal(string str)
        {
            float value = Convert.ToSingle(str);
            // Zero takes a shortcut. Other values go through the "0.00" pattern, so "3.14159"
            // becomes "3.14" and "2" becomes "2.00". Non-numeric input makes Convert.ToSingle
            // throw.
            if (value == 0)
            {
                return "0.00";
            }
            Java.Text.DecimalFormat df = new Java.Text.DecimalFormat("0.00");
            var transValue = df.Format(value);
            return transValue;
        }
    }
}
