/*
 * Flag bits, one per value, combinable with OR; Monday plus Friday gives 2 | 32 = 34.
 */
namespace IOTPlatform.Common
{
    enum SFJCommonProgramTimingMode
    {
        Sunday = 1 << 0,
        Monday = 1 << 1,
        Tuesday = 1 << 2,
        Wednesday = 1 << 3,
        Thursday = 1 << 4,
        Friday = 1 << 5,
        Saturday = 1 << 6,
        OddDay = 1 << 7,
        EvenDay = 1 << 8,
        EveryDay = 1 << 9
    }
}
