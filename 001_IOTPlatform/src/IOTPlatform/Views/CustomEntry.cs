/*
 * An Entry with two plain settable switches: IsNumber picks the numeric or the default keyboard,
 * and isFocus requests or drops focus when it is set. Both hold the last value set; neither is
 * bindable, and isFocus does not follow focus changes the user makes.
 */
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public class CustomEntry : Entry
    {
        bool m_isNumber = false;
        bool m_isFocus = false;

        /// <summary>
        /// 数字键盘
        /// </summary>
        public bool IsNumber
        {
            get { return m_isNumber; }
            set
            {
                m_isNumber = value;
                Keyboard = value ? Keyboard.Numeric : Keyboard.Default;
            }
        }

        /// <summary>
        /// 获取或放弃焦点
        /// </summary>
        public bool isFocus
        {
            get { return m_isFocus; }
            set
            {
                m_isFocus = value;
                if (value)
                {
                    Focus();
                }
                else
                {
                    Unfocus();
                }
            }
        }
    }
}
