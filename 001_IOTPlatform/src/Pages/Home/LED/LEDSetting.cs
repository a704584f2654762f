/*
 * Holds one shared set of LED display properties, such as location, contact details, screen
 * layout, brightness and font colour, as plain settable values that the rest of the program reads
 * and writes through a single instance.
 */
namespace IOTPlatform.Pages.Home.LED
{
    public class LEDSetting
    {

        public int Id{ get; set; }

        public string Name{ get; set; }

        public string ComCode{ get; set; }

        public string Model{ get; set; }

        public string Producer{ get; set; }

        public int Lng{ get; set; }

        public int Lat{ get; set; }

        public string Address{ get; set; }

        public string Indtaller{ get; set; }

        public string InstallTime{ get; set; }

        public string Principal{ get; set; }

        public string Phone{ get; set; }

        public int SupplyType{ get; set; }
        public bool OffAlm{ get; set; }

        public int OffAlmLmt{ get; set; }

        public string AcqTime{ get; set; }

        public string Protocol{ get; set; }

        public int RegionCount{ get; set; }

        public int ScreenCount{ get; set; }

        public int SwitchTime{ get; set; }

        public int FontColor{ get; set; }

        public bool ShowName{ get; set; }
        public int Brightness{ get; set; }

        public string Group{ get; set; }

        public string Image{ get; set; }

        public string Description{ get; set; }

        public string CreatedTime{ get; set; }

        /// <summary>
        /// Created once, when the type is first used, and never replaced, so every caller works on
        /// the same object and sees values that any other caller has set.
        /// </summary>
        private static readonly LEDSetting s_instance = new LEDSetting();
        /// <summary>
        /// Private, so no code outside this class can create a second instance.
        /// </summary>
        private LEDSetting() {
        }

        public static LEDSetting GetInstance() {
            return s_instance;
        }

    }
}
