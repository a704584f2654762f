/*
 * Gets the current CultureInfo and sets a new locale from one.
 */
using System.Globalization;

namespace IOTPlatform
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
