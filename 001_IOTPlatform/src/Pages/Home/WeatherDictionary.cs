/*
 * Maps integer codes to image file names through one shared static table, so callers read
 * WeatherDictionary.WeatherValue directly and never need an instance.
 */
using System.Collections.Generic;

namespace IOTPlatform.Pages.Home
{
    public class WeatherDictionary
    {
        /// <summary>
        /// The constructor does nothing because the only data is static.
        /// </summary>
        public WeatherDictionary()
        {
        }

        /// <summary>
        /// Keys run 0 to 46 with no gaps, and each value is "W" plus the key plus ".png", so 7
        /// gives "W7.png"; indexing with a key outside that range throws KeyNotFoundException,
        /// while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<int, string> WeatherValue = new Dictionary<int, string>()
        {
            { 0,  "W0.png" },
            { 1,  "W1.png" },{ 2,  "W2.png" },{ 3,  "W3.png" },{ 4,  "W4.png" },{ 5,  "W5.png" },{ 6,  "W6.png" },{ 7,  "W7.png" },{ 8,  "W8.png" },{ 9,  "W9.png" },{ 10,  "W10.png" },
            { 11,  "W11.png" },{ 12,  "W12.png" },{ 13,  "W13.png" },{ 14,  "W14.png" },{ 15,  "W15.png" },{ 16,  "W16.png" },{ 17,  "W17.png" },{ 18,  "W18.png" },{ 19,  "W19.png" },{ 20,  "W20.png" },
            { 21,  "W21.png" },{ 22,  "W22.png" },{ 23,  "W23.png" },{ 24,  "W24.png" },{ 25,  "W25.png" },{ 26,  "W26.png" },{ 27,  "W27.png" },{ 28,  "W28.png" },{ 29,  "W29.png" },{ 30,  "W30.png" },
            { 31,  "W31.png" },{ 32,  "W32.png" },{ 33,  "W33.png" },{ 34,  "W34.png" },{ 35,  "W35.png" },{ 36,  "W36.png" },{ 37,  "W37.png" },{ 38,  "W38.png" },{ 39,  "W39.png" },{ 40,  "W40.png" },
            { 41,  "W41.png" },{ 42,  "W42.png" },{ 43,  "W43.png" },{ 44,  "W44.png" },{ 45,  "W45.png" },{ 46,  "W46.png" }
        };

    }
}
