/*
 * Keeps a latitude and longitude, both 0.0 until set, on a shared instance returned by
 * GetInstance; the constructor is public, so separately created instances don't share these
 * values.
 */
namespace IOTPlatform.DataLogic
{
    public class CompanySetting
    {
        double m_lat = 0.0;
        public double Lat
        {
            get { return m_lat; }
            set { m_lat = value; }
        }
        double m_lng = 0.0;
        public double Lng
        {
            get { return m_lng; }
            set { m_lng = value; }
        }

        private static readonly CompanySetting s_instance = new CompanySetting();
        public CompanySetting() { }
        public static CompanySetting GetInstance()
        {
            return s_instance;
        }
    }
}
